/*
 * Builds each task icon from a pack URI into the View.UI assembly on first request, then returns
 * the same cached image for that type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.View.Commons.Util
{
    /// <summary>The icon of a task type (unknown, standard, skip), loaded once per type.</summary>
    public static class TaskHelper
    {
        private static readonly Dictionary<AssayTaskType, BitmapImage> images = new Dictionary<AssayTaskType, BitmapImage>();

        public static BitmapImage GetImage(AssayTaskType taskType)
        {
            // Guards the shared dictionary when two threads ask for an icon at once.
            lock (images)
            {
                if (!images.TryGetValue(taskType, out var image))
                {
                    // Any type other than Standard or Skip gets the Unknown image.
                    string name = taskType == AssayTaskType.Standard ? "Standard" : taskType == AssayTaskType.Skip ? "Skip" : "Unknown";
                    image = new BitmapImage(new Uri("pack://application:,,,/View.UI;component/Images/Task" + name + ".png"));
                    // Freezing makes the bitmap read-only, so the one cached instance can be used
                    // from other threads.
                    image.Freeze();
                    images[taskType] = image;
                }
                return image;
            }
        }
    }
}

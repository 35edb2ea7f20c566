using System.Windows.Media;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;

namespace PellaRa.BridaRa.View.Commons.Extension
{
    public static class RenderSettingExtension
    {
        /// <summary>The display colour as a WPF colour (transparent when none is set).</summary>
        public static Color GetBackColor(this RenderSetting setting)
        {
            return setting.BackColor.DrawingColor2MediaColor();
        }
    }
}

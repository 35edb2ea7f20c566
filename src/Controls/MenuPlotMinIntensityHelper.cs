/*
 * Adds a minimum-intensity submenu to a plot's custom context menu. Each choice is stored in the
 * experiment's view state under the plot kind chosen at construction. A click also writes the
 * value to Scale.txt in the current directory, which setMaxScale reads back later. Both paths then
 * raise SetAdjustPoint and fit the plot to view. Check marks are re-synced with the stored value
 * each time the menu opens.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.IO;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public class MenuPlotMinIntensityHelper
    {
        PcrGraphBase plotter;
        Experiment experiment;
        MenuItem minFlrMenuItem;

        /// <summary>
        /// Fixed in the constructor, this selects which view state value MinIntensity reads and
        /// writes.
        /// </summary>
        private MenuPlotMinIntensityKind _kind;

        /// <summary>
        /// Reading with a kind other than the three handled throws NotImplementedException, while
        /// setting with such a kind does nothing.
        /// </summary>
        public int MinIntensity
        {
            get
            {
                if (_kind == MenuPlotMinIntensityKind.Run)
                    return AmplificationPlotMinIntensityHelper.GetIntensityForRun(this.experiment.ViewState);
                else if (_kind == MenuPlotMinIntensityKind.AnalysisQuanPlot)
                    return AmplificationPlotMinIntensityHelper.GetIntensityForQuanAnalysis(this.experiment.ViewState);
                else if (_kind == MenuPlotMinIntensityKind.AnalysisMeltPlot)
                    return AmplificationPlotMinIntensityHelper.GetIntensityForMeltAnalysis(this.experiment.ViewState);
                else
                    throw new NotImplementedException(_kind.ToString());
            }
            set
            {

                if (_kind == MenuPlotMinIntensityKind.Run)
                   AmplificationPlotMinIntensityHelper.SetIntensityForRun(this.experiment.ViewState, value);
                else if (_kind == MenuPlotMinIntensityKind.AnalysisQuanPlot)
                    AmplificationPlotMinIntensityHelper.SetIntensityForQuanAnalysis(this.experiment.ViewState, value);
                else if (_kind == MenuPlotMinIntensityKind.AnalysisMeltPlot)
                    AmplificationPlotMinIntensityHelper.SetIntensityForMeltAnalysis(this.experiment.ViewState, value);
            }
        }

        /// <summary>
        /// Raised after the minimum changes through a menu click or setMaxScale, and before the
        /// plot refits.
        /// </summary>
        public event EventHandler<EventArgs> SetAdjustPoint;

        public MenuPlotMinIntensityHelper(Experiment exp, PcrGraphBase p, MenuPlotMinIntensityKind kind)
        {
            this.plotter = p;
            this.experiment = exp;

            this._kind = kind;

            // The menu is built during construction, so the plot's context menu must already hold
            // at least one item.
            initPlotterMenu();
        }

        static System.Windows.Media.Imaging.BitmapImage LoadIcon(string name)
        {
            BitmapImage res = new BitmapImage();
            res.BeginInit();
            // The resource name is ThemeManager's namespace plus ".Image.GraphContextMenu.", the
            // given name and ".png". Freezing the image makes it read-only and usable from other
            // threads.
            res.StreamSource =  Application.ResourceAssembly.GetManifestResourceStream(string.Format("{0}.Image.GraphContextMenu.{1}.png",typeof(ThemeManager).Namespace,name));
            res.EndInit();
            res.Freeze();
            return res;
        }

        private void initPlotterMenu()
        {
            // Takes the menu's first item out, and the new submenu is inserted at index 0 in its
            // place. The cast requires that first item to be a MenuItem.
            MenuItem subItem = (MenuItem)this.plotter.CoustomContextMenu.RemoveMenuItem(0);
            minFlrMenuItem = new MenuItem()
            {
                Header = I18nHelper.GetMessage("GraphContextMenu.MinIntensity"),
                Icon = new Image() { Source = LoadIcon("MinIntensity") },
            };

            // The fit-to-view entry carries Tag 0. Clicking it sets the minimum to 0, and it shows
            // as checked whenever the minimum is 0.
            MenuItem subMinItem = new MenuItem()
            {
                IsCheckable = true,
                IsChecked = false,
                Header = I18nHelper.GetMessage("GraphContextMenu.FitToView"),
                Tag = 0
            };
            subMinItem.Click += new RoutedEventHandler(mi_Click);
            minFlrMenuItem.Items.Add(subMinItem);

            minFlrMenuItem.Items.Add(new Separator());

            // Each allowed value gets a checkable entry whose Tag holds that int. mi_Click stores
            // this Tag, and the Opened handler compares against it.
            foreach (var value in AmplificationPlotMinIntensityHelper.GetAllIntenisties())
            {
                MenuItem i = new MenuItem()
                {
                    IsCheckable = true,
                };
                i.IsChecked = false;
                i.Header = value;
                i.Tag = value;
                i.Click += new RoutedEventHandler(mi_Click);

                minFlrMenuItem.Items.Add(i);
            }
            this.plotter.CoustomContextMenu.InsertMenuItem(0, minFlrMenuItem);
            this.plotter.CoustomContextMenu.Opened += new RoutedEventHandler(CoustomContextMenu_Opened);
        }

        private void CoustomContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // OfType skips the Separator, and the Tag filter skips untagged items. Every entry
            // whose tag equals the current minimum is checked and all others are cleared, which
            // replaces whatever check state a click toggled.
            foreach (var menuItem in minFlrMenuItem.Items.OfType<MenuItem>().Where(x => x.Tag != null))
            {
                if ((int)menuItem.Tag == this.MinIntensity)
                {
                    menuItem.IsChecked = true;
                }
                else
                {
                    menuItem.IsChecked = false;
                }
            }
        }

        private void mi_Click(object sender, RoutedEventArgs e)
        {
            var mi = (MenuItem)sender;
            // An untagged item only refits the plot, without touching the minimum or the file.
            if (mi.Tag != null)
            {
                int value = (int)mi.Tag;
                MinIntensity = value;

                // The path follows the process's current directory at click time. The value is
                // written as plain integer text, which setMaxScale parses from the first line.
                string path = Directory.GetCurrentDirectory();
                path += @"\Scale.txt";
                File.WriteAllText(path, MinIntensity.ToString());

                if (SetAdjustPoint != null)
                {
                    this.SetAdjustPoint(this, EventArgs.Empty);
                }
            }
            
            // Runs on every click, after any SetAdjustPoint handlers.
            plotter.FitToView();
        }
         	 	

        /// <summary>
        /// Loads the minimum from Scale.txt, the file mi_Click writes. A
        /// missing or empty file, text that is not a number, or a value outside the allowed list
        /// resets the minimum to 0 and rewrites the file.
        /// </summary>
        public void setMaxScale()
        {
            string path = Directory.GetCurrentDirectory();
            path += @"\Scale.txt";
            if (File.Exists(path))//存在
            {
                string[] readValue = File.ReadAllLines(path);
                if (readValue != null && readValue.Length > 0)
                {
                    int value = 0;
                    // Only the first line is read. For example, "50" is kept only if 50 appears
                    // among GetAllIntenisties' values.
                    if (int.TryParse(readValue[0], out value))
                    {
                        int[] tempValue = AmplificationPlotMinIntensityHelper.GetAllIntenisties();
                        if (Array.IndexOf(tempValue,value)!=-1)
                            MinIntensity = value;
                        else
                        {
                            MinIntensity = 0;
                            File.WriteAllText(path, MinIntensity.ToString());
                        }
                    }
                    else
                    {
                        MinIntensity = 0;
                        File.WriteAllText(path, MinIntensity.ToString());
                    }
                }
                else
                {
                    MinIntensity = 0;
                    File.WriteAllText(path, MinIntensity.ToString());
                }
            }
            else
            {
                MinIntensity = 0;
                File.WriteAllText(path, MinIntensity.ToString());
            }
            // The event is raised and the plot refits even when the file was just reset, so
            // listeners see the value that was loaded or reset.
            if (SetAdjustPoint != null)
            {
                this.SetAdjustPoint(this, EventArgs.Empty);
            }
            plotter.FitToView();
        }
    }
}

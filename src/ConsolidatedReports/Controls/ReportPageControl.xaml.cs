/*
 * A single printable report page. The constructor titles it with the experiment name, SetPageInfo
 * writes "page / total", and AddChildElement stacks content in order, optionally under a header
 * built from a template. GetPageBodyHeight gives the height left for content below the header.
 */
using PellaRa.BridaRa.View.Models.Models;
using System.Windows;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls
{
    /// <summary>
    /// Interaction logic for ReportPageControl.xaml
    /// </summary>
    public partial class ReportPageControl : UserControl
    {
        public ExperimentViewModel ExperModel { get; set; }
        public int PageNumber { get;private set; }
        public void SetPageInfo(int totalPageCount, int pageNumber)
        {
            this.PageNumber = pageNumber;
            tbPageInfo.Text = string.Format("{0} / {1}", pageNumber, totalPageCount);
        }

        public ReportPageControl()
        {
            InitializeComponent();
        }

        public ReportPageControl(ExperimentViewModel experModel):this()
        {
            this.ExperModel = experModel;
            tbTitle.Text = experModel.Experiment.Experiment_Property.Name;
        }

        public void AddChildElement(FrameworkElement element, string title)
        {
            StackPanel panel = new StackPanel();
            
            // With a title, the header carries the top margin; without one, the element itself
            // gets it, so the gap above each block stays the same.
            if (!string.IsNullOrEmpty(title))
            {
                FrameworkElement ctrlTitle = (this.FindResource("ctrlHeaderDt") as DataTemplate).LoadContent() as FrameworkElement;
                ctrlTitle.Margin = new Thickness(0, 15, 0, 5);
                ctrlTitle.DataContext = title;

                mainPanel.Children.Add(ctrlTitle);
            }
            else
                element.Margin = new Thickness(0, 15, 0, 5);

            mainPanel.Children.Add(element);
        }

        public double GetPageBodyHeight()
        {
            // Width is fixed and height unbounded, so DesiredSize gives the header's natural
            // height. For example, Height 1000 with an 80-high header leaves 900; if the measure
            // is not valid, a fixed 50 is subtracted instead.
            this.gridHeader.Measure(new Size(this.Width, int.MaxValue));
            //measure valid
            if (this.gridHeader.IsMeasureValid)
                return this.Height - this.gridHeader.DesiredSize.Height - 20;
            else
                return this.Height - 50; 
        }

    }
}

/*
 * Builds a paged consolidated report window for an experiment. The constructor adds parts in
 * order: base information, run program, targets, the sample table split over pages, then
 * amplification and the graph of the experiment type when quantification results exist, and the
 * melt graph when melt results exist. Add and AddPaged share the page list and the height used on
 * the last page, so each part goes on the last page or opens a new one. Once all parts are placed,
 * each page is wrapped in a FixedPage of one FixedDocument for the viewer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.UI.ConsolidatedReports.Controls;

namespace PellaRa.BridaRa.View.UI.ConsolidatedReports
{
    /// <summary>
    /// The consolidated report of an experiment (cmd ConsolidatedReports): base information, run program, targets, samples
    /// and the result graphs and tables of its kind, laid out on A4 pages of ReportPageControl and shown in a document
    /// viewer, whose print button prints them.
    /// </summary>
    public class ConsolidatedReport_W : Window
    {
        /// <summary>
        /// Sizes in device-independent units: 794 by 1123 is A4 at 96 per inch, the body leaves 80
        /// units of width for margins, graphs get a fixed 320, and table rows are counted at 24
        /// each.
        /// </summary>
        private const double PageWidth = 794, PageHeight = 1123, BodyWidth = PageWidth - 80, GraphHeight = 320, RowHeight = 24;
        private readonly ExperimentViewModel _model;
        private readonly List<ReportPageControl> _pages = new List<ReportPageControl>();
        /// <summary>
        /// Height already taken on the last page; set back to zero whenever a page is opened.
        /// </summary>
        private double _used;

        public ConsolidatedReport_W(ExperimentViewModel experimentViewModel, string fileName)
        {
            _model = experimentViewModel;
            Title = I18nHelper.GetMessage("ConsolidatedReport.Title") + " - " + experimentViewModel.Experiment.Experiment_Property.Name;
            Width = 920;
            Height = 1000;
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var info = new ReportExperimentBaseInfoControl();
            info.UpdateView(_model, fileName);
            Add(info, "ConsolidatedReport.BaseInfo");
            var program = new ReportRunProgramControl();
            program.UpdateView(_model);
            Add(program, "ConsolidatedReport.RunProgram");
            var targets = new ReportDetectorControl { ExperimentViewModel = _model };
            targets.UpdateView();
            Add(targets, "ConsolidatedReport.Targets");
            AddPaged(() => new ReportSampleControl { ExperimentViewModel = _model }, "ConsolidatedReport.Samples");

            var experiment = _model.Experiment;
            if (experiment.HasQuanResult())
            {
                var amplification = new ReportAmplificationCurveControl { ExperimentViewModel = _model };
                // Graph parts are given a fixed height, so Add does not measure them before
                // UpdateView fills them.
                Add(amplification, "ConsolidatedReport.AmplificationCurve", GraphHeight);
                amplification.UpdateView(new AmpCurveSettingViewModel());
                switch (experiment.Experiment_Property.ExperimentType)
                {
                    case ExperimentType.Absolute:
                        var standard = new ReportStandardControl { ExperimentViewModel = _model };
                        Add(standard, "ConsolidatedReport.StandardCurve", GraphHeight);
                        standard.UpdateView();
                        break;
                    case ExperimentType.Relative:
                        var relative = new ReportRelativeControl { ExperimentViewModel = _model };
                        Add(relative, "ConsolidatedReport.Relative", GraphHeight);
                        relative.UpdateView(new RqCurveSettingViewModel());
                        AddPaged(() => new ReportRqAnalysisResultTableControl { ExperimentViewModel = _model }, "ConsolidatedReport.RqResults");
                        break;
                    case ExperimentType.SNP:
                        var snp = new ReportSnpGraphControl { ExperimentViewModel = _model };
                        Add(snp, "ConsolidatedReport.Snp", GraphHeight);
                        snp.UpdateView();
                        break;
                }
            }
            if (experiment.HasMeltResult())
            {
                var melt = new ReportMeltGraphControl { ExperimentViewModel = _model };
                Add(melt, "ConsolidatedReport.MeltCurve", GraphHeight);
                melt.UpdateView(false);
            }

            var document = new FixedDocument();
            document.DocumentPaginator.PageSize = new Size(PageWidth, PageHeight);
            // Page numbers are set only after every part is placed, since the page total is not
            // known before.
            for (int i = 0; i < _pages.Count; i++)
            {
                _pages[i].SetPageInfo(_pages.Count, i + 1);
                var page = new FixedPage { Width = PageWidth, Height = PageHeight };
                page.Children.Add(_pages[i]);
                var content = new PageContent();
                ((IAddChild)content).AddChild(page);
                document.Pages.Add(content);
            }
            Content = new DocumentViewer { Document = document };
        }

        /// <summary>Puts the part on the current page, or on a new one when it does not fit (height measured unless given).</summary>
        private void Add(FrameworkElement element, string titleKey, double height = double.NaN)
        {
            element.Width = BodyWidth;
            if (double.IsNaN(height))
            {
                element.Measure(new Size(BodyWidth, double.PositiveInfinity));
                height = element.DesiredSize.Height;
            }
            else
            {
                element.Height = height;
            }
            // The title's room is counted with the part: 45 with a title, 20 without.
            height += titleKey == null ? 20 : 45;
            // Example: with 600 used and a body height of 900, a 320 graph needs 320 + 45 = 365,
            // and 965 does not fit, so a new page opens.
            if (_pages.Count == 0 || _used + height > _pages.Last().GetPageBodyHeight())
            {
                _pages.Add(new ReportPageControl(_model) { Width = PageWidth, Height = PageHeight });
                _used = 0;
            }
            _pages.Last().AddChildElement(element, titleKey == null ? null : I18nHelper.GetMessage(titleKey));
            _used += height;
        }

        /// <summary>A table part split into as many parts as it needs, each filling what is left of a page.</summary>
        private void AddPaged<T>(Func<T> create, string titleKey) where T : FrameworkElement, IReportPagingControl
        {
            var first = create();
            int total = first.GetTotalCount();
            for (int index = 0; index < total;)
            {
                var part = index == 0 ? first : create();
                // Before any page exists, the whole page height stands in for the body height.
                double body = _pages.Count == 0 ? PageHeight : _pages.Last().GetPageBodyHeight();
                // Rows that fit in what is left, after 45 for the title and the table header; with
                // a body of 1000, 400 used and a 30 header, (1000 - 400 - 45 - 30) / 24 gives 21
                // rows.
                int fits = (int)((body - _used - 45 - part.GetHeaderHeight()) / RowHeight);
                if (fits < 3)
                {
                    // Under three rows, _used is set so high that any height added to it exceeds
                    // the page body, so the next Add opens a new page; the row count then comes
                    // from the full page height less 150.
                    _used = double.MaxValue / 2;
                    fits = (int)((PageHeight - 150 - part.GetHeaderHeight()) / RowHeight);
                }
                int count = Math.Min(fits, total - index);
                part.UpdateView(index, count);
                // Only the first part carries the title; later parts continue the table without
                // one.
                Add(part, index == 0 ? titleKey : null, part.GetHeaderHeight() + count * RowHeight);
                index += count;
            }
        }
    }
}

/*
 * Turns a report of an experiment into a printable FlowDocument and prints it. Print builds the
 * sheets from the experiment and the loaded template, and uses the experiment's own print setting
 * or falls back to the stored one for the report type. The preview path wraps the document in a
 * modal window whose button calls the same printer routine. Sending to the printer resizes the
 * document to the dialog's printable area only while it paginates, then puts its A4 layout back.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// Prints a report (the rows marked for print, laid out by a template) with WPF's printing: a FlowDocument shown in a
    /// preview window with its print button, or sent straight to the printer of the report's print setting.
    /// </summary>
    public static class InspectionSheetHelper
    {
        /// <summary>
        /// Dash patterns picked by a curve's DashStyle modulo four: solid (empty), dashed, dotted
        /// and dash-dot, in multiples of the stroke thickness.
        /// </summary>
        private static readonly DoubleCollection[] Dashes = { new DoubleCollection(), new DoubleCollection { 6, 3 }, new DoubleCollection { 1, 2 }, new DoubleCollection { 6, 2, 1, 2 } };

        public static void Print(Experiment experiment, string template, bool preview, ReportType type)
        {
            var sheets = ReportSheetBuilder.Build(experiment, type, ReportConfigHelper.LoadTemplate(type, template));
            // A setting returned by SampleReportEditor for this experiment wins over the stored
            // one for the report type.
            var setting = SampleReportEditor.GetSetting(experiment, type) ?? ReportConfigHelper.LoadSetting(type, true);
            var document = CreateDocument(sheets);
            var title = experiment.Experiment_Property.Name + " - " + template;
            if (preview)
            {
                ShowPreview(document, setting, title);
            }
            else
            {
                // On this direct path an InvalidPrinterException is not caught and reaches the
                // caller.
                SendToPrinter(document, setting, title);
            }
        }

        private static void ShowPreview(FlowDocument document, ReportPrintSetting setting, string title)
        {
            var print = new Button { Content = I18nHelper.GetMessage("InspectionView.Print"), Margin = new Thickness(4), Padding = new Thickness(12, 2, 12, 2), HorizontalAlignment = HorizontalAlignment.Left };
            var panel = new DockPanel();
            DockPanel.SetDock(print, Dock.Top);
            panel.Children.Add(print);
            panel.Children.Add(new FlowDocumentPageViewer { Document = document });
            var window = new Window { Title = I18nHelper.GetMessage("Report.Preview") + " - " + title, Content = panel, Width = 900, Height = 1000, Owner = Application.Current.MainWindow };
            // The preview's button prints the same document instance the viewer shows; only an
            // unknown printer is turned into a warning here.
            print.Click += (s, e) =>
            {
                try
                {
                    SendToPrinter(document, setting, title);
                }
                catch (InvalidPrinterException)
                {
                    MsgBoxHelper.MsgBox.ShowWarning(I18nHelper.GetMessage("InvalidPrinter"));
                }
            };
            window.ShowDialog();
        }

        /// <summary>The setting's printer (an unknown one throws InvalidPrinterException) and paper, confirmed in the print dialog.</summary>
        private static void SendToPrinter(FlowDocument document, ReportPrintSetting setting, string title)
        {
            var dialog = new PrintDialog();
            // A named printer is looked up among local and connected queues by full name, ignoring
            // case; with no match the exception carries that name.
            if (!setting.IsDefaultPrinterUsed && !string.IsNullOrEmpty(setting.PrinterName))
            {
                var queue = new LocalPrintServer().GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections })
                    .FirstOrDefault(q => string.Equals(q.FullName, setting.PrinterName, StringComparison.OrdinalIgnoreCase));
                dialog.PrintQueue = queue ?? throw new InvalidPrinterException(new PrinterSettings { PrinterName = setting.PrinterName });
            }
            // A paper name that is no PageMediaSizeName member (case ignored) is skipped, and the
            // dialog's own paper size stays.
            if (!string.IsNullOrEmpty(setting.PaperName) && Enum.TryParse(setting.PaperName, true, out PageMediaSizeName paper))
            {
                dialog.PrintTicket.PageMediaSize = new PageMediaSize(paper);
            }
            // Cancelling the dialog prints nothing and leaves the document as it was.
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            // The old page size is saved so the preview keeps its 794x1123 pages after printing;
            // ColumnWidth follows PageWidth so the text stays in one full-width column.
            var size = new Size(document.PageWidth, document.PageHeight);
            document.PageWidth = document.ColumnWidth = dialog.PrintableAreaWidth;
            document.PageHeight = dialog.PrintableAreaHeight;
            dialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, title);
            document.PageWidth = document.ColumnWidth = size.Width;
            document.PageHeight = size.Height;
        }

        /// <summary>One section per sheet (each on a new page): title, header fields, table, curves.</summary>
        internal static FlowDocument CreateDocument(IEnumerable<ReportSheet> sheets)
        {
            // At 96 units per inch, 794 by 1123 is an A4 page (210 by 297 mm), and 48 units of
            // padding is half an inch on every side.
            var document = new FlowDocument { PageWidth = 794, PageHeight = 1123, ColumnWidth = 794, PagePadding = new Thickness(48), FontFamily = new FontFamily("Segoe UI"), FontSize = 11 };
            foreach (var sheet in sheets)
            {
                // Blocks is still empty when the first sheet is added, so only later sheets start
                // on a new page.
                var section = new Section { BreakPageBefore = document.Blocks.Count > 0 };
                section.Blocks.Add(new Paragraph(new Run(sheet.Title)) { FontSize = 18, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center });
                if (sheet.Fields.Count > 0)
                {
                    var fields = new Paragraph();
                    foreach (var field in sheet.Fields)
                    {
                        fields.Inlines.Add(new Run(field.Key + ": ") { FontWeight = FontWeights.Bold });
                        // All fields run on in one paragraph, each a bold key and its value,
                        // separated by four spaces.
                        fields.Inlines.Add(new Run(field.Value + "    "));
                    }
                    section.Blocks.Add(fields);
                }
                section.Blocks.Add(CreateTable(sheet));
                if (sheet.Curves.Count > 0)
                {
                    section.Blocks.Add(new BlockUIContainer(CreateChart(sheet.Curves)));
                }
                document.Blocks.Add(section);
            }
            return document;
        }

        private static Table CreateTable(ReportSheet sheet)
        {
            var table = new Table { CellSpacing = 0, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(0.5) };
            foreach (var header in sheet.Headers)
            {
                // The column count comes from the headers; each row adds as many cells as it
                // holds.
                table.Columns.Add(new TableColumn());
            }
            var group = new TableRowGroup();
            void AddRow(IEnumerable<string> cells, bool header)
            {
                // The header row is the same as a data row except for its gray background and bold
                // text.
                var row = new TableRow { Background = header ? Brushes.LightGray : null, FontWeight = header ? FontWeights.Bold : FontWeights.Normal };
                foreach (var cell in cells)
                {
                    // A null cell value prints as an empty cell.
                    row.Cells.Add(new TableCell(new Paragraph(new Run(cell ?? ""))) { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(0.5), Padding = new Thickness(3, 1, 3, 1) });
                }
                group.Rows.Add(row);
            }
            AddRow(sheet.Headers, true);
            foreach (var row in sheet.Rows)
            {
                AddRow(row, false);
            }
            table.RowGroups.Add(group);
            return table;
        }

        private static FrameworkElement CreateChart(IList<ReportCurve> curves)
        {
            const double width = 680, height = 260, margin = 30;
            // The ranges come from all curves together, pairing X and Y by index up to the shorter
            // array and dropping points whose Y is NaN or infinite, so every curve shares one
            // scale.
            var points = curves.SelectMany(c => c.X.Zip(c.Y, (x, y) => new Point(x, y))).Where(p => !double.IsNaN(p.Y) && !double.IsInfinity(p.Y)).ToList();
            double minX = points.Min(p => p.X), maxX = points.Max(p => p.X), minY = points.Min(p => p.Y), maxY = points.Max(p => p.Y);
            // Pixels per data unit, with a 1e-9 floor so a flat range does not divide by zero; for
            // example, X from 0 to 40 gives sx = (680 - 60) / 40 = 15.5.
            double sx = (width - 2 * margin) / Math.Max(maxX - minX, 1e-9), sy = (height - 2 * margin) / Math.Max(maxY - minY, 1e-9);
            var canvas = new Canvas { Width = width, Height = height, Background = Brushes.White, Margin = new Thickness(0, 12, 0, 0) };
            // One polyline draws the Y axis down the left margin and the X axis along the bottom.
            canvas.Children.Add(new Polyline { Points = { new Point(margin, margin), new Point(margin, height - margin), new Point(width - margin, height - margin) }, Stroke = Brushes.Black });
            void Label(string text, double x, double y) { var t = new TextBlock { Text = text, FontSize = 9 }; Canvas.SetLeft(t, x); Canvas.SetTop(t, y); canvas.Children.Add(t); }
            // Only the smallest and largest X and the largest Y get labels; the smallest Y has
            // none.
            Label(minX.ToString("0.#"), margin, height - margin + 2);
            Label(maxX.ToString("0.#"), width - margin - 20, height - margin + 2);
            Label(maxY.ToString("0.##"), 0, margin - 12);
            foreach (var curve in curves)
            {
                var line = new Polyline
                {
                    Stroke = new SolidColorBrush(Color.FromArgb(curve.Color.A, curve.Color.R, curve.Color.G, curve.Color.B)),
                    StrokeThickness = 1.2,
                    StrokeDashArray = Dashes[curve.DashStyle % Dashes.Length],
                    ToolTip = curve.Label,
                };
                // Same pairing and filter as the ranges, so every drawn point falls inside the
                // plot area.
                for (int i = 0; i < curve.X.Length && i < curve.Y.Length; i++)
                {
                    if (!double.IsNaN(curve.Y[i]) && !double.IsInfinity(curve.Y[i]))
                    {
                        // Canvas Y grows downward, so Y is flipped: a point at minY lands at 260 -
                        // 30 = 230 and one at maxY at 30.
                        line.Points.Add(new Point(margin + (curve.X[i] - minX) * sx, height - margin - (curve.Y[i] - minY) * sy));
                    }
                }
                canvas.Children.Add(line);
            }
            return canvas;
        }
    }
}

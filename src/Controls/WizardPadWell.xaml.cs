/*
 * Renders one plate well as a WPF user control: its name, an optional sample id panel, a sample
 * color and one row per target, plus a hover tooltip describing the well. The WellDetail
 * dependency property drives it. Its change callback always refreshes the name, but event
 * registration and filling the wdiLast rows wait for the first Loaded event that finds a non-null
 * well. After that, each new WellDetail swaps subscriptions and rebuilds the rows. Target
 * additions and removals reach wdiLast through collection-change events, and the row panel height
 * is recomputed on each change and resize.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Commons.Util;
using PellaRa.BridaRa.View.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public partial class WizardPadWellNew : UserControl
    {
        /// <summary>
        /// Holds the text built by GetToolTipStr each time the tooltip opens; it stays null until
        /// the first opening that isn't suppressed.
        /// </summary>
        private string _ToolTipStr = null;

        /// <summary>
        /// Registered under the name "WellDetail"; the callback runs on every change, including
        /// changes to or from null.
        /// </summary>
        public static readonly DependencyProperty WellDependency =
           DependencyProperty.Register("WellDetail", typeof(AnalysisResultWellViewModel), typeof(WizardPadWellNew),
           new PropertyMetadata(null, ContentChangedCallback));

        /// <summary>
        /// Row models shown by ic. It is one instance for the control's life and is cleared rather
        /// than replaced, so ItemsSource and view always refer to the live list.
        /// </summary>
        private ObservableCollection<WellDrawInfo> wdiLast = new ObservableCollection<WellDrawInfo>();

        public AnalysisResultWellViewModel WellDetail
        {
            get
            {
                return (AnalysisResultWellViewModel)this.GetValue(WellDependency);
            }
            set
            {
                this.SetValue(WellDependency, value);
            }
        }

        public static readonly DependencyProperty IsForAnalysisDependency =
            DependencyProperty.Register("IsForAnalysis", typeof(bool), typeof(WizardPadWellNew), new UIPropertyMetadata(false));

        /// <summary>
        /// The name text is updated on every change. Rebinding waits until Border_Loaded has done
        /// the first registration, because until then Border_Loaded itself registers whatever
        /// WellDetail holds when it fires.
        /// </summary>
        private static void ContentChangedCallback(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            WizardPadWellNew element = (WizardPadWellNew)property;

            element.setDataContext();
            if (!element._isFristLoad)
            {
                element.rebindWell(args.OldValue as AnalysisResultWellViewModel);
            }
        }

        /// <summary>
        /// Order matters: detach from the old well so its later changes no longer reach this
        /// control, clear the rows, then attach to the current WellDetail and rebuild rows from its
        /// Targets. If the new value is null, the control is left with no rows and no well
        /// subscriptions.
        /// </summary>
        private void rebindWell(AnalysisResultWellViewModel oldWell)
        {
            if (oldWell != null)
            {
                oldWell.WellViewModel.PropertyChanged -= WellDetail_PropertyChanged;
                oldWell.WellViewModel.Targets.CollectionChanged -= Targets_CollectionChanged;
                // Removes the per-target handler that Targets_CollectionChanged adds for targets
                // added while this well was shown.
                foreach (TargetSelectViewModel target in oldWell.WellViewModel.Targets)
                {
                    target.PropertyChanged -= WellDetail_PropertyChanged;
                }
            }
            wdiLast.Clear();
            if (WellDetail != null)
            {
                regEvetns();
                drawWhenFirstLoad();
            }
        }

        private void setDataContext()
        {
            // Runs even when WellDetail is null and shows an empty name in that case.
            this.txbWellName.Text = this.WellDetail == null ? string.Empty : this.WellDetail.WellViewModel.WellName;
        }

        public bool IsForAnalysis
        {
            get
            {
                return (bool)this.GetValue(IsForAnalysisDependency);
            }
            set
            {
                this.SetValue(IsForAnalysisDependency, value);
            }
        }

        /// <summary>
        /// Plain field without change notification; it is copied from the well's IsReadonly each
        /// time SetDataContext runs.
        /// </summary>
        private bool _IsReadOnly = true;
        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            set { _IsReadOnly = value; }
        }

        /// <summary>
        /// Registered without metadata, so it holds default(Color) until SetDataContext or a sample
        /// change assigns it.
        /// </summary>
        public static readonly DependencyProperty SampleColorProperty =
            DependencyProperty.Register("SampleColor", typeof(Color), typeof(WizardPadWellNew));

        public Color SampleColor
        {
            get
            {
                return (Color)this.GetValue(SampleColorProperty);
            }
            set
            {
                this.SetValue(SampleColorProperty, value);
            }
        }

        /// <summary>
        /// Mirrors Targets into wdiLast. Add wraps each new target and hooks it to the sample
        /// handler, and Reset empties the rows. Other actions, such as Replace or Move, change no
        /// rows here, but the height cap is still recomputed.
        /// </summary>
        private void Targets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (TargetSelectViewModel target in e.NewItems)
                {
                    target.PropertyChanged += WellDetail_PropertyChanged;
                    WellDrawInfo wdi = new WellDrawInfo(target);
                    this.wdiLast.Add(wdi);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (TargetSelectViewModel target in e.OldItems)
                {
                    // The row is found by target name and dye name rather than by reference, so
                    // when two rows share both values the first one is removed.
                    WellDrawInfo wdito = wdiLast.FirstOrDefault(w => w.DetectorName == target.TargetName && w.Assay.DyeName == target.DetectorViewModel.DyeName);
                    if (wdito != null)
                    {
                        this.wdiLast.Remove(wdito);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                wdiLast.Clear();
            }
            Resetmargin(wdiLast);
        }

        /// <summary>
        /// Lets the panel size itself unless the rows, at 15 units each, would exceed the usable
        /// height, the larger of height minus 30 and three fifths of height. Example: ActualHeight
        /// 100 gives max(70, 60) = 70, so five rows (75) cap the panel at 71, while four rows (60)
        /// leave it automatic. Below a height of 75 the three-fifths term wins; for example, 50
        /// gives 30.
        /// </summary>
        private void Resetmargin(ObservableCollection<WellDrawInfo> wdiLast)
        {
            int TargetHeight = 15;
            int v = wdiLast.Count;
            // NaN means automatic height; resetting it first lets a shrinking row count release an
            // earlier cap.
            stackPanel.Height = double.NaN;

            double wh = Math.Max(this.ActualHeight - 30, this.ActualHeight * 3 / 5);
            if (wh < v * TargetHeight)
            {
                stackPanel.Height = wh + 1;
            }
        }

        /// <summary>
        /// Handles changes from both the well view model and individual targets, but ignores the
        /// sender and always reads from WellDetail. The sample id panel is re-evaluated on every
        /// property change, while SampleColor is re-read only for Sample and SampleColor.
        /// </summary>
        void WellDetail_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Sample" || e.PropertyName == "SampleColor")
            {
                this.SampleColor = WellDetail.WellViewModel.SampleColor;
            }
            if (WellDetail.WellViewModel.SampleId != string.Empty && WellDetail.WellViewModel.SampleId != null)
            {
                this.txbSampleId.Text = WellDetail.WellViewModel.SampleId;
                this.stackPanelSample.Visibility = Visibility.Visible;
            }
            else
            {
                this.stackPanelSample.Visibility = Visibility.Collapsed;
            }
        }
        string ToolTipStr
        {
            get { return _ToolTipStr; }
            set { _ToolTipStr = value; }
        }

        /// <summary>
        /// Needs a non-null WellDetail; both callers check this first. SetDataContext runs before
        /// the subscriptions so that ItemsSource and SampleColor are in place before any event
        /// arrives.
        /// </summary>
        private void regEvetns()
        {
            SetDataContext();

            this.WellDetail.WellViewModel.PropertyChanged += WellDetail_PropertyChanged;
            this.WellDetail.WellViewModel.Targets.CollectionChanged += Targets_CollectionChanged;
        }
        /// <summary>
        /// Marking the event handled suppresses the tooltip for a well with neither targets nor a
        /// sample. Otherwise the text is rebuilt on each opening, so it reflects the values current
        /// at that moment.
        /// </summary>
        private void MainBorder_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            int targetCount = WellDetail.WellViewModel.Targets.Count();
            if (targetCount == 0 && WellDetail.WellViewModel.Sample == null)
            {
                e.Handled = true;
            }
            else if (targetCount > 0 || WellDetail.WellViewModel.Sample != null)
            {
                this.ToolTipStr = GetToolTipStr();
            }
        }

        public WizardPadWellNew()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unlike setDataContext, which only sets the name, this method dereferences WellDetail and
        /// is reached only through regEvetns.
        /// </summary>
        private void SetDataContext()
        {
            IsReadOnly = WellDetail.WellViewModel.IsReadonly;

            this.SampleColor = this.WellDetail.WellViewModel.SampleColor;

            ic.ItemsSource = wdiLast;
            view = CollectionViewSource.GetDefaultView(wdiLast);

        }

        /// <summary>
        /// Reads through WellDetail's experiment, so it needs a non-null WellDetail.
        /// </summary>
        public bool IsSNP
        {
            get
            {
                return WellDetail.ExperimentViewModel.Experiment.Experiment_Property.ExperimentType == ExperimentType.MultipleAllelicDiscrimination;
            }
        }

        /// <summary>
        /// Returns null for wells that aren't SNP. Concatenating onto the initial null just yields
        /// the appended text, so a well with no sample id and not exactly two targets also returns
        /// null.
        /// </summary>
        private string getSnpTooltipString()
        {
            if (!IsSNP) return null;

            string text = null;

            if (!string.IsNullOrEmpty(WellDetail.WellViewModel.SampleId))
            {
                text += I18nHelper.GetMessage("SetupView.SetupPlate.Sample") + ": " + WellDetail.WellViewModel.SampleId + Environment.NewLine + Environment.NewLine;
            }

            var tags = WellDetail.WellViewModel.Targets.ToList();
            // Exactly two targets, taken in Targets order, are expected. The first gives the
            // target name, task and allele 1; the second gives only allele 2. Any other count adds
            // no target lines.
            if (tags.Count == 2)
            {
                text += I18nHelper.GetMessage("SetupView.SetupPlate.Target") + ": " + tags[0].TargetName + Environment.NewLine;
                text += I18nHelper.GetMessage("SetupView.SetupPlate.Task") + ": " + EnumHelper.GetLocalizationString(tags[0].TaskType) + Environment.NewLine;
                text += I18nHelper.GetMessage("SetupView.SetupPlate.Allele1") + ": " + tags[0].AssayName + " , " + tags[0].DyeName + Environment.NewLine;
                text += I18nHelper.GetMessage("SetupView.SetupPlate.Allele2") + ": " + tags[1].AssayName + " , " + tags[1].DyeName;

            }

            return text;
        }

        private string GetToolTipStr()
        {
            if (this.IsSNP)
            {
                return this.getSnpTooltipString();
            }
            else
            {
                return this.getCommonToolTipStr();
            }
        }

        /// <summary>
        /// Targets are listed by ascending channel, separated by a blank line. Each entry gives
        /// name and task, a scientific quantity for Standard targets, then details from the
        /// matching WellInfoViewModel: melt peaks, analysis Ct and concentration, or otherwise the
        /// standard concentration.
        /// </summary>
        private string getCommonToolTipStr()
        {
            string text = "";
            bool first = true;
            if (!string.IsNullOrEmpty(WellDetail.WellViewModel.SampleId))
            {
                text += I18nHelper.GetMessage("SetupView.SetupPlate.Sample") + ": " + WellDetail.WellViewModel.SampleId + Environment.NewLine + Environment.NewLine;
            }

            List<TargetSelectViewModel> tags = WellDetail.WellViewModel.Targets.OrderBy(t => t.Channel).ToList();

            foreach (TargetSelectViewModel item in tags)
            {
                if (first) first = false;
                else text += Environment.NewLine;

                text += I18nHelper.GetMessage("SetupView.SetupPlate.Target") + ": " + item.DisplayName + Environment.NewLine;
                text += I18nHelper.GetMessage("SetupView.SetupPlate.Task") + ": " + EnumHelper.GetLocalizationString(item.TaskType) + Environment.NewLine;

                if (item.TaskType == AssayTaskType.Standard)
                {
                    // The format "0.00e+00" gives three significant digits in exponent form; for
                    // example, 12345 becomes 1.23e+04.
                    text += I18nHelper.GetMessage("SetupView.SetupPlate.Quantity") + ": " + item.Quantity.ToString("0.00e+00") + Environment.NewLine;
                }

                // Without result data, an entry has only its name, task and quantity lines.
                if (WellDetail.WellInfoViewModelList == null) continue;

                // Matched by Assay equality through AreEqual; the first entry with a non-null
                // target wins.
                WellInfoViewModel info = WellDetail.WellInfoViewModelList.FirstOrDefault(w => (w.Target != null) && w.Target.DetectorViewModel.Assay.AreEqual(item.DetectorViewModel.Assay) );
                if (info == null) continue;

                // These flags come from WellDetail itself, and melt takes precedence when both are
                // set.
                if (WellDetail.IsForMelt)
                {

                    // Needs TemperatureList to hold at least ValidPeakCount entries; peak labels
                    // are numbered from 1.
                    for (int i = 0; i < info.ValidPeakCount; i++)
                    {
                        text += I18nHelper.GetMessage("SetupView.SetupPlate.TmA", i + 1) + ": " + info.TemperatureList[i] + Environment.NewLine;
                    }

                }
                else if (WellDetail.IsForAnalysis)
                {
                    if (!string.IsNullOrEmpty(info.CtValue))
                    {
                        text += I18nHelper.GetMessage("SetupView.SetupPlate.Ct") + ": " + info.CtValue + Environment.NewLine;
                    }

                    if (!string.IsNullOrEmpty(info.QuantityAnalysis))
                    {  
                        // The three leading spaces indent the concentration beneath the Ct line.
                        text += "   " + I18nHelper.GetMessage("SetupView.SetupPlate.CalculatedConcentration") + ": " + info.QuantityAnalysis + Environment.NewLine;
                    }

                }
                else
                {
                    if (item.TaskType == AssayTaskType.Standard)
                    {
                        // A Standard target outside melt and analysis therefore shows its quantity
                        // twice: once in scientific form above, and once through
                        // ConcentrationHelper.Format.
                        text += I18nHelper.GetMessage("SetupView.SetupPlate.StandardConcentration") + ": " + PellaRa.BridaRa.Models.ConcentrationHelper.Format(item.Quantity) + Environment.NewLine;
                    }
                }
            }

            return text;
        }

        /// <summary>
        /// The height cap depends on ActualHeight, so it is recomputed on each resize once a well
        /// is assigned.
        /// </summary>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (WellDetail == null)
            {
                return;
            }

            if (WellDetail.WellViewModel.Targets.Count() != 0)
                this.RenderSize = e.NewSize;

            DrawTargets();

        }

        private void DrawTargets()
        {
            Resetmargin(wdiLast);
        }

        /// <summary>
        /// Default collection view over wdiLast, fetched in SetDataContext.
        /// </summary>
        private ICollectionView view;

        /// <summary>
        /// Needs a non-null WellDetail; callers check this first.
        /// </summary>
        private void drawWhenFirstLoad()
        {
            foreach (TargetSelectViewModel target in WellDetail.WellViewModel.Targets)
            {
                WellDrawInfo wdi = new WellDrawInfo(target);
                this.wdiLast.Add(wdi);
            }
            // Runs from the first Loaded with a non-null WellDetail, and again after wdiLast is
            // cleared when the well changes; otherwise target changes reach wdiLast only through
            // Targets_CollectionChanged, so this must not be called without clearing wdiLast or
            // every target would appear twice.
            Resetmargin(wdiLast);
        }

        /// <summary>
        /// Row model for one target. It reads every value live from the wrapped target and
        /// re-raises the target's change notifications under its own property names.
        /// </summary>
        private class WellDrawInfo : ViewModelBase
        {
            private TargetSelectViewModel target = null;

            private bool _quantityVisibility;

            public WellDrawInfo(TargetSelectViewModel t)
            {
                target = t;

                target.PropertyChanged += target_PropertyChanged;
            }

            /// <summary>
            /// A TaskType change is announced as Image because the icon is derived from the task
            /// type; TaskType itself is not re-raised.
            /// </summary>
            void target_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "TargetColor")
                {
                    OnPropertyChanged("TargetColor");
                }
                else if (e.PropertyName == "DisplayName")
                {
                    OnPropertyChanged("DisplayName");
                }
                else if (e.PropertyName == "TaskType")
                {
                    OnPropertyChanged("Image");
                }
                else if (e.PropertyName == "Quantity")
                {
                    OnPropertyChanged("Quantity");
                }
            }

            /// <summary>
            /// Doubling underscores is how WPF escapes an underscore that would otherwise mark an
            /// access key in a Label or AccessText.
            /// </summary>
            private string replaceUnderLine(string path)
            {
                return path.Replace("_", "__");
            }

            public Assay Assay
            {
                get
                {
                    return target.DetectorViewModel.Assay;
                }
            }

            public Color TargetColor
            {
                get
                {
                    return target.TargetColor;
                }
            }

            public string DisplayName
            {
                // Keeps only the text after the last hyphen, so "FAM-Gene_A" becomes "Gene__A"; a
                // name without a hyphen is kept whole.
                get { return this.replaceUnderLine(target.DisplayName.Split('-').Last()); }
            }
            /// <summary>
            /// Reading this has a side effect: it sets QuantityVisibility, false for exactly zero
            /// and true otherwise, and raises that change notification on every read.
            /// </summary>
            public string Quantity
            {
                get
                {
                    double quantity = target.Quantity;

                    if (quantity == 0)
                        QuantityVisibility = false;
                    else
                        QuantityVisibility = true;

                    return this.replaceUnderLine(PellaRa.BridaRa.Models.ConcentrationHelper.Format(quantity).ToString());
                }
            }

            public bool QuantityVisibility
            {
                get
                {
                    return _quantityVisibility;
                }
                set
                {
                    _quantityVisibility = value;
                    this.OnPropertyChanged("QuantityVisibility");
                }
            }
            public int Channel
            {
                get
                {
                    return target.Channel;
                }
            }

            public string DetectorName
            {
                get
                {
                    return target.TargetName;
                }
            }

            public AssayTaskType TaskType
            {
                get
                {
                    return target.TaskType;
                }
            }

            public ImageSource Image
            {
                get
                {
                    return TaskHelper.GetImage(target.TaskType);
                }
            }

            /// <summary>
            /// Two rows are equal when color, task type, dye name and target name all match.
            /// ObservableCollection.Remove uses this, so removing a row removes the first equal
            /// one.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || !(obj is WellDrawInfo))
                {
                    return false;
                }

                WellDrawInfo w = (obj as WellDrawInfo);
                return w.TargetColor == TargetColor && w.TaskType == TaskType && w.Assay.DyeName == this.Assay.DyeName && DetectorName == w.DetectorName;
            }
            public override int GetHashCode()
            {
                // Sums the hashes of the same four values Equals compares, so equal rows share a
                // hash; the int sum wraps on overflow by default.
                return TargetColor.GetHashCode() + TaskType.GetHashCode() + DetectorName.GetHashCode() + Assay.DyeName.GetHashCode();
            }
        }

        /// <summary>
        /// Stays true until a Loaded event finds a non-null WellDetail, and decides whether
        /// WellDetail changes rebind.
        /// </summary>
        private bool _isFristLoad = true;
        /// <summary>
        /// Later Loaded events, such as after the control is re-added to the visual tree, return at
        /// once because rebindWell already follows well changes. If WellDetail is null on the first
        /// Loaded, the flag stays true and the next Loaded tries again.
        /// </summary>
        private void Border_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isFristLoad)
            {
                return;
            }
            if (WellDetail == null)
            {
                return;
            }
            regEvetns();
            drawWhenFirstLoad();
            _isFristLoad = !_isFristLoad;
        }
    }
}

/*
 * Combines a child target-selection control with a two-entry combo that chooses whether graph
 * curves are coloured by target or by well, and re-raises their changes as this control's own
 * events. The constructor fills the combo with enum/label pairs before it attaches any handler,
 * and the casts in the handlers rely on that pair type. A new combo selection raises
 * OnGraphColorDisplayChanged with the chosen key. A target-item change in the child raises the
 * same event with the combo's current key, and target-selection changes pass straight through as
 * OnTargetSelectChanged. Experiment and IsForRun are forwarded to the child, and IsForRun must be
 * set before the control loads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.Models.Enums;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.Commons.Log;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// TargetAndCurveColorSelectControl.xaml 的交互逻辑
    /// </summary>
    public partial class TargetAndCurveColorSelectControl : System.Windows.Controls.UserControl
    {
        #region 静态字段
        private static ILogger logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region 事件定义
        public delegate void TargetSelectChanged(TargetSelectItem item);
        public delegate void GraphColorDisplayChanged(GraphColorDisplayType type);
        public event TargetSelectChanged OnTargetSelectChanged;
        public event GraphColorDisplayChanged OnGraphColorDisplayChanged;

        #endregion

        #region 属性
        private PellaRa.BridaRa.Models.Experiment experiment { get; set; }

        /// <summary>
        /// Setting the experiment also pushes the same instance to the child target control, so
        /// both work on one experiment.
        /// </summary>
        public PellaRa.BridaRa.Models.Experiment Experiment
        {
            get { return experiment; }
            set
            {
                experiment = value;
                this.ctrlTarget.Experiment = value;
            }
        }

        private DetectorViewModels _Detectors;
        public DetectorViewModels Detectors
        {
            get
            {
                return _Detectors;
            }
            set
            {
                _Detectors = value;
            }
        }

        /// <summary>
        /// Read-only pass-through to the child control's current selection.
        /// </summary>
        public TargetSelectItem SelectedItem
        {
            get { return this.ctrlTarget.SelectedItem; }
        }

        public bool IsForRun 
        {
            get { return this.ctrlTarget.IsForRun; }
            set
            {
                // Throws once the control is loaded, so callers must assign this between
                // construction and the Loaded event.
                if (this.IsLoaded) throw new Exception("Set IsForRun before load.");
                this.ctrlTarget.IsForRun = value; 
            }
        }

        public GraphColorDisplayType SelectedType
        {
            // Returns the enum Key of the selected pair, because initDataSource sets
            // SelectedValuePath to "Key".
            get { return (GraphColorDisplayType)this.cmbCurveColorSelect.SelectedValue; }
            set { this.cmbCurveColorSelect.SelectedValue = value; }
        }
        #endregion

        private void initDataSource()
        {
            // Entry order fixes the combo indices: index 0 is ByTarget and index 1 is ByWell, so
            // the index 0 chosen in InitComboSelectValue means ByTarget.
            List<KeyValuePair<GraphColorDisplayType, string>> source = new List<KeyValuePair<GraphColorDisplayType, string>>();
            KeyValuePair<GraphColorDisplayType, string> V1 =
                new KeyValuePair<GraphColorDisplayType, string>(GraphColorDisplayType.ByTarget, I18nHelper.GetMessage("Analysis.Plot.Target"));
            KeyValuePair<GraphColorDisplayType, string> V2 =
                new KeyValuePair<GraphColorDisplayType, string>(GraphColorDisplayType.ByWell, I18nHelper.GetMessage("Analysis.Plot.Well"));
            source.Add(V1);
            source.Add(V2);
            // SelectedValuePath "Key" makes SelectedValue the enum, and DisplayMemberPath "Value"
            // makes the combo show the localized label.
            this.cmbCurveColorSelect.SelectedValuePath = "Key";
            this.cmbCurveColorSelect.DisplayMemberPath = "Value";
            this.cmbCurveColorSelect.ItemsSource = source;
        }

        public TargetAndCurveColorSelectControl()
        {
            InitializeComponent();
            // Items are loaded before the handlers below are attached.
            this.initDataSource();
            this.cmbCurveColorSelect.SelectionChanged += new SelectionChangedEventHandler(cmbCurveColorSelect_SelectionChanged);
            this.ctrlTarget.OnTargetItemChanged += ctrlTarget_OnTargetItemChanged;
            this.ctrlTarget.OnTargetSelectChanged += new GraphTargetSelectControl.TargetSelectChanged(ctrlTarget_OnTargetSelectChanged);
        }

        /// <summary>
        /// Relays the child's target selection unchanged to this control's subscribers.
        /// </summary>
        void ctrlTarget_OnTargetSelectChanged(TargetSelectItem item)
        {
            if (OnTargetSelectChanged != null)
            {
                this.OnTargetSelectChanged(item);
            }
        }

        /// <summary>
        /// A target-item change in the child re-announces the current colour mode, so listeners
        /// redraw using the existing ByTarget or ByWell choice; SelectedItem is cast to the same
        /// pair type the combo was filled with.
        /// </summary>
        private void ctrlTarget_OnTargetItemChanged(DetectorViewModel arg1, string arg2)
        {
            if (this.OnGraphColorDisplayChanged != null)
            {
                KeyValuePair<GraphColorDisplayType, string> treeValue = (KeyValuePair<GraphColorDisplayType, string>)this.cmbCurveColorSelect.SelectedItem;
                this.OnGraphColorDisplayChanged(treeValue.Key);
            }
        }

        /// <summary>
        /// Takes the newly selected pair from AddedItems[0] rather than from the combo and passes
        /// on its enum key.
        /// </summary>
        private void cmbCurveColorSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.OnGraphColorDisplayChanged != null)
            {
                KeyValuePair<GraphColorDisplayType, string> comboValue = (KeyValuePair<GraphColorDisplayType, string>)e.AddedItems[0];
                this.OnGraphColorDisplayChanged(comboValue.Key);
            }
        }

        /// <summary>
        /// Moves the combo to its first entry (ByTarget) when it has items, which raises
        /// SelectionChanged if the index actually changes, then asks the child to reset its own
        /// target combo.
        /// </summary>
        public void InitComboSelectValue()
        {
            if (this.cmbCurveColorSelect.Items.Count > 0)
            {
                this.cmbCurveColorSelect.SelectedIndex = 0;
            }

            this.ctrlTarget.InitComboTarget();
        }

    }
}

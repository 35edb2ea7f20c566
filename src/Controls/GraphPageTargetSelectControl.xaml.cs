/*
 * Hosts a target combo box for a graph page and forwards its selection changes as two events. The
 * combo is filled from Experiment either by the Loaded handler or, a second later, by a repeating
 * one-second timer started in the Initialized handler. The timer's callback marshals onto the UI
 * thread, and InitCombox stops the timer and fills the combo once, guarded by initFinish. IsForRun
 * picks which binding extension is used and is fixed once the control has loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PellaRa.BridaRa.View.UI.Common;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Services;
using PellaRa.BridaRa.View.Commons.Extension;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.Commons.Log;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public partial class GraphPageTargetSelectControl : UserControl
    {
        private static ILogger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Chooses the run-mode binding; both fill paths read it, so it must be set before either
        /// of them runs.
        /// </summary>
        bool _isForRun = false;

        /// <summary>
        /// Elapsed fires on a thread-pool thread, not the UI thread, so its handler has to go
        /// through the Dispatcher to touch the combo.
        /// </summary>
        System.Timers.Timer InitComboxTimer = new System.Timers.Timer();

        /// <summary>
        /// Set only by InitCombox; the Loaded handler leaves it false, so the timer still refills
        /// the combo once after Loaded.
        /// </summary>
        bool initFinish = false;

        /// <summary>
        /// Source for the combo items; it must be assigned before Loaded or the first timer tick.
        /// </summary>
        public Experiment Experiment { get; set; }

        public event Delegates.TwoArgDelegate<DetectorViewModel,string> OnTargetItemChanged;
        public event GraphTargetSelectControl.TargetSelectChanged OnTargetSelectChanged;

        public bool IsForRun
        {
            get
            {
                return _isForRun;
            }
            set
            {
                if (this.IsLoaded)
                    throw new Exception("Set IsForRun before load.");
                _isForRun = value;
            }
        }

        public TargetSelectItem SelectedItem
        {
            get { return cmbTarget.SelectedItem as TargetSelectItem; }
        }

        public GraphPageTargetSelectControl()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(GraphPageTargetSelectControl_Loaded);

            cmbTarget.SelectionChanged += new SelectionChangedEventHandler(cmbTarget_SelectionChanged);
        }

        void InitComboxTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Invoke blocks the timer thread until InitCombox has finished on the UI thread.
            this.Dispatcher.Invoke(new Action(() => InitCombox()));
        }

        void GraphPageTargetSelectControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isForRun)
            {
                cmbTarget.BindTargetSelectComboBoxForRun(Experiment);
            }
            else
            {
                cmbTarget.BindTargetSelectComboBox(Experiment, true);
            }
            // Falls back to the first item when binding left nothing selected, e.g. three items at
            // index -1 end at index 0; an empty combo stays at -1.
            if (cmbTarget.SelectedIndex == -1 && cmbTarget.Items.Count > 0)
            {
                cmbTarget.SelectedIndex = 0;
            }
        }

        public void InitCombox()
        {
            try
            {
                if (initFinish)
                    return;
                // Stopped before binding, so no later tick repeats the fill once this one has
                // started.
                InitComboxTimer.Stop();
                if (_isForRun)
                {
                    cmbTarget.BindTargetSelectComboBoxForRun(Experiment);
                }
                else
                {
                    cmbTarget.BindTargetSelectComboBox(Experiment, true);
                }
                if (cmbTarget.SelectedIndex == -1 && cmbTarget.Items.Count > 0)
                {
                    cmbTarget.SelectedIndex = 0;
                }
                initFinish = true;
            }
            catch (Exception)
            {
            }
        }

        public void InitComboTarget()
        {
            if (cmbTarget.Items.Count > 0)
            {
                cmbTarget.SelectedIndex = 0;
            }
        }

        void cmbTarget_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OnTargetSelectChanged != null)
            {
                TargetSelectItem tagetItem = cmbTarget.SelectedItem as TargetSelectItem;
                // Fires for every selection change, including a null or non-TargetSelectItem
                // selection, which arrives here as null.
                OnTargetSelectChanged(tagetItem);
            }


            if (OnTargetItemChanged != null)
            {
                TargetSelectItem tagetItem = cmbTarget.SelectedItem as TargetSelectItem;
                if (tagetItem != null)
                {
                    // Raised only when the selection is a TargetSelectItem, and always with null
                    // arguments.
                    OnTargetItemChanged(null, null);
                }
            }
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // 1000 ms interval; AutoReset keeps its default, so ticks repeat until InitCombox
            // stops the timer.
            InitComboxTimer.Interval = 1000;
            InitComboxTimer.Elapsed += new System.Timers.ElapsedEventHandler(InitComboxTimer_Elapsed);
            InitComboxTimer.Start();
        }
    }
}

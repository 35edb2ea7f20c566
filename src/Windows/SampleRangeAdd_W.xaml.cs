/*
 * Dialog that collects a starting sample ID and a count, then turns them into an array of sample
 * IDs for the caller. The caller creates it with the largest allowed count, may preset
 * StartSampleId, shows it as a dialog and reads SampleIds once DialogResult is true. Increase and
 * decrease commands are bound on the count box and step its value by one.
 */
using PellaRa.BridaRa.View.UI.Controls;
using Microsoft.Windows.Controls;
using MsgBoxHelper;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// 添加样本Id区域
    /// </summary>
    public partial class SampleRangeAdd_W : Window
    {
        private string  _startSampleId;

        public static RoutedCommand IncreaseCommand { get; private set; }
        public static RoutedCommand DecreaseCommand { get; private set; }

        /// <summary>
        /// 样品ID集合
        /// </summary>
        public string[] SampleIds { get; private set; }

        /// <summary>
        /// 样本Id起始值
        /// </summary>
        public string StartSampleId
        {
            get => _startSampleId;
            // Setting the property also copies the value into the start-ID box, but a null or
            // empty value leaves the box's current text as it is.
            set
            {
                _startSampleId = value;

                SetStartId();
            }
        }

        public SampleRangeAdd_W(int maxCount)
        {
            InitializeComponent();

            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            IncreaseCommand = new RoutedCommand("IncreaseCommand", typeof(IntegerUpDown));
            DecreaseCommand = new RoutedCommand("DecreaseCommand", typeof(IntegerUpDown));

            // The bindings sit on the count box itself, so these handlers run only when the
            // commands are raised from that box or an element inside it.
            txbSampleCount.CommandBindings.Add(new CommandBinding(IncreaseCommand, OnIncreaseCommand));
            txbSampleCount.CommandBindings.Add(new CommandBinding(DecreaseCommand, OnDecreaseCommand));

            // Caps the count the user can pick at the value passed to the constructor.
            txbSampleCount.Maximum = maxCount;
        }

        private void OnIncreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender is IntegerUpDown iptComponent)
            {
                // Value is nullable, so an empty box stays empty: null plus one is still null.
                iptComponent.Value = iptComponent.Value + 1;
            }
        }

        private void OnDecreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender is IntegerUpDown iptComponent)
            {
                iptComponent.Value = iptComponent.Value - 1;
            }
        }

        /// <summary>
        /// 设置起始样本Id
        /// </summary>
        private void SetStartId()
        {
            if (!string.IsNullOrEmpty(StartSampleId))
            {
                txbSampleIdSt.Text = StartSampleId;
            }
        }

        private void btnAddRange_Click(object sender, RoutedEventArgs e)
        {
            var startId = txbSampleIdSt.Text;
            var count = txbSampleCount.Value;

            // Both checks must pass, a non-empty start ID and a count of at least one; a count of
            // 0 or no count at all falls to the message branch.
            if (!string.IsNullOrEmpty(startId) &&
                count.HasValue && count.Value > 0)
            {
                SampleIds = Services.SampleHelper.GenerateSampleId(startId, count.Value);

                // Setting DialogResult closes the window and returns true from ShowDialog, after
                // SampleIds has already been filled.
                DialogResult = true;
            }
            else
            {
                MsgBox.ShowInformation(I18nHelper.GetMessage("SampleRangeAddWindow.NoSampleID"));

                txbSampleIdSt.Focus();
            }
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is only valid while the left button is down, so this check keeps ordinary
            // mouse moves from calling it.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

/*
 * Dialog for the instrument buzzer alarm. The caller may replace AlarmSetting before showing it;
 * Window_Loaded copies that setting into the check box and the seconds box, and OK writes the
 * boxes back before closing with DialogResult true. The constructor also registers class-wide Up
 * and Down key bindings that step any IntegerUpDown by one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PellaRa.BridaRa.Services;
using Microsoft.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// InstrumentAlarmSetting_W.xaml 的交互逻辑
    /// </summary>
    public partial class InstrumentAlarmSetting_W : Window
    {
        public BuzzerAlarmSetting AlarmSetting { get; set; }

        public InstrumentAlarmSetting_W()
        {
            InitializeComponent();
            // These are the defaults used when the caller assigns no setting; Window_Loaded reads
            // the property at load time, so any replacement must be set before the window is
            // shown.
            AlarmSetting = new BuzzerAlarmSetting { IsAlarmEnabled = true, AlarmSeconds = 10 };

            m_IntIncreaseCommand =
                new RoutedCommand("IntIncreaseCommand", typeof(IntegerUpDown));
            // Class bindings apply to every IntegerUpDown instance, not only the one in this
            // window.
            CommandManager.RegisterClassCommandBinding(typeof(IntegerUpDown), new CommandBinding(m_IntIncreaseCommand, OnIncreaseCommandInt));
            CommandManager.RegisterClassInputBinding(typeof(IntegerUpDown), new InputBinding(m_IntIncreaseCommand, new KeyGesture(Key.Up)));

            m_IntDecreaseCommand =
                new RoutedCommand("IntDecreaseCommand", typeof(IntegerUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(IntegerUpDown), new CommandBinding(m_IntDecreaseCommand, OnDecreaseCommandInt));
            CommandManager.RegisterClassInputBinding(typeof(IntegerUpDown), new InputBinding(m_IntDecreaseCommand, new KeyGesture(Key.Down)));
        }

        private void chkAlarm_Checked(object sender, RoutedEventArgs e)
        {
            iudAlarmSeconds.IsEnabled = true;
        }

        private void chkAlarm_Unchecked(object sender, RoutedEventArgs e)
        {
            iudAlarmSeconds.IsEnabled = false;
        }

        private void OKButtonClick(object sender, RoutedEventArgs e)
        {
            AlarmSetting.IsAlarmEnabled = chkAlarm.IsChecked ?? false;
            // Example: enabled with 25 entered gives 25; enabled with an empty box gives 10;
            // disabled always stores 10, whatever the box shows.
            AlarmSetting.AlarmSeconds = AlarmSetting.IsAlarmEnabled ? iudAlarmSeconds.Value ?? 10 : 10;
            DialogResult = true;
        }

        #region 窗体事件

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            chkAlarm.IsChecked = AlarmSetting.IsAlarmEnabled;
            iudAlarmSeconds.Value = AlarmSetting.AlarmSeconds;
            // The seconds box is enabled only while the alarm is on, matching the Checked and
            // Unchecked handlers.
            iudAlarmSeconds.IsEnabled = AlarmSetting.IsAlarmEnabled;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // Lets the custom title bar drag the window while the left button is held.
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }

        #endregion

        #region 微动控件相关事件和方法

        private static RoutedCommand m_IntIncreaseCommand;
        public static RoutedCommand IntIncreaseCommand
        {
            get { return m_IntIncreaseCommand; }
        }

        private static RoutedCommand m_IntDecreaseCommand;
        public static RoutedCommand IntDecreaseCommand
        {
            get { return m_IntDecreaseCommand; }
        }

        private static void OnIncreaseCommandInt(object sender, ExecutedRoutedEventArgs e)
        {
            IntegerUpDown iud = sender as IntegerUpDown;
            if (iud != null)
                iud.Value = iud.Value + 1;
        }

        private static void OnDecreaseCommandInt(object sender, ExecutedRoutedEventArgs e)
        {
            IntegerUpDown iud = sender as IntegerUpDown;
            if (iud != null)
                iud.Value = iud.Value - 1;
        }

        #endregion
    }
}

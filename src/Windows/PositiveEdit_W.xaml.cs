using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using MsgBoxHelper;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// PositiveEdit_W.xaml 的交互逻辑
    /// </summary>
    public partial class PositiveEdit_W : Window
    {
        public string QualityTemp { get; set; }

        public string PositiveTemp { get; set; }

        /// <summary>
        /// Opens centred on the application's main window, which becomes its owner.
        /// </summary>
        public PositiveEdit_W()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // These bindings are registered on the DoubleUpDown class, so Up and Down keys step
            // every DoubleUpDown in the process, and each construction of this window registers
            // another pair.
            m_IncreaseCommand = new RoutedCommand("IncreaseCommand", typeof(Microsoft.Windows.Controls.DoubleUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(Microsoft.Windows.Controls.DoubleUpDown),
                new CommandBinding(m_IncreaseCommand, OnIncreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(Microsoft.Windows.Controls.DoubleUpDown),
                new InputBinding(m_IncreaseCommand, new KeyGesture(Key.Up)));

            m_DecreaseCommand = new RoutedCommand("DecreaseCommand", typeof(Microsoft.Windows.Controls.DoubleUpDown));
            CommandManager.RegisterClassCommandBinding(typeof(Microsoft.Windows.Controls.DoubleUpDown),
                new CommandBinding(m_DecreaseCommand, OnDecreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(Microsoft.Windows.Controls.DoubleUpDown),
                new InputBinding(m_DecreaseCommand, new KeyGesture(Key.Down)));
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(undQualityTempStart.Text)
                || string.IsNullOrEmpty(undQualityTempTempEnd.Text))
                QualityTemp = string.Empty;
            else if (Convert.ToDouble(undQualityTempStart.Text) > Convert.ToDouble(undQualityTempTempEnd.Text))
                QualityTemp = undQualityTempTempEnd.Text + "," + undQualityTempStart.Text;
            else
                QualityTemp = undQualityTempStart.Text + "," + undQualityTempTempEnd.Text;

            // Rows are joined as "alias-temp" with ';' between them and none after the last, so
            // rows (A,80) and (B,85) give "A-80;B-85"; no rows give an empty string.
            int i = 0;
            PositiveTemp = string.Empty;
            foreach (Object item in dgPositive.Items)
            {
                Positive positive = item as Positive;
                if (i == dgPositive.Items.Count - 1)
                    PositiveTemp = PositiveTemp + positive.MeltAlias + "-" + positive.PositiveTemp;
                else
                    PositiveTemp = PositiveTemp + positive.MeltAlias + "-" + positive.PositiveTemp + ";";
                i++;
            }
            this.DialogResult = true;
            this.Close();
        }

        public static RoutedCommand IncreaseCommand
        {
            get { return m_IncreaseCommand; }
        }
        public static RoutedCommand DecreaseCommand
        {
            get { return m_DecreaseCommand; }
        }

        /// <summary>
        /// An empty box counts as 0 before stepping. Boxes named duGradVisible1 to 3 step by 0.1
        /// and every other DoubleUpDown steps by 1.
        /// </summary>
        private static void OnIncreaseCommand(Object sender, ExecutedRoutedEventArgs e)
        {
            Microsoft.Windows.Controls.DoubleUpDown num = sender as Microsoft.Windows.Controls.DoubleUpDown;

            if (num != null)
            {
                if (!num.Value.HasValue) num.Value = 0;
                if (num.Name == "duGradVisible1" || num.Name == "duGradVisible2" || num.Name == "duGradVisible3")
                    num.Value += 0.1;
                else num.Value += 1;
            }
        }
        private static void OnDecreaseCommand(Object sender, ExecutedRoutedEventArgs e)
        {
            Microsoft.Windows.Controls.DoubleUpDown num = sender as Microsoft.Windows.Controls.DoubleUpDown;
            if (num != null)
            {
                if (!num.Value.HasValue) num.Value = 0;
                if (num.Name == "duGradVisible1" || num.Name == "duGradVisible2" || num.Name == "duGradVisible3")
                    num.Value -= 0.1;
                else num.Value -= 1;
            }
        }

        private static RoutedCommand m_IncreaseCommand;
        private static RoutedCommand m_DecreaseCommand;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no comma the value is both first and last, so "50" fills both ends with 50.
            if (QualityTemp != null)
            {
                undQualityTempStart.Text = QualityTemp.Split(',').First();
                undQualityTempTempEnd.Text = QualityTemp.Split(',').Last();
            }
            List<Positive> _positive = new List<Positive>();
            // Each pair is split on '-' and keeps only the first and last pieces, so text holding
            // extra '-' characters loses its middle part.
            if (!string.IsNullOrEmpty(PositiveTemp))
            {
                List<string> _result = PositiveTemp.Split(';').ToList();

                foreach (var item in _result)
                {
                    _positive.Add(new Positive { MeltAlias = item.Split('-').First(), PositiveTemp = item.Split('-').Last() });
                }
            }
            dgPositive.ItemsSource = _positive;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // The grid is rebuilt as a new list rather than changed in place, and a new row is
            // added only when an alias is given and the temperature is not ";".
            PositiveAdd_W positiveAdd_W = new PositiveAdd_W();
            positiveAdd_W.IsAdd = true;
            if (positiveAdd_W.ShowDialog() == true)
            {
                List<Positive> _positive = new List<Positive>();

                foreach (Object item in dgPositive.Items)
                {
                    _positive.Add(item as Positive);
                }
                if (!string.IsNullOrEmpty(positiveAdd_W.MeltAlias) && positiveAdd_W.PositiveTemp != ";")
                {
                    Positive _position = new Positive()
                    {
                        MeltAlias = positiveAdd_W.MeltAlias,
                        PositiveTemp = positiveAdd_W.PositiveTemp
                    };
                    _positive.Add(_position);
                }
                dgPositive.ItemsSource = _positive;
            }
        }

        /// <summary>
        /// Removes the selected row by reference from a fresh list; with nothing selected it only
        /// warns.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            List<Positive> _positive = new List<Positive>();
            Positive _position = dgPositive.SelectedItem as Positive;
            if (_position != null)
            {
                foreach (object item in dgPositive.Items)
                {
                    if (_position != item)
                        _positive.Add(item as Positive);
                }
                dgPositive.ItemsSource = _positive;
            }
            else
            {
                MsgBox.ShowWarning(I18nHelper.GetMessage("PositiveEditWindow.SelectLine"));
            }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            DataGridEdit();
        }

        private void dgPositive_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGridEdit();
        }

        /// <summary>
        /// Replaces the selected row, matched by reference, with the edited values and keeps its
        /// position; with nothing selected it only warns.
        /// </summary>
        private void DataGridEdit()
        {
            PositiveAdd_W positiveAdd_W = new PositiveAdd_W();
            positiveAdd_W.IsAdd = false;
            Positive _position = dgPositive.SelectedItem as Positive;
            if (_position != null)
            {
                positiveAdd_W.MeltAlias = _position.MeltAlias;
                positiveAdd_W.PositiveTemp = _position.PositiveTemp;
                if (positiveAdd_W.ShowDialog() == true)
                {
                    List<Positive> _positive = new List<Positive>();
                    foreach (object item in dgPositive.Items)
                    {
                        if (_position != item)
                        {
                            _positive.Add(item as Positive);
                        }
                        else
                        {
                            Positive _param = new Positive()
                            {
                                MeltAlias = positiveAdd_W.MeltAlias,
                                PositiveTemp = positiveAdd_W.PositiveTemp
                            };
                            _positive.Add(_param);
                        }
                    }
                    dgPositive.ItemsSource = _positive;
                }
            }
            else
            {
                MsgBox.ShowWarning(I18nHelper.GetMessage("PositiveEditWindow.SelectLine"));
            }
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

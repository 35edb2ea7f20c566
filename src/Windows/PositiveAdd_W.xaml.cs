/*
 * Dialog that adds or edits a positive entry made of a melt alias and an optional temperature
 * range. Before showing it, the caller sets IsAdd, plus MeltAlias and PositiveTemp when editing.
 * Window_Loaded fills the fields from those properties, and OK writes them back with PositiveTemp
 * as "low,high". The constructor also binds the Up and Down keys on DoubleUpDown controls to step
 * commands.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models;
using System;
using Microsoft.Windows.Controls;
using System.Linq;
using System.Windows.Controls.Primitives;
using CollectionViewSource = System.Windows.Data.CollectionViewSource;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.Services;
using PellaRa.BridaRa.View.UI.Controls;
using System.Windows;
using System.Windows.Input;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// PositiveAdd_W.xaml 的交互逻辑
    /// </summary>
    public partial class PositiveAdd_W : Window
    {
        #region private field


        /// <summary>
        /// Replaced by a new command each time a window is constructed, and the IncreaseCommand and
        /// DecreaseCommand properties return the latest one.
        /// </summary>
        private static RoutedCommand m_IncreaseCommand;
        private static RoutedCommand m_DecreaseCommand;
        #endregion

        #region public property
        /// <summary>
        /// Loaded into txbMeltAlias when editing. On OK it is overwritten only when the alias box
        /// is non-empty.
        /// </summary>
        public string MeltAlias { get; set; }
        /// <summary>
        /// Comma-separated bounds, or empty when either bound is blank.
        /// </summary>
        public string PositiveTemp { get; set; }

        /// <summary>
        /// Chooses the Title. When true, Loaded leaves the fields empty.
        /// </summary>
        public bool IsAdd { get; set; }

        #endregion
        public PositiveAdd_W()
        {
            InitializeComponent();
            this.Owner = System.Windows.Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            m_IncreaseCommand = new RoutedCommand("IncreaseCommand", typeof(DoubleUpDown));

            // Registered on the DoubleUpDown type, so these key bindings apply to any focused
            // DoubleUpDown in the application, and each new window registers them again.
            CommandManager.RegisterClassCommandBinding(typeof(DoubleUpDown),
                new CommandBinding(m_IncreaseCommand, OnIncreaseCommand));

            CommandManager.RegisterClassInputBinding(typeof(DoubleUpDown),
                new InputBinding(m_IncreaseCommand, new KeyGesture(Key.Up)));

            m_DecreaseCommand = new RoutedCommand("DecreaseCommand", typeof(DoubleUpDown));

            CommandManager.RegisterClassCommandBinding(typeof(DoubleUpDown),
                new CommandBinding(m_DecreaseCommand, OnDecreaseCommand));

            CommandManager.RegisterClassInputBinding(typeof(DoubleUpDown),
                new InputBinding(m_DecreaseCommand, new KeyGesture(Key.Down)));
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(undPositiveTempStart.Text) && !String.IsNullOrEmpty(undPositiveTempEnd.Text)
                && Convert.ToDouble(undPositiveTempStart.Text)> Convert.ToDouble(undPositiveTempEnd.Text))
            {
                if (!String.IsNullOrEmpty(undPositiveTempStart.Text) && !String.IsNullOrEmpty(undPositiveTempEnd.Text))
                    PositiveTemp = undPositiveTempEnd.Text + "," + undPositiveTempStart.Text;
                else
                    PositiveTemp = string.Empty;
            }
            else
            {
                if (!String.IsNullOrEmpty(undPositiveTempStart.Text) && !String.IsNullOrEmpty(undPositiveTempEnd.Text))
                    PositiveTemp = undPositiveTempStart.Text + "," + undPositiveTempEnd.Text;
                else
                    PositiveTemp = string.Empty;
            }
            // An empty alias gives DialogResult false, so the caller treats it as a cancel, even
            // though PositiveTemp was already updated above.
            if (!string.IsNullOrEmpty(txbMeltAlias.Text))
            {
                MeltAlias = txbMeltAlias.Text;
                this.DialogResult = true;
            }
            else
            {
                this.DialogResult = false;
            }
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsAdd)
                Title = I18nHelper.GetMessage("PositiveAddWindow.AddPositive");
            else
            {
                Title = I18nHelper.GetMessage("PositiveAddWindow.UpdatePositive");
                txbMeltAlias.Text = MeltAlias;
                if (!string.IsNullOrEmpty(PositiveTemp))
                {
                    // A value with no comma puts the same text into both bounds.
                    undPositiveTempStart.Text = PositiveTemp.Split(',').First();
                    undPositiveTempEnd.Text = PositiveTemp.Split(',').Last();
                }
            }
        }

        /// <summary>
        /// Lets the user drag the window by its title bar while the left button is held.
        /// </summary>
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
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
        /// A null value is treated as 0 first. The duGradVisible boxes step by 0.1 and all others
        /// by 1, so 2 becomes 2.1 or 3.
        /// </summary>
        private static void OnIncreaseCommand(object sender,
            ExecutedRoutedEventArgs e)
        {
            var sp = sender as DoubleUpDown;
            if (sp != null)
            {
                if (sp.Value == null)
                    sp.Value = 0;
                if (sp.Name == "duGradVisible1" || sp.Name == "duGradVisible2"
                    || sp.Name == "duGradVisible3")
                    sp.Value = sp.Value + 0.1;
                else
                    sp.Value = sp.Value + 1;
            }
        }
        /// <summary>
        /// Mirrors the increase steps downward; a null value in a box not named duGradVisible
        /// becomes 0 and then -1.
        /// </summary>
        private static void OnDecreaseCommand(object sender,
            ExecutedRoutedEventArgs e)
        {
            var sp = sender as DoubleUpDown;
            if (sp != null)
            {
                if (sp.Value == null)
                    sp.Value = 0;
                if (sp.Name == "duGradVisible1" || sp.Name == "duGradVisible2"
                    || sp.Name == "duGradVisible3")
                    sp.Value = sp.Value - 0.1;
                else
                    sp.Value = sp.Value - 1;
            }

        }
    }
}

/*
 * General message box that one instance can reconfigure for errors, warnings, information, OK or
 * yes/no prompts. The constructor records the caption, content text and foreground from the XAML,
 * or the caption passed in, as a baseline. Every Set* method first calls reset to restore that
 * baseline and hide the icon and all three buttons, then shows only the parts its kind needs. The
 * caller reads the outcome from DialogResult. After a negative answer, DataContext tells the No
 * button ("no") apart from the close button ("cancel").
 */
using PellaRa.BridaRa.Services;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// CustomizeMessageDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CustomizeMessageDialog
    {
        private string _caption;
        private string _msgContent;
        private Brush _fontColor;
        public string Caption
        {
            get
            {
                return _caption;
            }
            set
            {
                _caption = value;
            }
        }
        public string MsgContent
        {
            get
            {
                return _msgContent;
            }
            set
            {
                _msgContent = value;
            }
        }
        public Brush FontColor
        {
            get
            {
                return _fontColor;
            }
            set
            {
                _fontColor = value;
            }
        }

        /// <summary>
        /// Centred on the screen rather than on the owner, though the main window is still set as
        /// owner for Window_Closing.
        /// </summary>
        public CustomizeMessageDialog(string caption = null)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (caption != null) this.txtCaption.Text = caption;
            // Captured after the optional caption is applied, so reset restores the caller's
            // caption rather than the XAML default.
            _caption = this.txtCaption.Text;
            _msgContent = this.txtContent.Text;
            _fontColor = this.txtContent.Foreground;
        }

        /// <summary>
        /// reset does not touch pnlBtn, so once SetError, SetWarning or SetInformation collapses
        /// it, it stays collapsed for later Set* calls on the same instance.
        /// </summary>
        private void reset()
        {
            txtCaption.Text = _caption;
            txtContent.Text = _msgContent;
            txtContent.Foreground = _fontColor;
            imgIcon.Visibility = Visibility.Collapsed;
            btnOk.Visibility = Visibility.Collapsed;
            btnYes.Visibility = Visibility.Collapsed;
            btnNo.Visibility = Visibility.Collapsed;
        }

        public void SetError(string message, string caption = null)
        {
            reset();
            if (caption != null) txtCaption.Text = caption;
            txtContent.Text = message;
            this.imgIcon.Visibility = Visibility.Visible;
            // FindResource throws if the style key cannot be resolved from this window's resources
            // or the application's.
            this.imgIcon.Style = (Style)FindResource("ImageStyle.Error");
            // Collapses the button panel itself, on top of the individual buttons that reset
            // already hid.
            this.pnlBtn.Visibility = Visibility.Collapsed;
        }

        public void SetWarning(string message, string caption = null)
        {
            reset();
            if (caption != null) this.txtCaption.Text = caption;
            this.txtContent.Text = message;
            this.imgIcon.Visibility = Visibility.Visible;
            this.imgIcon.Style = (Style)FindResource("ImageStyle.Warn");
            this.pnlBtn.Visibility = Visibility.Collapsed;
        }

        public void SetInformation(string message, string caption = null)
        {
            reset();
            if (caption != null) this.txtCaption.Text = caption;
            this.txtContent.Text = message;
            this.imgIcon.Visibility = Visibility.Visible;
            this.imgIcon.Style = (Style)FindResource("ImageStyle.Info");
            this.pnlBtn.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Unlike SetInformation, the Done and Block variants leave pnlBtn as it is, so no button
        /// becomes visible but the panel keeps its current visibility.
        /// </summary>
        public void SetInformationDone(string message, string caption = null)
        {
            reset();
            if (caption != null) this.txtCaption.Text = caption;
            this.txtContent.Text = message;
            this.imgIcon.Visibility = Visibility.Visible;
            this.imgIcon.Style = (Style)FindResource("ImageStyle.Done");
        }

        public void SetInformationBlock(string message, string caption = null)
        {
            reset();
            if (caption != null) this.txtCaption.Text = caption;
            this.txtContent.Text = message;
            this.imgIcon.Visibility = Visibility.Visible;
            this.imgIcon.Style = (Style)FindResource("ImageStyle.Block");
        }

        /// <summary>
        /// Only the OK button is shown, with no icon; cancelling is left to the close button.
        /// </summary>
        public void SetOkCancel(string message, string caption = null)
        {
            reset();
            if (caption != null) this.txtCaption.Text = caption;
            txtContent.Text = message;
            this.btnOk.Visibility = Visibility.Visible;
            this.btnOk.Content = I18nHelper.GetMessage("Button.OK");
        }

        public void SetYesNo(string message, string caption = null)
        {
            reset();
            if (caption != null) this.txtCaption.Text = caption;
            this.txtContent.Text = message;
            this.imgIcon.Visibility = Visibility.Visible;
            this.imgIcon.Style = (Style)FindResource("ImageStyle.Question");
            this.btnYes.Visibility = Visibility.Visible;
            this.btnYes.Content = I18nHelper.GetMessage("Button.Yes");
            this.btnNo.Visibility = Visibility.Visible;
            this.btnNo.Content = I18nHelper.GetMessage("Button.No");
        }

        /// <summary>
        /// Same layout as SetYesNo; no separate cancel button is made visible, so cancelling goes
        /// through the close button and shows up as "cancel" in DataContext.
        /// </summary>
        public void SetYesNoCancel(string message, string caption = null)
        {
            reset();
            if (caption != null) this.txtCaption.Text = caption;
            this.txtContent.Text = message;
            this.imgIcon.Visibility = Visibility.Visible;
            this.imgIcon.Style = (Style)FindResource("ImageStyle.Question");
            this.btnYes.Visibility = Visibility.Visible;
            this.btnYes.Content = I18nHelper.GetMessage("Button.Yes");
            this.btnNo.Visibility = Visibility.Visible;
            this.btnNo.Content = I18nHelper.GetMessage("Button.No");
        }

        /// <summary>
        /// OK and Yes both give DialogResult true; the try/catch lets Close still run when the
        /// window was not shown with ShowDialog.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                this.DialogResult = true;

            }
            catch (Exception)
            {
            }
            this.Close();
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                this.DialogResult = true;

            }
            catch (Exception)
            {
            }
            this.Close();
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            // DataContext is set after DialogResult, so if that assignment throws outside
            // ShowDialog, the "no" marker is skipped.
            try
            {

                this.DialogResult = false;
                this.DataContext = "no";
            }
            catch (Exception)
            {
            }
            this.Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                this.DialogResult = false;
                this.DataContext = "cancel";
            }
            catch (Exception)
            {
            }
            this.Close();
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Returns focus to the owner so the main window is active again after the dialog closes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Owner.Activate();
        }
    }
}

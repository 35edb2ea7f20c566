/*
 * Prompts for a password and closes with DialogResult true once the caller's VerifyPassword
 * predicate accepts it. A wrong entry shows a message and keeps the dialog open for another try.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MsgBoxHelper;

namespace PellaRa.BridaRa.View.UI.Windows
{
  /// <summary>
  /// Password_W.xaml 的交互逻辑
  /// </summary>
  public partial class Password_W : Window
  {
    /// <summary>
    /// When left null, any entry, including an empty one, is accepted.
    /// </summary>
    public Predicate<string> VerifyPassword { get; set; }

    public Password_W()
    {
      InitializeComponent();
      this.Owner = Application.Current.MainWindow;
      this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

      txtPassword.Focus();
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      if (VerifyPassword == null || VerifyPassword(txtPassword.Password))
      {
        this.DialogResult = true;
        this.Close();
      }
      else
      {
        MsgBoxHelper.MsgBox.ShowOther(I18nHelper.GetMessage("PasswordWindow.InvalidPassword"),"block");
        // Selects the rejected text so that typing again replaces it.
        txtPassword.SelectAll();
      }
    }

    #region   Custom Command

    private void TitleBar_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
      if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
      {
        this.DragMove();
      }
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }
    #endregion
  }
}

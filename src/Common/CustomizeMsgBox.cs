/*
 * Implements IMsgBox by building a fresh CustomizeMessageDialog for every call, setting it up for
 * the kind of message and showing it modally. All dialogs share the caption from MsgBoxCaption,
 * which defaults to the application's product name. Button choices are mapped from the dialog's
 * nullable result, and in the three-button case the dialog's DataContext tells No apart from
 * Cancel.
 */
using System;
using System.Windows.Forms;
using PellaRa.BridaRa.View.UI.Windows;

namespace PellaRa.BridaRa.View.UI.Common
{
    public class CustomizeMsgBox : IMsgBox
    {
        public CustomizeMsgBox()
        {
            
        }

        /// <summary>
        /// Holds only the most recent dialog; each Show method overwrites it with a new instance.
        /// </summary>
        private CustomizeMessageDialog _msgDlg;

        private string _msgBoxCaption;
        /// <summary>
        /// 窗体caption
        /// </summary>
        public string MsgBoxCaption
        {
            get 
            {
                // The default is worked out again whenever the stored caption is null or empty, so
                // assigning either restores the product name.
                if (string.IsNullOrEmpty(_msgBoxCaption))
                {
                    _msgBoxCaption = Application.ProductName;
                    // Example: "BridaRa.exe" becomes "BridaRa"; the check ignores case.
                    if (_msgBoxCaption != null && _msgBoxCaption.ToLower().EndsWith(".exe"))
                        _msgBoxCaption = _msgBoxCaption.Substring(0, _msgBoxCaption.Length - 4);
                }
                return _msgBoxCaption; 
            }
            set { _msgBoxCaption = value; }
        }

        public void ShowOther(string message,object obj)
        {
            _msgDlg = new CustomizeMessageDialog(MsgBoxCaption);
            // obj works as a mode flag: the strings "done" and "block" select their own layouts,
            // while any other string, a non-string or null falls through to a plain information
            // dialog.
            var flag = obj as string;
            if (flag != null)
            {
                if (flag == "done")
                {
                    _msgDlg.SetInformationDone(message);
                    _msgDlg.ShowDialog(); 
                    return;
                }
                else if (flag == "block")
                {
                    _msgDlg.SetInformationBlock(message);
                    _msgDlg.ShowDialog();
                    return;
                }
            }
            _msgDlg.SetInformation(message);
            _msgDlg.ShowDialog();
        }
        public void ShowError(string message)
        {
            _msgDlg = new CustomizeMessageDialog(MsgBoxCaption);
            _msgDlg.SetError(message);
            _msgDlg.ShowDialog();
        }

        public void ShowInformation(string message)
        {
            _msgDlg = new CustomizeMessageDialog(MsgBoxCaption);
            _msgDlg.SetInformation(message);
            _msgDlg.ShowDialog();
        }

        public void ShowWarning(string message)
        {
            _msgDlg = new CustomizeMessageDialog(MsgBoxCaption);
            _msgDlg.SetWarning(message);
            _msgDlg.ShowDialog();
        }

        public MsgBoxResult ShowOkCancel(string message)
        {
            _msgDlg = new CustomizeMessageDialog(MsgBoxCaption);
            _msgDlg.SetOkCancel(message);
            // Only a true result counts as OK; false and null, such as closing the window without
            // choosing, both give Cancel.
            return _msgDlg.ShowDialog() == true ? MsgBoxResult.OK : MsgBoxResult.Cancel;
        }

        public MsgBoxResult ShowYesNo(string message)
        {
            _msgDlg = new CustomizeMessageDialog(MsgBoxCaption);
            _msgDlg.SetYesNo(message);
            return _msgDlg.ShowDialog() == true ? MsgBoxResult.Yes : MsgBoxResult.No;
        }


        public MsgBoxResult ShowYesNoCancel(string message)
        {
            _msgDlg = new CustomizeMessageDialog(MsgBoxCaption);
            _msgDlg.SetYesNoCancel(message);
            var result= _msgDlg.ShowDialog();
            // True means Yes; on false the dialog's DataContext string "no" or "cancel" tells
            // which button was pressed, and any other outcome, including a null result or an
            // unexpected DataContext, is treated as Cancel.
            if (result == true)
                return MsgBoxResult.Yes;
            else if (result == false)
            {
                if (_msgDlg.DataContext != null)
                {
                    if (_msgDlg.DataContext is string v)
                    {

                        if (v == "no")
                            return MsgBoxResult.No;
                        else if (v == "cancel")
                            return MsgBoxResult.Cancel;
                    }
                }
            }
            return MsgBoxResult.Cancel;
        }
    }
}

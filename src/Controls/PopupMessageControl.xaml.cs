/*
 * Body of a popup message that shows either text or any element, a row of buttons added at
 * runtime, and an optional close button. Every button made by AddButton runs its own action first
 * and then ButtonClickAction. The preset buttons record which one was pressed in clickedButton and
 * call Colse, which raises OnClose with that value. Colse raises nothing while clickedButton is
 * still None or OnClose is unset, so a custom button whose action never records a result does not
 * trigger OnClose. PopupMessageCloseEventArgs carries the recorded button to the OnClose handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public partial class PopupMessageControl : UserControl
    {
        private string _MessageString;
        public string MessageString
        {
            get
            {
                return _MessageString;
            }
            set
            {
                _MessageString = value;
                // The text block is updated right away; MessageElement is the alternative for
                // content that is not plain text and goes into brdContent instead.
                txbContent.Text = _MessageString;
            }
        }

        /// <summary>
        /// Called after every button's own action, when set.
        /// </summary>
        public System.Action<PopupButtons> ButtonClickAction;
        /// <summary>
        /// A plain delegate field rather than an event, so assigning it replaces any earlier
        /// handler; it is invoked from Colse with the recorded button.
        /// </summary>
        public PopupMessageCloseEventHandler OnClose;

        private bool _CloseAble = true;
        public bool CloseAble
        {
            get
            {
                return _CloseAble;
            }
            set
            {
                _CloseAble = value;
                // Hiding the close button removes the built-in way of reporting Cancel, leaving
                // only the added buttons or a direct Colse call.
                if (!_CloseAble)
                {
                    btnClose.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnClose.Visibility = Visibility.Visible;
                }
            }
        }

        private FrameworkElement _MessageElement;
        public FrameworkElement MessageElement
        {
            get
            {
                return _MessageElement;
            }
            set
            {
                _MessageElement = value;
                brdContent.Child = _MessageElement;
            }
        }

        /// <summary>
        /// Shared by all buttons and never reset to None, so once a result is recorded any later
        /// Colse() call raises OnClose again with that same value.
        /// </summary>
        private PopupButtons clickedButton = PopupButtons.None;

        public PopupMessageControl()
        {
            InitializeComponent();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // The built-in close button reports its click as Cancel.
            Colse(PopupButtons.Cancel);
        }

        public void AddButton(DefaultPopupButtonType type)
        {
            switch (type)
            {
                case DefaultPopupButtonType.OK:
                    // Each preset action records its result before calling Colse, so OnClose
                    // receives the right button and ButtonClickAction, which runs afterwards, sees
                    // the same value.
                    AddButton(I18nHelper.GetMessage("OK"), (b) =>
                        {
                            clickedButton = PopupButtons.OK;
                            Colse();
                        });
                    break;
                case DefaultPopupButtonType.OKCancel:
                    AddButton(I18nHelper.GetMessage("OK"), (b) =>
                    {
                        clickedButton = PopupButtons.OK;
                        Colse();
                    });
                    AddButton(I18nHelper.GetMessage("Cancel"), (b) =>
                    {
                        clickedButton = PopupButtons.Cancel;
                        Colse();
                    });
                    break;
                case DefaultPopupButtonType.Yes:
                    AddButton(I18nHelper.GetMessage("Yes"), (b) =>
                    {
                        clickedButton = PopupButtons.Yes;
                        Colse();
                    });
                    break;
                case DefaultPopupButtonType.YesNo:
                    AddButton(I18nHelper.GetMessage("Yes"), (b) =>
                    {
                        clickedButton = PopupButtons.Yes;
                        Colse();
                    });
                    AddButton(I18nHelper.GetMessage("No"), (b) =>
                    {
                        clickedButton = PopupButtons.No;
                        Colse();
                    });
                    break;
                case DefaultPopupButtonType.YesNoCanel:
                    AddButton(I18nHelper.GetMessage("Yes"), (b) =>
                    {
                        clickedButton = PopupButtons.Yes;
                        Colse();
                    });
                    AddButton(I18nHelper.GetMessage("No"), (b) =>
                    {
                        clickedButton = PopupButtons.No;
                        Colse();
                    });
                    AddButton(I18nHelper.GetMessage("Cancel"), (b) =>
                    {
                        clickedButton = PopupButtons.Cancel;
                        Colse();
                    });
                    break;
                case DefaultPopupButtonType.Close:
                    AddButton(I18nHelper.GetMessage("Close"), (b) =>
                    {
                        clickedButton = PopupButtons.Close;
                        Colse();
                    });
                    break;
                // None and Custom add no buttons; the caller adds its own with the string
                // overload.
                case DefaultPopupButtonType.None:
                    break;
                case DefaultPopupButtonType.Custom:
                    break;
                default:
                    break;
            }
        }
        
        public void AddButton(string content, System.Action<PopupButtons> clickAction)
        {
            Button btn = new Button();
            btn.MinWidth = 50;
            btn.Content = content;

            btn.Click += (object sender, RoutedEventArgs e) =>
                {
                    // clickAction receives the value recorded before this click (None on the first
                    // click); the preset actions ignore that argument and set their own result
                    // instead.
                    clickAction(clickedButton);
                    ButtonClickAction?.Invoke(clickedButton);
                };
            // Buttons are appended in call order, so YesNoCanel adds Yes, then No, then Cancel.
            this.stpButton.Children.Add(btn);
        }

        public void Colse()
        {
            // Both conditions are needed: without a recorded button or a handler, closing is a
            // no-op.
            if (clickedButton != PopupButtons.None && OnClose != null)
            {
                OnClose(new PopupMessageCloseEventArgs(clickedButton));
            }
        }

        public void Colse(PopupButtons type)
        {
            // Records the result first, so the overload without arguments reports this type.
            clickedButton = type;
            this.Colse();
        }
    }

    public class PopupMessageCloseEventArgs : EventArgs
    {
        public PopupButtons ClickButton { get; private set; }
        public PopupMessageCloseEventArgs(PopupButtons type)
        {
            this.ClickButton = type;
        }
    }
}

/*
 * Holds one application-wide slot for the current popup message and notifies listeners when it
 * changes. MessageManager is a singleton reached through Instance; writing its Message property
 * stores a MessageButtonContext and raises MessageChanged. The context carries the text, an
 * optional header and footer, either a DefaultButtonModel or a list of MessageButton entries with
 * click callbacks, and optionally the PcrDocument it belongs to.
 */
using System;
using System.Collections.Generic;
using PellaRa.BridaRa.View.UI.Controls;
using PellaRa.BridaRa.View.Models.Models;

namespace PellaRa.BridaRa.View.UI.Common
{
    public class MessageManager
    {
        private MessageButtonContext _message;


        /// <summary>
        /// Private, so the static field mm is the only instance.
        /// </summary>
        private MessageManager()
        {
        }

        public static MessageManager Instance =>mm;

        public MessageButtonContext Message
        {
            get => _message;
            set
            {
                // Only a null-to-null write is skipped; writing the same non-null context again,
                // or null over an existing message, still raises MessageChanged.
                if (_message == null && value == null) return;

                // The event is raised inside the lock, so handlers run synchronously on the
                // setter's thread while it holds the lock on this instance.
                lock (this)
                {
                    _message = value;
                    //触发改变事件
                    MessageChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler MessageChanged;

        private static MessageManager mm=new MessageManager();
    }

    public class MessageButtonContext
    {

        public MessageButtonContext(string message)
        {
            Message = message;
        }

        /// <summary>
        /// OwerDocument has a private setter, so this constructor is the only way to attach a
        /// document; the message-only constructor leaves it null.
        /// </summary>
        public MessageButtonContext(PcrDocument doc, string message)
        {
            
            Message = message;
            OwerDocument = doc;
        }


        /// <summary>
        ///用于替换默认的一对按钮本元素值不能和 Buttons 同时出现，Buttons的元素值将被忽略
        /// </summary>
        public List<MessageButton> CustomButtons { get; set; }

        /// <summary>
        /// 按钮点击事件
        /// </summary>
        public Action OnButtonClickAction;

        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 消息附加信息预留接口
        /// </summary>
        public object Tag { get; set; }
        /// <summary>
        /// 默认按钮
        /// </summary>
        public DefaultButtonModel DefaultButtons { get; set; }

        /// <summary>
        /// 消息头部
        /// </summary>
        public string HeaderString { get; set; }

        /// <summary>
        /// 消息尾部
        /// </summary>
        public string FootString { get; set; }

        /// <summary>
        /// 是否可关闭
        /// </summary>
        public bool CloseAble { get; set; }
       

        /// <summary>
        /// 所属文档
        /// </summary>
        public PcrDocument OwerDocument { get; private set; }
    }

    /// <summary>
    /// Picks a preset button set; its callback receives the PopupButtons value that was clicked.
    /// </summary>
    public class DefaultButtonModel
    {
        public DefaultPopupButtonType DefaultButtons { get; set; }

        public Action<PopupButtons> OnButtonClicked { get; set; }
    }

    public class MessageButton
    {
        public string Content { get; set; }
        public string Style { get; set; }
        public Action<PopupButtons> ClickAction { get; set; }
    }
}

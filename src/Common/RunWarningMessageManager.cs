/*
 * Raises or dismisses a popup when the instrument's fault state changes. The constructor stores
 * the fault state at that moment. ShowIfExists reads the current state, with Normal when there is
 * no run context, and does nothing if it is unchanged. If a message tagged as a fault message is
 * showing, the call only dismisses it. Otherwise, a warning-level fault raises a non-closable
 * Yes/No message whose Yes stops the run.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.View.Models.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.UI.Controls;
using PellaRa.BridaRa.Models.Protocol;
using PellaRa.BridaRa.View.Models.ViewModels;

namespace PellaRa.BridaRa.View.UI.Common
{
    public class RunWarningMessageManager
    {
        public RunWarningMessageManager(PcrDocument doc)
        {
            this.doc = doc;
            this.exper = doc.Experiment;
            // With no run context, oldFalt keeps the enum's default value.
            if (PcrInstrument.Current.RunContext != null)
            {
                this.oldFalt = PcrInstrument.Current.RunContext.Falt;
            }
        }

        private readonly PcrDocument doc;

        private readonly Experiment exper;

        private InstrumentFaltType oldFalt;

        

        /// <summary>
        /// Shows the warning message when the instrument fault state has changed.
        /// </summary>
        public void ShowIfExists()
        {
            var falt = InstrumentFaltType.Normal;
            if (PcrInstrument.Current.RunContext != null)
            {
                falt = PcrInstrument.Current.RunContext.Falt;
            }
            if (this.oldFalt == falt)
            {
                return;
            }

            // The Tag string set below identifies a message raised by this class. oldFalt is not
            // updated on this path, so a later call sees the same fault as a change again.
            if (MessageManager.Instance.Message != null && MessageManager.Instance.Message.Tag as string == "InstrumentFaltType")
            {
                MessageManager.Instance.Message = null;
            }
            else
            {
                if (InstrumentFaltHelper.IsWarning(falt))
                {
                    var msg = new MessageButtonContext(doc, I18nHelper.GetMessage("ConfirmAbortToRunA", I18nHelper.GetEnumText(falt)));
                    // The message cannot be closed directly, so the user has to answer Yes or No.
                    msg.CloseAble = false;
                    msg.DefaultButtons = new DefaultButtonModel()
                    {
                        DefaultButtons = DefaultPopupButtonType.YesNo,
                        OnButtonClicked = btnType =>
                        {
                            // Yes clears the message, then asks the run's controller, if any, to
                            // stop with the PowerOffAbort reason.
                            if (btnType == PopupButtons.Yes)
                            {
                                MessageManager.Instance.Message = null;
                                //Stop
                                PcrInstrument.Current.RunContext?.Controller.Stop(ExperimentStopReason.PowerOffAbort, true);
                            }
                        },
                    };
                    msg.Tag = "InstrumentFaltType";
                    MessageManager.Instance.Message = msg;
                }

                // The stored state is updated even when the new fault is not a warning, so the
                // same state is not handled twice.
                oldFalt = falt;
            }
        }
    }
}

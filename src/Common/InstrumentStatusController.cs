/*
 * Polls the instrument once a second on a WPF DispatcherTimer and keeps the main window's status
 * image and tooltip in step with it. Each tick derives a status from PcrInstrument.Current. Only
 * when that status differs from LastStatus does the tick do three things: push the new image and
 * localized tooltip to the window through SetInstrumentStatus, raise OnInstrumentStatusChanged
 * with the old and new values, and then record the new value. The constructor also wires a
 * double-click on the window's status label to show instrument information.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.UI.Common;
using Events = PellaRa.BridaRa.View.Models.Events;
using System.Windows;
using PellaRa.BridaRa.View.Models.Enums;
using System.Windows.Input;
using PellaRa.BridaRa.View.Models.Events;
using PellaRa.BridaRa.View.Models;

namespace PellaRa.BridaRa.View.UI.Common
{
    public class InstrumentStatusController
    {
        DispatcherTimer dt = new DispatcherTimer();
        private IMainWindow mainWindow;
        /// <summary>
        /// Starts at the enum's default value, so the first tick updates the window only if the
        /// polled status differs from that default.
        /// </summary>
        InstrumentStatus LastStatus = default(InstrumentStatus);
        InstrumentStatus currentInstrumentStatus;

        /// <summary>
        /// Connected and Running share one image, so only the tooltip tells them apart.
        /// FindResource runs when the controller is built and throws if a resource key is missing.
        /// </summary>
        private Dictionary<InstrumentStatus, Image> imgDic = new Dictionary<InstrumentStatus, Image>()
            {
                {InstrumentStatus.Connected, (Image)Application.Current.FindResource("InstrumentConnectImage")},
                {InstrumentStatus.Disconnect, (Image)Application.Current.FindResource("InstrumentDisconnectImage")},
                {InstrumentStatus.Running, (Image)Application.Current.FindResource("InstrumentConnectImage")}
            };


        public event EventHandler<ChangedEventArgs<InstrumentStatus>> OnInstrumentStatusChanged;
        public InstrumentStatusController(IMainWindow mainWindow)
        {
            this.mainWindow = mainWindow;
            mainWindow.setImgLabelDoubleClickHandler(new MouseButtonEventHandler(imgLabel_MouseDoubleClick));
            dt.Interval = TimeSpan.FromSeconds(1);
            dt.Tick += dt_Tick;
            dt.Start();


        }

        void dt_Tick(object sender, EventArgs e)
        {
            var status = getCurrnetStatus();
            if (status != LastStatus)
            {
                setStatus(status);
                if (OnInstrumentStatusChanged != null)
                {
                    // LastStatus still holds the previous value here, which is why it is
                    // overwritten only after the event is raised.
                    OnInstrumentStatusChanged(this, new PellaRa.BridaRa.View.Models.Events.ChangedEventArgs<InstrumentStatus>(LastStatus, status));
                }
                LastStatus = status;
            }
        }

        void setStatus(InstrumentStatus status)
        {
            SetInstrumentStatus(status);

        }

        InstrumentStatus getCurrnetStatus()
        {
            // IsBusy is tested before IsConnected, so a busy instrument reports Running whatever
            // IsConnected says.
            if (PcrInstrument.Current.IsBusy)
            {
                return InstrumentStatus.Running;
            }
            else if (PcrInstrument.Current.IsConnected)
            {
                return InstrumentStatus.Connected;
            }

            else
            {
                return InstrumentStatus.Disconnect;
            }

        }
        public void SetInstrumentStatus(InstrumentStatus status)
        {
            currentInstrumentStatus = status;
            // currentInstrumentStatus must be assigned first because getStatusTooltip reads it. A
            // status with no entry in imgDic throws KeyNotFoundException here.
            mainWindow.setImgStatusInfo(getStatusTooltip(), imgDic[status].Source);

        }
        string getStatusTooltip()
        {
            // A status outside the three cases below yields an empty tooltip.
            string tooltip = "";
            switch (currentInstrumentStatus)
            {
                case InstrumentStatus.Connected:
                    tooltip = I18nHelper.GetMessage("MainWindow.Connected");
                    break;
                case InstrumentStatus.Disconnect:
                    tooltip = I18nHelper.GetMessage("MainWindow.DisConnected");
                    break;
                case InstrumentStatus.Running:
                    tooltip = I18nHelper.GetMessage("MainWindow.Running");
                    break;
            }
            return tooltip;

        }

        private void imgLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            mainWindow.ShowInstrumentInformation();
        }


    }
}

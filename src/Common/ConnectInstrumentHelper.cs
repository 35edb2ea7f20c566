/*
 * Connects the shared PcrInstrument to a serial port in two ways: one wrapped in a wait box that
 * shows a localized error dialog on failure, and one without UI that only logs failures and marks
 * the attempt in the public isConnecting flag.
 */
using PellaRa.BridaRa.Commons.Log;
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using System;

namespace PellaRa.BridaRa.View.UI.Common
{
    /// <summary>
    /// 连接仪器工具类，供应用程序连接仪器公用
    /// </summary>
    public class ConnectInstrumentHelper
    {
        /// <summary>
        /// 表示仪器是否正在连接中
        /// </summary>
        public static bool isConnecting = false;

        /// <summary>
        /// 连接仪器，包含Wait progress UI
        /// </summary>
        public static void ConnectInstrument(string portName)
        {
            // An exception that reaches this catch is logged with its message only and reported to
            // the user through a localized error dialog.
            try
            {
                WaitBoxHelper.WaitBox.Process(o =>
                {
                    PcrInstrument.Current.Connect(InstrumentAddress.CreateSerialAddress(portName));
                }, I18nHelper.GetMessage("WaitBox.ConnectInstrument"));
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error("Failed to connect to instrument. Error:{0}", ex.Message);
                MsgBoxHelper.MsgBox.ShowError(I18nHelper.GetMessage("FailedToConnectInstrument"));
            }
        }

        /// <summary>
        /// 连接仪器
        /// </summary>
        public static void ConnectInstrumentTread(string portName)
        {
            try
            {
                // The flag is raised only by this method and is cleared in finally, so it drops
                // back to false whether Connect succeeds or throws; ConnectInstrument never
                // touches it.
                isConnecting = true;
                PcrInstrument.Current.Connect(InstrumentAddress.CreateSerialAddress(portName));
            }
            catch (Exception ex)
            {
                AppHelper.Logger.Error("Failed to connect to instrument. Error:{0}", ex.Message);
            }
            finally
            {
                isConnecting = false;
            }
        }
    }
}

/*
 * Shows a list of temperatures, one numbered entry each, with a circle colour taken from a
 * gradient. The plate type must be set first so that each entry gets its circle size.
 */
using PellaRa.BridaRa.Models;
using PellaRa.BridaRa.Services;
using PellaRa.BridaRa.View.Models.ViewModels;
using PellaRa.BridaRa.View.Commons.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace PellaRa.BridaRa.View.UI.Controls
{
    /// <summary>
    /// RunningGradTempControl.xaml 的交互逻辑
    /// </summary>
    public partial class RunningGradTempControl : UserControl
    {
        private PellaRa.BridaRa.View.Commons.Util.GradientColorCalculator _gradColor;
        private PlateType _plateType = PlateType.Pt96;
        private double _circleSize;

        public RunningGradTempControl()
        {
            InitializeComponent();
            // Colours are interpolated between two RGB endpoints over the temperature range 10 to
            // 105.
            _gradColor = new GradientColorCalculator(10, System.Drawing.Color.FromArgb(43, 85, 255), 105, System.Drawing.Color.FromArgb(255, 20, 7));
        }
        #region public
        public void SetPlateType(PlateType plateType)
        {
            _plateType = plateType;
            if(_plateType.Equals(PlateType.Pt48))
            {
                _circleSize = 50;
            }
            else
            {
                _circleSize = 50;
            }
        }
        /// <summary>
        /// With only two temperatures, GradTempHelper.Calculate expands them into the full list;
        /// with more, the given values are used as they are. Index starts at 1, the shown
        /// temperature is rounded to 1 decimal, and the colour uses the unrounded value.
        /// </summary>
        public void SetTemps(double firstTemp, double secondTemp, params double[] moreTemps)
        {
            List<double> temps = new List<double>();
            if (moreTemps == null || moreTemps.Length == 0)
            {
                temps = GradTempHelper.Calculate(firstTemp, secondTemp).ToList();
            }
            else
            {
                temps.Add(firstTemp);
                temps.Add(secondTemp);
                temps.AddRange(moreTemps);
            }
            int index = 0;
            // _circleSize is 0 until SetPlateType has been called.
            lvMain.ItemsSource = temps.Select(x => new RunningGradTempViewModel()
                {
                    Index = ++index,
                    Temp = Math.Round(x, 1),
                    Color = _gradColor.GetMediaColor(x),
                    CircleSize = _circleSize
                }).ToList();
        }
        #endregion
    }
}

/*
 * Window that takes forward and reverse primer text, passes it to TaCalculator and shows the four
 * resulting temperatures. Any edit to either primer clears the shown results, so numbers from
 * older text are not left on screen. Errors from the calculator are reported as warnings instead
 * of being shown as results.
 */
using PellaRa.BridaRa.Services;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace PellaRa.BridaRa.View.UI.Windows
{
    /// <summary>
    /// TaCalculator_W.xaml 的交互逻辑
    /// </summary>
    public partial class TaCalculator_W : Window
    {
        public TaCalculator_W()
        {
            InitializeComponent();

            iptForwardPrimer.TextChanged += iptPrimer_TextChanged;
            iptReversePrimer.TextChanged += iptPrimer_TextChanged;
        }

        private void CalculateButtonClick(object sender, RoutedEventArgs e)
        {
            // Spaces are stripped before the emptiness check, so input made only of spaces counts
            // as empty.
            var forwardText = iptForwardPrimer.Text.Replace(" ", "");
            var reverseText = iptReversePrimer.Text.Replace(" ", "");

            // One primer is enough to calculate; when both are empty the click does nothing.
            if (!string.IsNullOrEmpty(forwardText) || !string.IsNullOrEmpty(reverseText))
            {
                TaCalculatedTemperature temperature = null;
                try
                {
                    temperature = TaCalculator.Calculate(forwardText, reverseText);
                }
                catch (ApplicationException ex)
                {
                    MsgBoxHelper.MsgBox.ShowWarning(ex.Message);

                    return;
                }

                tbForwardTemperature.Text = GetTemperatureText(temperature.Forward);
                tbReverseTemperature.Text = GetTemperatureText(temperature.Reverse);
                tbAverageTemperature.Text = GetTemperatureText(temperature.Average);
                tbAnnelingTemperature.Text = GetTemperatureText(temperature.Anneling);
            }
        }

        private string GetTemperatureText(double temperature)
        {
            // A NaN value shows as a blank field instead of the text NaN.
            if (double.IsNaN(temperature))
                return string.Empty;

            // Rounds to one decimal place and formats with the current culture, so 58.46 becomes
            // "58.5".
            return Math.Round(temperature, 1).ToString();
        }

        private void iptPrimer_TextChanged(object sender, TextChangedEventArgs e)
        {
            tbForwardTemperature.Text = "";
            tbReverseTemperature.Text = "";
            tbAverageTemperature.Text = "";
            tbAnnelingTemperature.Text = "";
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is only valid while the left button is down, so this check keeps ordinary
            // mouse moves from calling it.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

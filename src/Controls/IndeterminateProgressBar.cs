/*
 * Fakes an endless progress animation by keeping the built-in indeterminate mode off and cycling
 * Value through 0–100 on a 100 ms DispatcherTimer. The hiding IsIndeterminate property starts and
 * stops that timer and reports whether it is running.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PellaRa.BridaRa.View.UI.Controls
{
    using Timer = System.Windows.Threading.DispatcherTimer;
    public class IndeterminateProgressBar : ProgressBar
    {
        private Timer timer = new Timer();

        public IndeterminateProgressBar()
        {
            base.IsIndeterminate = false;
            Minimum = 0;
            Maximum = 100;
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = TimeSpan.FromMilliseconds(100);
        }

        public new bool IsIndeterminate
        {
            get { return timer.IsEnabled; }
            set
            {
                if (value) Start();
                else Stop();
            }
        }

        private void Start()
        {
            // This assignment goes through the new property, so Stop runs first and resets the
            // timer and Value before Value becomes 12.5 and the timer restarts.
            IsIndeterminate = false;
            Minimum = 0;
            Maximum = 100;
            Value = Maximum / 8;
            timer.Start();
        }

        private void Stop()
        {
            timer.Stop();
            Value = 0;
        }

        public void ProcessForward(double percent)
        {
            Dispatcher.Invoke(new Action(delegate
            {
                // percent is a fraction of Maximum and the value wraps, so Value 90 with 0.25
                // becomes (90 + 25) % 100 = 15.
                Value = (Value + Maximum * percent) % Maximum;
            }), DispatcherPriority.Input);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Steps by 10 and wraps: 12.5, 22.5, …, 92.5, then 2.5.
            Value = (Value + Maximum / 10) % Maximum;
        }
    }
}

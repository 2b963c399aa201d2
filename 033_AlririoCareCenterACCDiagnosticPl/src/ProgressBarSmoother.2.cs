/*
 * Moves a ProgressBar and its percentage TextBlock toward a target in timed steps. Setting Target,
 * or constructing with one, computes a step size and applies the first step immediately; each
 * later step comes from a System.Timers.Timer tick that stops the timer, applies one step and
 * restarts it while the value is below target. _dCurrent is tracked here, and each step is shown
 * through SetPercent.
 */
using System.Threading;
using System.Timers;
using System.Windows.Controls;
using Timer = System.Timers.Timer;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    public class ProgressBarSmoother
    {
        /// <summary>
        /// Shared by all instances: a gap of at least 10 is covered in 10 steps, one every 100 ms.
        /// </summary>
        private static int _iProgressSteps = 10;
        private static double _dTimerStep = 100;

        private ProgressBar _pProgressBar;
        private TextBlock _pTextBlock;
        private double _dCurrent;
        private double _dTarget;
        private double _dStep;
        private Timer _pTimer = new Timer();

        public ProgressBarSmoother(ProgressBar progressBar, TextBlock textBlock)
        {
            _pProgressBar = progressBar;
            _pTextBlock = textBlock;
            _dCurrent = _pProgressBar.Value;
        }

        public void Visible_Collapsed()
        {
            _pProgressBar.Visibility = System.Windows.Visibility.Collapsed;
            _pTextBlock.Visibility = System.Windows.Visibility.Collapsed;
        }

        public void Visible()
        {
            _pProgressBar.Visibility = System.Windows.Visibility.Visible;
            _pTextBlock.Visibility = System.Windows.Visibility.Visible;
        }

        public ProgressBarSmoother(ProgressBar progressBar, TextBlock textBlock, double target) : this(progressBar, textBlock)
        {
            _dTarget = target;
            BeginUpdateProgress();
        }

        public void Release()
        {
            _pTimer.Stop();
        }

        public double Target
        {
            get
            {
                return _dTarget;
            }
            set
            {
                _pTimer.Stop();

                _dTarget = value;

                BeginUpdateProgress();
            }
        }

        private void BeginUpdateProgress()
        {
            // Example: 20 to 70 gives 5 per step. A gap under 10, or a target below the current
            // value, gives a step of 1; a lower target is then reached in one step by the clamp in
            // UpdateProgress.
            _dStep = (_dTarget - _dCurrent) / _iProgressSteps;

            if (_dStep < 1)
                _dStep = 1;

            UpdateProgress();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _pTimer.Stop();

            UpdateProgress();
        }

        private void StartTimer()
        {
            // Removing before adding keeps exactly one Elapsed handler attached however often the
            // timer restarts.
            _pTimer.Elapsed -= Timer_Elapsed;
            _pTimer.Elapsed += Timer_Elapsed;
            _pTimer.Interval = _dTimerStep;
            _pTimer.Start();
        }

        private void UpdateProgress()
        {
            _dCurrent += _dStep;

            if (_dCurrent >= _dTarget)
            {
                _dCurrent = _dTarget;
            }


            // Elapsed runs on a pool thread, so the bar and text are updated on the dispatcher;
            // the text truncates, so 99.5 shows "99%".
            _pProgressBar.Dispatcher.Invoke(() =>
            {
                _pProgressBar.SetPercent(_dCurrent);
                _pTextBlock.Text = ((int)_dCurrent).ToString() + "%";
            });

            if (_dCurrent < _dTarget)
            {
                StartTimer();
            }
        }
    }
}

/*
 * Moves WPF progress bars toward a percentage. ProgressBarSmoother advances its own current value
 * toward a target by a tenth of the starting gap per timer tick, at least 1. Each tick goes
 * through the SetPercent extension, which eases upward moves and jumps downward ones. The timer
 * fires on a pool thread, so every step is applied through the progress bar's Dispatcher, which
 * also updates the paired text block.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Timers;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    // Extension methods must be defined in a static class
    public static class ProgressBarExtensions
    {
        // This is the extension method.
        // The first parameter takes the "this" modifier
        // and specifies the type for which the method is defined.
        public static void SetPercent(this ProgressBar progressBar, double percentage)
        {
            DoubleAnimation animation;
            // Upward changes animate over the 0.1 s duration; equal or lower values are applied at
            // once by a zero-length animation.
            if (percentage > progressBar.Value)
            {
                animation = new DoubleAnimation(percentage, duration);
            }else
            {
                animation = new DoubleAnimation(percentage,TimeSpan.FromSeconds(0));
            }
            // SnapshotAndReplace starts the new animation from the bar's current animated value,
            // so overlapping calls do not jump back to the base value.
            progressBar.BeginAnimation(ProgressBar.ValueProperty, animation, HandoffBehavior.SnapshotAndReplace);
        }
        private static TimeSpan duration = TimeSpan.FromSeconds(.1);
    }
    public class ProgressBarSmoother
    {
        static int _iProgressSteps = 10;
        Timer _pTimer = new Timer();
        static double _dTimerStep = 100;
        TextBlock _pTextBlock;
        /// <summary>
        /// _dCurrent is the value last shown, _dTarget the goal, _dStep the amount added on each
        /// tick.
        /// </summary>
        double _dCurrent, _dTarget, _dStep;
        ProgressBar _pProgressBar;
        public ProgressBarSmoother(ProgressBar progressBar,TextBlock textBlock)
        {
            this._pProgressBar = progressBar;
            this._pTextBlock = textBlock;
            // Starting from the bar's value measures the first step from what is already
            // displayed.
            this._dCurrent = this._pProgressBar.Value;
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

        public ProgressBarSmoother(ProgressBar progressBar,TextBlock textBlock, double target)
            : this(progressBar,textBlock)
        {
            this._dTarget = target;
            // Starts moving at once; the first step runs on the calling thread.
            this.BeginUpdateProgress();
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
                // Stopping first keeps a pending tick from advancing with the old step while the
                // new one is computed.
                _pTimer.Stop();
                _dTarget = value;
                BeginUpdateProgress();
            }
        }
        void BeginUpdateProgress()
        {
            // Example: current 20, target 75 gives a step of 5.5, so about ten 100 ms ticks.
            // Target below current gives a negative step, clamped to 1; the first update
            // overshoots past the target, is set back to it, and the bar drops in one move.
            _dStep = ((_dTarget - _dCurrent) / _iProgressSteps);
            if (_dStep < 1.0)
                _dStep = 1.0;
            UpdateProgress();
        }
        void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping makes each tick one-shot; UpdateProgress re-arms the timer only while the
            // target is still ahead.
            _pTimer.Stop();
            UpdateProgress();
        }
        void StartTimer()
        {
            // Removing before adding keeps exactly one Elapsed handler however often the timer is
            // restarted.
            _pTimer.Elapsed -= Timer_Elapsed;
            _pTimer.Elapsed += Timer_Elapsed;
            _pTimer.Interval = _dTimerStep;
            _pTimer.Start();
        }
        void UpdateProgress()
        {
            _dCurrent += _dStep;
            if (_dCurrent >= _dTarget)
                _dCurrent = (double)_dTarget;
            // Invoke waits until the UI thread has applied the value, so the next tick is armed
            // only after this step is shown; the text shows the value truncated to an integer.
            _pProgressBar.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        _pProgressBar.SetPercent(_dCurrent);
                        this._pTextBlock.Text = ((int)_dCurrent).ToString()+"%";
                    }
                )
            );
            if (_dCurrent < _dTarget)
                StartTimer();
        }
    }
}

/*
 * Moves a scroll offset from a start value to a target one pixel per DispatcherTimer tick, calling
 * back with each new value. AnimationStart attaches one of two tick handlers, depending on
 * direction, and starts the timer. Each handler stops the timer when it reaches the target, and
 * AnimationStop detaches both handlers. Only one animation runs at a time, because starts made
 * while the timer is enabled are ignored.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Alririo.CareCenter.ACCUtilities;
namespace Alririo.CareCenter.ACCUIElements
{
    public class TopTabAnimationController
    {
        public delegate void AnimationUpdeter(int Offset);
        public AnimationUpdeter _animationCallBack;
        private DispatcherTimer _Timer;
        public int _TransitionPixel;
        public int _IntervalNanoSecond;
        private int _original;
        private int _desternation;
        public TopTabAnimationController(int transitionPixel = 1, int nanoSecond = 5000)
        {
            int Dpi = CheckEnvironment.Instance.CheckDPI();
            // Integer division, so 96 and 120 DPI both give 1 pixel, and 192 DPI gives 2.
            _TransitionPixel = (Dpi / 96) * transitionPixel;
            _IntervalNanoSecond = nanoSecond;
            _Timer = new DispatcherTimer();
            // TimeSpan's single-argument constructor takes 100-nanosecond ticks, so the default
            // 5000 means 0.5 milliseconds.
            _Timer.Interval = new TimeSpan(_IntervalNanoSecond);
        }

        public void AnimationStart(int offsetOraginal,int offsetDesternation,AnimationUpdeter _event)
        {
            // While a previous animation runs, the new target is dropped rather than queued; equal
            // start and target values start nothing.
            if (_Timer.IsEnabled) { return; }

            if (offsetOraginal == offsetDesternation)
                return;

            _original = offsetOraginal;
            _desternation = offsetDesternation;

            // Assigning replaces any callback registered by an earlier start.
            _animationCallBack = _event;

            // Handlers are attached only here and detached in AnimationStop, so at most one is
            // attached while the timer runs.
            if (offsetOraginal > offsetDesternation)
                _Timer.Tick += ShiftToRight;
            else if (offsetOraginal < offsetDesternation)
                _Timer.Tick += ShiftToLeft;


            _Timer.Start();
        }
        /// <summary>
        /// Counts the offset down by one per tick; with a step of 1 the equality check is hit
        /// exactly, so going from 224 to 0 takes 224 ticks.
        /// </summary>
        private void ShiftToRight(Object sender, EventArgs e)
        {
            _original -= 1;
            _animationCallBack(_original);
            if (_original == _desternation)
            {
                AnimationStop();
            }
        }

        /// <summary>
        /// Counts the offset up by one per tick toward a larger target.
        /// </summary>
        private void ShiftToLeft(Object sender, EventArgs e)
        {
            _original += 1;
            _animationCallBack(_original);
            if (_original == _desternation)
            {
                AnimationStop();
            }
        }

        /// <summary>
        /// Does nothing unless the timer is running; removing a handler that is not attached is a
        /// no-op.
        /// </summary>
        public void AnimationStop()
        {
            if (_Timer == null) return;
            if (!_Timer.IsEnabled) return;
            _Timer.Stop();
            _Timer.Tick -= ShiftToLeft;
            _Timer.Tick -= ShiftToRight;
        }
    }
}

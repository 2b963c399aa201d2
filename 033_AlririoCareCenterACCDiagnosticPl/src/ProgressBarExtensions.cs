/*
 * Sets a ProgressBar's value through an animation, so increases glide and decreases snap.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    public static class ProgressBarExtensions
    {
        private static TimeSpan duration = TimeSpan.FromSeconds(0.1);
        public static void SetPercent(this ProgressBar progressBar, double percentage)
        {
            DoubleAnimation animation;
            // At or below the current value the zero-length animation jumps at once: 40 to 30
            // snaps, 40 to 55 glides over 0.1 s. SnapshotAndReplace replaces any running
            // animation.
            if (percentage <= progressBar.Value)
            {
                animation = new DoubleAnimation(percentage, System.TimeSpan.FromSeconds(0));

            }
            else
            {
                animation = new DoubleAnimation(percentage, duration);
            }
            progressBar.BeginAnimation(ProgressBar.ValueProperty, animation, HandoffBehavior.SnapshotAndReplace);
        }
    }
}

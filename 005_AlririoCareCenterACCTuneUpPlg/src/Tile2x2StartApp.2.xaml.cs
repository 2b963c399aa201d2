/*
 * Tile whose speed pin image UpdateTile rotates to show a startup value; the constructor fills the
 * title and plugin name from application resources.
 */
using System;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// Interaction logic for Tile2x2StartApp.xaml
    /// </summary>
    public  partial class Tile2x2StartApp
    {
        // Member data

        public double StartupLoadingScore = -90;
        public TuneupSpeedPinAnimationEventHandler m_pStartupPerfSpeedEvent;

        /// <summary>
        /// Initialize instance
        /// </summary>
        public Tile2x2StartApp()
        {
            InitializeComponent();
            string sTitleStartup = Application.Current.FindResource("MUI_StartupTileDescription") as string;

                txtTileTitle.Text = sTitleStartup;

             pluginName.Text = (string)System.Windows.Application.Current.FindResource("Tuneup_Title");
        }

        /// <summary>
        /// Update Tile values
        /// </summary>
        /// <param name="BootValue"></param>
        public void UpdateTile(double BootValue)
        {
            // Animates the pin's RotateTransform angle from its current value to BootValue over
            // 2.5 seconds, so BootValue is an angle in degrees; the RenderTransform must be a
            // RotateTransform or the cast throws. Invoke lets callers on other threads use it.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // animation
                TimeSpan t = TimeSpan.FromMilliseconds(2500);
                DoubleAnimation newAnimation = new DoubleAnimation(BootValue, t);
                ((RotateTransform)this.img_SpeedPin.RenderTransform).BeginAnimation(RotateTransform.AngleProperty, newAnimation);
            }));
        }
    }
}

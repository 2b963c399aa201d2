/*
 * Shows the startup tile with a speed-pin image. The constructor loads the tile title and plugin
 * name from application resources. UpdateTile turns the pin to a given angle on the UI thread.
 */
using System;
using System.Windows.Media.Animation;


namespace Alririo.CareCenter.ACCTuneUpPlg
{
	/// <summary>
	/// Tile2x2StartApp.xaml 的互動邏輯
	/// </summary>
	public partial class Tile2x2StartApp
	{
        public TuneupSpeedPinAnimationEventHandler m_pStartupPerfSpeedEvent;
        public double StartupLoadingScore = -90.0;

        public Tile2x2StartApp()
		{
			InitializeComponent();
            string startTile = System.Windows.Application.Current.FindResource("MUI_StartupTileDescription") as string;
            this.txtTileTitle.Text = startTile;
            this.pluginName.Text = (string)System.Windows.Application.Current.FindResource("Tuneup_Title");
        }

        public void UpdateTile(double BootValue)
        {
            this.Dispatcher.Invoke(new Action(delegate()
            {
                TimeSpan timespan = TimeSpan.FromMilliseconds(2500.0);
                // The animation has only a target value, so it runs from the pin's current angle
                // to BootValue over 2.5 seconds. A repeated call therefore continues from wherever
                // the previous animation left the pin.
                DoubleAnimation animation = new DoubleAnimation(BootValue, timespan);
                
                // The cast needs the image's RenderTransform to be a RotateTransform. Any other
                // transform throws InvalidCastException inside Invoke.
                var img = (System.Windows.Media.RotateTransform)this.img_SpeedPin.RenderTransform;
                img.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, animation);

            }));
        }
    }
}

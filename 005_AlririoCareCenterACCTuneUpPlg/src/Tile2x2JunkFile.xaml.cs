/*
 * Shows a tuneup tile whose description line reports the junk-file size. The constructor fills the
 * title and first description from application resources. UpdateJunkFileSize is attached as a
 * handler to a junk-file control's size event, and it rewrites the size line on the UI thread.
 */
using Alririo.CareCenter.ACCTuneUpPlg;
using System;
using System.Windows;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
	/// <summary>
	/// Tile2x2JunkFile.xaml 的互動邏輯
	/// </summary>
	public partial class Tile2x2JunkFile
	{
		public Tile2x2JunkFile()
		{
			InitializeComponent();
            txtTileTitle.Text = (string)System.Windows.Application.Current.FindResource("Tuneup_Title");
            txtTileDescription1.Text = (string)System.Windows.Application.Current.FindResource("JunkFiles");
        }

        public void UpdateJunkFileSize(object sender, JunkFileSizeEventArgs e)
        {
            SizePresent present = e.Present;
            try
            {
                // Dispatcher.Invoke blocks the caller until the text is set on the UI thread. Any
                // exception, whether from the dispatcher or from inside the delegate, is
                // swallowed, so the event raiser does not see it.
                base.Dispatcher.Invoke(delegate
                {
                    try
                    {
                        // With Smaller empty, a Size of 12 and a Unit of "MB" give "(12 MB)".
                        // Otherwise Smaller is put in front, inside the same parentheses.
                        if (present.Smaller == string.Empty)
                        {
                            this.txtTileDescription.Text = "(" + present.Size.ToString() + " " + present.Unit + ")";
                        }
                        else
                        {
                            this.txtTileDescription.Text = "(" + present.Smaller + " " + present.Size.ToString() + " " + present.Unit + ")";
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
                return;
            }
            catch (Exception)
            {
                return;
            }
        }
	}
}

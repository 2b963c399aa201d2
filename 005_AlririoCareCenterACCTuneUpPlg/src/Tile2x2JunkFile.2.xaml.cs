/*
 * Tile showing the tune-up title, the junk-files label and a size in parentheses that
 * UpdateJunkFileSize sets each time its event fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// Interaction logic for Tile2x2JunkFile.xaml
    /// </summary>
    public partial class Tile2x2JunkFile
    {
        /// <summary>
        /// Initialize instance
        /// </summary>
        public Tile2x2JunkFile()
        {
            InitializeComponent();
            txtTileTitle.Text = (string)Application.Current.FindResource("Tuneup_Title");
            txtTileDescription1.Text = (string)Application.Current.FindResource("JunkFiles");
        }

        /// <summary>
        /// Update junk file size
        /// </summary>
        /// <param name="sender">instance</param>
        /// <param name="e">Event arguments</param>
        public void UpdateJunkFileSize(object sender, JunkFileSizeEventArgs e)
        {
            SizePresent Present = e.Present;

            try
            {
                // Invoke runs the update on the tile's UI thread, so the handler can be raised
                // from another thread; exceptions inside or from the dispatch are swallowed and
                // the old text stays.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // Size 1.5 with unit GB gives "(1.5 GB)"; a non-empty Smaller goes in
                        // front of the size inside the parentheses.
                        if (Present.Smaller == string.Empty)
                        {
                            txtTileDescription.Text = "(" + Present.Size.ToString() + " " + Present.Unit + ")";
                        }
                        else
                        {
                            txtTileDescription.Text = "(" + Present.Smaller + " " + Present.Size.ToString() + " " + Present.Unit + ")";
                        }
                    }
                    catch (Exception)
                    {
                        //Nothing todo
                    }
                }));
            }
            catch (Exception)
            {
                //Nothing todo
            }
        }
    }
}

/*
 * Fills a tile with the system drive's name, a used-space bar and a free-space text. The
 * constructor clears these fields and starts a DispatcherTimer whose first tick reads the drive
 * once through TuneupUtility, then stops and unhooks the timer, so the values load once, after
 * construction, on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// Interaction logic for Tile2x2DiskCleaner.xaml
    /// </summary>
    public partial class Tile2x2DiskCleaner
    {
        private System.Windows.Threading.DispatcherTimer _Timer;

        /// <summary>
        /// Initialize instance
        /// </summary>
        public Tile2x2DiskCleaner()
        {
            InitializeComponent();
            textDiskName.Text =  "";
            DiskSizeBar.Maximum = 100;
            DiskSizeBar.Value = 0;
            textFreeSize.Text =  "";
            txtTileTitle.Text = (string)Application.Current.FindResource("Tuneup_Title");
            // List Disk
            ListDisk();
        }

        /// <summary>
        /// Update Junk Information
        /// </summary>
        /// <param name="usingSize">Disk Bar Percentage</param>
        /// <param name="diskName">Disk name</param>
        /// <param name="diskFreeSize">Disk free size</param>
        public void UpdateJunkTileValues(int usingSize, string diskName, string diskFreeSize)
        {
            // A usage of 0 or below leaves the previous name, bar value and free-space text in
            // place.
            if (usingSize > 0)
            {
                textDiskName.Text = diskName;
                DiskSizeBar.Value = usingSize;
                textFreeSize.Text = diskFreeSize;
            }
        }

        /// <summary>
        /// Start a one-shot timer that loads the system drive space
        /// </summary>
        public void ListDisk()
        {
            _Timer = new System.Windows.Threading.DispatcherTimer();
            // The TimeSpan(long) constructor takes ticks, so 5000 gives half a millisecond and the
            // tick comes as soon as the dispatcher is free.
            _Timer.Interval = new TimeSpan(5000);
            _Timer.Tick += new EventHandler(LoadDiskSpace);
            _Timer.Start();
        }

        /// <summary>
        /// Show the used and free space of the system drive
        /// </summary>
        private void LoadDiskSpace(object sender, EventArgs e)
        {
            // Ticks that arrive after the timer was stopped return at once.
            if (_Timer == null) { return; }
            if (!_Timer.IsEnabled) { return; }

            try
            {
                DriveInfo _pSystemDriveInfo = TuneupUtility.Instance.GetSystemDriveInfo();

                if (_pSystemDriveInfo != null)
                {
                    SizePresent Present = TuneupUtility.Instance.ConvertSizePresent(_pSystemDriveInfo.TotalFreeSpace, 0);
                    TuneupUtility.Instance.DiskNameConvert(_pSystemDriveInfo.Name);

                    this.Dispatcher.Invoke(new Action(() =>
                    {

                        string diskName = _pSystemDriveInfo.Name;
                        string diskFreeSize;
                        // A non-empty Smaller is put before the size and unit; both forms end with
                        // a space.
                        if (Present.Smaller == string.Empty)
                        {
                            diskFreeSize = Present.Size.ToString() + " " + Present.Unit + " ";
                        }
                        else
                        {
                            diskFreeSize = Present.Smaller + " " + Present.Size.ToString() + " " + Present.Unit + " ";
                        }

                        // Used percentage in integer arithmetic, truncated: a 500 GB drive with
                        // 125 GB free gives (375 * 100) / 500 = 75.
                        int usingSize = (int)(((_pSystemDriveInfo.TotalSize - _pSystemDriveInfo.TotalFreeSpace) * 100) / _pSystemDriveInfo.TotalSize);


                        UpdateJunkTileValues(usingSize, diskName, (string)Application.Current.FindResource("MUI_Free") + " : " + diskFreeSize);
                    }));
                }
            }
            catch (Exception)
            {         
                //Nothing todo
            }
            finally
            {
                // Runs even after an exception, which the catch ignores, so this timer does not
                // tick again; removing a new delegate for the same method detaches the handler
                // that ListDisk added.
                _Timer.Stop();
                _Timer.Tick -= new EventHandler(LoadDiskSpace);
            }
        }
    }
}

/*
 * A tile showing the system drive's name, a bar of used space in percent and a free-space caption.
 * The constructor clears the fields and starts a 5-second DispatcherTimer. Its first tick reads
 * the drive through TuneupUtility, fills the tile, then stops the timer and detaches the handler.
 * The tile is therefore filled once, about five seconds after it is created.
 */
namespace Alririo.CareCenter.ACCTuneUpPlg
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for Tile2x2DiskCleaner.xaml
    /// </summary>
    public partial class Tile2x2DiskCleaner : UserControl
    {
        #region Constructor and Destructor
        private DispatcherTimer _Timer;
        public Tile2x2DiskCleaner()
        {
            InitializeComponent();
            textDiskName.Text = "";
            DiskSizeBar.Maximum = 100;
            DiskSizeBar.Value = 0;
            textFreeSize.Text = "";
            txtTileTitle.Text = (string)Application.Current.FindResource("Tuneup_Title");

            ListDisk();
        }
        #endregion


        /// <summary>
        /// Ignores calls with a usingSize of zero or less, so a drive reported as 0 % used leaves
        /// the tile as it was.
        /// </summary>
        public void UpdateJunkTileValues(int usingSize, string diskName, string diskFreeSize)
        {
            if (usingSize > 0)
            {
                textDiskName.Text = diskName;
                DiskSizeBar.Value = usingSize;
                textFreeSize.Text = diskFreeSize;
            }
                
        }

        public void ListDisk()
        {
            _Timer = new DispatcherTimer();
            _Timer.Interval = TimeSpan.FromMilliseconds(5000);
            _Timer.Tick += new EventHandler(LoadDiskSpace);
            _Timer.Start();
        }

        private void LoadDiskSpace(object sender, EventArgs e)
        {
            // Guards against a tick that arrives after the timer was cleared or stopped.
            if (_Timer == null)
                return;
            if (!_Timer.IsEnabled)
                return;

            try
            {
                System.IO.DriveInfo _pSystemDriveInfo = TuneupUtility.Instance.GetSystemDriveInfo();

                if (_pSystemDriveInfo != null)
                {
                    SizePresent sizePresent = TuneupUtility.Instance.ConvertSizePresent(_pSystemDriveInfo.TotalFreeSpace, 0);

    
                    String DiskName = TuneupUtility.Instance.DiskNameConvert(_pSystemDriveInfo.Name);

                    this.Dispatcher.Invoke(new Action(delegate
                    {
                        string name = _pSystemDriveInfo.Name;
                        string freespace = "";
                        // When Smaller is not empty it goes before the size and unit; otherwise
                        // the text is just the size and unit, each followed by a space.
                        if (sizePresent.Smaller == string.Empty)
                        {
                            freespace = sizePresent.Size.ToString() + " " + sizePresent.Unit + " ";
                        }
                        else
                        {
                            freespace = sizePresent.Smaller + " " + sizePresent.Size.ToString() + " " + sizePresent.Unit + " ";
                        }
                        // Integer percent of used space, multiplied before dividing in long
                        // arithmetic. For example, a 500 GB drive with 125 GB free gives (500 −
                        // 125) × 100 / 500 = 75.
                        int usingSize = (int)((_pSystemDriveInfo.TotalSize - _pSystemDriveInfo.TotalFreeSpace) * 100 / _pSystemDriveInfo.TotalSize);

                        UpdateJunkTileValues(usingSize, name, (String)Application.Current.FindResource("MUI_Free") + " : " + freespace);
                    }));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on every path, including failures, so the tile never retries. Removing a
                // new delegate for the same method detaches the original handler.
                _Timer.Stop();
                _Timer.Tick -= new EventHandler(LoadDiskSpace);
            }
        }
    }
}

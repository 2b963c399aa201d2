/*
 * A WPF user control that shows one partition as a row in a disk defragment and optimize list,
 * with its label, drive name, type icon, last-run text, fragmentation level and a selection
 * checkbox. The constructor stores the drive data, formats the last-run text and registers for
 * running-status callbacks. DiskInit fills the visuals when the control loads and again on each
 * Update. Status callbacks are marshalled through the Dispatcher into ChangeStatus, which switches
 * between the normal, analyzing, optimizing and waiting grids and raises the select-all events.
 * Checkbox and cancel clicks raise events carrying this instance to the owner unless the row is
 * locked.
 */
using ACCPipes;
using Monitor_daNetLib4;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using Alririo.CareCenter.Plugin.ACCPlugin;
using Alririo.CareCenter.HDDType;
using Alririo.CareCenter.ACCUtilities;
using System.Windows.Automation;
using LogDebug;
using System.Windows.Threading;
using System.Globalization;
using DriveType = System.IO.DriveType;
 
namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// Interaction logic for Disk.xaml; one instance represents a partition.
    /// </summary>
    public partial class Disk : UserControl
    {
        /// <summary>
        /// Every per-disk event passes the Disk that raised it, so a handler shared by many rows
        /// can tell which partition acted.
        /// </summary>
        public delegate void Delegate(Disk drive);
        public delegate void DelegateModifyUI();

        private string _volumeId;
        /// <summary>
        /// Drive name used as the row's key: it is shown in parentheses, matched against status
        /// updates, used as the registry value name and passed to DiskDefragManager.
        /// </summary>
        public string _name ;
        private string _label;
        private string _format;
        private int _fragment;
        /// <summary>
        /// Display text rather than a date: a short date, the localized "never" resource, or empty.
        /// Empty hides the last-run row in DiskInit.
        /// </summary>
        private string _lastRunTime;
        public DriveType _type;
        private DefragStatus _status;
        public HDDType.DriveType _diskType;

        public DiskWqlEventQuery m_DiskEventQuery;
        /// <summary>
        /// When true, the checkbox and cancel handlers raise no events. DiskInit sets it for
        /// removable, SSD and eMMC drives and clears it for the rest.
        /// </summary>
        public bool m_nLockCheckBox = false;
        /// <summary>
        /// Created lazily on the first CheckDefragIsDoing call.
        /// </summary>
        private MonitorDataHelper _dataHelper ;

        public event Delegate cancelObj;
        public event Delegate checkedObj;
        public event Delegate uncheckedObj;

        // event for update selectAll checkbox text and status
        public event DelegateModifyUI tellUIEnableSelectAll;
        public event DelegateModifyUI tellUIDisableSelectAll;

        /// <summary>
        /// The fragment percentage arrives as text, and a lastRunTime of DateTime.MinValue means
        /// the drive has never been optimized.
        /// </summary>
        public Disk(string volumeId, string name, string label, string format, string fragment, DateTime lastRunTime, DriveType type, Alririo.CareCenter.HDDType.DriveType diskType, DefragStatus status = DefragStatus.Waiting)
        {
            // InitializeComponent must run before LoadResource, because LoadResource sets
            // properties on the named elements that the XAML creates.
            InitializeComponent();
            LoadResource();

            _volumeId = volumeId;
            _name = name;
            _label = label;
            _format = format;
            _type = type;

            _diskType = diskType;
            _status = status;

            // Null or empty text counts as 0%. Any other text must parse as an integer, or
            // Convert.ToInt32 throws. For example "12" gives 12, which DiskInit later shows as a
            // caution level.
            if (string.IsNullOrEmpty(fragment))
                _fragment = 0;
            else
                _fragment = Convert.ToInt32(fragment);  

            // With no recorded run, only a fixed HDD gets the "never" text. Every other
            // combination gets an empty string, which hides the last-run row.
            if (lastRunTime == DateTime.MinValue)
            {
                if (_type == DriveType.Fixed)
                {
                    if(_diskType == HDDType.DriveType.HDD)
                        _lastRunTime = (string)Application.Current.FindResource("MUI_Never");
                    else
                        _lastRunTime = string.Empty;
                }
                else
                {
                    _lastRunTime = string.Empty;
                }

            }
            else
            {
                // Formatted with the short date pattern of the current culture.
                _lastRunTime = lastRunTime.ToString("d");
            }

            m_DiskEventQuery = new DiskWqlEventQuery(this);
            // The UI is filled in DiskInit only once the control is loaded, not in the
            // constructor.
            this.Loaded += Disk_Loaded;
            Log.i("[Disk] name = " + name);

            // Compares the parent culture's name, so any Arabic regional culture under "ar" lays
            // the row out right to left.
            if (CultureInfo.CurrentUICulture.Parent.Name.ToLower().Equals("ar", StringComparison.CurrentCultureIgnoreCase))
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }

            try
            {
                // Subscribes RunningStatus under the Disk object name. Any exception is swallowed,
                // so construction still succeeds but the row then gets no live status updates.
                MonitorToUICallBackTable.Instance.AddRunningStatusChangeEvent(MonitorEnums.MonitorObjectNames.Disk.ToString(), RunningStatus);
            }
            catch (Exception)
            {                
            }
            // Starts with every status-specific element collapsed; ChangeStatus and DiskInit
            // reveal what each state needs.
            Initial_Narrator(); 
        }

        /// <summary>
        /// Collapses the analyzing, optimizing and waiting texts, the three cancel buttons and the
        /// defrag-level image, and takes each wrapping ItemsControl out of the tab order.
        /// </summary>
        private void Initial_Narrator()
        {
            tbkAnalyzingItemsControl.Visibility = Visibility.Collapsed;
            tbkAnalyzingItemsControl.IsTabStop = false;
            tbkAnalyzing.Visibility = Visibility.Collapsed;

            btnCancelAnalyzeItemsControl.Visibility = Visibility.Collapsed;
            btnCancelAnalyzeItemsControl.IsTabStop = false;
            btnCancelAnalyze.Visibility = Visibility.Collapsed;

            tbkOptimizingItemsControl.Visibility = Visibility.Collapsed;
            tbkOptimizingItemsControl.IsTabStop = false;
            tbkOptimizing.Visibility = Visibility.Collapsed;

            tbkWaitingItemsControl.Visibility = Visibility.Collapsed;
            tbkWaitingItemsControl.IsTabStop = false;
            tbkWaiting.Visibility = Visibility.Collapsed;

            btnCancelWaitingItemsControl.Visibility = Visibility.Collapsed;
            btnCancelWaitingItemsControl.IsTabStop = false;
            btnCancelWaiting.Visibility = Visibility.Collapsed;

            btnCancelOptimizeItemsControl.Visibility = Visibility.Collapsed;
            btnCancelOptimizeItemsControl.IsTabStop = false;
            btnCancelOptimize.Visibility = Visibility.Collapsed;

            imgDefragLevelItemsControl.Visibility = Visibility.Collapsed;
            imgDefragLevelItemsControl.IsTabStop = false;

            imgDefragLevel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sets the colors depending on the model type.
        /// </summary>
        private void LoadResource()
        {
            // AIO models get dark text on a light gray background, and all other models get light
            // text on a dark background. Only AIO also switches both waiting animations to the
            // circle style.
            BrushConverter converter = new BrushConverter();
            Brush forecolor;
            Brush bgcolor;

            if (CheckEnvironment.Instance.CheckModelType() == ModelType.AIO)
            {
                forecolor = (Brush)converter.ConvertFrom("#FF333333");
                bgcolor = (Brush)converter.ConvertFrom("#FFE7E7E7");
            }
            else
            {
                forecolor = (Brush)converter.ConvertFrom("#FFE5E5E5");
                bgcolor = (Brush)converter.ConvertFrom("#2e2e2e");
            }

            tbkDrive.Foreground = forecolor;
            tbkLastRun.Foreground = forecolor;
            tbkDefragLevel.Foreground = forecolor;
            tbkAnalyzing.Foreground = forecolor;
            tbkOptimizing.Foreground = forecolor;
            tbkWaiting.Foreground = forecolor;

            grDisk.Background = bgcolor;

            if (CheckEnvironment.Instance.CheckModelType() == ModelType.AIO)
            {
                OptimizingWaiting.Type = ACCUIElements.WaitingAnimation.WattingStyle.Circle;
                AnalyzingWaiting.Type = ACCUIElements.WaitingAnimation.WattingStyle.Circle;
            }
        }

        /// <summary>
        /// Reads a registry value named after this drive under the Disk object. It returns true
        /// only when the value reads "true" in any letter case; a missing value or any other text
        /// gives false.
        /// </summary>
        private bool CheckDefragIsDoing()
        {
            bool rlt = false;
            if (_dataHelper == null)
                _dataHelper = new MonitorDataHelper(MonitorEnums.Plugins.ACC_TUNEUP);

            var ret = (string)_dataHelper.GetRegistryKeyValue(MonitorEnums.MonitorObjectNames.Disk.ToString(), _name);
            if (ret != null && ret.ToString().ToLower().Equals("true"))
                rlt = true;

            return rlt;
        }

        /// <summary>
        /// Get Disk VolumeID
        /// </summary>
        /// <returns></returns>
        public string GetVolumeID()
        {
            return this._volumeId;
        }

        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Disk_Loaded(object sender, RoutedEventArgs e)
        {
            DiskInit();
        }

        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkBoxDisk_Checked(object sender, RoutedEventArgs e)
        {
            // While the row is locked, checking and unchecking never reach the owner, so
            // unsupported drives stay out of its selection.
            if (!m_nLockCheckBox)
            {
                this.checkedObj(this);
            }
        }
        private void checkBoxDisk_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!m_nLockCheckBox)
                this.uncheckedObj(this);
        }

        /// <summary>
        /// Cancel button of analyzing, optimizing and waiting fires "cancelObj".
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancelAnalyze_Click(object sender, RoutedEventArgs e)
        {
            // The owner is told to cancel only when the row is unlocked, but the cancel action is
            // reported through SendGAManager on every click.
            if (!m_nLockCheckBox)
            {
                this.cancelObj(this);
            }

            SendGAManager.Instance.SendGA(GADefine.ActionName.DiskAnalyzing, GADefine.ActionValue.Cancel, null);
        }

        /// <summary>
        /// Rebuilds the whole row from the current fields, so it can run repeatedly: once on Loaded
        /// and again after each Update.
        /// </summary>
        public void DiskInit()
        {
            ImageBrush img = new ImageBrush();

            if (_label != "")
                tbkLabel.Text = _label;
            else
            {
                // An empty label hides the label row and removes it from the tab order.
                tbkLabelItemsControl.Visibility = Visibility.Collapsed;
                tbkLabelItemsControl.IsTabStop = false;
            }
                
            string drive = "(" + _name + ")";
            tbkDrive.Text = drive;

            // Order matters: Removable is tested first, so a removable drive gets the USB icon and
            // is locked whatever its disk type. Only the final branch, reached by any disk type
            // other than SSD or eMMC, leaves the row unlocked.
            if (_type == DriveType.Removable) 
            {
                img = this.FindResource("ImgDiskTypeUSB") as ImageBrush;
                m_nLockCheckBox = true;
                checkBoxDisk.Opacity = 0.5;
            }
            else if (_diskType == Alririo.CareCenter.HDDType.DriveType.SSD )
            {
                img = this.FindResource("ImgDiskTypeSSD") as ImageBrush;
                m_nLockCheckBox = true;
                checkBoxDisk.Opacity = 0.5;
            }  
            else if(_diskType == Alririo.CareCenter.HDDType.DriveType.eMMC)
            {
                img = this.FindResource("ImgDiskTypeEMMC") as ImageBrush;
                m_nLockCheckBox = true;
                checkBoxDisk.Opacity = 0.5;
            }
            else
            {
                img = this.FindResource("ImgDiskTypeHDD") as ImageBrush;
                m_nLockCheckBox = false;
            }

            imgDrive.Source = img.ImageSource; 

            // The last-run row is visible exactly when this text is non-empty.
            tbkLastRun.Text = _lastRunTime;

            if (tbkLastRun.Text == "")
            {
                tbkLastRunItemsControl.Visibility = Visibility.Collapsed;
                tbkLastRunItemsControl.IsTabStop = false;
            }
            else
            {
                tbkLastRunItemsControl.Visibility = Visibility.Visible;
                tbkLastRunItemsControl.IsTabStop = true ;
            }; 

            // _fragment >= 10% => caution ; otherwise good
            img = new ImageBrush();
            // Unsupported drives show "Not Supported" and keep an empty brush, so the defrag-level
            // image stays hidden. Clearing _lastRunTime here does not affect this pass, because
            // tbkLastRun was already filled above.
            if (_diskType == Alririo.CareCenter.HDDType.DriveType.SSD || _diskType == Alririo.CareCenter.HDDType.DriveType.eMMC || _type == DriveType.Removable)
            {
                tbkDefragLevel.Text = (string)Application.Current.FindResource("MUI_Not_Supported");
                _lastRunTime = "";
            }
            else if (_lastRunTime == (string)Application.Current.FindResource("MUI_Never"))
            {
                tbkDefragLevel.Text = (string)Application.Current.FindResource("MUI_Unknown");
                img = this.FindResource("ImgDiskStatusUnknown") as ImageBrush;
            }
            else if (_fragment >= 10)
            {
                tbkDefragLevel.Text = this.FindResource("SystemCheckupNeedAttention") + " (" + _fragment + "%)";
                img = this.FindResource("ImgDiskStatusCaution") as ImageBrush;
            }
            else
            {
                tbkDefragLevel.Text = this.FindResource("SystemCheckupGood") + " (" + _fragment + "%)";
                img = this.FindResource("ImgDiskTypeStatusGood") as ImageBrush;
            }
            imgDefragLevel.Source = img.ImageSource;
            // The image and its wrapper are revealed only when a status brush with a source was
            // chosen.
            if (imgDefragLevel.Source != null)
            {
                imgDefragLevelItemsControl.Visibility = Visibility.Visible;
                imgDefragLevelItemsControl.IsTabStop = true;
                imgDefragLevel.Visibility = Visibility.Visible;
            }

            // The checkbox's enabled state is set only while the row is Normal or Waiting. During
            // Analyzing, Optimizing or Pausing it is left as it was.
            if (_status == DefragStatus.Normal || _status == DefragStatus.Waiting)
            {
                if (m_nLockCheckBox)
                {                  
                     checkBoxDisk.IsEnabled = false;                  
                }
                else
                {
                    checkBoxDisk.IsEnabled = true;
                } 
            }


            // If the registry reports a defragment in progress for this drive, the row goes
            // straight to the Optimizing view without waiting for a status callback.
            if (CheckDefragIsDoing() == true)   
            {
                _status = DefragStatus.Optimizing;
                ChangeStatus(_status);
            }

        }

        /// <summary>
        /// </summary>
        /// <param name="data"></param>
        private void RunningStatus(RunningStatusData data)
        {
            // Every item must be a DiskStatus_forUI, or the cast throws. Only the first item whose
            // disk name matches this row is applied, and the rest are ignored.
            if (data.argList == null) return;
            if (data.argList.Count < 1) return;

            foreach (object item in data.argList)
            {
                var disk = (DiskStatus_forUI)item;
                if (disk._diskName == _name)
                {
                    // Dispatcher.Invoke runs the update synchronously on the control's dispatcher,
                    // because ChangeStatus modifies UI elements.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        _status = ConvertStringToEnum_Plugins(disk._status); // convert string to DefragStatus
                        ChangeStatus(_status);
                    }));
                    break;
                }
            }
        }


        /// <summary>
        /// Matches the text against the DefragStatus member names, ignoring case, so "optimizing"
        /// gives Optimizing. Text that matches no member falls back to Normal, and a non-string
        /// argument fails the cast.
        /// </summary>
        public static DefragStatus  ConvertStringToEnum_Plugins(object _str)
        {
            string statusText = (string) _str;
            foreach (DefragStatus i in Enum.GetValues(typeof(DefragStatus)))
            {
                if (statusText.ToUpperInvariant() == i.ToString().ToUpperInvariant())
                {
                    return i;
                }
            }
            return DefragStatus.Normal;
        }

        public string GetName()
        {
            return _name;
        }

        public DefragStatus GetStatus()
        {
            return _status;
        }

        /// <summary>
        /// Each handled status leaves exactly one of the four grids visible and raises the matching
        /// select-all event. A status with no case, such as Normal, changes nothing here, although
        /// RunningStatus has already stored it in _status.
        /// </summary>
        public void ChangeStatus(DefragStatus status)
        {
            switch (status)
            {
                case DefragStatus.Waiting:
                    this._status = DefragStatus.Waiting;                   
                    grAnalyzing.Visibility = Visibility.Collapsed;
                    // Waiting shows the normal grid, the same view as an idle row, and re-enables
                    // select-all.
                    grNormal.Visibility = Visibility.Visible;
                    grOptimizing.Visibility = Visibility.Collapsed;
                    grWaiting.Visibility = Visibility.Collapsed;
                    CancelWaiting_Narrator();
                    tbkOptimizing_Narrator();
                    Analyzing_Narrator();
                    if (tellUIEnableSelectAll != null)
                        tellUIEnableSelectAll();
                    break;
                case DefragStatus.Analyzing:
                    this._status = DefragStatus.Analyzing;
                    // Reveals the analyzing text and its cancel button inside the analyzing grid,
                    // which is made visible next.
                    Disk_Analyzing_Narrator();
                    grAnalyzing.Visibility = Visibility.Visible;
                    grNormal.Visibility = Visibility.Collapsed;
                    grOptimizing.Visibility = Visibility.Collapsed;
                    grWaiting.Visibility = Visibility.Collapsed;
                    CancelWaiting_Narrator();
                    tbkOptimizing_Narrator();
                    if (tellUIDisableSelectAll != null)
                        tellUIDisableSelectAll();
                    break;
                case DefragStatus.Optimizing:
                    this._status = DefragStatus.Optimizing;
                    grOptimizing.Visibility = Visibility.Visible;
                    grAnalyzing.Visibility = Visibility.Collapsed;
                    grNormal.Visibility = Visibility.Collapsed;
                    grWaiting.Visibility = Visibility.Collapsed;
                    // Shows the optimizing text and its cancel button and hides the waiting cancel
                    // button. CancelWaiting_Narrator then repeats that hide.
                    tbkOptimizingItemsControl.Visibility = Visibility.Visible;
                    tbkOptimizing.Visibility = Visibility.Visible;
                    btnCancelWaitingItemsControl.Visibility = Visibility.Collapsed;
                    btnCancelWaiting.Visibility = Visibility.Collapsed;
                    CancelWaiting_Narrator();
                    btnCancelOptimizeItemsControl.Visibility = Visibility.Visible;
                    btnCancelOptimize.Visibility = Visibility.Visible;
                    Analyzing_Narrator();
                    if (tellUIDisableSelectAll != null)
                        tellUIDisableSelectAll();
                    break;
                case DefragStatus.Pausing:
                    this._status = DefragStatus.Pausing;
                    // Pausing reuses the waiting grid, and tbkOptimizing_Narrator fills it with
                    // the waiting text and the waiting cancel button.
                    grWaiting.Visibility = Visibility.Visible;
                    grAnalyzing.Visibility = Visibility.Collapsed;
                    grNormal.Visibility = Visibility.Collapsed;
                    grOptimizing.Visibility = Visibility.Collapsed;
                    tbkOptimizing_Narrator();
                    Analyzing_Narrator();
                    if (tellUIDisableSelectAll != null)
                        tellUIDisableSelectAll();
                    break;
            }
        }

        /// <summary>
        /// Hides only the analyzing text; the analyze cancel button keeps whatever visibility it
        /// had.
        /// </summary>
        public void Analyzing_Narrator()
        {
            tbkAnalyzingItemsControl.Visibility = Visibility.Collapsed;
            tbkAnalyzingItemsControl.IsTabStop = false;
            tbkAnalyzing.Visibility = Visibility.Collapsed;
        }
        public void CancelWaiting_Narrator()
        {
            btnCancelWaitingItemsControl.Visibility = Visibility.Collapsed;
            btnCancelWaiting.Visibility = Visibility.Collapsed;
        }

        public void Disk_Analyzing_Narrator()
        {
            tbkAnalyzingItemsControl.Visibility = Visibility.Visible;
            tbkAnalyzing.Visibility = Visibility.Visible;
            btnCancelAnalyze.Visibility = Visibility.Visible;
            btnCancelAnalyzeItemsControl.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Swaps the optimizing elements for the waiting elements: it hides the optimizing text and
        /// its cancel button, and shows the waiting text and its cancel button.
        /// </summary>
        public void tbkOptimizing_Narrator()
        {
            tbkOptimizingItemsControl.Visibility = Visibility.Collapsed;
            tbkOptimizing.Visibility = Visibility.Collapsed;
            tbkWaitingItemsControl.Visibility = Visibility.Visible;
            tbkWaiting.Visibility = Visibility.Visible;
            btnCancelWaitingItemsControl.Visibility = Visibility.Visible;
            btnCancelWaiting.Visibility = Visibility.Visible;
            btnCancelOptimizeItemsControl.Visibility = Visibility.Collapsed;
            btnCancelOptimize.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Only passes the drive name to DiskDefragManager; this method does not change the row's
        /// own status.
        /// </summary>
        public void DiskAnalyze()
        {
            DiskDefragManager.Analyze(this._name);
        }

        public void DiskOptimize()
        {
            DiskDefragManager.Optimize(this._name);
        }

        /// <summary>
        /// Keeps _volumeId and _status. The last-run rules differ from the constructor: SSD, eMMC
        /// and removable drives always get empty text, even with a real date. Every other drive
        /// with no recorded run gets "never", not just fixed ones.
        /// </summary>
        public void Update(string name, string label, string format, string fragment, DateTime lastRunTime, DriveType type, HDDType.DriveType diskType)
        {
            _name = name;
            _label = label;
            _format = format;
            // Same parsing as the constructor: empty means 0%, and non-numeric text throws.
            if (string.IsNullOrEmpty(fragment))
                _fragment = 0;
            else
                _fragment = Convert.ToInt32(fragment);

            if (diskType == Alririo.CareCenter.HDDType.DriveType.SSD || diskType == Alririo.CareCenter.HDDType.DriveType.eMMC || type == DriveType.Removable )
            {
                _lastRunTime = "";
            }
            else if (lastRunTime == DateTime.MinValue)
            {              
                _lastRunTime = (string)Application.Current.FindResource("MUI_Never");
            }
            else
            {
                _lastRunTime = lastRunTime.ToString("d");
            }

            _type = type ;
            _diskType = diskType;

            // Refreshes the visuals from the new values. This can also switch the row to
            // Optimizing if the registry says a defragment is running.
            DiskInit();
        }


    }
}

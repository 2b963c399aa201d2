/*
 * A WPF row control for one drive in a defragment list: the constructor stores the drive's data,
 * turns the last-run date into display text and subscribes to running-status callbacks for
 * all-drive defragmentation. When the control loads, DiskInit fills in the label, icon,
 * fragmentation level and last-run text, decides whether the drive may be selected, and reads a
 * registry flag to find out whether a defragment is already under way. Status changes, whether
 * pushed by the monitor callback or set by the owner, go through ChangeStatus, which shows one of
 * four grids and raises the select-all events. Checkbox and cancel clicks are passed on to the
 * owner through the Disk-typed events, and Update replaces the drive data and runs DiskInit again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using LogDebug;
using static Alririo.CareCenter.Plugin.ACCPlugin;
using Alririo.CareCenter.HDDType;
using System.IO;
using System.Globalization;
using System.Windows.Interop;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCUIElements;
using Monitor_daNetLib4;
using System.Windows.Markup;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public partial class Disk : System.Windows.Controls.UserControl, IComponentConnector
    {
        private string _volumeId;
        public string _name;
        private string _label;
        private string _format;
        /// <summary>
        /// Fragmentation percentage parsed from a string; DiskInit compares it against 10 to pick
        /// the "good" or "needs attention" level.
        /// </summary>
        private int _fragment;
        /// <summary>
        /// Display text rather than a date: a short-date string, the "Never" resource, or empty
        /// when no last-run line should be shown.
        /// </summary>
        private string _lastRunTime;
        public System.IO.DriveType _type;

        //defrag status
        private DefragStatus _status = DefragStatus.READY;

        //DriveType = 1(SSD only)
        public Alririo.CareCenter.HDDType.DriveType _diskType = new Alririo.CareCenter.HDDType.DriveType();

        //WQL event query
        public DiskWqlEventQuery m_DiskEventQuery;

        //Cancel event
        public event Delegate cancelObj;

        //Checked event
        public event Delegate checkedObj;

        //Unchecked event
        public event Delegate uncheckedObj;

        /// <summary>
        /// Handlers get the Disk that raised the event, so one owner can serve many rows.
        /// </summary>
        public delegate void Delegate(Disk drive);

        //Tell UI to modify SelectAll checkbox enable
        public event DelegateModifyUI tellUIEnableSelectAll;

        //Tell UI to modify SelectAll checkbox disable
        public event DelegateModifyUI tellUIDisableSelectAll;
        public delegate void DelegateModifyUI();

        /// <summary>
        /// When true, checkbox and cancel clicks do not raise checkedObj, uncheckedObj or
        /// cancelObj, and DiskInit disables the checkbox while the status is READY or UNKNOWN.
        /// DiskInit sets it according to the drive kind.
        /// </summary>
        public bool m_nLockCheckBox = false;

        /// <summary>
        /// Created on first use in CheckDefragIsDoing and kept for later calls.
        /// </summary>
        Monitor_daNetLib4.MonitorDataHelper _dataHelper;

        public Disk(string volumeId, string name, string label, string format, string fragment, DateTime lastRunTime, System.IO.DriveType type, HDDType.DriveType diskType, DefragStatus status = DefragStatus.READY)
        {
            // The named XAML elements must exist before LoadResource and Initial_Narrator touch
            // them, so this call comes first.
            InitializeComponent();

            LoadResource();

            _volumeId = volumeId;      
            _name = name;
            _label = label;
            _format = format;
            _type = type;
            _diskType = diskType;
            _status = status;

            if (string.IsNullOrEmpty(fragment))
            {
                _fragment = 0;
            }
            else
            { 
                // A non-numeric string makes Convert.ToInt32 throw, and the constructor fails.
                _fragment = Convert.ToInt32(fragment);
            }



            // DateTime.MinValue means the drive has no recorded run. Only a fixed HDD shows
            // "Never"; any other drive gets empty text, and DiskInit then hides the last-run line.
            // Any real date is formatted with the current culture's short-date pattern "d".
            if (lastRunTime == DateTime.MinValue)
            {
                if (_type == System.IO.DriveType.Fixed)
                {
                    if (_diskType == HDDType.DriveType.HDD)
                    {
                        _lastRunTime = (string)Application.Current.FindResource("MUI_Never");                   
                    }
                    else
                    {
                        _lastRunTime = string.Empty;
                    }
                }
                else
                {
                    _lastRunTime = string.Empty;
                }
            }
            else
            { 
                _lastRunTime = lastRunTime.ToString("d");
            }

            // The query object is handed this control.
            m_DiskEventQuery = new DiskWqlEventQuery(this);
            // Display setup waits for Loaded, because FindResource lookups and the registry check
            // in DiskInit run against the loaded control.
            Loaded += Disk_Loaded;
            LogDebug.Log.i("[Disk] name = " + name);

            //for Arabic UI language
            if (System.Globalization.CultureInfo.CurrentUICulture.Parent.Name.ToLower().Equals("ar", StringComparison.CurrentCultureIgnoreCase))
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
            try
            {
                // RunningStatus is registered under the AllDrivesDefragment name. A failure here
                // is swallowed, and the row then gets no pushed status updates, though DiskInit
                // still checks the registry flag.
                MonitorToUICallBackTable.Instance.AddRunningStatusChangeEvent(MonitorEnums.MonitorObjectNames.AllDrivesDefragment.ToString(), RunningStatus);
            }
            catch (Exception)
            {

            }

            Initial_Narrator();
        }

        /// <summary>
        /// Collapses the analyzing, optimizing and waiting texts, the three cancel buttons and the
        /// level image, and takes their wrappers out of the tab order. Only ChangeStatus and
        /// DiskInit show them again, for the state that applies.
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

        //change some UI color to fit Taipei160 model.
        private void LoadResource()
        {
            BrushConverter brush = new BrushConverter();

            Brush textBlockBrush;
            Brush surfaceBrush;

            // GetMachineType picks between two colour pairs: one for AIO machines and one for all
            // others. The same check runs again further down for the waiting animations.
            if (HardwareDeviceManager.GetMachineType() == HardwareDeviceManager.MachineType.AIO)
            {
                //set color to gray for normal
                textBlockBrush = (System.Windows.Media.Brush)brush.ConvertFromString("#FF333333");
                surfaceBrush = (System.Windows.Media.Brush)brush.ConvertFromString("#FFE7E7E7");
            }
            else
            {
                textBlockBrush = (System.Windows.Media.Brush)brush.ConvertFromString("#FFE5E5E5");
                surfaceBrush = (System.Windows.Media.Brush)brush.ConvertFromString("#2e2e2e");
            }

            // Only these six text blocks and the grDisk background are recoloured; other elements
            // keep their XAML colours.
            this.tbkDrive.Foreground = textBlockBrush;
            this.tbkLastRun.Foreground = textBlockBrush;
            this.tbkDefragLevel.Foreground = textBlockBrush;
            this.tbkAnalyzing.Foreground = textBlockBrush;
            this.tbkOptimizing.Foreground = textBlockBrush;
            this.tbkWaiting.Foreground = textBlockBrush;

            this.grDisk.Background = surfaceBrush;

            if (HardwareDeviceManager.GetMachineType() == HardwareDeviceManager.MachineType.AIO)
            {
                this.OptimizingWaiting.Type = WaitingAnimation.WattingStyle.BlackMedium;
                this.AnalyzingWaiting.Type = WaitingAnimation.WattingStyle.BlackMedium;
            }
        }

        //check hd defrag is doing before close
        private bool CheckDefragIsDoing()
        {
            // Reads a flag kept by the monitor helper: the value stored under the
            // AllDrivesDefragment key with the drive name as its entry. Only a value whose text is
            // "true", in any letter case, counts as a running defragment. A missing value (null)
            // or any other text returns false.
            bool nIsDefragDoing = false;

            if (_dataHelper == null)
            {
                _dataHelper = new MonitorDataHelper(MonitorEnums.Plugins.TuneUp);
            }

            object data;
            data = (object)_dataHelper.GetRegistryKeyValue(MonitorEnums.MonitorObjectNames.AllDrivesDefragment.ToString(), _name);
            if (data != null && data.ToString().ToLower().Equals("true"))
            {
                nIsDefragDoing = true;
            }
            return nIsDefragDoing;
        }

        public string GetVolumeID()
        {
            return _volumeId;
        }

        //ui display
        private void Disk_Loaded(Object sender, System.Windows.RoutedEventArgs e)
        {
            DiskInit();
        }

        /// <summary>
        /// Forwards the check to the owner only when the drive is not locked, so unsupported drives
        /// never join the selection.
        /// </summary>
        private void checkBoxDisk_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!m_nLockCheckBox)
            {
                checkedObj(this);
            }
        }

        private void checkBoxDisk_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!m_nLockCheckBox)
            {
                uncheckedObj(this);
            }
        }

        /// <summary>
        /// The cancel request reaches the owner only for unlocked drives, but the HARD_DISK /
        /// DEFRAG_STOP action is sent to SendGAManager on every click.
        /// </summary>
        private void btnCancelAnalyze_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            if (!m_nLockCheckBox)
            {
                cancelObj(this);
            }

            SendGAManager.Instance.SendGA(GADefine.ActionName.HARD_DISK, GADefine.ActionValue.DEFRAG_STOP, null);
        }

        /// <summary>
        /// Called on Loaded and again from Update, so it rebuilds every value it sets from the
        /// current fields.
        /// </summary>
        public void DiskInit()
        {
            ImageBrush background = new ImageBrush();

            // An empty label collapses the label wrapper and removes it from the tab order instead
            // of showing blank text.
            if (_label != "")
            {
                tbkLabel.Text = _label;
            }
            else
            {
                tbkLabelItemsControl.Visibility = Visibility.Collapsed;
                tbkLabelItemsControl.IsTabStop = false;
            }


            this.tbkDrive.Text = "(" + _name + ")";
            // Order matters: the Removable check comes before the media type, so a removable drive
            // always gets the USB icon. Removable, SSD, EMMC and UnKnown drives are all locked and
            // their checkbox drawn at half opacity; only the final branch (an HDD) stays
            // selectable.
            if (_type == System.IO.DriveType.Removable)
            {
                background = this.FindResource("ImgDiskTypeUSB") as ImageBrush;
                m_nLockCheckBox = true;
                checkBoxDisk.Opacity = 0.5;
            }
            else if (_diskType == HDDType.DriveType.SSD)
            {
                background = this.FindResource("ImgDiskTypeSSD") as ImageBrush;
                m_nLockCheckBox = true;
                checkBoxDisk.Opacity = 0.5;
            }
            else if (_diskType == HDDType.DriveType.EMMC)
            {
                background = this.FindResource("ImgDiskTypeEMMC") as ImageBrush;
                m_nLockCheckBox = true;
                checkBoxDisk.Opacity = 0.5;
            }
            else if (_diskType == HDDType.DriveType.UnKnown)
            {
                background = this.FindResource("ImgDiskTypeHDD") as ImageBrush;
                m_nLockCheckBox = true;
                checkBoxDisk.Opacity = 0.5;
            }
            else
            {
                background = this.FindResource("ImgDiskTypeHDD") as ImageBrush;
                m_nLockCheckBox = false;
            }
            this.imgDrive.Source = background.ImageSource;


            // The last-run wrapper is shown and reachable by Tab only when the text is non-empty.
            this.tbkLastRun.Text = _lastRunTime;
            if (tbkLastRun.Text == "")
            {
                tbkLastRunItemsControl.Visibility = Visibility.Collapsed;
                tbkLastRunItemsControl.IsTabStop = false;
            }
            else
            {
                tbkLastRunItemsControl.Visibility = Visibility.Visible;
                tbkLastRunItemsControl.IsTabStop = true;
            }
            // A fresh brush with no ImageSource, so the not-supported branch leaves
            // imgDefragLevel.Source null and the level image stays collapsed.
            background = new ImageBrush();

            // The not-supported test matches the lock conditions above. Then "Never" gives an
            // "Unknown" level. Otherwise the threshold is 10 percent: for example, _fragment 12
            // shows the attention text with " (12%)" and the caution image, while 9 shows the good
            // text with " (9%)".
            if (_diskType == HDDType.DriveType.SSD || _diskType == HDDType.DriveType.EMMC || _type == System.IO.DriveType.Removable || _diskType == HDDType.DriveType.UnKnown)
            {
                this.tbkDefragLevel.Text = (string)Application.Current.FindResource("MUI_Not_Supported");
                _lastRunTime = ""; //don't show lastrun time
            }
            else if (_lastRunTime == (string)Application.Current.FindResource("MUI_Never"))
            {
                this.tbkDefragLevel.Text = (string)Application.Current.FindResource("MUI_Unknown");
                background = this.FindResource("ImgDiskStatusUnknown") as ImageBrush;
            }
            else if (_fragment >= 10)
            {
                this.tbkDefragLevel.Text = this.FindResource("SystemCheckupNeedAttention").ToString() + " (" + _fragment.ToString() + "%)";
                background = this.FindResource("ImgDiskStatusCaution") as ImageBrush;
            }
            else
            {
                this.tbkDefragLevel.Text = this.FindResource("SystemCheckupGood").ToString() + " (" + _fragment.ToString() + "%)";
                background = this.FindResource("ImgDiskTypeStatusGood") as ImageBrush;
            }
            this.imgDefragLevel.Source = background.ImageSource;

            // Only a real status image makes the level image and its wrapper visible; nothing here
            // collapses them again.
            if (imgDefragLevel.Source != null)
            {
                imgDefragLevelItemsControl.Visibility = Visibility.Visible;
                imgDefragLevelItemsControl.IsTabStop = true;
                imgDefragLevel.Visibility = Visibility.Visible;
            }

            // The checkbox enabled state is set only in idle states (READY or UNKNOWN); during
            // analyzing, defragmenting or waiting it is left unchanged.
            if (_status == DefragStatus.UNKNOWN || _status == DefragStatus.READY)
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


            //Check lock
            if (CheckDefragIsDoing())
            {
                _status = DefragStatus.DEFRAGMENTING;
                ChangeStatus(_status);
            }
        }

        /// <summary>
        /// Monitor callback for all drives. Each entry in argList is cast to DiskStatus_forUI and
        /// matched by drive name against _name. The first match converts its status text and
        /// applies it. Dispatcher.Invoke runs that work on the UI thread and waits for it, because
        /// the callback may arrive on another thread.
        /// </summary>
        private void RunningStatus(ACCPipes.RunningStatusData data)
        {
            if (data.argList == null)
            {
                return;
            }

            if (data.argList.Count < 1)
            {
                return;
            }

            foreach (var item in data.argList)
            {
                ACCPipes.DiskStatus_forUI data_disk = (ACCPipes.DiskStatus_forUI)item;

                if (data_disk._diskName == this._name)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        _status = ConvertStringToEnum_Plugins(data_disk._status);
                        ChangeStatus(_status);
                    });
                    break;

                }
            }//foreach
        }

        /// <summary>
        /// Matches the text against every DefragStatus name, ignoring case, so "defragmenting"
        /// gives DEFRAGMENTING. Text that matches no name gives UNKNOWN.
        /// </summary>
        static public DefragStatus ConvertStringToEnum_Plugins(Object _str)
        {
            string strS = (string)_str;

            foreach (DefragStatus item in Enum.GetValues(typeof(DefragStatus)))
            {
                if (strS.ToUpperInvariant() == item.ToString().ToUpperInvariant())
                {
                    return item;
                }
            }
            return DefragStatus.UNKNOWN;
        }

        public string GetName()
        {
            return _name;
        }

        public DefragStatus GetStatus()
        {
            return _status;
        }

        //change hard disk status
        public void ChangeStatus(DefragStatus status)
        {
            // Each handled state shows exactly one of the four grids and hides the rest. READY
            // raises tellUIEnableSelectAll; ANALYZING, DEFRAGMENTING and WAITING raise
            // tellUIDisableSelectAll. Any other value, such as UNKNOWN, matches no case, so the UI
            // and _status are left as they were. RunningStatus, however, has already stored the
            // new value in _status.
            switch (status)
            {
                case DefragStatus.READY:
                    {
                        _status = DefragStatus.READY;

                        grAnalyzing.Visibility = Visibility.Hidden;
                        grNormal.Visibility = Visibility.Visible;
                        grOptimizing.Visibility = Visibility.Hidden;
                        grWaiting.Visibility = Visibility.Hidden;

                        //Update narrator information
                        CancelWaiting_Narrator();//Call a function to clear content
                        // tbkOptimizing_Narrator runs after CancelWaiting_Narrator, so it makes
                        // the cancel-waiting button and its wrapper visible again.
                        tbkOptimizing_Narrator();
                        Analyzing_Narrator();

                        if (tellUIEnableSelectAll != null)
                        {
                            tellUIEnableSelectAll();
                        }
                    }
                    break;

                case DefragStatus.ANALYZING:
                    {
                        _status = DefragStatus.ANALYZING;

                        //update narrator information
                        Disk_Analyzing_Narrator();

                        grAnalyzing.Visibility = Visibility.Visible;
                        grNormal.Visibility = Visibility.Hidden;
                        grOptimizing.Visibility = Visibility.Hidden;
                        grWaiting.Visibility = Visibility.Hidden;

                        //Update narrator information
                        CancelWaiting_Narrator();//Call a function to clear content
                        tbkOptimizing_Narrator();

                        if (tellUIDisableSelectAll != null)
                        {
                            tellUIDisableSelectAll();
                        }

                    }
                    break;

                case DefragStatus.DEFRAGMENTING:
                    {
                        _status = DefragStatus.DEFRAGMENTING;

                        grOptimizing.Visibility = Visibility.Visible;
                        grAnalyzing.Visibility = Visibility.Hidden;
                        grNormal.Visibility = Visibility.Hidden;
                        grWaiting.Visibility = Visibility.Hidden;

                        //update narrator information
                        tbkOptimizingItemsControl.Visibility = Visibility.Visible;
                        tbkOptimizing.Visibility = Visibility.Visible;

                        btnCancelWaitingItemsControl.Visibility = Visibility.Collapsed;
                        btnCancelWaiting.Visibility = Visibility.Collapsed;
                        CancelWaiting_Narrator();//Call a function to clear content

                        btnCancelOptimizeItemsControl.Visibility = Visibility.Visible;
                        btnCancelOptimize.Visibility = Visibility.Visible;

                        //Update narrator information
                        Analyzing_Narrator();//Call a function to clear content

                        if (tellUIDisableSelectAll != null)
                        {
                            tellUIDisableSelectAll();
                        }

                    }
                    break;

                case DefragStatus.WAITING:
                    {
                        _status = DefragStatus.WAITING;

                        grWaiting.Visibility = Visibility.Visible;
                        grAnalyzing.Visibility = Visibility.Hidden;
                        grNormal.Visibility = Visibility.Hidden;
                        grOptimizing.Visibility = Visibility.Hidden;

                        tbkOptimizing_Narrator();
                        Analyzing_Narrator();//Call a function to clear content

                        if (tellUIDisableSelectAll != null)
                        {
                            tellUIDisableSelectAll();
                        }
                    }
                    break;

            }
        }

        //Update Analyzing narrator information
        public void Analyzing_Narrator()
        {
            // Hides the analyzing text and takes its wrapper out of tab order.
            // Disk_Analyzing_Narrator does the reverse, but it does not restore IsTabStop.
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

        //Update Optimizing narrator information
        public void tbkOptimizing_Narrator()
        {
            // Switches the accessibility items from the optimizing view to the waiting view: the
            // optimizing text and the cancel-optimize button are collapsed, and the waiting text
            // and the cancel-waiting button are shown.
            tbkOptimizingItemsControl.Visibility = Visibility.Collapsed;
            tbkOptimizing.Visibility = Visibility.Collapsed;
            tbkWaitingItemsControl.Visibility = Visibility.Visible;
            tbkWaiting.Visibility = Visibility.Visible;

            btnCancelWaitingItemsControl.Visibility = Visibility.Visible;
            btnCancelWaiting.Visibility = Visibility.Visible;

            btnCancelOptimizeItemsControl.Visibility = Visibility.Collapsed;
            btnCancelOptimize.Visibility = Visibility.Collapsed;
        }



        //analyze disk
        public void DiskAnalyze()
        {
            // Both actions are sent to DiskDefragManager by drive name (_name), not by volume ID.
            // Progress comes back through RunningStatus.
            DiskDefragManager.Analyze(_name);
        }

        //optimize disk
        public void DiskOptimize()
        {
            DiskDefragManager.Optimize(_name);
        }

        //update disk information
        public void Update(string name, string label, string format, string fragment, DateTime lastRunTime, System.IO.DriveType type, Alririo.CareCenter.HDDType.DriveType diskType)
        {
            _name = name;
            _label = label;
            _format = format;
            if (string.IsNullOrEmpty(fragment))
            {
                _fragment = 0;
            }
            else
            {
                _fragment = Convert.ToInt32(fragment);
            }

            // Unlike the constructor, the not-supported drive kinds are tested first, and a
            // MinValue date gives "Never" for any remaining drive, without checking for Fixed.
            if (diskType == HDDType.DriveType.SSD || diskType == HDDType.DriveType.EMMC || type == System.IO.DriveType.Removable || diskType == HDDType.DriveType.UnKnown)
            {
                _lastRunTime = ""; //don't show lastrun time
            }
            else if (lastRunTime == DateTime.MinValue)
            {
                _lastRunTime = (string)Application.Current.FindResource("MUI_Never");
            }
            else
            {
                _lastRunTime = lastRunTime.ToString("d");
            }

            _type = type;
            _diskType = diskType;

            // DiskInit redraws the row from the new fields and checks the registry flag again.
            DiskInit();
        }
    }
}

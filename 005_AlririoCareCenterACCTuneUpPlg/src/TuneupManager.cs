/*
 * Holds the tune-up plugin's singleton manager and the event argument types its controls pass
 * around. On first request the manager builds two settings pages and caches them. The smart-tuning
 * page has switches that write "Enable" or "Disable" strings through a MonitorDataHelper and
 * report each touch to an analytics client. The notification page has one switch that writes to
 * several monitors. Junk-cleaning sub-options keep their stored values in boolean fields and can
 * turn the parent switch off, and turning the parent on can turn them back on. UI requests go to a
 * TuneUpInnerControl created in the constructor.
 */
namespace Alririo.CareCenter.ACCTuneUpPlg
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Alririo.CareCenter.ACCUIElements;
    using Alririo.CareCenter.ACCUtilities;
    using static Alririo.CareCenter.ACCUtilities.GAFactory;
    using Alririo.CareCenter.Plugin;
    using Monitor_daNetLib4;

    /// <summary>
    /// Carries a delete request: a confirm flag, a file path and the file's size in bytes, all
    /// fixed at construction and read-only afterwards.
    /// </summary>
    public class DeleteItemEventArgs : EventArgs
    {
        private bool _bConfirm;
        private string _strFilePath = string.Empty;
        private long _longByte;

        public DeleteItemEventArgs(bool b_Confirm = false, string str_filepath = "", long long_Byte = 0)
        {
            _bConfirm = b_Confirm;
            _strFilePath = str_filepath;
            _longByte = long_Byte;
        }

        public bool Confirm
        {
            get { return _bConfirm; }
        }

        public string DeleteFilePath
        {
            get { return _strFilePath; }
        }

        /// <summary>
        /// Converted on each read from the stored byte count through TuneupUtility; SizeByte gives
        /// the raw count.
        /// </summary>
        public long SizeMB
        {
            get
            {
                return TuneupUtility.Instance.ConvertFileSize(_longByte, TuneupUtility.FileSizeLevel.MB);
            }
        }

        public long SizeByte
        {
            get { return _longByte; }
        }
    }

    /// <summary>
    /// Reports whether a tune-up function is running and which one; the defaults mean nothing is
    /// running and no function is set.
    /// </summary>
    public class TuneUpProgressEventArgs : EventArgs
    {
        private bool _bProcessCircle = false;
        private TuneUpFunction _enProcessFunction = TuneUpFunction.None;

        public TuneUpProgressEventArgs(bool processing = false, TuneUpFunction processFunction = TuneUpFunction.None)
        {
            _bProcessCircle = processing;
            _enProcessFunction = processFunction;
        }

        public bool Processing
        {
            get { return _bProcessCircle; }
        }

        public TuneUpFunction ProcessFunction
        {
            get { return _enProcessFunction; }
        }
    }

    /// <summary>
    /// Wraps a SizePresent so a junk-file size can be passed on as number, unit and optional prefix
    /// text.
    /// </summary>
    public class JunkFileSizeEventArgs : EventArgs
    {
        private SizePresent _psizePresent;

        public JunkFileSizeEventArgs(SizePresent sizePresent)
        {
            _psizePresent = sizePresent;
        }

        public SizePresent Present
        {
            get { return _psizePresent; }
        }
    }

    /// <summary>
    /// TuneupTile.SpeedPinAnimation reads Duration as milliseconds and Angle as a RotateTransform
    /// angle in degrees, so the defaults move the pin to 0 degrees in 50 ms.
    /// </summary>
    public class TuneupSpeedPinAnimationEventArgs : EventArgs
    {
        private double _duration = 50;
        private double _angle = 0;

        public TuneupSpeedPinAnimationEventArgs(double angle = 0, double duration = 50)
        {
            _duration = duration;
            _angle = angle;
        }

        public double Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public double Angle
        {
            get { return _angle; }
            set { _angle = value; }
        }
    }

    /// <summary>
    /// Total and scanned byte counts for a scan, plus an animation time that defaults to 80.
    /// </summary>
    public class ScanProgressEventArgs : EventArgs
    {
        private long _totalSize = 0;
        private long _ScannedSize = 0;

        public long TotalSize
        {
            get { return _totalSize; }
        }

        public long ScannedSize
        {
            get { return _ScannedSize; }
        }

        public double AnimateTime
        {
            get { return _animateTime; }
        }

        private double _animateTime = 80;

        public ScanProgressEventArgs(long total, long scanned, double animationTime = 80)
        {
            _totalSize = total;
            _ScannedSize = scanned;
            _animateTime = animationTime;
        }
    }

    /// <summary>
    /// Exposes only the confirm flag passed to the constructor.
    /// </summary>
    public class ConfirmEventArgs : EventArgs
    {
        private bool _bConfirm;
        private string _strFilePath;

        public ConfirmEventArgs(bool isConfirm = false)
        {
            _bConfirm = isConfirm;
        }

        public bool IsConfirm
        {
            get { return _bConfirm; }
        }
    }

    public class TuneUpEvent
    {
    }


    #region Tuneup Manager

    /// <summary>
    /// Tune-up plugin entry point. Callers reach one shared instance through Instance, and it keeps
    /// the settings pages, data helper and analytics client across calls.
    /// </summary>
    public class TuneupManager : ACCPlugin
    {
        #region Declarations

        /// <summary>
        /// Created in the constructor; UI requests and Release are forwarded to it.
        /// </summary>
        public TuneUpInnerControl _control;

        private static TuneupManager _pTuneupManager = null;
        private static object _pInstanceLock = new object();
        /// <summary>
        /// Reads and writes this plugin's monitor flags; every switch handler below calls it.
        /// </summary>
        private MonitorDataHelper _dataHelper = null;

        private SettingByPlg SmartSettingPage = null;
        /// <summary>
        /// Set once the smart page is built, so later calls return the cached page instead of
        /// building a new one.
        /// </summary>
        private bool _inInitialSmartSettingPage = false;

        private bool _SmartTuneJunkFile = false;
        private bool _SmartTuneDiskDefrag = false;

        /// <summary>
        /// Keep the three junk-cleaning sub-options in step with their stored values;
        /// DetectJunkFileStatus tests them together.
        /// </summary>
        private bool _browserCache = false;
        private bool _temporarily = false;
        private bool _recycleBin = false;

        private SettingObj setting_junkFile = null;
        private SettingObj setting_browserCache = null;
        private SettingObj setting_temporarily = null;
        private SettingObj setting_recycleBin = null;
        private SettingObj setting_diskdefragment = null;

        private SettingByPlg SettingPage = null;
        private bool _inInitialSettingPage = false;
        private bool _NotifyJunkFile = false;
        private bool _NotifyDiskDefrag = false;
        private bool _NotifyCleanDisk = false;
        private bool _NotifyStartupApp = false;

        private IGA _gaSetting;

        /// <summary>
        /// Static and only ever set to true in the constructor, so it stays false on other systems.
        /// </summary>
        public static bool win7 { get; set; }

        #endregion

        /// <summary>
        /// Double-checked locking. The outer null test skips the lock on later calls, and the inner
        /// test stops two threads that both saw null from each creating a manager.
        /// </summary>
        public static TuneupManager Instance
        {
            get
            {
                if (_pTuneupManager == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pTuneupManager == null)
                        {
                            _pTuneupManager = new TuneupManager();
                        }
                    }
                }

                return _pTuneupManager;
            }
        }


        /// <summary>
        /// Builds the smart-tuning page on the first call and returns that same object afterwards.
        /// Switch states come from the stored flags. The three junk sub-options are marked as sub
        /// items and shown only while the junk switch is on.
        /// </summary>
        public override object GetSmartTuningSetting()
        {
            if (_inInitialSmartSettingPage == false)
            {
                string title = (string)Application.Current.FindResource("Tuneup_Title");
                string deletejunkfiles = (string)Application.Current.FindResource("MUI_DeleteJunkFiles");
                string browsercache = (string)Application.Current.FindResource("MUI_BrowserCache");
                string temporarilyfiles = (string)Application.Current.FindResource("MUI_TemporarilyFiles");
                string trashbin = (string)Application.Current.FindResource("MUI_TrashBin");
                string diskdefragment = (string)Application.Current.FindResource("MUI_DiskDefragment");

                // The page is created and the flag set before the switches are added; the flag is
                // what makes later calls skip this block.
                SmartSettingPage = new SettingByPlg(string.Empty);
                _inInitialSmartSettingPage = true;

                // A missing key, or any value other than "Enable", starts the switch off.
                _SmartTuneDiskDefrag = GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames.AllDrivesDefragment, "FlagSmartTune");
                _SmartTuneJunkFile = GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames.DeleteJunkFiles, "FlagSmartTune");
                _browserCache = GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames.DeleteJunkFiles, "CleanBrowserCache");
                _temporarily = GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames.DeleteJunkFiles, "CleanTempFolder");
                _recycleBin = GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames.DeleteJunkFiles, "CleanRecycleBin");

                // Each switch is bound to its handler, which writes the flag to the store and
                // keeps the matching field in step.
                setting_diskdefragment = new SettingObj(diskdefragment, _SmartTuneDiskDefrag, new SettingObj.SwitchDelegate(SmartTune_DiskEvent));
                setting_junkFile = new SettingObj(deletejunkfiles, _SmartTuneJunkFile, new SettingObj.SwitchDelegate(SmartTune_JunkFleEvent));
                setting_browserCache = new SettingObj(browsercache, _browserCache, new SettingObj.SwitchDelegate(RegistryBrowserCache));
                setting_temporarily = new SettingObj(temporarilyfiles, _temporarily, new SettingObj.SwitchDelegate(RegistryTemporarilyFiles));
                setting_recycleBin = new SettingObj(trashbin, _recycleBin, new SettingObj.SwitchDelegate(RegistryTrashBin));

                setting_browserCache.ThisIsSubITem();
                setting_temporarily.ThisIsSubITem();
                setting_recycleBin.ThisIsSubITem();

                SmartSettingPage.Add(setting_diskdefragment);
                SmartSettingPage.Add(setting_junkFile);
                SmartSettingPage.Add(setting_browserCache);
                SmartSettingPage.Add(setting_recycleBin);
                SmartSettingPage.Add(setting_temporarily);
                // Must run after the setting objects exist, because it dereferences all three sub
                // items.
                SetSubItemsVisibity(_SmartTuneJunkFile);
            }

            return SmartSettingPage;
        }

        /// <summary>
        /// Sub-option handlers store "Enable" or "Disable" as a string, the form GetSmartTuneRegisterKey
        /// compares against. They then recheck the parent switch.
        /// </summary>
        private void RegistryTemporarilyFiles(bool state)
        {
            _temporarily = state;

            string value = string.Empty;
            if (state)
            {
                value = MonitorEnums.MonitorStatus.Enable.ToString();
            }
            else
            {
                value = MonitorEnums.MonitorStatus.Disable.ToString();
            }
            _dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.DeleteJunkFiles.ToString(), "CleanTempFolder", value, MonitorEnums.RegistryValueType.toString);

            // If this was the last sub-option still on, this turns the parent junk switch off.
            DetectJunkFileStatus();
        }

        private void RegistryTrashBin(bool state)
        {
            _recycleBin = state;

            string value = string.Empty;
            if (state)
            {
                value = MonitorEnums.MonitorStatus.Enable.ToString();
            }
            else
            {
                value = MonitorEnums.MonitorStatus.Disable.ToString();
            }
            _dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.DeleteJunkFiles.ToString(), "CleanRecycleBin", value, MonitorEnums.RegistryValueType.toString);

            DetectJunkFileStatus();
        }

        private void RegistryBrowserCache(bool state)
        {
            _browserCache = state;

            string value = string.Empty;
            if (state)
            {
                value = MonitorEnums.MonitorStatus.Enable.ToString();
            }
            else
            {
                value = MonitorEnums.MonitorStatus.Disable.ToString();
            }
            _dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.DeleteJunkFiles.ToString(), "CleanBrowserCache", value, MonitorEnums.RegistryValueType.toString);

            DetectJunkFileStatus();
        }

        /// <summary>
        /// Only ever turns the parent junk switch off, never on. For example, switching browser
        /// cache off while temp files and recycle bin are already off calls ChangeState(false) on
        /// the junk switch.
        /// </summary>
        private void DetectJunkFileStatus()
        {
            if ((_temporarily == false) && (_recycleBin == false) && (_browserCache == false))
            {
                setting_junkFile.ChangeState(false);
            }
        }

        private void SmartTune_DiskEvent(bool state)
        {
            MonitorEnums.MonitorStatus value = MonitorEnums.MonitorStatus.Unknow;
            if (state)
            {
                value = MonitorEnums.MonitorStatus.Enable;
            }
            else
            {
                value = MonitorEnums.MonitorStatus.Disable;
            }

            this._dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.AllDrivesDefragment.ToString(), MonitorEnums.MonitorCondition.FlagSmartTune.ToString(), value.ToString(), MonitorEnums.RegistryValueType.toString);
            // Reports the new state as "on" or "off" under the automatic performance tuning
            // action.
            _gaSetting.SendData(GADefine.ActionName.TouchAction, GADefine.ActionValue.AutoPerformanceTunningTouchAction, state == true ? "on" : "off");
        }

        /// <summary>
        /// Handles the junk-file parent switch. It stores and reports the flag, shows or hides the
        /// sub items, and then rereads the three sub-options from the store.
        /// </summary>
        private void SmartTune_JunkFleEvent(bool state)
        {
            MonitorEnums.MonitorStatus value = MonitorEnums.MonitorStatus.Unknow;
            if (state)
            {
                value = MonitorEnums.MonitorStatus.Enable;
            }
            else
            {
                value = MonitorEnums.MonitorStatus.Disable;
            }

            this._dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.DeleteJunkFiles.ToString(), MonitorEnums.MonitorCondition.FlagSmartTune.ToString(), value.ToString(), MonitorEnums.RegistryValueType.toString);
            _gaSetting.SendData(GADefine.ActionName.TouchAction, GADefine.ActionValue.AutoPerformanceJunkFileTouchAction, state == true ? "on" : "off");

            SetSubItemsVisibity(state);

            // Read back from the store rather than taken from the fields, so the check below sees
            // what was last saved.
            _browserCache = GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames.DeleteJunkFiles, "CleanBrowserCache");
            _temporarily = GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames.DeleteJunkFiles, "CleanTempFolder");
            _recycleBin = GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames.DeleteJunkFiles, "CleanRecycleBin");

            // Turning the parent on while all three sub-options are off turns all three on. This
            // restores every sub-option after DetectJunkFileStatus has switched the parent off.
            // Turning the parent off leaves the sub-options as stored.
            if (state == true)
            {
                if (_browserCache == false && _temporarily == false && _recycleBin == false)
                {
                    setting_browserCache.ChangeState(state);
                    setting_temporarily.ChangeState(state);
                    setting_recycleBin.ChangeState(state);
                }
            }
        }

        /// <summary>
        /// Collapsed removes the rows from layout, unlike Hidden, so the page shrinks while the
        /// junk switch is off.
        /// </summary>
        private void SetSubItemsVisibity(bool state)
        {
            if (state == true)
            {
                setting_browserCache.Visibility = Visibility.Visible;
                setting_temporarily.Visibility = Visibility.Visible;
                setting_recycleBin.Visibility = Visibility.Visible;
            }
            else
            {
                setting_browserCache.Visibility = Visibility.Collapsed;
                setting_temporarily.Visibility = Visibility.Collapsed;
                setting_recycleBin.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only the exact string "Enable" counts as enabled; null and every other string read as false.
        /// A stored value that is not a string makes the cast throw InvalidCastException.
        /// </summary>
        private bool GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames _monitorName, string keyName = "FlagSmartTune")
        {
            bool isEnalbe = false;
            string status = (string)_dataHelper.GetRegistryKeyValue(_monitorName.ToString(), keyName);
            if (status != null && status.Equals(MonitorEnums.MonitorStatus.Enable.ToString()))
            {
                isEnalbe = true;
            }

            return isEnalbe;
        }

        /// <summary>
        /// Builds the notification page on the first call and returns the cached object after that.
        /// </summary>
        public override object GetNotificationSetting()
        {
            if (_inInitialSettingPage == false)
            {
                string title = (string)Application.Current.FindResource("Tuneup_Title");

                SettingPage = new SettingByPlg(title);
                _inInitialSettingPage = true;

                _NotifyJunkFile = GeNotifyRegisterKey(MonitorEnums.MonitorObjectNames.DeleteJunkFiles);
                _NotifyDiskDefrag = GeNotifyRegisterKey(MonitorEnums.MonitorObjectNames.AllDrivesDefragment);
                _NotifyStartupApp = GeNotifyRegisterKey(MonitorEnums.MonitorObjectNames.StartUpApps);

                // One switch covers the monitors. It starts on only when these three have FlagNotify
                // set to "Enable"; any mix starts it off.
                bool InitNotify = _NotifyJunkFile && _NotifyDiskDefrag && _NotifyStartupApp;

                // Any failure looking up the wording or building the switch is swallowed. Because
                // the page flag is already set, later calls then return the page without that
                // switch.
                try
                {
                    string notify = (string)Application.Current.FindResource("MUI_Auto_Performance_Warning");
                    SettingObj setting_notify = new SettingObj(notify, InitNotify, new SettingObj.SwitchDelegate(Notify_Event));
                    SettingPage.Add(setting_notify);
                }
                catch (Exception)
                {
                }
            }

            return SettingPage;
        }

        /// <summary>
        /// Writes the same FlagNotify value to all four monitors, so a mixed stored state becomes
        /// uniform after one toggle.
        /// </summary>
        private void Notify_Event(bool state)
        {
            // The touch is reported before any flag is written.
            _gaSetting.SendData(GADefine.ActionName.MonitorTouchAction, GADefine.ActionValue.MonitorAutoPerformanceWarningTouchAction, state == true ? "on" : "off");
            MonitorEnums.MonitorStatus value = MonitorEnums.MonitorStatus.Unknow;
            if (state)
            {
                value = MonitorEnums.MonitorStatus.Enable;
            }
            else
            {
                value = MonitorEnums.MonitorStatus.Disable;
            }

            this._dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.DeleteJunkFiles.ToString(), MonitorEnums.MonitorCondition.FlagNotify.ToString(), value.ToString(), MonitorEnums.RegistryValueType.toString);
            this._dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.AllDrivesDefragment.ToString(), MonitorEnums.MonitorCondition.FlagNotify.ToString(), value.ToString(), MonitorEnums.RegistryValueType.toString);
            this._dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.StartUpApps.ToString(), MonitorEnums.MonitorCondition.FlagNotify.ToString(), value.ToString(), MonitorEnums.RegistryValueType.toString);
            // CleanDisk is written under a literal name and is not one of the three monitors read
            // when the page is built.
            this._dataHelper.UpdateValue("CleanDisk", MonitorEnums.MonitorCondition.FlagNotify.ToString(), value.ToString(), MonitorEnums.RegistryValueType.toString);
        }

        /// <summary>
        /// Same test as GetSmartTuneRegisterKey but on the FlagNotify key: only a stored "Enable"
        /// string reads as true.
        /// </summary>
        private bool GeNotifyRegisterKey(MonitorEnums.MonitorObjectNames _monitorName)
        {
            bool isEnalbe = false;
            string status = (string)_dataHelper.GetRegistryKeyValue(_monitorName.ToString(), MonitorEnums.MonitorCondition.FlagNotify.ToString());
            if (status != null && status.Equals(MonitorEnums.MonitorStatus.Enable.ToString()))
            {
                isEnalbe = true;
            }

            return isEnalbe;
        }

        #region Constructor

        /// <summary>
        /// Sets up the analytics client, the Win7 flag, the inner control and the data helper. The
        /// settings handlers rely on _dataHelper and _gaSetting being set here.
        /// </summary>
        public TuneupManager()
        {
            GAFactory factory = new GAFactory();
            _gaSetting = factory.CreateGAClient(GADefine.KeyName.Tune_up);

            if (OSVersion.Instance.GetOSVersion() == OSVersionEnum.Win7)
            {
                win7 = true;
            }

            _control = new TuneUpInnerControl();
            _dataHelper = new MonitorDataHelper(MonitorEnums.Plugins.TuneUp);
        }

        #endregion

        public override PluginType GetPluginType()
        {
            return PluginType.TuneUp;
        }

        #region Get Function

        public override object GetUITile(TileSize tileSize)
        {
            return null;
        }

        /// <summary>
        /// The size argument is not passed on; the inner control decides which tiles to return.
        /// </summary>
        public override List<object> GetUITiles(TileSize tileSize = TileSize.Defaule)
        {
            return _control.GetTiles();
        }

        /// <summary>
        /// Matches the two known names case-insensitively and passes the caller's own spelling on.
        /// Any other value asks for the tabs with an empty name.
        /// </summary>
        public override object GetUIComponent(string parameter = "")
        {
            if (parameter.ToLowerInvariant() == "deletejunkfiles")
            {
                return _control.GetTabs(parameter);
            }
            if (parameter.ToLowerInvariant() == "diskdefragment")
            {
                return _control.GetTabs(parameter);
            }

            return _control.GetTabs("");
        }

        /// <summary>
        /// Tab indexes run one ahead of tile page indexes, so page index 0 selects tab 1.
        /// </summary>
        public override void ChagePluginPage(int iTilePageIndex)
        {
            _control._tabController.SelectTabByIndex(iTilePageIndex + 1);
        }

        #endregion

        #region Release

        /// <summary>
        /// Exceptions from releasing the control are swallowed so the caller's shutdown continues.
        /// </summary>
        public override void Release()
        {
            try
            {
                _control.Release();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        /// <summary>
        /// Looked up on every call; FindResource throws if the key is missing.
        /// </summary>
        public override string GetName()
        {
            return (string)Application.Current.FindResource("Tuneup_Title");
        }
    }

    #endregion
}

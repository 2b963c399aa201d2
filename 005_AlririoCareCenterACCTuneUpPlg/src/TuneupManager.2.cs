/*
 * The plugin entry point: a lazily created shared instance whose constructor builds the inner
 * control, a `_gaSetting` client and a MonitorDataHelper for the monitor values. It builds two
 * settings pages, smart tuning and notification, only once each. The initial switch states are
 * read from monitor values, where the string "Plug_In" means on. Each toggle callback writes
 * "Plug_In" or "Plug_Out" back and, for most switches, sends an on/off action through
 * `_gaSetting`. The junk-file switch owns three sub-switches whose visibility follows it and whose
 * combined state can turn it off. Tile, tab, page-change and release requests are passed on to the
 * inner control.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.Windows;
using Alririo.CareCenter.Plugin;
using System.Windows.Automation;
using Monitor_daNetLib4;
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCUtilities.GAFactory;
using Alririo.CareCenter.ACCUtilities.GADefine;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// TuneupManager
    /// </summary>
    public class TuneupManager : ACCPlugin
    {
        /// <summary>
        /// Created in the constructor; tiles, tabs, tab selection and release all delegate to it.
        /// </summary>
        public TuneUpInnerControl _control;
        private static TuneupManager _pTuneupManager = null;
        private static object _pInstanceLock = new object();
        private MonitorDataHelper _dataHelper;
        /// <summary>
        /// Set to true only in the constructor when the OS is Windows 7; nothing here sets it back
        /// to false.
        /// </summary>
        public static bool win7 { get; set; }

        /// <summary>
        /// Double-checked locking: the outer null check skips the lock once the instance exists,
        /// and the inner check stops two threads that both saw null from each creating an instance.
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
        #region--[Setting] Smart Tuning--
        SettingByPlg SmartSettingPage;
        /// <summary>
        /// Build-once guard: later calls return the same SettingByPlg, so its switches keep their
        /// live state between requests.
        /// </summary>
        bool _inInitialSmartSettingPage = false;
        /// <summary>
        /// Cached switch states: the smart-tune flags for junk files and disk defrag, then the
        /// three junk-file sub-options.
        /// </summary>
        bool _SmartTuneJunkFile, _SmartTuneDiskDefrag;
        bool _browserCache, _temporarily, _recycleBin;
        /// <summary>
        /// These stay null until the first GetSmartTuningSetting call; the toggle callbacks and
        /// SetSubItemsVisibity dereference them, so they rely on the page having been built first.
        /// </summary>
        SettingObj setting_junkFile, setting_browserCache, setting_temporarily, setting_recycleBin, setting_diskdefragment;

        /// <summary>
        /// Reurn Smart Tuning Setting Page
        /// </summary>
        public override object GetSmartTuningSetting()
        {
            if (!_inInitialSmartSettingPage)
            {
                string AppTitle = (string)Application.Current.FindResource("Tuneup_Title");
                string str_DeleteJunkFiles = (string)Application.Current.FindResource("MUI_DeleteJunkFiles");
                string str_BrowserCache = (string)Application.Current.FindResource("MUI_BrowserCache");
                string str_TemporarilyFiles = (string)Application.Current.FindResource("MUI_TemporarilyFiles");
                string str_TrashBin = (string)Application.Current.FindResource("MUI_TrashBin");
                string str_DiskDefragment = (string)Application.Current.FindResource("MUI_DiskDefragment");

                // The smart-tuning page gets an empty title, while the notification page is titled
                // with the plugin name.
                SmartSettingPage = new SettingByPlg(string.Empty);
                _inInitialSmartSettingPage = true;

                //get monitor settings
                _SmartTuneDiskDefrag = GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames.DiskMonitor);
                // With no key name given this reads FlagSmartTune; the next three read the
                // sub-option keys under the same JunkFileMonitor entry.
                _SmartTuneJunkFile = GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames.JunkFileMonitor);
                _browserCache = GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames.JunkFileMonitor, "CleanBrowserCache");
                _temporarily = GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames.JunkFileMonitor, "CleanTempFolder");
                _recycleBin = GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames.JunkFileMonitor, "CleanRecycleBin");

                setting_diskdefragment = new SettingObj(str_DiskDefragment, _SmartTuneDiskDefrag, SmartTune_DiskEvent);
                setting_junkFile = new SettingObj(str_DeleteJunkFiles, _SmartTuneJunkFile, SmartTune_JunkFleEvent);
                setting_browserCache = new SettingObj(str_BrowserCache, _browserCache, RegistryBrowserCache);
                setting_temporarily = new SettingObj(str_TemporarilyFiles, _temporarily, RegistryTemporarilyFiles);
                setting_recycleBin = new SettingObj(str_TrashBin, _recycleBin, RegistryTrashBin);

                setting_browserCache.ThisIsSubITem();
                setting_temporarily.ThisIsSubITem();
                setting_recycleBin.ThisIsSubITem();

                // Adding order sets the display order: disk defrag, junk files, browser cache,
                // recycle bin, then temporary files, which is not the order the objects were
                // created in.
                SmartSettingPage.Add(setting_diskdefragment);
                SmartSettingPage.Add(setting_junkFile);
                SmartSettingPage.Add(setting_browserCache);
                SmartSettingPage.Add(setting_recycleBin);
                SmartSettingPage.Add(setting_temporarily);

                // When junk-file tuning is off at load, the three sub-options start collapsed.
                SetSubItemsVisibity(_SmartTuneJunkFile);
            }

            return SmartSettingPage;
        }

        /// <summary>
        /// Updates the cached flag before DetectJunkFileStatus runs, because that check reads the
        /// cached fields and not the stored values.
        /// </summary>
        void RegistryTemporarilyFiles(bool state)
        {
            _temporarily = state;
            string str_value = string.Empty;

            if (state)
            {
                str_value = MonitorEnums.MonitorStatus.Plug_In.ToString();
            }
            else
            {
                str_value = MonitorEnums.MonitorStatus.Plug_Out.ToString();
            }
            // Stored as the enum name string, the same form that GetSmartTuneRegisterKey compares
            // against when the page is next loaded.
            _dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.JunkFileMonitor.ToString(), "CleanTempFolder"
                , str_value, MonitorEnums.RegistryValueType.String);
            DetectJunkFileStatus();
        }

        /// <summary>
        /// Same pattern as the temporary-files handler, but for the CleanRecycleBin key.
        /// </summary>
        void RegistryTrashBin(bool state)
        {
            _recycleBin = state;
            string str_value = string.Empty;

            if (state)
            {
                str_value = MonitorEnums.MonitorStatus.Plug_In.ToString();
            }
            else
            {
                str_value = MonitorEnums.MonitorStatus.Plug_Out.ToString();
            }
            _dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.JunkFileMonitor.ToString(), "CleanRecycleBin"
                , str_value, MonitorEnums.RegistryValueType.String);
            DetectJunkFileStatus();
        }

        /// <summary>
        /// Same pattern again, for the CleanBrowserCache key.
        /// </summary>
        void RegistryBrowserCache(bool state)
        {
            _browserCache = state;
            string str_value = string.Empty;

            if (state)
            {
                str_value = MonitorEnums.MonitorStatus.Plug_In.ToString();
            }
            else
            {
                str_value = MonitorEnums.MonitorStatus.Plug_Out.ToString();
            }
            _dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.JunkFileMonitor.ToString(), "CleanBrowserCache"
                , str_value, MonitorEnums.RegistryValueType.String);
            DetectJunkFileStatus();
        }

        /// <summary>
        /// Turns the junk-file master switch off once every sub-option is off. Example: browser
        /// cache and recycle bin are already off and the user switches temporary files off, so all
        /// three are false and ChangeState(false) runs.
        /// </summary>
        void DetectJunkFileStatus()
        {
            if (!_temporarily && !_recycleBin && !_browserCache)
            {
                setting_junkFile.ChangeState(false);
            }
        }

        /// <summary>
        /// Writes FlagSmartTune under DiskMonitor and sends the on/off action; the Default starting
        /// value is always replaced, because both branches assign it.
        /// </summary>
        void SmartTune_DiskEvent(bool state)
        {
            MonitorEnums.MonitorStatus _actionValue = MonitorEnums.MonitorStatus.Default;

            if (state)
            {
                _actionValue = MonitorEnums.MonitorStatus.Plug_In;
            }
            else
            {
                _actionValue = MonitorEnums.MonitorStatus.Plug_Out;
            }
            _dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.DiskMonitor.ToString(), MonitorEnums.MonitorCondition.FlagSmartTune.ToString(), _actionValue.ToString(), MonitorEnums.RegistryValueType.String);
            _gaSetting.SendData(ActionName.SmartTuneUp_SystemMonitor, ActionValue.System_Monitoring_Smart_Tune_DiskDefragment_Switch, state ? "on" : "off");
        }

        /// <summary>
        /// Junk-file master switch: it stores the flag, sends the action, shows or hides the
        /// sub-options, and then reloads the sub-option states from the monitor values instead of
        /// the cached fields.
        /// </summary>
        void SmartTune_JunkFleEvent(bool state)
        {
            MonitorEnums.MonitorStatus _actionValue = MonitorEnums.MonitorStatus.Default;

            if (state)
            {
                _actionValue = MonitorEnums.MonitorStatus.Plug_In;
            }
            else
            {
                _actionValue = MonitorEnums.MonitorStatus.Plug_Out;
            }
            _dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.JunkFileMonitor.ToString(), MonitorEnums.MonitorCondition.FlagSmartTune.ToString(), _actionValue.ToString(), MonitorEnums.RegistryValueType.String);
            _gaSetting.SendData(ActionName.SmartTuneUp_SystemMonitor, ActionValue.System_Monitoring_Smart_Tune_DeleteJunkFiles_Switch, state ? "on" : "off");

            SetSubItemsVisibity(state);

            _browserCache = GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames.JunkFileMonitor, "CleanBrowserCache");
            _temporarily = GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames.JunkFileMonitor, "CleanTempFolder");
            _recycleBin = GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames.JunkFileMonitor, "CleanRecycleBin");

            // Turning the master on while no sub-option is on switches all three on, so the master
            // is never on with nothing selected. Example: state true with all three keys at
            // Plug_Out leads to three ChangeState(true) calls. If any one is already on, they are
            // left as they are.
            if (state && !_browserCache && !_temporarily && !_recycleBin)
            {
                setting_browserCache.ChangeState(state);
                setting_temporarily.ChangeState(state);
                setting_recycleBin.ChangeState(state);
            }
        }

        void SetSubItemsVisibity(bool state)
        {
            if (state)
            {
                // Visible when the master is on; otherwise Collapsed, so the hidden rows take no
                // layout space.
                setting_browserCache.Visibility = System.Windows.Visibility.Visible;
                setting_temporarily.Visibility = System.Windows.Visibility.Visible;
                setting_recycleBin.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                setting_browserCache.Visibility = System.Windows.Visibility.Collapsed;
                setting_temporarily.Visibility = System.Windows.Visibility.Collapsed;
                setting_recycleBin.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns true only when a value exists and its string equals "Plug_In" exactly. A missing
        /// value (null), "Plug_Out" or anything else gives false. The default key name matches
        /// MonitorCondition.FlagSmartTune.ToString(), the name the toggle handlers write.
        /// </summary>
        bool GetSmartTuneRegisterKey(MonitorEnums.MonitorObjectNames _monitorName, string keyName = "FlagSmartTune")
        {
            bool _bReturn = false;
            object _value = _dataHelper.GetRegistryKeyValue(_monitorName.ToString(), keyName);
            if (_value != null)
            {
                if (_value.ToString().Equals(MonitorEnums.MonitorStatus.Plug_In.ToString()))
                {
                    _bReturn = true;
                }
            }
            return _bReturn;
        }
        #endregion

        #region--[Setting] Notification --
        SettingByPlg SettingPage;
        /// <summary>
        /// Build-once guard for the notification page, working like the smart-tuning one.
        /// </summary>
        bool _inInitialSettingPage = false;
        bool _NotifyJunkFile, _NotifyDiskDefrag, _NotifyCleanDisk, _NotifyStartupApp;

        /// <summary>
        /// GetSettingPage
        /// </summary>
        public override object GetNotificationSetting()
        {
            if (!_inInitialSettingPage)
            {
                string str_pluginName = (string)Application.Current.FindResource("Tuneup_Title");
                SettingPage = new SettingByPlg(str_pluginName);
                _inInitialSettingPage = true;

                _NotifyJunkFile = GeNotifyRegisterKey(MonitorEnums.MonitorObjectNames.JunkFileMonitor);
                _NotifyDiskDefrag = GeNotifyRegisterKey(MonitorEnums.MonitorObjectNames.DiskMonitor);
                _NotifyStartupApp = GeNotifyRegisterKey(MonitorEnums.MonitorObjectNames.StartAppMonitor);
                // One switch stands for three monitors: it starts on only if the OnOff values of
                // junk-file, disk and startup-app monitors are all Plug_In, and off if any one is
                // not.
                bool _enable = _NotifyJunkFile && _NotifyDiskDefrag && _NotifyStartupApp;

                // Exceptions from the resource lookup or from SettingObj are swallowed, so the
                // page is still returned, just without the switch.
                try
                {
                    SettingObj setting_performanceAlert = new SettingObj((string)Application.Current.FindResource("MUI_Auto_Performance_Warning"), _enable, Notify_Event);
                    SettingPage.Add(setting_performanceAlert);
                }
                catch (Exception)
                {
                }
            }
            return SettingPage;
        }

        /// <summary>
        /// Writes the same status to the OnOff value of all three monitors, keeping them in step
        /// with the all-three rule used when the page loads.
        /// </summary>
        void Notify_Event(bool state)
        {
            _gaSetting.SendData(ActionName.App_Monitor_Setting_Performance, ActionValue.App_Monitor_Setting_Integrated_Switch, state ? "on" : "off");

            MonitorEnums.MonitorStatus _actionValue = MonitorEnums.MonitorStatus.Default;

            if (state)
            {
                _actionValue = MonitorEnums.MonitorStatus.Plug_In;
            }
            else
            {
                _actionValue = MonitorEnums.MonitorStatus.Plug_Out;
            }
            _dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.JunkFileMonitor.ToString(), MonitorEnums.MonitorCondition.OnOff.ToString(), _actionValue.ToString(), MonitorEnums.RegistryValueType.String);
            _dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.DiskMonitor.ToString(), MonitorEnums.MonitorCondition.OnOff.ToString(), _actionValue.ToString(), MonitorEnums.RegistryValueType.String);
            _dataHelper.UpdateValue(MonitorEnums.MonitorObjectNames.StartAppMonitor.ToString(), MonitorEnums.MonitorCondition.OnOff.ToString(), _actionValue.ToString(), MonitorEnums.RegistryValueType.String);
        }

        /// <summary>
        /// Same Plug_In test as GetSmartTuneRegisterKey, but always against the OnOff key.
        /// </summary>
        bool GeNotifyRegisterKey(MonitorEnums.MonitorObjectNames _monitorName)
        {
            bool _bReturn = false;
            object _value = _dataHelper.GetRegistryKeyValue(_monitorName.ToString(), MonitorEnums.MonitorCondition.OnOff.ToString());
            if (_value != null)
            {
                if (_value.ToString().Equals(MonitorEnums.MonitorStatus.Plug_In.ToString()))
                {
                    _bReturn = true;
                }
            }
            return _bReturn;
        }
        #endregion
        #region -- GA -- 
        private IGA _gaSetting;
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        public TuneupManager()
        {
            GAFactory gf = new GAFactory();
            _gaSetting = gf.CreateGAClient(KeyName.TuneupPlugin);

            if (OSVersion.Instance.GetOSVersion() == OSVersionEnum.Win7)
            {
                win7 = true;
            }
            _control = new TuneUpInnerControl();
            // Must exist before any settings page is built or any toggle callback runs, because
            // every read and write above goes through it.
            _dataHelper = new MonitorDataHelper(MonitorEnums.Plugins.Monitor);
        }

        public override PluginType GetPluginType()
        {
            return PluginType.System;
        }

        public override object GetUITile(TileSize tileSize)
        {
            // Always null; this plugin supplies its tiles through GetUITiles.
            return null;
        }

        /// <summary>
        /// GetUITiles
        /// </summary>
        /// <param name="tileSize"></param>
        /// <returns></returns>
        public override List<object> GetUITiles(TileSize tileSize = TileSize._0D5X0D5)
        {
            // Returns the control's tiles whatever tileSize is passed.
            return _control.GetTiles();
        }

        /// <summary>
        /// 回傳一個前端頁面上的 UI 元件。
        /// 如果 parameter 為空字串
        /// 指的是在 Power 1.0 的 UI 4.0 中點擊 Tune up 模組的那個 Tab Control。
        /// 
        /// 由於在 Power 2.0 的設計中，
        /// 擁有兩項功能的模組 Tune up(包括 Delete junk files & Disk Defragment) 將在側邊欄呈現兩個選項，
        /// 分別用 parameter "deletejunkfiles" & "diskdefragment" 對應到 Tae Tune up 子功能頁面的切換。
        /// </summary>
        /// <returns></returns>
        public override object GetUIComponent(string parameter = "")
        {
            // The match ignores case, but the matched parameter is passed on with its original
            // casing. Example: "DiskDefragment" reaches GetTabs as "DiskDefragment", and any other
            // value becomes "".
            if (parameter.ToLowerInvariant() == "deletejunkfiles")
                return _control.GetTabs(parameter);
            else if (parameter.ToLowerInvariant() == "diskdefragment")
                return _control.GetTabs(parameter);
            else
                return _control.GetTabs("");
        }

        public override void ChagePluginPage(int iTilePageIndex)
        {
            // Tile page indexes are shifted by one tab. Example: tile page 0 selects tab index 1.
            _control._tabController.SelectTabByIndex(iTilePageIndex + 1);
        }

        public override void Release()
        {
            // Any exception from the control's release is swallowed, so teardown of the plugin
            // carries on.
            try
            {
                _control.Release();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// GetName (非 MSTT)
        /// </summary>
        /// <returns></returns>
        public override string GetName()
        {
            // FindResource throws if "Tuneup_Title" is not in the application resources.
            return (string)Application.Current.FindResource("Tuneup_Title");
        }
    }
}

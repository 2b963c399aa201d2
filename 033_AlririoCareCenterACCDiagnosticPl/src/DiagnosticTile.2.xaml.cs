/*
 * Displays one device category (hard disk, RAM, battery or network) as a tile with an icon, a
 * status line and a last-checked line. The constructor merges the manager's resource dictionaries,
 * loads the markup, caches the device list for its type and renders the stored results. It then
 * subscribes to the manager's error, progress and device-info events. Error and device-info events
 * only refresh the cached list. A progress event for the tile's type at 100 percent recomputes the
 * result from that list and rewrites both lines. Records, resources and type constants all come
 * from the shared DiagnosticManager.
 */
using Alririo.CareCenter.ACCEvents;
using Alririo.CareCenter.Diagnostic;
using Alririo.CareCenter.LogDebug;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    /// <summary>
    /// Interaction logic for DiagnosticTile.xaml
    /// </summary>

    public partial class DiagnosticTile : UserControl
    {
        /// <summary>
        /// Shared manager that supplies resources, device lists, stored test records and the events
        /// this tile listens to.
        /// </summary>
        private DiagnosticManager _pDiagnosticManager;
        /// <summary>
        /// Chooses the DeviceUiInit branch and which progress events apply to this tile.
        /// </summary>
        private DeviceType _enDeviceType;
        /// <summary>
        /// Cached device list for this tile's type. The error and device-info handlers replace it,
        /// and it is read when a test completes.
        /// </summary>
        private List<MultiDevicesTests> _lHWList;

        private static string LogPrefix = "DiagnosticTile, ";

        /// <summary>
        /// Order matters here. The manager is stored before SetupResource reads it, and the markup
        /// is loaded before DeviceUiInit writes to its named elements. Events are subscribed only
        /// after the initial render.
        /// </summary>
        public DiagnosticTile(DiagnosticManager diagnosticManager, DeviceType dType)
        {
            _pDiagnosticManager = diagnosticManager;

            SetupResource();
            InitializeComponent();
            _enDeviceType = dType;
            _lHWList = _pDiagnosticManager.GetSpecificDeviceInfo(_enDeviceType);

            DeviceUiInit();

            _pDiagnosticManager.ErrorEvent += new ErrorTypeHandler(DiagErrorHandler);
            _pDiagnosticManager.TestProgressEvent += new TestProgressEventHandler(TestProgress);
            _pDiagnosticManager.DeviceInfoUpdateEvent += new DeviceInfoUpdateEventArgsHandler(DeviceInfoUpdate);

        }

        /// <summary>
        /// Clears existing merged dictionaries and adds brand, then language, skipping null sets.
        /// Because the later dictionary wins, language entries take precedence over brand entries
        /// with the same key.
        /// </summary>
        private void SetupResource()
        {
            //Setup Resource
            if (Resources.MergedDictionaries.Count > 0)
            {
                Resources.MergedDictionaries.Clear();
            }
            if (_pDiagnosticManager.m_pBrandResource != null)
            {
                Resources.MergedDictionaries.Add(_pDiagnosticManager.m_pBrandResource);
            }
            if (_pDiagnosticManager.m_pLanguageResource != null)
            {
                Resources.MergedDictionaries.Add(_pDiagnosticManager.m_pLanguageResource);
            }
        }

        /// <summary>
        /// Renders the startup status from stored records. For HardDisk it scans every SMART and
        /// CHKDSK entry across all devices. The first FAIL or BAD found wins, and its record time
        /// is shown. PASS entries keep the newest time seen. The other types read a single record
        /// result and a time field stored by the manager.
        /// </summary>
        private void DeviceUiInit()
        {
            DateTime latestTestTime = DateTime.MinValue;

            switch (_enDeviceType)
            {
                case DeviceType.HardDisk:
                    TileHWTypeImg.Style = FindResource("TileHDDIcon") as Style;
                    DateTime tmpTime;
                    TestResult backResult=TestResult.NoYetProcess;

                    // Example: a SMART PASS from day 5 and a CHKDSK PASS from day 3 give PASS with
                    // day 5. If a later entry is BAD from day 2, the scan stops with BAD and day
                    // 2. With no SMART or CHKDSK entries, the result stays NoYetProcess and the
                    // time stays MinValue.
                    foreach (MultiDevicesTests hDev in _lHWList)
                    {
                        foreach (DeviceTests cDev in hDev.m_lDeviceList)
                        {
                            foreach (var iTmp in cDev.m_lDeviceInfo)
                            {
                                if (iTmp.m_key == DiagDeviceInfo.Key.SMART)
                                {
                                    tmpTime = _pDiagnosticManager.GetRecordTime(_pDiagnosticManager.HDD_TYPE, iTmp.m_value);
                                    if (_pDiagnosticManager.GetRecordResult(_pDiagnosticManager.HDD_TYPE, iTmp.m_value) == TestResult.FAIL)
                                    {
                                        latestTestTime = tmpTime;
                                        backResult = TestResult.FAIL;
                                        // This break leaves only the innermost loop. The checks
                                        // after each enclosing loop carry the stop outward.
                                        break;
                                    }

                                    if (_pDiagnosticManager.GetRecordResult(_pDiagnosticManager.HDD_TYPE, iTmp.m_value) == TestResult.BAD)
                                    {
                                        latestTestTime = tmpTime;
                                        backResult = TestResult.BAD;
                                        break;
                                    }

                                    // A result other than FAIL, BAD or PASS leaves both backResult
                                    // and the time unchanged.
                                    if (_pDiagnosticManager.GetRecordResult(_pDiagnosticManager.HDD_TYPE, iTmp.m_value) == TestResult.PASS)
                                    {
                                        if (tmpTime > latestTestTime )
                                            latestTestTime = tmpTime;

                                        backResult = TestResult.PASS;
                                    }                                   
                                }

                                if (iTmp.m_key == DiagDeviceInfo.Key.CHKDSK)
                                {
                                    tmpTime = _pDiagnosticManager.GetRecordTime(_pDiagnosticManager.HDD_TYPE, iTmp.m_value);
                                    if (_pDiagnosticManager.GetRecordResult(_pDiagnosticManager.HDD_TYPE, iTmp.m_value) == TestResult.FAIL)
                                    {
                                        latestTestTime = tmpTime;
                                        backResult = TestResult.FAIL;
                                        break;
                                    }

                                    if (_pDiagnosticManager.GetRecordResult(_pDiagnosticManager.HDD_TYPE, iTmp.m_value) == TestResult.BAD)
                                    {
                                        latestTestTime = tmpTime;
                                        backResult = TestResult.BAD;
                                        break;
                                    }

                                    if (_pDiagnosticManager.GetRecordResult(_pDiagnosticManager.HDD_TYPE, iTmp.m_value) == TestResult.PASS)
                                    {
                                        if (tmpTime > latestTestTime)
                                            latestTestTime = tmpTime;

                                        backResult = TestResult.PASS;
                                    }
                                }

                            }
                            // Propagates a FAIL or BAD stop out of the device loop. The matching
                            // check below exits the outer loop.
                            if (backResult == TestResult.FAIL)
                                break;
                            if (backResult == TestResult.BAD)
                                break;
                        }
                        if (backResult == TestResult.FAIL)
                            break;
                        if (backResult == TestResult.BAD)
                            break;
                    }
                    // The localized label is followed by the manager's text for the aggregated
                    // result. The time goes through TimeCheck, which shows MinValue as never
                    // checked.
                    TileHWStatus.Text = (string)Application.Current.FindResource("MUI_DiskDefraTileDrive") + ": " + _pDiagnosticManager.TestResult2String(_pDiagnosticManager.HDD_TYPE, backResult); ;
                    TimeCheck(latestTestTime);
                    break;

                case DeviceType.RAM:
                    TileHWTypeImg.Style = FindResource("TileMemoryIcon") as Style;
                    TileHWStatus.Text = (string)Application.Current.FindResource("MySystem_Memory") + ": " + _pDiagnosticManager.TestResult2String(_pDiagnosticManager.Memory_TYPE, _pDiagnosticManager.GetRecordResult(_pDiagnosticManager.Memory_TYPE));
                    // Unlike the hard disk case, the time comes from a field the manager keeps,
                    // not from per-record lookups.
                    latestTestTime = _pDiagnosticManager.m_dtMemoryTestTime;
                    TimeCheck(latestTestTime);
                    break;

                case DeviceType.BatteryManager:
                    TileHWTypeImg.Style = FindResource("TileBatteryIcon") as Style;
                    TileHWStatus.Text = (string)Application.Current.FindResource("MySystem_Battery") + ": " + _pDiagnosticManager.TestResult2String(_pDiagnosticManager.BATTERY_TYPE, _pDiagnosticManager.GetRecordResult(_pDiagnosticManager.BATTERY_TYPE));
                    latestTestTime = _pDiagnosticManager.m_dtBatteryTestTime;
                    TimeCheck(latestTestTime);
                    break;

                case DeviceType.Network:
                    TileHWTypeImg.Style = FindResource("TileNetworkIcon") as Style;
                    TileHWStatus.Text = (string)Application.Current.FindResource("t_Internet") + ": " + _pDiagnosticManager.TestResult2String(_pDiagnosticManager.NETWORK_TYPE, _pDiagnosticManager.GetRecordResult(_pDiagnosticManager.NETWORK_TYPE));
                    latestTestTime = _pDiagnosticManager.m_dtNetworkTestTime;
                    TimeCheck(latestTestTime);
                    break;
            }
        }

        /// <summary>
        /// Compares calendar dates only, so any time earlier today shows the Today text. Older
        /// times use the current culture's short date format, appended directly to the label.
        /// </summary>
        private void TimeCheck(DateTime timeCheck)
        {
            if (timeCheck == DateTime.MinValue)  //last test time = none
            {
                TileLastTimeTitle.Text = (String)Application.Current.FindResource("SystemCheckupLastCheckedNone");
            }
            else if (timeCheck.Date == DateTime.Today.Date) //last test time = today
            {
                TileLastTimeTitle.Text = (String)Application.Current.FindResource("SystemCheckupLastCheck") + (String)Application.Current.FindResource("Checkup_Today");
            }
            else //last test time = date
            {
                TileLastTimeTitle.Text = (String)Application.Current.FindResource("SystemCheckupLastCheck") + timeCheck.ToShortDateString();
            }
        }

        /// <summary>
        /// Opacity 0 hides the icon but keeps its layout space, unlike collapsing it.
        /// </summary>
        private void HWUiUpdate()
        {
            if (_lHWList == null || _lHWList.Count == 0)
            {             
                //set icon --> transparent
                TileHWTypeImg.Opacity = 0;
                return;               
            }
            TileHWTypeImg.Opacity = 1;
        }

        /// <summary>
        /// Only access-denied and scan-running errors trigger a refetch of the device list. Nothing
        /// on screen changes here, but the next completed test is evaluated against the refreshed
        /// list.
        /// </summary>
        private void DiagErrorHandler(object source, ErrorEventArgs e)
        {
            if ((e.m_enErrorType == ErrorType.ERROR_ACCESS_DENIED) ||
                (e.m_enErrorType == ErrorType.ERROR_SCANH_IS_RUNNING))
            {
                _lHWList = _pDiagnosticManager.GetSpecificDeviceInfo(_enDeviceType);
            }            
        }

        private void DeviceInfoUpdate(object source, DeviceInfoUpdateEventArgs e)
        {
            // The event carries the type as a string, which is matched against the enum name; for
            // example, DeviceType.HardDisk becomes "HardDisk".
            if (!e.m_DeviceType.Equals(_enDeviceType.ToString()))
                return;

            _lHWList = _pDiagnosticManager.GetSpecificDeviceInfo(_enDeviceType);
        }

        private void TestProgress(object source, TestProgressEventArgs e)
        {
            // Invoke runs the body synchronously on the UI thread, which is needed because the
            // tile's text elements are changed. A return inside the lambda skips only this update.
            Dispatcher.Invoke(() =>
            {
                switch (_enDeviceType)
                {
                    case DeviceType.HardDisk:
                        if (e.m_strDeviceType != "HardDisk")
                            return;
                        break;
                    case DeviceType.BatteryManager:
                        if (e.m_strDeviceType != "BatteryManager")
                            return;
                        break;
                    // The network tile accepts progress from any of three adapter kinds.
                    case DeviceType.Network:
                        if ((e.m_strDeviceType != "Ethernet Interface Card") && 
                            (e.m_strDeviceType != "WiFi Interface Card") &&
                            (e.m_strDeviceType != "Mobile Broadband Device"))
                            return;
                        break;
                }

                // Only an event reporting exactly 100 percent updates the tile; earlier progress
                // is ignored.
                if (e.m_fPercentage == 100)
                {
                    // The result comes from the cached list, so it depends on the most recent
                    // refresh by the error or device-info handlers.
                    TestResult backResult = _pDiagnosticManager.GetFinalTestResult(_lHWList);
                    if(_enDeviceType == DeviceType.HardDisk)
                    { 
                        TileHWStatus.Text = (string)Application.Current.FindResource("MUI_DiskDefraTileDrive") + ": ";
                        // BAD and FAIL both show the needs-attention text, and each listed result
                        // also sets the last-check line to Today. Any other result leaves the
                        // status ending in ": " and the last-check line unchanged.
                        switch (backResult)
                        {
                            case TestResult.PASS:
                                TileHWStatus.Text += (String)Application.Current.FindResource("SystemCheckupGood");
                                TileLastTimeTitle.Text = (String)Application.Current.FindResource("SystemCheckupLastCheck") + (String)Application.Current.FindResource("Checkup_Today");
                                break;

                            case TestResult.BAD:
                                TileHWStatus.Text += (String)Application.Current.FindResource("SystemCheckupNeedAttention");
                                TileLastTimeTitle.Text = (String)Application.Current.FindResource("SystemCheckupLastCheck") + (String)Application.Current.FindResource("Checkup_Today");
                                break;

                            case TestResult.FAIL:
                                TileHWStatus.Text += (String)Application.Current.FindResource("SystemCheckupNeedAttention");
                                TileLastTimeTitle.Text = (String)Application.Current.FindResource("SystemCheckupLastCheck") + (String)Application.Current.FindResource("Checkup_Today");
                                break;
                        }
                    }
                    if (_enDeviceType == DeviceType.BatteryManager)
                    {
                        TileHWStatus.Text = (string)Application.Current.FindResource("MySystem_Battery") + ": ";
                        switch (backResult)
                        {
                            case TestResult.PASS:
                                TileHWStatus.Text += (String)Application.Current.FindResource("SystemCheckupGood");
                                TileLastTimeTitle.Text = (String)Application.Current.FindResource("SystemCheckupLastCheck") + (String)Application.Current.FindResource("Checkup_Today");
                                break;

                            case TestResult.BAD:
                                TileHWStatus.Text += (String)Application.Current.FindResource("SystemCheckupNeedAttention");
                                TileLastTimeTitle.Text = (String)Application.Current.FindResource("SystemCheckupLastCheck") + (String)Application.Current.FindResource("Checkup_Today");
                                break;

                            case TestResult.FAIL:
                                TileHWStatus.Text += (String)Application.Current.FindResource("SystemCheckupNeedAttention");
                                TileLastTimeTitle.Text = (String)Application.Current.FindResource("SystemCheckupLastCheck") + (String)Application.Current.FindResource("Checkup_Today");
                                break;
                        }
                    }
                    if (_enDeviceType == DeviceType.Network)
                    {
                        TileHWStatus.Text = (string)Application.Current.FindResource("t_Internet") + ": ";
                        // For the network tile, FAIL shows the no-connection text while BAD still
                        // shows the needs-attention text.
                        switch (backResult)
                        {
                            case TestResult.PASS:
                                TileHWStatus.Text += (String)Application.Current.FindResource("SystemCheckupConnect");
                                TileLastTimeTitle.Text = (String)Application.Current.FindResource("SystemCheckupLastCheck") + (String)Application.Current.FindResource("Checkup_Today");
                                break;
                            case TestResult.BAD:
                                TileHWStatus.Text += (String)Application.Current.FindResource("SystemCheckupNeedAttention");
                                TileLastTimeTitle.Text = (String)Application.Current.FindResource("SystemCheckupLastCheck") + (String)Application.Current.FindResource("Checkup_Today");
                                break;
                            case TestResult.FAIL:
                                TileHWStatus.Text += (String)Application.Current.FindResource("SystemCheckupNoConne"); 
                                TileLastTimeTitle.Text = (String)Application.Current.FindResource("SystemCheckupLastCheck") + (String)Application.Current.FindResource("Checkup_Today");
                                break;
                        }
                    }
                }
            });
        }
    }
}

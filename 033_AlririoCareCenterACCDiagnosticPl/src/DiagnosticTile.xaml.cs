/*
 * Renders one status tile for a single hardware category (hard disk, memory, battery or network),
 * fed by a shared DiagnosticManager. The constructor merges the manager's brand and language
 * resources, loads the device list for its category and paints the stored result and last-check
 * date; the order matters because the first paint reads that list. It then subscribes to the
 * manager's error, progress and device-info events. Error and device-info events only reload the
 * list, while a progress event at 100 percent recomputes the overall result from that list and
 * rewrites the status and last-check text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Alririo.CareCenter.ACCEvents;
using Alririo.CareCenter.Diagnostic;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    /// <summary>
    /// Interaction logic for DiagnosticTile.xaml
    /// </summary>
    public partial class DiagnosticTile : UserControl
    {
        private static string LogPrefix = "DiagnosticTile, ";
        private DiagnosticManager _pDiagnosticManager;
        private DeviceType _enDeviceType;
        /// <summary>
        /// Device entries for this tile's category; reloaded by the error and device-info handlers
        /// and read by the hard-disk paint and by the final-result check.
        /// </summary>
        private List<MultiDevicesTests> _lHWList = null;

        public DiagnosticTile(DiagnosticManager diagnosticManager, DeviceType dType)
        {
            this._pDiagnosticManager = diagnosticManager;
            // The manager must be stored first because SetupResource reads its dictionaries, and
            // they are merged before InitializeComponent so they are in place while the markup
            // loads.
            SetupResource();

            InitializeComponent();

            _enDeviceType = dType;
            // Loaded before DeviceUiInit, whose hard-disk branch enumerates this list; the other
            // categories read only manager-level records at this point.
            _lHWList = _pDiagnosticManager.GetSpecificDeviceInfo(_enDeviceType);

            DeviceUiInit();

            // Handlers are attached only after the first paint, so no event handler can rewrite
            // the tile before its initial text is set.
            _pDiagnosticManager.ErrorEvent += new ErrorTypeHandler(DiagErrorHandler);
            _pDiagnosticManager.TestProgressEvent += new TestProgressEventHandler(TestProgress);
            _pDiagnosticManager.DeviceInfoUpdateEvent += new DeviceInfoUpdateEventArgsHandler(DeviceInfoUpdate);
        }
        private void SetupResource()
        {
            // Clears any merged dictionaries first so repeated setup cannot stack duplicates;
            // brand is added before language, so a key present in both resolves to the language
            // entry.
            if (this.Resources.MergedDictionaries.Count > 0)
                this.Resources.MergedDictionaries.Clear();

            if (_pDiagnosticManager.m_pBrandResource != null)
                this.Resources.MergedDictionaries.Add(_pDiagnosticManager.m_pBrandResource);

            if (_pDiagnosticManager.m_pLanguageResource != null)
                this.Resources.MergedDictionaries.Add(_pDiagnosticManager.m_pLanguageResource);
        }

        private void DeviceUiInit()
        {
            // MinValue marks that no test was recorded; TimeCheck turns it into the none label.
            DateTime LastTime = System.DateTime.MinValue;
            TestResult worseTestResult=TestResult.None;

            switch (_enDeviceType)
            {
                case DeviceType.HardDisk:
                    this.TileHWTypeImg.Style = this.FindResource("TileHDDIcon") as Style;

                    TestResult tResultHDDToday = TestResult.None;
                    DateTime dtHDDTime = DateTime.MinValue;

                    // Scans the NTF and backup test records of every disk. A Pass keeps the newest
                    // time seen. The first Fail or Warning met stops the scan, and its own time is
                    // shown even if it is older. Example: Pass on day 5 then Warning on day 2
                    // gives Warning, day 2. With no matching record the result stays None and no
                    // date is shown.
                    foreach (MultiDevicesTests tDevList in _lHWList)
                    {
                        foreach (DeviceTests tDev in tDevList.m_lDeviceList)
                        {
                            foreach (DiagDeviceInfo tDevInfo in tDev.m_lDeviceInfo)
                            {
                                if (tDevInfo.m_key == DiagDeviceInfo.Key.SerialNumber)
                                {
                                    // Both the time and the result are looked up by the disk's
                                    // serial number in the HDD records.
                                    dtHDDTime = _pDiagnosticManager.GetRecordTime(_pDiagnosticManager.HDD_TYPE, tDevInfo.m_value);
                                    // Any result other than Failed, Warning or Pass, such as None,
                                    // leaves both the result and LastTime untouched.
                                    if (_pDiagnosticManager.GetRecordResult(_pDiagnosticManager.HDD_TYPE, tDevInfo.m_value) == TestResult.Failed)
                                    {
                                        LastTime = dtHDDTime;
                                        tResultHDDToday = TestResult.Failed;
                                        break;
                                    }
                                    else if (_pDiagnosticManager.GetRecordResult(_pDiagnosticManager.HDD_TYPE, tDevInfo.m_value) == TestResult.Warning)
                                    {
                                        LastTime = dtHDDTime;
                                        tResultHDDToday = TestResult.Warning;
                                        break;
                                    }
                                    else if (_pDiagnosticManager.GetRecordResult(_pDiagnosticManager.HDD_TYPE, tDevInfo.m_value) == TestResult.Pass)
                                    {
                                        // For a Pass the time only moves forward, so several
                                        // passing disks show the most recent check.
                                        if (dtHDDTime > LastTime)
                                            LastTime = dtHDDTime;
                                        tResultHDDToday = TestResult.Pass;
                                    }
                                }
                            }

                            // The break above only leaves the device-info loop; this check and the
                            // one after the next loop carry a Fail or Warning out of the remaining
                            // loops.
                            if (tResultHDDToday == TestResult.Failed || tResultHDDToday == TestResult.Warning)
                                break;
                        }

                        if (tResultHDDToday == TestResult.Failed || tResultHDDToday == TestResult.Warning)
                            break;
                    }

                    worseTestResult = tResultHDDToday;
                    TileHWStatus.Text = (string)(System.Windows.Application.Current.FindResource("MUI_DiskDefraTileDrive") + ": " + _pDiagnosticManager.TestResult2String(_pDiagnosticManager.HDD_TYPE, worseTestResult));
                    // Unlike the other cases, the disk date comes from the scan above rather than
                    // from a stored manager field.
                    TimeCheck(LastTime);
                    break;
                // Memory, battery and network read a single record result and a stored test-time
                // field instead of scanning each device.
                case DeviceType.RAM:
                    this.TileHWTypeImg.Style = this.FindResource("TileMemoryIcon") as Style;
                    TileHWStatus.Text = (string)(System.Windows.Application.Current.FindResource("MySystem_Memory") + ": " + _pDiagnosticManager.TestResult2String(_pDiagnosticManager.Memory_TYPE, _pDiagnosticManager.GetRecordResult(_pDiagnosticManager.Memory_TYPE)));
                    // Memory time comes straight from the manager's stored field; if it is
                    // MinValue, TimeCheck shows the none label.
                    LastTime = _pDiagnosticManager.m_dtMemoryTestTime;
                    TimeCheck(LastTime);
                    break;
                case DeviceType.BatteryManager:
                    this.TileHWTypeImg.Style = this.FindResource("TileBatteryIcon") as Style;
                    TileHWStatus.Text = (string)(System.Windows.Application.Current.FindResource("MySystem_Battery") + ": " + _pDiagnosticManager.TestResult2String(_pDiagnosticManager.BATTERY_TYPE, _pDiagnosticManager.GetRecordResult(_pDiagnosticManager.BATTERY_TYPE)));
                    LastTime = _pDiagnosticManager.m_dtBatteryTestTime;
                    TimeCheck(LastTime);
                    break;
                case DeviceType.Network:
                    this.TileHWTypeImg.Style = this.FindResource("TileNetworkIcon") as Style;
                    TileHWStatus.Text = (string)(System.Windows.Application.Current.FindResource("t_Internet") + ": " + _pDiagnosticManager.TestResult2String(_pDiagnosticManager.NETWORK_TYPE, _pDiagnosticManager.GetRecordResult(_pDiagnosticManager.NETWORK_TYPE)));
                    LastTime = _pDiagnosticManager.m_dtNetworkTestTime;
                    TimeCheck(LastTime);
                    break;
                // Any other device type leaves the icon, status and date as the markup defines
                // them.
                default:
                    break;
            }
        }

        private void TimeCheck(DateTime timeCheck)
        {
            if (timeCheck == System.DateTime.MinValue)
            {
                // if no record, show none
                TileLastTimeTitle.Text = (string)(System.Windows.Application.Current.FindResource("SystemCheckupLastCheckedNone"));
                return;
            }
            else if (timeCheck.Date == DateTime.Today.Date)
            {
                // if last test is today, show "Last checked: Today"
                TileLastTimeTitle.Text = (string)(System.Windows.Application.Current.FindResource("SystemCheckupLastCheck") + (string)(System.Windows.Application.Current.FindResource("Checkup_Today")));
                return;
            }
            else
            {
                // if last test is old, show "last checked: short date"
                TileLastTimeTitle.Text = (string)(System.Windows.Application.Current.FindResource("SystemCheckupLastCheck") + timeCheck.ToShortDateString());
                return;
            }
        }

        /// <summary>
        /// Hides the icon when no device is listed for the category; opacity 0 keeps its layout
        /// space, unlike collapsing it.
        /// </summary>
        private void HWUiUpdate()
        {
            if (_lHWList == null || _lHWList.Count == 0)
            {
                this.TileHWTypeImg.Opacity = 0;
            }
            else
            {
                this.TileHWTypeImg.Opacity = 1;
            }
        }

        /// <summary>
        /// Only an engine error refreshes the list. The tile text is not redrawn
        /// here; the new list is used by the next completed test.
        /// </summary>
        private void DiagErrorHandler(object source, ErrorEventArgs e)
        {
            if (e.m_enErrorType == ErrorType.Diagnostic_UnknownError)
            {
                _lHWList = _pDiagnosticManager.GetSpecificDeviceInfo(_enDeviceType);
            }
        }
        void DeviceInfoUpdate(object source, DeviceInfoUpdateEventArgs e)
        {
            // The event names its device type as a string, so it is compared with the enum's name,
            // e.g. DeviceType.HardDisk gives "HardDisk".
            if (!e.m_DeviceType.Equals(_enDeviceType.ToString()))
                return;

            // Only the list is reloaded; the tile text waits for the next completed test, which
            // reads it.
            _lHWList = _pDiagnosticManager.GetSpecificDeviceInfo(_enDeviceType);
        }
        void TestProgress(object source, TestProgressEventArgs e)
        {
            // Progress events may come from a non-UI thread, so all handling runs on the tile's
            // dispatcher; Invoke blocks the raising thread until it finishes, and each return
            // below only ends this lambda.
            Dispatcher.Invoke(new System.Action(() =>
            {
                // Filters events to this tile's category; network accepts three adapter kinds. RAM
                // falls to the default branch and accepts every event, but no branch below writes
                // a RAM tile.
                switch (_enDeviceType)
                {
                    case DeviceType.HardDisk:
                        // The device type string must match exactly, including case, so "harddisk"
                        // would be ignored.
                        if (e.m_strDeviceType != "HardDisk")
                            return;
                        break;
                    case DeviceType.BatteryManager:
                        if (e.m_strDeviceType != "BatteryManager")
                            return;
                        break;
                    case DeviceType.Network:
                        // Example: an event for "WiFi Interface Card" updates a network tile,
                        // while "HardDisk" returns early.
                        if (e.m_strDeviceType != "Ethernet Interface Card" && e.m_strDeviceType != "WiFi Interface Card" && e.m_strDeviceType != "Mobile Broadband Device")
                           return;
                        break;
                    default:
                        break;
                }

                // Only a finished test (exactly 100) changes the tile; intermediate percentages
                // are ignored.
                if (e.m_fPercentage == 100)
                {
                    // The overall result is computed from the current device list, which the error
                    // and device-info handlers may have reloaded since construction.
                    TestResult finalTestResult = _pDiagnosticManager.GetFinalTestResult(_lHWList);

                    if (_enDeviceType == DeviceType.HardDisk)
                    {
                        // The label is reset before the switch, so None leaves the
                        // label with no status and the last-check line unchanged.
                        TileHWStatus.Text = (string)(System.Windows.Application.Current.FindResource("MUI_DiskDefraTileDrive") + ": ");
                        switch (finalTestResult)
                        {
                            case TestResult.None:
                                break;
                            case TestResult.Pass:
                                TileHWStatus.Text += (string)(System.Windows.Application.Current.FindResource("SystemCheckupGood"));
                                // Last-check shows today rather than a stored date because the
                                // test has just completed.
                                TileLastTimeTitle.Text = (string)(System.Windows.Application.Current.FindResource("SystemCheckupLastCheck") + (string)(System.Windows.Application.Current.FindResource("Checkup_Today")));
                                break;
                            // Warning and Failed share the need-attention text; each non-None
                            // result sets the last-check line to today.
                            case TestResult.Warning:
                                TileHWStatus.Text += (string)(System.Windows.Application.Current.FindResource("SystemCheckupNeedAttention"));
                                TileLastTimeTitle.Text = (string)(System.Windows.Application.Current.FindResource("SystemCheckupLastCheck") + (string)(System.Windows.Application.Current.FindResource("Checkup_Today")));
                                break;
                            case TestResult.Failed:
                                TileHWStatus.Text += (string)(System.Windows.Application.Current.FindResource("SystemCheckupNeedAttention"));
                                TileLastTimeTitle.Text = (string)(System.Windows.Application.Current.FindResource("SystemCheckupLastCheck") + (string)(System.Windows.Application.Current.FindResource("Checkup_Today")));
                                break;
                            default:
                                break;
                        }
                    }
                    else if (_enDeviceType == DeviceType.BatteryManager)
                    {
                        TileHWStatus.Text = (string)(System.Windows.Application.Current.FindResource("MySystem_Battery") + ": ");
                        switch (finalTestResult)
                        {
                            case TestResult.None:
                                break;
                            case TestResult.Pass:
                                TileHWStatus.Text += (string)(System.Windows.Application.Current.FindResource("SystemCheckupGood"));
                                TileLastTimeTitle.Text = (string)(System.Windows.Application.Current.FindResource("SystemCheckupLastCheck") + (string)(System.Windows.Application.Current.FindResource("Checkup_Today")));
                                break;
                            case TestResult.Warning:
                                TileHWStatus.Text += (string)(System.Windows.Application.Current.FindResource("SystemCheckupNeedAttention"));
                                TileLastTimeTitle.Text = (string)(System.Windows.Application.Current.FindResource("SystemCheckupLastCheck") + (string)(System.Windows.Application.Current.FindResource("Checkup_Today")));
                                break;
                            case TestResult.Failed:
                                TileHWStatus.Text += (string)(System.Windows.Application.Current.FindResource("SystemCheckupNeedAttention"));
                                TileLastTimeTitle.Text = (string)(System.Windows.Application.Current.FindResource("SystemCheckupLastCheck") + (string)(System.Windows.Application.Current.FindResource("Checkup_Today")));
                                break;
                            default:
                                break;
                        }
                    }
                    else if (_enDeviceType == DeviceType.Network)
                    {
                        // For network the wording differs: Pass shows the connected text, Warning
                        // the no-connection text, and only Failed uses need-attention.
                        TileHWStatus.Text = (string)(System.Windows.Application.Current.FindResource("t_Internet") + ": ");
                        switch (finalTestResult)
                        {
                            case TestResult.None:
                                break;
                            case TestResult.Pass:
                                TileHWStatus.Text += (string)(System.Windows.Application.Current.FindResource("SystemCheckupConnect"));
                                TileLastTimeTitle.Text = (string)(System.Windows.Application.Current.FindResource("SystemCheckupLastCheck") + (string)(System.Windows.Application.Current.FindResource("Checkup_Today")));
                                break;
                            case TestResult.Warning:
                                TileHWStatus.Text += (string)(System.Windows.Application.Current.FindResource("SystemCheckupNoConne"));
                                TileLastTimeTitle.Text = (string)(System.Windows.Application.Current.FindResource("SystemCheckupLastCheck") + (string)(System.Windows.Application.Current.FindResource("Checkup_Today")));
                                break;
                            case TestResult.Failed:
                                TileHWStatus.Text += (string)(System.Windows.Application.Current.FindResource("SystemCheckupNeedAttention"));
                                TileLastTimeTitle.Text = (string)(System.Windows.Application.Current.FindResource("SystemCheckupLastCheck") + (string)(System.Windows.Application.Current.FindResource("Checkup_Today")));
                                break;
                            default:
                                break;
                        }
                    }
                }
            }));
        }

    }
}

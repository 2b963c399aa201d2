/*
 * Drives one check-up panel built on a DiagnosticCgElement: derived classes fill the device lists
 * and draw a single device, while this base handles paging, the progress view, recorded results
 * and the diagnostic manager's events. The constructor sets the widgets up, wires the buttons,
 * subscribes to three manager events and draws the first device; Release undoes those
 * subscriptions. _bTesting is the shared lock: starting a test sets it and a non-Testing result
 * clears it, and while it is set, paging, refreshes and recorded-result display are skipped. Event
 * handlers queue their work on the dispatcher of the owning DiagnosticCg before touching any
 * widget.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Alririo.CareCenter.ACCEvents;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.Diagnostic;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    /// <summary>
    /// Base of every panel on the check-up page. It owns one DiagnosticCgElement, wires its buttons,
    /// pages through the devices, and shows the recorded result of the device on display.
    /// </summary>
    public abstract class CgElementCtl
    {
        public static bool NowNVMEDST = false;
        public static string NowNVMEDIndex = string.Empty;
        public static DiagnosticSuggestion SuggestionDialog = null;

        protected DiagnosticCg _pDiagnosticCg;
        protected DiagnosticCgElement _pDiagnosticCgElement;
        protected string LogPrefix = "CgElementCtl, ";
        protected string _strDeviceType = string.Empty;
        /// <summary>
        /// Device list of a normal panel, filled only by derived classes; _iHWIndex is a position
        /// in it, and while it is null CgElementFullUpdate draws nothing.
        /// </summary>
        protected List<MultiDevicesTests> _lHWList = null;
        /// <summary>
        /// A non-null value switches the whole panel to hard disk mode: _iHWIndex then holds a
        /// HardIndex value rather than a list position, and paging goes through GetWMIPosition.
        /// </summary>
        protected List<HardwareDeviceManager.HardDriveName> _WMIList = null;
        protected int _iHWIndex = 0;
        protected bool _bTesting = false;

        /// <summary>
        /// Re-entry guard for ShowRecordResult, true only while UpdateTestResult runs from there.
        /// </summary>
        private bool _bUpdatingResult = false;

        public CgElementCtl(DiagnosticCg diagnosticCg)
        {
            _pDiagnosticCg = diagnosticCg;
            _pDiagnosticCgElement = new DiagnosticCgElement();

            // BaseInit runs before the shared widgets are collapsed and BuildCgElement runs after,
            // so only BuildCgElement can make them visible again; C# runs both overrides before
            // the derived constructor body.
            BaseInit();

            _pDiagnosticCgElement.BatteryChargeLimit.Visibility = Visibility.Collapsed;
            _pDiagnosticCgElement.RunCalibration.Visibility = Visibility.Collapsed;
            _pDiagnosticCgElement.BatteryCalibrationDescription.Visibility = Visibility.Collapsed;
            _pDiagnosticCgElement.CalibrationCheckItemsControl.Visibility = Visibility.Collapsed;
            _pDiagnosticCgElement.CalibrationItemsControl.Visibility = Visibility.Collapsed;
            _pDiagnosticCgElement.TestStatus.Visibility = Visibility.Collapsed;
            _pDiagnosticCgElement.select_grid.Visibility = Visibility.Collapsed;
            // TryFindResource returns null for a missing key, so a label is then left blank
            // instead of throwing.
            _pDiagnosticCgElement.TestStart.Content = Application.Current.TryFindResource("SystemCheckupCheckNow") as string;
            _pDiagnosticCgElement.CancelButton.Content = Application.Current.TryFindResource("MUI_Cancel") as string;
            _pDiagnosticCgElement.Suggestion.Content = Application.Current.TryFindResource("SystemCheckupSuggest") as string;

            BuildCgElement();

            _pDiagnosticCgElement.TestStart.Click += TestStart_Click;
            _pDiagnosticCgElement.CancelButton.Click += CancelButton_Click;
            _pDiagnosticCgElement.Suggestion.Click += Suggestion_Click;
            _pDiagnosticCgElement.PageLeftBtn.Click += PageLeftBtn_Click;
            _pDiagnosticCgElement.PageRightBtn.Click += PageRightBtn_Click;

            // A hard disk panel pages by the drives' HardIndex values, so it starts on the first drive's one.
            if (_WMIList != null && _WMIList.Count > 0)
            {
                // A HardIndex that is not a number leaves _iHWIndex at 0, because TryParse sets
                // its out value to 0 on failure.
                int.TryParse(_WMIList[0].HardIndex, out _iHWIndex);
            }

            // These handlers stay attached to the manager singleton, and keep the panel reachable,
            // until Release removes them.
            DiagnosticManager.Instance.ErrorEvent += DiagErrorHandler;
            DiagnosticManager.Instance.TestProgressEvent += DiagTestProgressHandler;
            DiagnosticManager.Instance.DeviceInfoUpdateEvent += DeviceInfoUpdateHandler;

            // If the lists are still null nothing is drawn here; the panel waits for an
            // init-complete or device info event.
            RefreshDeviceList();
        }

        #region abstract
        abstract protected void BaseInit();
        abstract protected void BuildCgElement();
        abstract protected void DiagDeviceInfoUpdate();
        /// <summary>
        /// Paging count, which may differ from hwList.Count; CgElementFullUpdate and MovePage both
        /// use it as their bound.
        /// </summary>
        abstract protected int GetHwListCount(List<MultiDevicesTests> hwList);
        /// <summary>
        /// Draws the device at index and sets serialNumber, which together with _strDeviceType is
        /// the key for that device's recorded result.
        /// </summary>
        abstract protected void CgElementUpdate(List<MultiDevicesTests> hwList, int index, ref string serialNumber);
        abstract protected void UpdateTestResult(TestResult result, DateTime dateTime);
        abstract protected void RunTest();
        abstract protected void SuggestionMessageUpdate();
        #endregion

        public DiagnosticCgElement CgElement
        {
            get { return _pDiagnosticCgElement; }
        }

        /// <summary>
        /// Call this when the panel is discarded; otherwise the manager keeps calling these
        /// handlers.
        /// </summary>
        public void Release()
        {
            DiagnosticManager.Instance.ErrorEvent -= DiagErrorHandler;
            DiagnosticManager.Instance.TestProgressEvent -= DiagTestProgressHandler;
            DiagnosticManager.Instance.DeviceInfoUpdateEvent -= DeviceInfoUpdateHandler;
        }

        public virtual void SetCloseBatteryCalibration()
        {
            _pDiagnosticCgElement.RunCalibration.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Testing shows the progress part at the given percentage; any other result ends the run
        /// and shows that result as checked now.
        /// </summary>
        public virtual void CgElementUpdate(TestResult result, float progress)
        {
            // Testing hides the detail and buttons and locks paging; the text truncates the value,
            // so 42.7 shows as 42%.
            if (result == TestResult.Testing)
            {
                _bTesting = true;
                _pDiagnosticCgElement.TestStatus.Visibility = Visibility.Visible;
                _pDiagnosticCgElement.DetailInfo.Visibility = Visibility.Collapsed;
                _pDiagnosticCgElement.TestStartItemsControl.Visibility = Visibility.Collapsed;
                _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Collapsed;
                _pDiagnosticCgElement.PageLeftBtn.IsEnabled = false;
                _pDiagnosticCgElement.PageRightBtn.IsEnabled = false;
                _pDiagnosticCgElement.TestProgressBar.SetPercent(progress);
                _pDiagnosticCgElement.TestProgress.Text = ((int)progress).ToString() + "%";
                return;
            }

            // Ending a run unlocks paging and restores the detail view; UpdateTestResult then
            // receives the current time, not a recorded one.
            _bTesting = false;
            _pDiagnosticCgElement.TestStatus.Visibility = Visibility.Collapsed;
            _pDiagnosticCgElement.DetailInfo.Visibility = Visibility.Visible;
            _pDiagnosticCgElement.TestStartItemsControl.Visibility = Visibility.Visible;
            _pDiagnosticCgElement.PageLeftBtn.IsEnabled = true;
            _pDiagnosticCgElement.PageRightBtn.IsEnabled = true;
            UpdateTestResult(result, DateTime.Now);
        }

        /// <summary>
        /// The base draws nothing; the hard disk panel overrides this and receives a HardIndex
        /// value as index.
        /// </summary>
        protected virtual void CgElementUpdate_Harddrive(List<HardwareDeviceManager.HardDriveName> WMIList, int index, ref string serialNumber)
        {
        }

        /// <summary>
        /// Redraws the device at index; with bUpdateResult the result recorded for that device is shown too.
        /// </summary>
        protected void CgElementFullUpdate(List<MultiDevicesTests> hwList, int index, bool bUpdateResult)
        {
            // A null list is logged and left alone, so the panel keeps whatever it showed before.
            if (hwList == null)
            {
                LogDebug.Log.d(LogPrefix + "CgElementFullUpdate: device list is not ready.");
                return;
            }
            string serialNumber = string.Empty;
            CgElementUpdate(hwList, index, ref serialNumber);
            // Here index is already a list position, so index 1 of 3 devices gives 2/3.
            UpdatePageButtons(index, GetHwListCount(hwList));
            if (bUpdateResult)
            {
                ShowRecordResult(serialNumber);
            }
        }

        protected void CgElementFullUpdate_Harddrive(List<HardwareDeviceManager.HardDriveName> WMIList, int index, bool bUpdateResult, List<MultiDevicesTests> hwList)
        {
            // A null or empty drive list is logged and nothing is drawn.
            if (WMIList == null || WMIList.Count == 0)
            {
                LogDebug.Log.d(LogPrefix + "CgElementFullUpdate_Harddrive: no hard drive.");
                return;
            }
            string serialNumber = string.Empty;
            CgElementUpdate_Harddrive(WMIList, index, ref serialNumber);
            // index is a HardIndex, so it is turned into a position for the counter: with
            // HardIndex values 0 and 2, index 2 gives position 1 and the text 2/2.
            UpdatePageButtons(GetWMIPosition(index), WMIList.Count);
            if (bUpdateResult)
            {
                ShowRecordResult(serialNumber);
            }
        }

        /// <summary>
        /// Shows the stored result and time for this device type and serial number; during a test
        /// it does nothing, so the live progress is not covered.
        /// </summary>
        private void ShowRecordResult(string serialNumber)
        {
            // UpdateTestResult comes back here for results it has no label for, so a nested call stops.
            if (_bTesting || _bUpdatingResult)
            {
                return;
            }
            _bUpdatingResult = true;
            try
            {
                UpdateTestResult(DiagnosticManager.Instance.GetRecordResult(_strDeviceType, serialNumber),
                    DiagnosticManager.Instance.GetRecordTime(_strDeviceType, serialNumber));
            }
            finally
            {
                // Clearing the guard in finally keeps later calls working even if UpdateTestResult
                // throws.
                _bUpdatingResult = false;
            }
        }

        private void UpdatePageButtons(int position, int count)
        {
            // The counter and arrows appear only with two or more devices, and the text is
            // 1-based; arrows stay off during a test or at either end, so position 0 of 3 shows
            // 1/3 with only the right arrow enabled.
            _pDiagnosticCgElement.select_grid.Visibility = count > 1 ? Visibility.Visible : Visibility.Collapsed;
            _pDiagnosticCgElement.SwitchMg1.Text = (position + 1).ToString() + "/" + count.ToString();
            _pDiagnosticCgElement.PageLeftBtn.IsEnabled = !_bTesting && position > 0;
            _pDiagnosticCgElement.PageRightBtn.IsEnabled = !_bTesting && position < count - 1;
        }

        private int GetWMIPosition(int hardIndex)
        {
            // Compares HardIndex as text with the decimal form of hardIndex, so "02" never matches
            // 2; it reads the field _WMIList, not the list passed to
            // CgElementFullUpdate_Harddrive, so that field must be set. No match gives 0, the
            // first entry.
            for (int i = 0; i < _WMIList.Count; i++)
            {
                if (_WMIList[i].HardIndex.Equals(hardIndex.ToString()))
                {
                    return i;
                }
            }
            return 0;
        }

        private void RefreshDeviceList()
        {
            // DiagDeviceInfoUpdate runs first so the derived class can reload the lists before
            // drawing; a non-null but empty _WMIList still takes the hard disk path and draws
            // nothing.
            DiagDeviceInfoUpdate();
            if (_WMIList != null)
            {
                CgElementFullUpdate_Harddrive(_WMIList, _iHWIndex, true, _lHWList);
            }
            else
            {
                CgElementFullUpdate(_lHWList, _iHWIndex, true);
            }
        }

        private void MovePage(int step)
        {
            // Paging is ignored during a test, and a step past either end does nothing: with 3
            // devices at position 2, a step of +1 gives 3 and returns.
            if (_bTesting)
            {
                return;
            }
            if (_WMIList != null)
            {
                int position = GetWMIPosition(_iHWIndex) + step;
                if (position < 0 || position >= _WMIList.Count)
                {
                    return;
                }
                // Stores the neighbour's HardIndex, not its position; text that does not parse
                // becomes 0.
                int.TryParse(_WMIList[position].HardIndex, out _iHWIndex);
            }
            else
            {
                int position = _iHWIndex + step;
                if (position < 0 || position >= GetHwListCount(_lHWList))
                {
                    return;
                }
                _iHWIndex = position;
            }
            RefreshDeviceList();
        }

        private bool IsOwnDeviceType(string deviceType)
        {
            // A network panel accepts LAN, WiFi and mobile broadband events, and every other panel
            // needs an exact match; deviceType must not be null, since Equals is called on it.
            if (_strDeviceType.Equals(DiagnosticManager.Instance.NETWORK_TYPE))
            {
                return deviceType.Equals(DiagnosticManager.Instance.LAN_TYPE) ||
                    deviceType.Equals(DiagnosticManager.Instance.WIFI_TYPE) ||
                    deviceType.Equals(DiagnosticManager.Instance.MOBILE_BROADBAND_TYPE);
            }
            return deviceType.Equals(_strDeviceType);
        }

        #region event handler
        protected void TestStart_Click(object sender, RoutedEventArgs e)
        {
            // Repeated clicks during a run are dropped; the 0% Testing view is set before RunTest
            // so paging is locked before the test reports anything.
            if (_bTesting)
            {
                return;
            }
            LogDebug.Log.d(LogPrefix + "TestStart_Click");
            CgElementUpdate(TestResult.Testing, 0);
            RunTest();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            LogDebug.Log.d(LogPrefix + "CancelButton_Click");
            CancelTest();
        }

        /// <summary>
        /// Stops this card's tests in the engine; the hard disk card stops its test in ACCStd instead.
        /// </summary>
        protected virtual void CancelTest()
        {
            // Passes the whole list, not just the device on display; a null or empty list does
            // nothing.
            if (_lHWList != null && _lHWList.Count > 0)
            {
                DiagnosticManager.Instance.StopTest(_lHWList);
            }
        }

        private void Suggestion_Click(object sender, RoutedEventArgs e)
        {
            // Each click replaces the one static dialog shared by all panels, then the derived
            // SuggestionMessageUpdate is called.
            SuggestionDialog = new DiagnosticSuggestion(DiagnosticManager.Instance);
            SuggestionMessageUpdate();
        }

        private void PageLeftBtn_Click(object sender, RoutedEventArgs e)
        {
            MovePage(-1);
        }

        private void PageRightBtn_Click(object sender, RoutedEventArgs e)
        {
            MovePage(1);
        }

        /// <summary>
        /// The device lists are rebuilt before the manager passes the signal on, so the panel redraws from them.
        /// </summary>
        private void DiagErrorHandler(object source, ErrorEventArgs e)
        {
            // Only init-complete and basic-device-info errors lead to a refresh; every other type
            // is ignored.
            if (e.m_enErrorType != ErrorType.Diagnostic_InitComplete && e.m_enErrorType != ErrorType.Diagnostic_BasicDeviceInfo)
            {
                return;
            }
            // The event may arrive off the UI thread, so the refresh is queued on the dispatcher,
            // and _bTesting is checked only when it runs there.
            _pDiagnosticCg.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!_bTesting)
                {
                    RefreshDeviceList();
                }
            }));
        }

        private void DeviceInfoUpdateHandler(object source, DeviceInfoUpdateEventArgs e)
        {
            if (!IsOwnDeviceType(e.m_DeviceType))
            {
                return;
            }
            // The same queued refresh guarded by the test state as for init errors, but only for
            // this panel's own device types.
            _pDiagnosticCg.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!_bTesting)
                {
                    RefreshDeviceList();
                }
            }));
        }

        /// <summary>
        /// Progress of the tests this process runs itself (network and battery). At 100 the final
        /// result is recorded, so the tile and the next start show it.
        /// </summary>
        private void DiagTestProgressHandler(object source, TestProgressEventArgs e)
        {
            if (!IsOwnDeviceType(e.m_strDeviceType))
            {
                return;
            }
            // The percentage is read into a local before queueing, so the queued work uses this
            // event's value.
            float progress = e.m_fPercentage;
            _pDiagnosticCg.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Below 100 keeps the Testing view; 100 or more ends the run.
                if (progress < 100)
                {
                    CgElementUpdate(TestResult.Testing, progress);
                    return;
                }
                // One result for the whole _lHWList is stored under the device type alone, without
                // a serial number, then shown.
                TestResult result = DiagnosticManager.Instance.GetFinalTestResult(_lHWList);
                DiagnosticManager.Instance.RecordTestResult(_strDeviceType, result, DateTime.Now);
                CgElementUpdate(result, progress);
            }));
        }
        #endregion

        #region "Properties"
        /// <summary>
        /// Each of these forwards to the same-named method of _pDiagnosticCg, so every panel reads
        /// and sets them through the same owning object.
        /// </summary>
        protected bool getHDDLaunchByCortana()
        {
            return _pDiagnosticCg.getHDDLaunchByCortana();
        }
        protected void setHDDLaunchByCortana(bool bLaunchByCortana)
        {
            _pDiagnosticCg.setHDDLaunchByCortana(bLaunchByCortana);
        }
        protected bool getBatteryLaunchByCortana()
        {
            return _pDiagnosticCg.getBatteryLaunchByCortana();
        }
        protected void setBatteryLaunchByCortana(bool bLaunchByCortana)
        {
            _pDiagnosticCg.setBatteryLaunchByCortana(bLaunchByCortana);
        }
        protected bool getMemoryLaunchByCortana()
        {
            return _pDiagnosticCg.getMemoryLaunchByCortana();
        }
        protected void setMemoryLaunchByCortana(bool bLaunchByCortana)
        {
            _pDiagnosticCg.setMemoryLaunchByCortana(bLaunchByCortana);
        }
        #endregion
    }
}

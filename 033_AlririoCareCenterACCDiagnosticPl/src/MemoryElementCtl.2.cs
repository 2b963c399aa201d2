/*
 * Drives the memory row of the diagnostic page through CgElementCtl's overridable steps.
 * BuildCgElement sets up the row and hooks _pipeServer_ReceiveMessage to both the monitor's
 * running-status table and a pipe listener, so progress from either source goes through the same
 * handler onto the UI thread. RunTest asks the background side over a named pipe to start the
 * memory test and sets isTesting to True in the device-health monitor data. The handler sets it
 * back to False once progress reaches 100. UpdateTestResult maps a TestResult to result text,
 * colour and the last-checked line.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;
using Alririo.CareCenter.Diagnostic;
using LogDebug;

namespace Alririo.CareCenter.ACCDiagnosticPlg {
    public class MemoryElementCtl : CgElementCtl {
        
        #region Variables

        /// <summary>
        /// Held in a field so the listener created in BuildCgElement stays referenced by the
        /// control.
        /// </summary>
        ACCPipes.PipeServer _pipeServer = null;

        #endregion

        #region Function Member

        public MemoryElementCtl(DiagnosticCg diagnosticCg) : base(diagnosticCg) { }

        /// <summary>
        /// Sets LogPrefix, used in this class's log lines, and _strDeviceType from
        /// DiagnosticManager's memory type.
        /// </summary>
        protected override void BaseInit() {
            this.LogPrefix = "MemoryElementCtl, ";
            this._strDeviceType = DiagnosticManager.Instance.Memory_TYPE;
        }

        protected override void BuildCgElement() {
            this._pDiagnosticCgElement.HWName.Text = (string)Application.Current.FindResource("SystemCheckupHDDHealth");
            this._pDiagnosticCgElement.HWName.ToolTip = this._pDiagnosticCgElement.HWName.Text;
            this._pDiagnosticCgElement.HWImage.Style = this._pDiagnosticCg.FindResource("PageHDDIcon") as Style;
            this._pDiagnosticCgElement.Suggestion.Visibility = Visibility.Hidden;
            this._pDiagnosticCgElement.CancelButton.Style = this._pDiagnosticCg.FindResource("CancelButton") as Style;

            //get test info if test is running
            Monitor_daNetLib4.MonitorToUICallBackTable.Instance.AddRunningStatusChangeEvent(Monitor_daNetLib4.MonitorEnums.MonitorObjectNames.HW_MONITOR_HDD.ToString(), _pipeServer_ReceiveMessage);

            //update local info by pipe
            _pipeServer = new ACCPipes.PipeServer(ACCPipes.PipeServer.PipeServerType.PipeClient);
            _pipeServer.Listen(ACCPipes.PipeDef._ACCPipeName_Checkup_Memory);

            //for bg to ui
            _pipeServer.PipeMessage_BG_To_UI += _pipeServer_ReceiveMessage;
        }

        /// <summary>
        /// Messages with a null or empty argList are ignored. Otherwise the first argument is
        /// unboxed straight to float, so it must arrive as a boxed float; a boxed double or int
        /// would throw InvalidCastException.
        /// </summary>
        private void _pipeServer_ReceiveMessage(ACCPipes.RunningStatusData data) {
            if (data.argList == null) return;
            if (data.argList.Count == 0) return;

            float testPercentage = (float)data.argList[0];

            LogDebug.Log.i("[_pipeServer_ReceiveMessage_hdd] Memory test Percentage: " + testPercentage.ToString());

            // Control updates are posted to the application dispatcher because WPF elements may
            // only be changed on the thread that owns them.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() => {
                // Only exactly 100 counts as finished. 100 shows Pass and a full refresh, while
                // 99.5 keeps _bTesting true and shows Testing at 99.5.
                if (testPercentage == 100f) {
                    CgElementUpdate(TestResult.Pass, testPercentage);
                    CgElementFullUpdate(this._lHWList, this._iHWIndex, true);

                    this._bTesting = false;
                    Monitor_daNetLib4.MonitorDataHelper monitorData = new Monitor_daNetLib4.MonitorDataHelper(Monitor_daNetLib4.MonitorEnums.Plugins.DEVICEHEALTH);
                    // Clears the isTesting value that RunTest sets to True, so the two stay paired
                    // across a test run.
                    monitorData.UpdateValue("HWMonitor_Smart", "isTesting", "False", Monitor_daNetLib4.MonitorEnums.RegistryValueType.String);

                }
                else {
                    this._bTesting = true;
                    CgElementUpdate(TestResult.Testing, testPercentage);
                }
            }));
        }
        
        protected override void DiagDeviceInfoUpdate() {
            this._lHWList = DiagnosticManager.Instance.GetSpecificDeviceInfo(DeviceType.RAM);
        }

        /// <summary>
        /// Ignores hwList and counts the system hardware info entries whose device name is exactly
        /// "Memory". Two such entries give 2, and none gives 0.
        /// </summary>
        protected override int GetHwListCount(List<MultiDevicesTests> hwList) {
            int count = 0;
            List<ACCUtilities.HardwareDeviceManager.MySystemInfoStructure> mylist = new List<ACCUtilities.HardwareDeviceManager.MySystemInfoStructure>();
            mylist = ACCUtilities.HardwareDeviceManager.GetSystemHardwareInfoList();
            for(int i = 0; i < mylist.Count; i++) {
                if(mylist[i].m_strDeviceName == "Memory") {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// serialNumber is not touched here. When getMemoryLaunchByCortana reports the flag as set,
        /// the test starts as if the start button was clicked, and the flag is cleared right after
        /// so later refreshes do not start it again.
        /// </summary>
        protected override void CgElementUpdate(List<MultiDevicesTests> hwList, int index, ref string serialNumber) {
            this._pDiagnosticCgElement.HWName.Text = (string)Application.Current.FindResource("MySystem_Memory");
            this._pDiagnosticCgElement.HWName.ToolTip = this._pDiagnosticCgElement.HWName.Text;
            this._pDiagnosticCgElement.HWImage.Style = this._pDiagnosticCg.FindResource("PageMemoryIcon") as Style;
            this._pDiagnosticCgElement.HWImage.SetValue(AutomationProperties.NameProperty, _pDiagnosticCgElement.HWName.Text);

            if (getMemoryLaunchByCortana()) {
                TestStart_Click(this, null);
                setMemoryLaunchByCortana(false);
            }
        }

        protected override void UpdateTestResult(TestResult result, DateTime dateTime) {
            // lastChecked becomes the Checkup_Today text for today's date and the short date
            // otherwise. DateTime.MinValue stands for never checked and is handled again below.
            string lastChecked = dateTime == DateTime.MinValue ? "None" : (dateTime.Date == DateTime.Today.Date ? (string)Application.Current.FindResource("Checkup_Today") : dateTime.ToShortDateString());
            var bc = new BrushConverter();

            switch (result) {
                case TestResult.Pass:
                    this._pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("SystemCheckupGood");
                    // Pass uses a different green depending on whether CheckModelTypeStr reports a
                    // Consumer model.
                    if (ACCUtilities.CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer") {
                        this._pDiagnosticCgElement.HWResult.Foreground = (Brush)bc.ConvertFromString("#FF83B81A");
                    }
                    else {
                        this._pDiagnosticCgElement.HWResult.Foreground = (Brush)bc.ConvertFromString("#FF9BD71E");
                    }
                    this._pDiagnosticCgElement.Suggestion.Visibility = Visibility.Collapsed;
                    break;

                case TestResult.FailEbdIssue:
                case TestResult.FailNoLongerBootable:
                    this._pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("SystemCheckupNeedAttention");
                    this._pDiagnosticCgElement.HWResult.Foreground = (Brush)bc.ConvertFromString("#FFFCA000");
                    this._pDiagnosticCgElement.Suggestion.Visibility = Visibility.Visible;
                    break;

                case TestResult.NotTest:
                    if (ACCUtilities.CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer") {
                        this._pDiagnosticCgElement.HWResult.Foreground = (Brush)bc.ConvertFromString("#FF83B81A");
                    }
                    else {
                        this._pDiagnosticCgElement.HWResult.Foreground = (Brush)bc.ConvertFromString("#FF9BD71E");
                    }
                    this._pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("SystemCheckupNoCheck");
                    this._pDiagnosticCgElement.Suggestion.Visibility = Visibility.Collapsed;
                    break;
                // Any other result, such as Testing, refreshes the row with the true flag and
                // returns before the last-checked text is written.
                default:
                    CgElementFullUpdate(this._lHWList, _iHWIndex, true);
                    return;
            }

            // MinValue gets its own localised text, so the literal "None" computed into
            // lastChecked is never shown.
            if (dateTime == DateTime.MinValue) {
                this._pDiagnosticCgElement.OtherMg.Text = (string)Application.Current.FindResource("SystemCheckupLastCheckedNone");
            }
            else {
                this._pDiagnosticCgElement.OtherMg.Text = (string)Application.Current.FindResource("SystemCheckupLastCheck") + lastChecked;
            }
            CgElementFullUpdate(this._lHWList, _iHWIndex, false);
        }

        /// <summary>
        /// Shows the progress controls, then sends CgMemoryTestStart on the shared ACC pipe with a
        /// 10000 timeout argument.
        /// </summary>
        protected override void RunTest() {
            this._pDiagnosticCgElement.TestProgressBarItemsControl.Visibility = Visibility.Visible;
            this._pDiagnosticCgElement.CheckingItemsControl.Visibility = Visibility.Visible;
            this._pDiagnosticCgElement.CheckingItemsControl.IsTabStop = true;
            this._pDiagnosticCgElement.TestProgressItemsControl.Visibility = Visibility.Visible;
            this._pDiagnosticCgElement.TestProgressItemsControl.IsTabStop = true;

            Log.d("click Memory check now");

            var transferMsg = new ACCPipes.TransferData();
            transferMsg.Command = ACCPipes.Commands.CgMemoryTestStart;

            var pipe = new ACCPipes.PipeClient();
            var result = false;

            // Any exception from SendMsg is swallowed and leaves result false, which is handled
            // the same as a refused request.
            try {
                result = pipe.SendMsg(ACCPipes.PipeDef._ACCPipeName, transferMsg, 10000);
            }
            catch (Exception) {

            }

            // A false result puts the row in Testing at 0 with the waiting text rather than
            // showing an error.
            if (!result) {
                Log.d(LogPrefix + "TestStart_Click: Network or Battery test is running! Just return.");
                CgElementUpdate(TestResult.Testing, 0.0f);
                this._pDiagnosticCgElement.TestProgress.Text = (string)Application.Current.FindResource("SystemCheckupWaitting");
            }

            // isTesting is set to True whether or not the pipe request succeeded. The receive
            // handler resets it at 100.
            Monitor_daNetLib4.MonitorDataHelper monitorData = new Monitor_daNetLib4.MonitorDataHelper(Monitor_daNetLib4.MonitorEnums.Plugins.DEVICEHEALTH);
            monitorData.UpdateValue("HWMonitor_Smart", "isTesting", "True", Monitor_daNetLib4.MonitorEnums.RegistryValueType.String);
        }

        /// <summary>
        /// Shows a simple dialog with the suggestion title, the Checkup_HddSg text and an OK
        /// button.
        /// </summary>
        protected override void SuggestionMessageUpdate() {
            var arg = new ACCUIElements.DialogType_S.arg((string)Application.Current.FindResource("SystemCheckupSuggest"), (string)Application.Current.FindResource("Checkup_HddSg"), (string)Application.Current.FindResource("MUI_OK"));
            ACCUIElements.Dialog.Box._Show(ACCUIElements.Dialog.Type.Dialog_S, arg);
        }

        #endregion
    }
}

/*
 * Drives the memory check card of the diagnostic page by overriding the CgElementCtl hooks.
 * BuildCgElement sets up the card and points two progress sources at one handler: running-status
 * events from the monitor callback table and a background-to-UI pipe server. RunTest shows the
 * progress controls, asks the background over a pipe to start the memory test, and writes
 * isTesting True to the monitor data. The handler moves its work onto the UI dispatcher. Until
 * progress reaches 100 it shows Testing; at 100 it loads the recorded result, clears _bTesting and
 * writes isTesting False. UpdateTestResult turns a result into label text, colour and suggestion
 * visibility.
 */
using ACCPipes;
using Alririo.CareCenter.Diagnostic;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCUIElements;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;


namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    public class MemoryElementCtl : CgElementCtl
    {
         /// <summary>
         /// Created and started in BuildCgElement; its BG-to-UI message event is one of the two
         /// subscriptions to _pipeServer_ReceiveMessage.
         /// </summary>
         private PipeServer _pipeServer = null;
        public MemoryElementCtl(DiagnosticCg diagnosticCg)
            : base(diagnosticCg)
        {
        }
        override protected void BaseInit()
        {
            // _strDeviceType is the key the progress handler later passes to
            // DiagnosticManager.GetRecordResult.
            LogPrefix = "MemoryElementCtl, ";
            _strDeviceType = DiagnosticManager.Instance.Memory_TYPE;
        }
        override protected void BuildCgElement()
        {
            _pDiagnosticCgElement.HWName.Text = Application.Current.FindResource("SystemCheckupHDDHealth") as string;
            _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
            _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDIcon") as Style;

            _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Hidden;
           
            _pDiagnosticCgElement.CancelButton.Style = _pDiagnosticCg.FindResource("CancelButton") as Style;

            // The same handler is registered with the monitor callback table and with the pipe's
            // message event, so progress from either path updates this card in the same way.
            Monitor_daNetLib4.MonitorToUICallBackTable.Instance.AddRunningStatusChangeEvent(Monitor_daNetLib4.MonitorEnums.MonitorObjectNames.HWMonitor_Smart.ToString(), _pipeServer_ReceiveMessage);
            _pipeServer = new PipeServer(PipeServer.PipeServerType.BackgroundToUI);
            _pipeServer.Listen(PipeDef._ACCPipeName_Checkup_Memory);
            _pipeServer.PipeMessage_BG_To_UI += _pipeServer_ReceiveMessage;
        }

        private void _pipeServer_ReceiveMessage(RunningStatusData data)
        {
            // A null or empty argument list carries no progress value and is ignored.
            if (data.argList == null)
                return;
            if (data.argList.Count == 0)
                return;
            // This cast unboxes, so argList[0] must hold a boxed float; a boxed int or double
            // would throw InvalidCastException.
            float progress = (float)data.argList[0];
            LogDebug.Log.i("[_pipeServer_ReceiveMessage_hdd] Memory test Percentage: " + progress.ToString());
            // The work below changes WPF controls, so it is queued asynchronously to the
            // application's dispatcher instead of running on the caller's thread.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // Only exactly 100 counts as finished; 99.5, for example, still takes the Testing
                // branch. On finish the stored result for _strDeviceType is shown, and isTesting
                // is set back to False, undoing the True written by RunTest.
                if (progress == 100)
                {
                    this.CgElementUpdate(DiagnosticManager.Instance.GetRecordResult(_strDeviceType), progress);
                    this.CgElementFullUpdate(_lHWList, _iHWIndex, true);
                    _bTesting = false;

                    Monitor_daNetLib4.MonitorDataHelper mdh = new Monitor_daNetLib4.MonitorDataHelper(Monitor_daNetLib4.MonitorEnums.Plugins.HWMonitoring);
                    mdh.UpdateValue("HWMonitor_Smart", "isTesting", "False", Monitor_daNetLib4.MonitorEnums.RegistryValueType.toString);
                }
                else
                {
                    _bTesting = true;
                    this.CgElementUpdate(TestResult.Testing, progress);
                }
            }));
        }

        override protected void DiagDeviceInfoUpdate()
        {

            // Loads the RAM device entries into _lHWList, which the finish handler and
            // UpdateTestResult pass on to CgElementFullUpdate.
            _lHWList = DiagnosticManager.Instance.GetSpecificDeviceInfo(DeviceType.RAM);
        }
        /// <summary>
        /// The hwList argument is not read. The count comes from the system hardware info list,
        /// taking entries whose m_strDeviceName equals "Memory" exactly (case-sensitive), so two
        /// such entries give 2.
        /// </summary>
        override protected int GetHwListCount(List<MultiDevicesTests> hwList)
        {
            int count = 0;

            List<ACCUtilities.HardwareDeviceManager.MySystemInfoStructure> totalInfo = new List<ACCUtilities.HardwareDeviceManager.MySystemInfoStructure>();
            totalInfo = ACCUtilities.HardwareDeviceManager.GetSystemHardwareInfoList();

            for (int i = 0; i < totalInfo.Count; i++)
            {
                if (totalInfo[i].m_strDeviceName == "Memory")
                {
                    count++;
                }
            }

            return count;
         }

        /// <summary>
        /// Sets the card's title, tooltip, icon and accessible name. If getMemoryLaunchByCortana
        /// reports a pending request, the test is started through TestStart_Click and the flag is
        /// cleared, so a later update does not start it again.
        /// </summary>
        override protected void CgElementUpdate(List<MultiDevicesTests> hwList, int index, ref string serialNumber)
        {
            _pDiagnosticCgElement.HWName.Text = Application.Current.FindResource("MySystem_Memory") as string;
            _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
            _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageMemoryIcon") as Style;
            _pDiagnosticCgElement.HWImage.SetValue(AutomationProperties.NameProperty, _pDiagnosticCgElement.HWName.Text);

                if (getMemoryLaunchByCortana())
                {
                    TestStart_Click(this, null);
                    setMemoryLaunchByCortana(false);
                }
        }

        override protected void UpdateTestResult(TestResult result, System.DateTime dateTime)
        {
            #region Labels in Top Right Corner of Check Now
            // Yields "None" for DateTime.MinValue, the localized Checkup_Today text for a check
            // made today, and otherwise the short date in the current culture.
            string displayTimeString = dateTime == System.DateTime.MinValue ? "None" : (dateTime.Date == System.DateTime.Today.Date) ? Application.Current.FindResource("Checkup_Today") as string : dateTime.ToShortDateString();

            BrushConverter brushConverter = new BrushConverter();
            // Pass and None use the model-dependent green, Failed and Warning use amber with the
            // suggestion shown, and Pass and None hide the suggestion.
            switch (result)
            {
                case TestResult.Pass:
                    _pDiagnosticCgElement.HWResult.Text = Application.Current.FindResource("SystemCheckupGood") as string;
                    // Consumer models get a different green from other models. Failed and Warning
                    // share one amber colour.
                    if(CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer")
                    {
                        _pDiagnosticCgElement.HWResult.Foreground =  (Brush)brushConverter.ConvertFromString("#FF83B81A");
                    }
                    else
                    {
                        _pDiagnosticCgElement.HWResult.Foreground = (Brush)brushConverter.ConvertFromString("#FF9BD71E");
                    }
                    
                    _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Collapsed;
                    break;
                case TestResult.Failed:
                case TestResult.Warning:
                        _pDiagnosticCgElement.HWResult.Text = Application.Current.FindResource("SystemCheckupNeedAttention") as string;

                    _pDiagnosticCgElement.HWResult.Foreground = (Brush)brushConverter.ConvertFromString("#FFFCA000");
                    
                    _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Visible;
                    break;
                case TestResult.None:
                    if (CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer")
                    {
                        _pDiagnosticCgElement.HWResult.Foreground = (Brush)brushConverter.ConvertFromString("#FF83B81A");
                    }
                    else
                    {
                        _pDiagnosticCgElement.HWResult.Foreground = (Brush)brushConverter.ConvertFromString("#FF9BD71E");
                    }
                    _pDiagnosticCgElement.HWResult.Text = Application.Current.FindResource("SystemCheckupNoCheck") as string;
                    _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Collapsed;
                    break;
                // Any other result, such as Testing, only refreshes the card with the third
                // argument true and returns, so the last-checked label is left as it was.
                default:
                    this.CgElementFullUpdate(_lHWList, _iHWIndex, true);
                    return;
            }
            #endregion

            // MinValue means there is no recorded check, so the "none" wording replaces the
            // prefix-plus-date form.
            if (dateTime == System.DateTime.MinValue)
            {
                _pDiagnosticCgElement.OtherMg.Text = Application.Current.FindResource("SystemCheckupLastCheckedNone") as string;
            }
            else
            {
                _pDiagnosticCgElement.OtherMg.Text = Application.Current.FindResource("SystemCheckupLastCheck") as string + displayTimeString;
            }
            this.CgElementFullUpdate(_lHWList, _iHWIndex, false);
        }
        /// <summary>
        /// Shows the progress bar, checking and progress panels and makes them tab stops. It then
        /// sends CgMemoryTestStart on the main ACC pipe with a 10000 timeout value.
        /// </summary>
        override protected void RunTest()
        {
            _pDiagnosticCgElement.TestProgressBarItemsControl.Visibility = Visibility.Visible;
            this._pDiagnosticCgElement.CheckingItemsControl.Visibility = Visibility.Visible;
            this._pDiagnosticCgElement.CheckingItemsControl.IsTabStop = true;
            this._pDiagnosticCgElement.TestProgressItemsControl.Visibility = Visibility.Visible;
            this._pDiagnosticCgElement.TestProgressItemsControl.IsTabStop = true;

            LogDebug.Log.d("click Memory check now");

            TransferData td = new TransferData();
            td.Command = Commands.CgMemoryTestStart;
            PipeClient p = new PipeClient();
            bool bRet = false;

            // A throwing send is swallowed and leaves bRet false, so it is handled like a refused
            // start.
            try
            {
                bRet = p.SendMsg(PipeDef._ACCPipeName, td, 10000);
            }
            catch (System.Exception)
            {
            }

            // A refused start shows Testing at 0 with the waiting text instead of an error.
            if (!bRet)
            {
                LogDebug.Log.d(LogPrefix + "TestStart_Click: Network or Battery test is running! Just return.");
                CgElementUpdate(TestResult.Testing, 0);
                _pDiagnosticCgElement.TestProgress.Text = Application.Current.FindResource("SystemCheckupWaitting") as string; ;

            }
		// isTesting is written as True whether or not the start message was accepted.
		Monitor_daNetLib4.MonitorDataHelper mdh = new Monitor_daNetLib4.MonitorDataHelper(Monitor_daNetLib4.MonitorEnums.Plugins.HWMonitoring);
            mdh.UpdateValue("HWMonitor_Smart", "isTesting", "True", Monitor_daNetLib4.MonitorEnums.RegistryValueType.toString);
        }
        override protected void SuggestionMessageUpdate()
        {
            // Builds an S-type dialog from the suggestion title, the Checkup_HddSg text and an OK
            // button label, then shows it.
            DialogType_S.arg arg = new DialogType_S.arg(Application.Current.FindResource("SystemCheckupSuggest") as string, Application.Current.FindResource("Checkup_HddSg") as string, Application.Current.FindResource("MUI_OK") as string);
            Dialog.Box._Show(Dialog.Type.S, arg);
        }
    }
}

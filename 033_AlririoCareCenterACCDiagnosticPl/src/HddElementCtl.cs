/*
 * Runs the storage card of the checkup page. It lists the machine's drives and shows the selected
 * one with a title, size, icon and whether a test may start, and it starts or cancels a drive test
 * over named pipes. BaseInit fills _WMIList and shares it with DiagnosticManager. The two
 * CgElementUpdate overloads and Hide_Storage then combine that list with ACCADSManager's drive
 * details and the controller's device entries to decide which controls stay visible. RunTest sends
 * a start command to _ACCPipeName, and progress comes back through _pipeServer_ReceiveMessage,
 * which BuildCgElement wires to both a pipe server and the monitor callback table;
 * Finish_HDDTesting and HDD_testing carry the test state between them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.IO;
using DriveType = Alririo.CareCenter.HDDType.DriveType;
using Alririo.CareCenter.Diagnostic;
using static Alririo.CareCenter.ACCUIElements.Dialog;
using Alririo.CareCenter.ACCUtilities;
using Microsoft.Win32;
using System.Windows.Media;
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.HDDType;
using DiagnosticPlugin;
using ACCPipes;
using Monitor_daNetLib4;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    /// <summary>
    /// Storage version of the inherited card hooks. The drive list lives in the inherited _WMIList,
    /// and the two flags below are read and written inside the dispatched progress handler and in
    /// RunTest.
    /// </summary>
    public class HddElementCtl : CgElementCtl
    {
        /// <summary>
        /// Listens on the checkup hard-drive pipe for progress messages from the background side;
        /// created, started and subscribed in BuildCgElement.
        /// </summary>
        private ACCPipes.PipeServer _pipeServer;
        /// <summary>
        /// Set true once a -1 or 100 progress value is handled; while true, the progress handler
        /// ignores every later message. RunTest resets it to false before sending a start command.
        /// </summary>
        private bool Finish_HDDTesting;
        /// <summary>
        /// Set true by RunTest; progress values other than -1 and 100 update the card only while it
        /// is true. Nothing in this class sets it back to false.
        /// </summary>
        private bool HDD_testing;
        /// <summary>
        /// Reads the NVMe support ini; GetSurrpotNVME fills one slot per call, and RunTest and
        /// CgElementUpdate_Harddrive probe slots 0 to 9.
        /// </summary>
        ReadWriteIni writeIni = new ReadWriteIni();
        public HddElementCtl(DiagnosticCg diagnosticCg)
            : base (diagnosticCg)
        {
        }

        /// <summary>
        /// Sets the log prefix and device type, then, unless Get_IS_S_Mode_Result returns true,
        /// builds the drive list and asks the pipe side to prepare a test. When that result is
        /// true, _WMIList is not assigned here.
        /// </summary>
        protected override void BaseInit()
        {
            LogPrefix = "HddElementCtl, ";
            _strDeviceType = DiagnosticManager.Instance.HDD_TYPE;

            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                // Replaces any earlier list, so a second call starts from an empty list before
                // GetDeviceHardDrive adds entries through the ref parameter.
                _WMIList = new List<HardwareDeviceManager.HardDriveName>();
                // Get WMI's HardDrive information.
                HardwareDeviceManager.GetDeviceHardDrive(ref _WMIList, false);

                int i;
                // Logs every field of each drive. The order of this list is the position that
                // RunTest and CgElementUpdate_Harddrive later look up from a HardIndex value.
                for (i = 0; i < _WMIList.Count; i++)
                {
                    LogDebug.Log.i("WMIList Manufacture:" + _WMIList[i].HardDeviceName);
                    LogDebug.Log.i("WMIList HardModelName:" + _WMIList[i].HardModelName);
                    LogDebug.Log.i("WMIList SN:" + _WMIList[i].HardDriveSN);
                    LogDebug.Log.i("WMIList Size:" + _WMIList[i].HardDriveSize);
                    LogDebug.Log.i("WMIList HardIndex:" + _WMIList[i].HardIndex);
                }

                // Assigns the same list reference, so DiagnosticManager and this card see one
                // list; a later BaseInit call replaces it in both places.
                DiagnosticManager.Instance._WMIList = _WMIList;

                // Asks the process on _ACCPipeName to prepare a drive test. Any exception from
                // SendMsg is swallowed and its return value is ignored, so start-up goes on even
                // when the pipe cannot be reached.
                TransferData cmd = new TransferData();
                cmd.Command = Commands.PrepareTestHardDrive;
                PipeClient pipeClient = new PipeClient();
                try
                {
                    pipeClient.SendMsg(PipeDef._ACCPipeName, cmd, 10 * 1000);
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Sets the card's default title, icon and button styles, then connects both progress
        /// sources to _pipeServer_ReceiveMessage. The generic title set here is replaced once
        /// either CgElementUpdate overload shows a drive.
        /// </summary>
        protected override void BuildCgElement()
        {
            _pDiagnosticCgElement.HWName.Text = (string)Application.Current.FindResource("SystemCheckupHDDHealth");
            // The tooltip mirrors the title; every later title change in this class copies it
            // again.
            _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;

            _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDIcon");
            // Suggestions stay hidden until UpdateTestResult sees Failed or Warning.
            _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Collapsed;

            _pDiagnosticCgElement.PageLeftBtn.Style = (Style)_pDiagnosticCg.FindResource("LeftButton");
            _pDiagnosticCgElement.PageRightBtn.Style = (Style)_pDiagnosticCg.FindResource("RightButton");
            _pDiagnosticCgElement.CancelButton.Style = (Style)_pDiagnosticCg.FindResource("CancelButton");
            // Progress can arrive from the monitor callback table under the HWMonitor_Smart name
            // as well as from the pipe below; both feed the same handler and share its
            // Finish_HDDTesting guard.
            MonitorToUICallBackTable.Instance.AddRunningStatusChangeEvent(MonitorEnums.MonitorObjectNames.HWMonitor_Smart.ToString(), new MonitorToUIEvent.RunningChangeTriggerHandler(_pipeServer_ReceiveMessage));

            // The server is of the BackgroundToUI kind and listens on the checkup hard-drive pipe
            // name, which differs from _ACCPipeName, the pipe that commands are sent to.
            _pipeServer = new ACCPipes.PipeServer(PipeServer.PipeServerType.BackgroundToUI);

            _pipeServer.Listen(PipeDef._ACCPipeName_Checkup_HardDrive);

            _pipeServer.PipeMessage_BG_To_UI += new DelegateMessage_BG_To_UI(_pipeServer_ReceiveMessage);
        }

        /// <summary>
        /// Turns one progress value into card state. Null or empty argument lists are dropped. The
        /// first argument is read as a percentage: -1 ends the test with a warning dialog, 100 ends
        /// it as Pass and sends a stop command, and any other value shows progress. The UI work
        /// runs later on the dispatcher thread, so the value is captured before BeginInvoke while
        /// the flags are read only when the queued action runs.
        /// </summary>
        void _pipeServer_ReceiveMessage(RunningStatusData data)
        {
            if (data.argList == null)
                return;
            if (data.argList.Count == 0)
                return;

            float precentage = (float)data.argList[0];
            LogDebug.Log.i("[_pipeServer_ReceiveMessage_hdd] Disk test Percentage: " + precentage.ToString());
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        LogDebug.Log.i("Finish_HDDTesting:" + Finish_HDDTesting.ToString());
                        // Once a terminal value has been handled, later values, such as a late 50
                        // after 100, are ignored until RunTest resets the flag.
                        if (!Finish_HDDTesting)
                        {
                            // A -1 ends the test without a result update: it clears the testing
                            // flags, writes isTesting False for HWMonitor_Smart and shows a
                            // single-button warning dialog. No stop command is sent on this path.
                            if (precentage == -1)
                            {
                                Finish_HDDTesting = true;
                                NowNVMEDST = false;
                               
                                this._bTesting = false;
                                MonitorDataHelper md = new MonitorDataHelper(MonitorEnums.Plugins.HWMonitoring);
                                md.UpdateValue("HWMonitor_Smart", "isTesting", "False", MonitorEnums.RegistryValueType.toString);
                                // Title, message and button text all come from application
                                // resources; dialog type S is the same single-button dialog that
                                // SuggestionMessageUpdate shows.
                                string strInstr = (string)Application.Current.FindResource("Warning");
                                string strText = (string)Application.Current.FindResource("MUI_Warning_ExecuteDSTfailedbyinbox10minslimitation_message");
                                DialogType_S.arg objArg = new DialogType_S.arg(strInstr, strText, (string)Application.Current.FindResource("MUI_OK"));
                                Box._Show(Alririo.CareCenter.ACCUIElements.Dialog.Type.S, objArg);

                            }
                            else if (precentage == 100)
                            {
                                // Exactly 100 finishes the test. The stop command goes out first
                                // with failures ignored, then the card shows Pass at 100 and is
                                // fully refreshed with true before isTesting is cleared.
                                Finish_HDDTesting = true;
                                NowNVMEDST = false;

                                TransferData cmd = new TransferData();
                                cmd.Command = Commands.StopTestHardDrive;
                                PipeClient pipeClient_stop = new PipeClient();
                                try
                                {
                                    pipeClient_stop.SendMsg(PipeDef._ACCPipeName, cmd, 10 * 1000);
                                }
                                catch (System.Exception)
                                {

                                }
                                CgElementUpdate(TestResult.Pass, precentage);
                                CgElementFullUpdate_Harddrive(_WMIList, _iHWIndex, true, _lHWList);
                                _bTesting = false;
                                // Clears the same isTesting value that RunTest sets to True.
                                MonitorDataHelper md = new MonitorDataHelper(MonitorEnums.Plugins.HWMonitoring);
                                md.UpdateValue("HWMonitor_Smart", "isTesting", "False", MonitorEnums.RegistryValueType.toString);
                            }
                            else
                            {
                                LogDebug.Log.i("[Hdd] HDD_testing:" + HDD_testing);
                                // Intermediate values, for example 42.5, show as Testing at that
                                // percentage, but only after RunTest has set HDD_testing. A value
                                // arriving before any test was started in this instance is only
                                // logged.
                                if (HDD_testing == true)
                                {
                                    _bTesting = true;
                                    CgElementUpdate(TestResult.Testing, precentage);
                                }
                            }
                        }
                    }));

        }
        

        /// <summary>
        /// Refreshes the inherited _lHWList with the diagnostic manager's HardDisk entries; that
        /// list is later passed to CgElementFullUpdate_Harddrive.
        /// </summary>
        protected override void DiagDeviceInfoUpdate()
        {
            _lHWList = DiagnosticManager.Instance.GetSpecificDeviceInfo(DeviceType.HardDisk);
        }

        /// <summary>
        /// Counts controller devices that have at least one storage entry whose third ';' field is
        /// not a RAID0 component. The hwList argument is not read. Example: a device with entries
        /// "a;b;RAID0COMPONENT_SSD;x" and "a;b;ssd;y" counts once, because the second entry passes
        /// and the inner loop breaks; a device with only RAID0 component entries adds nothing.
        /// </summary>
        protected override int GetHwListCount(List<MultiDevicesTests> hwList)
        {
            int icount = 0;

            List<Device> devices = DiagnosticController._DiagnosticControllerInstance._Devices;

            foreach (Device device in devices)
            {
                if (device.m_CustomizeData != null)
                {
                    foreach (string storageStr in device.m_CustomizeData)
                    {
                        try
                        {
                            // An entry with fewer than three fields throws on textValue[2]; the
                            // catch skips only that entry and the loop goes on with the next one.
                            string[] textValue = storageStr.Split(';');

                            // Upper-casing with the invariant culture makes the RAID0 comparison
                            // case-insensitive.
                            string strStorageType = textValue[2].ToUpperInvariant();


                            if ((strStorageType != "RAID0COMPONENT_HDD") &&
                                (strStorageType != "RAID0COMPONENT_SSD"))
                            {
                                icount++;
                                // One qualifying entry is enough; break leaves the inner loop, so
                                // a device is counted at most once.
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            return icount;
        }

        /// <summary>
        /// Fills the card for the device at index in the first hwList element and returns the drive
        /// serial through serialNumber. It first repairs unreadable model names from controller and
        /// _WMIList data. It then walks the info entries in order to set the title, icon and test
        /// button, and finally applies the not-supported state to drives that ParseOptaneName
        /// resolves. serialNumber is only overwritten when an entry supplies a value, so the
        /// caller's initial value can remain.
        /// </summary>
        protected override void CgElementUpdate(List<MultiDevicesTests> hwList, int index, ref string serialNumber)
        {
            // All four result controls are made visible first; later branches collapse them again
            // for drives that cannot be tested, and Hide_Storage may collapse them last.
            this._pDiagnosticCgElement.Status.Visibility = Visibility.Visible;
            this._pDiagnosticCgElement.HWResult.Visibility = Visibility.Visible;
            this._pDiagnosticCgElement.OtherMg.Visibility = Visibility.Visible;
            this._pDiagnosticCgElement.TestStart.Visibility = Visibility.Visible;

            // Only hwList[0] is read; index selects a device inside it, and an index past the end
            // throws.
            List<DeviceTests> deviceTests = hwList[0].m_lDeviceList;
            List<DiagDeviceInfo> dInfoList = deviceTests[index].m_lDeviceInfo;

            string hardwareID = string.Empty;
            string hddSerialNumber = string.Empty;
            Boolean bModelName = false;
            string ADSSerialNumber = string.Empty;
            string ADSModelName = string.Empty;
            // The first HardwareID entry wins; hardwareID stays empty when there is none.
            foreach (DiagDeviceInfo diag in dInfoList)
            {
                if (diag.m_key == DiagDeviceInfo.Key.HardwareID)
                {
                    hardwareID = diag.m_value;
                    break;
                }
            }

            LogDebug.Log.i("HardwareID: " + hardwareID);
            // Decides whether the model name is unusable. A ModelName in which every character is
            // NUL, for example three NUL characters with length 3, sets bModelName. An empty value
            // also qualifies, because its length 0 equals the count 0.
            foreach (DiagDeviceInfo diag in dInfoList)
            {
                LogDebug.Log.i(diag.m_key + " " + diag.m_value + " " + diag.m_value.Length + " ");
                if (diag.m_key == DiagDeviceInfo.Key.ModelName)
                {
                    char[] nameModel = diag.m_value.ToCharArray();
                    int ASCModel = 0;
                    foreach (char detectModel in nameModel)
                    {
                        if (Convert.ToInt32(detectModel) == 0)
                        {
                            ASCModel++;
                        }
                    }

                    if (diag.m_value.Length == ASCModel)
                    {
                        bModelName = true;
                        break;
                    }
                }
            }
            LogDebug.Log.i("bModelName: " + bModelName);
            // ADS read null to Disk.  
            if (bModelName == true)
            {      
                // Repair path: the serial comes from the controller device whose m_HWIDs equals
                // hardwareID, taken as the fourth ';' field of its storage entries. When there are
                // several entries, the last one that parses wins; entries with fewer than four
                // fields are skipped by the catch.
                List<Device> de = DiagnosticController._DiagnosticControllerInstance._Devices;
                ADSSerialNumber = string.Empty;
                foreach (Device device in de)
                {
                    LogDebug.Log.i("device.m_HWIDs: " + device.m_HWIDs);
                    if (device.m_HWIDs.Equals(hardwareID))
                    {
                        foreach (string storageStr in device.m_CustomizeData)
                        {
                            try
                            {
                                string[] textValue = storageStr.Split(';');
                                ADSSerialNumber = textValue[3];
                                LogDebug.Log.i("serialNumber " + ADSSerialNumber);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // Only the first device with a matching hardware ID is read.
                        break;
                    }
                }

                // Looks the serial up among non-USB drives. There is no break, so when two drives
                // share the serial the later one supplies the model and device name. With no match
                // both stay empty, and the entries below are set to empty strings.
                for (int i = 0; i < _WMIList.Count; i++)
                {
                    if (!_WMIList[i].HardDriveType.Equals("USB", StringComparison.OrdinalIgnoreCase))
                    {
                        if (_WMIList[i].HardDriveSN == ADSSerialNumber)
                        {
                            ADSModelName = _WMIList[i].HardModelName;
                            hddSerialNumber = _WMIList[i].HardDeviceName;
                        }
                    }
                }
                LogDebug.Log.i("Disk_modelname " + ADSModelName);

                ////->ADS update
                foreach (DiagDeviceInfo diag in dInfoList)
                {
                    // Writes the repaired values back into the DiagDeviceInfo objects of the
                    // passed list, so later readers of that list see them as well as this card.
                    if (diag.m_key == DiagDeviceInfo.Key.ModelName)
                    {
                        diag.m_value = ADSModelName;
                    }
                    if (diag.m_key == DiagDeviceInfo.Key.SerialNumber)
                    {
                        diag.m_value = ADSSerialNumber;
                    }
                    if (diag.m_key == DiagDeviceInfo.Key.DeviceName)
                    {
                        diag.m_value =hddSerialNumber;
                    }
                }
            }



            // fullUpdated records that a DeviceName has set the title, so a later ModelName entry
            // no longer overwrites it. modelname and OptaneStr stay empty for drives that are not
            // of an OPTANE type.
            bool fullUpdated = false;
            string modelname = "";
            string OptaneStr = "";
            string storageType = "";
            foreach (DiagDeviceInfo diag in dInfoList)
            {
                // Matches on the property name text rather than the key. The first _WMIList drive
                // whose model equals the value supplies the serial for both OPTANE lookups; if
                // several entries carry that property name, the last match wins.
                if (diag.m_PropertyName.Equals("Model Name"))
                {
                    for (int i = 0; i < _WMIList.Count; i++)
                    {
                        if (diag.m_value.Equals(_WMIList[i].HardModelName))
                        {
                            OptaneStr = ParseOptaneType(_WMIList[i].HardDriveSN);
                            modelname = this.ParseOptaneName(_WMIList[i].HardDriveSN);
                            break;
                        }
                    }
                }
            }
            LogDebug.Log.i("[CgElementUpdate_disk] Optane description:" + OptaneStr + " OptaneName:" + modelname);

            // Entry order decides the outcome. A DeviceName before the ModelName blocks the model
            // branch, while a DeviceName after it overwrites the title that branch set. Capacity
            // is appended to whatever title exists when it is reached.
            foreach (DiagDeviceInfo diag in dInfoList)
            {
                LogDebug.Log.i("[CgElementUpdate_disk] DiagDeviceInfo.Key-> " + diag.m_key + " DiagDeviceInfo.m_value-> " + diag.m_value);
                if (diag.m_key == DiagDeviceInfo.Key.SerialNumber)
                {
                    // The serial from the info entry. If none comes before the ModelName entry,
                    // the model branch may fill it from the matched drive detail.
                    serialNumber = diag.m_value;
                }
                else if (diag.m_key == DiagDeviceInfo.Key.DeviceName &&
                    diag.m_value.StartsWith("{") == false)
                {
                    // Names beginning with '{' are skipped, so the title falls back to the model
                    // name.
                    _pDiagnosticCgElement.HWName.Text = diag.m_value;
                    _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
                    fullUpdated = true;
                }
                else if (diag.m_key == DiagDeviceInfo.Key.ModelName && fullUpdated != true)
                {
                    _pDiagnosticCgElement.HWName.Text = diag.m_value;
                    _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;

                    // GetCurrentDrive is called before the detail list is read; its return value
                    // is not used here.
                    ACCADSManager._Instance.GetCurrentDrive();
                    List<HDDDeviceInfo> storages = ACCADSManager._Instance.GetCurrentDrive_detail();
                    bool find_HDDName = false;
                    // Matches the model name against each drive detail's name; the first match
                    // decides the icon and buttons and ends the loop. SSD, EMMC, UFS and unknown
                    // types enable the start button, while NvME and both OPTANE types hide the
                    // result controls.
                    foreach (HDDDeviceInfo storage in storages)
                    {
                        LogDebug.Log.i("Hard drive info: Name-> " + storage._HDDName + " Type->" + storage._DeviceType + " Partition->" + storage._Partition + " SN->" + storage._HDDSN);

                        if (diag.m_value == storage._HDDName)
                        {
                            if (serialNumber == string.Empty)
                            {
                                serialNumber = storage._HDDSN;
                            }
                            // Types are compared by their ToString names, so the two enums only
                            // need members with matching names.
                            if (storage._DeviceType.ToString() == DriveType.SSD.ToString())
                            {
                                _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDSSDIcon");
                                _pDiagnosticCgElement.TestStart.IsEnabled = true;
                                find_HDDName = true;
                                break;
                            }
                            else if (storage._DeviceType.ToString() == DriveType.NvME.ToString())
                            {
                                _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDSSDIcon");
                                _pDiagnosticCgElement.Status.Visibility = Visibility.Collapsed;
                                _pDiagnosticCgElement.HWResult.Visibility = Visibility.Collapsed;
                                _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Collapsed;
                                _pDiagnosticCgElement.TestStart.Visibility = Visibility.Collapsed;
                             
                                find_HDDName = true;
                                break;
                            }
                            else if (storage._DeviceType.ToString() == DriveType.EMMC.ToString())
                            {
                                _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageEMMCIcon");
                                _pDiagnosticCgElement.TestStart.IsEnabled = true;
                                find_HDDName = true;
                                break;
                            }
                            else if (storage._DeviceType.ToString() == DriveType.UFS.ToString())
                            {
                                _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDIcon");
                                _pDiagnosticCgElement.TestStart.IsEnabled = true;
                                find_HDDName = true;
                                break;
                            }
                            else if (storage._DeviceType.ToString() == DriveType.OPTANE.ToString())
                            {
                                // The OPTANE branches record storageType for the icon choice after
                                // the loop but leave find_HDDName false, so the serial fallback
                                // below still runs for them.
                                _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDIcon");
                                _pDiagnosticCgElement.Status.Visibility = Visibility.Collapsed;
                                _pDiagnosticCgElement.HWResult.Visibility = Visibility.Collapsed;
                                _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Collapsed;
                                _pDiagnosticCgElement.TestStart.Visibility = Visibility.Collapsed;
                                storageType = "OPTANE_HDD";
                                break;
                            }
                            else if (storage._DeviceType.ToString() == DriveType.OPTANE_SSD.ToString())
                            {
                                LogDebug.Log.i("OPTANE_SSD");
                                _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDSSDIcon");
                                _pDiagnosticCgElement.Status.Visibility = Visibility.Collapsed;
                                _pDiagnosticCgElement.HWResult.Visibility = Visibility.Collapsed;
                                _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Collapsed;
                                _pDiagnosticCgElement.TestStart.Visibility = Visibility.Collapsed;
                                storageType = "OPTANE_SSD";
                                break;
                            }
                            else
                            {
                                _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDIcon");
                                _pDiagnosticCgElement.TestStart.IsEnabled = true;
                                find_HDDName = true;
                                break;
                            }
                        }
                    }
                    LogDebug.Log.i("find_HDDName:" + find_HDDName);
                    // Fallback when no name matched: the serial is read from the controller device
                    // with the same hardware ID, as in the repair path, and the drive details are
                    // matched on it. Unlike the name path, NvME here keeps the controls visible
                    // but shows the not-supported text and disables start.
                    if (!find_HDDName)
                    {   //case: name not found, but the serial number is.
                        LogDebug.Log.i("not find_HDDName");
                        List<Device> de = DiagnosticController._DiagnosticControllerInstance._Devices;
                        // Reset so that a serial from the repair path cannot carry over; if no
                        // device matches, the empty serial can still match a drive detail whose
                        // serial is empty.
                        ADSSerialNumber = string.Empty;
                        foreach (Device device in de)
                        {
                            if (device.m_HWIDs.Equals(hardwareID))
                            {
                                LogDebug.Log.i("ADS's HardwareID: " + device.m_HWIDs);
                                foreach (string storageStr in device.m_CustomizeData)
                                {
                                    try
                                    {
                                        string[] textValue = storageStr.Split(';');
                                        ADSSerialNumber = textValue[3];
                                        LogDebug.Log.i("ADS's serialNumber " + ADSSerialNumber);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                break;
                            }
                        }

                        // This pass has no EMMC or UFS branch; those types take the last branch,
                        // with the HDD icon and an enabled start button.
                        foreach (HDDDeviceInfo storage in storages)
                        {
                            if (storage._HDDSN == ADSSerialNumber)
                            {
                                LogDebug.Log.i("find HDD_SN");
                                if (storage._DeviceType.ToString() == DriveType.SSD.ToString())
                                {
                                    _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDSSDIcon");
                                    _pDiagnosticCgElement.TestStart.IsEnabled = true;

                                    break;
                                }
                                else if (storage._DeviceType.ToString() == DriveType.NvME.ToString())
                                {
                                    _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDSSDIcon");
                                    _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("MUI_Not_Supported");
                                    _pDiagnosticCgElement.TestStart.IsEnabled = false;

                                    break;
                                }
                                else if (storage._DeviceType.ToString() == DriveType.OPTANE.ToString())
                                {
                                    _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDIcon");
                                    _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("MUI_Not_Supported");  //"Not supported for this disk
                                    _pDiagnosticCgElement.TestStart.IsEnabled = false;
                                    storageType = "OPTANE_HDD";

                                    break;
                                }
                                else if (storage._DeviceType.ToString() == DriveType.OPTANE_SSD.ToString())
                                {
                                    _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDSSDIcon");
                                    _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("MUI_Not_Supported"); //"Not supported for this disk
                                    _pDiagnosticCgElement.TestStart.IsEnabled = false;
                                    storageType = "OPTANE_SSD";
                                    break;
                                }
                                else
                                {
                                    _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDIcon");
                                    _pDiagnosticCgElement.TestStart.IsEnabled = true;
                                    break;
                                }
                            }
                        }
                    }
                    
                   //for Cortana 
                    if (getHDDLaunchByCortana())
                    {                 
                        // When the launch flag is set, the test starts right after the title is
                        // filled, and the flag is cleared at once so the next update does not
                        // start another run.
                        TestStart_Click(this, null);
                        setHDDLaunchByCortana(false);
                    }
                }
                else if (diag.m_key == DiagDeviceInfo.Key.Capacity)
                {
                    //Add Optane feature flag
                    if (!modelname.Equals(""))
                    {
                        // For a drive that ParseOptaneName resolves, the title is rebuilt from
                        // that name. For example, name "M", capacity "512 GB" and the accelerated
                        // suffix give "M 512 GB" followed by the suffix. Otherwise the capacity
                        // and suffix are appended to the current title.
                        _pDiagnosticCgElement.HWName.Text = modelname + " " + diag.m_value + OptaneStr;
                    }
                    else
                    {
                        _pDiagnosticCgElement.HWName.Text = _pDiagnosticCgElement.HWName.Text + " " + diag.m_value + OptaneStr;
                    }
                    _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
                }
            }
            // Runs after the loop, so it overrides any icon and start state set above. Drives
            // resolved by ParseOptaneName always end as not supported with start disabled, and
            // they use the HDD icon only when storageType is OPTANE_HDD.
            if (!modelname.Equals(""))
            {
                if (storageType == "OPTANE_HDD")
                {
                    _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDIcon");
                }
                else
                {
                    _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDSSDIcon");
                }
                _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("MUI_Not_Supported"); ;
                _pDiagnosticCgElement.TestStart.IsEnabled = false;
            }

            //hide storage
            Hide_Storage(_WMIList, index);

        }



        /// <summary>
        /// Fills the card from a drive list of the _WMIList kind instead of the controller's info
        /// entries. index arrives as a HardIndex value and is turned into a list position, and the
        /// drive's serial is returned through serialNumber. Drive details are matched by serial
        /// first and by model name second; then the size and OPTANE suffix are appended, and
        /// Hide_Storage runs last.
        /// </summary>
        protected override void CgElementUpdate_Harddrive(List<HardwareDeviceManager.HardDriveName> WMIList, int index, ref string serialNumber)
        {
            this._pDiagnosticCgElement.Status.Visibility = Visibility.Visible;
            this._pDiagnosticCgElement.HWResult.Visibility = Visibility.Visible;
            this._pDiagnosticCgElement.OtherMg.Visibility = Visibility.Visible;
            this._pDiagnosticCgElement.TestStart.Visibility = Visibility.Visible;
            // Maps the HardIndex to a list position; for example, HardIndex "2" stored at position
            // 0 gives index 0. If no entry matches, index keeps its HardIndex value and is used
            // directly as a position.
            for (int i = 0; i < WMIList.Count; i++)
            {
                if (WMIList[i].HardIndex.Equals(index.ToString()))
                {
                    index = i;
                    break;
                }
            }

            LogDebug.Log.i("[CgElementUpdate_Harddrive] index:" + index);
            LogDebug.Log.i("[CgElementUpdate_Harddrive] Manufacture:" + _WMIList[index].HardDeviceName);
            LogDebug.Log.i("[CgElementUpdate_Harddrive] HardModelName:" + _WMIList[index].HardModelName);
            LogDebug.Log.i("[CgElementUpdate_Harddrive] SN:" + _WMIList[index].HardDriveSN);
            LogDebug.Log.i("[CgElementUpdate_Harddrive] Size:" + _WMIList[index].HardDriveSize);
            LogDebug.Log.i("[CgElementUpdate_Harddrive] HardIndex:" + _WMIList[index].HardIndex);
            bool fullUpdated = false;
            string modelname = "";
            string OptaneStr = "";
            string storageType = "";
            // Both OPTANE lookups use the drive serial and return empty strings for other types.
            OptaneStr = ParseOptaneType(WMIList[index].HardDriveSN);
            modelname = this.ParseOptaneName(WMIList[index].HardDriveSN);
            LogDebug.Log.i("[CgElementUpdate_disk] Optane description:" + OptaneStr + " OptaneName:" + modelname);
            // Unlike the list overload, this always overwrites the serial with the drive's
            // HardDriveSN.
            serialNumber = WMIList[index].HardDriveSN;
            // Device names beginning with '{' are replaced by the model name as the title.
            if (WMIList[index].HardDeviceName.StartsWith("{") == false)
            {
                _pDiagnosticCgElement.HWName.Text = WMIList[index].HardDeviceName;
                _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
                fullUpdated = true;
            }
            else if (fullUpdated != true)
            {
                _pDiagnosticCgElement.HWName.Text = WMIList[index].HardModelName;
                _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
            }
            List<HDDDeviceInfo> storages = ACCADSManager._Instance.GetCurrentDrive_detail();

            bool find_HDDName = false;
            // First pass: match drive details on serial. Each branch here sets find_HDDName, so
            // the name pass below runs only when no detail has this serial.
            foreach (HDDDeviceInfo storage in storages)
            {
                LogDebug.Log.i("Hard drive info: Name-> " + storage._HDDName + " Type->" + storage._DeviceType + " Partition->" + storage._Partition + " SN->" + storage._HDDSN);
                if (WMIList[index].HardDriveSN == storage._HDDSN)
                {
                    if (storage._DeviceType.ToString() == DriveType.SSD.ToString())
                    {                  
                        _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDSSDIcon");
                        _pDiagnosticCgElement.TestStart.IsEnabled = true;
                        find_HDDName = true;
                        break;
                    }
                    else if (storage._DeviceType.ToString() == DriveType.NvME.ToString())
                    {
                        // NvME drives start hidden and untestable. They are shown again with start
                        // enabled only when the support ini exists and one of its slots 0 to 9,
                        // read with 0 as the last argument, equals this serial; an empty slot
                        // never matches.
                        _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDSSDIcon");
                        _pDiagnosticCgElement.Status.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.HWResult.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.TestStart.Visibility = Visibility.Collapsed;
                        //add NVME feature flag
                          string NVME_Srn;
                        if (File.Exists(@"C:\ProgramData\Alririo\CareCenter\StorageSupport_NVMEDST.ini"))
                        {
                            for (int j = 0; j < 10; j++) 
                            {
                                 NVME_Srn = "";
                              writeIni.GetSurrpotNVME (ref NVME_Srn,j,0);
                              if (NVME_Srn != "" && storage._HDDSN.Equals(NVME_Srn))
                                { 
                                    _pDiagnosticCgElement.Status.Visibility = Visibility.Visible;
                                    _pDiagnosticCgElement.HWResult.Visibility = Visibility.Visible;
                                    _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Visible;
                                    _pDiagnosticCgElement.TestStart.Visibility = Visibility.Visible;
                                    _pDiagnosticCgElement.TestStart.IsEnabled = true;
                                    break;
                                }
                            }
                        }
                       
                        find_HDDName = true;
                        break;
                    }
                    else if (storage._DeviceType.ToString() == DriveType.EMMC.ToString())
                    {
                        _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageEMMCIcon");
                        _pDiagnosticCgElement.TestStart.IsEnabled = true;
                        find_HDDName = true;
                        break;
                    }
                    else if (storage._DeviceType.ToString() == DriveType.UFS.ToString())
                    {
                        _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDIcon");
                        _pDiagnosticCgElement.TestStart.IsEnabled = true;
                        find_HDDName = true;
                        break;
                    }
                    else if (storage._DeviceType.ToString() == DriveType.OPTANE.ToString())
                    {
                        _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDIcon");
                        _pDiagnosticCgElement.Status.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.HWResult.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.TestStart.Visibility = Visibility.Collapsed;
                        find_HDDName = true;
                        storageType = "OPTANE_HDD";
                        break;
                    }
                    else if (storage._DeviceType.ToString() == DriveType.OPTANE_SSD.ToString())
                    {
                        LogDebug.Log.i("OPTANE_SSD");
                        _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDSSDIcon");
                        _pDiagnosticCgElement.Status.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.HWResult.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.TestStart.Visibility = Visibility.Collapsed;
                        find_HDDName = true;
                        storageType = "OPTANE_SSD";
                        break;
                    }
                    else
                    {
                        _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDIcon");
                        _pDiagnosticCgElement.TestStart.IsEnabled = true;
                        find_HDDName = true;
                        break;
                    }
                }
            }

            // Second pass on model name, for drives whose serial was not among the details. Here
            // NvME keeps its controls visible with the not-supported text, and the ini is read
            // with 1 as the last argument and compared with the detail's name.
            if (find_HDDName==false)
            {
                foreach (HDDDeviceInfo storage in storages)
                {
                    LogDebug.Log.i("Hard drive info: Name-> " + storage._HDDName + " Type->" + storage._DeviceType + " Partition->" + storage._Partition + " SN->" + storage._HDDSN);
                    if (WMIList[index].HardModelName == storage._HDDName)
                    {
                        if (storage._DeviceType.ToString() == DriveType.SSD.ToString())
                        {
                            _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDSSDIcon");
                            _pDiagnosticCgElement.TestStart.IsEnabled = true;

                            break;
                        }
                        else if (storage._DeviceType.ToString() == DriveType.NvME.ToString())
                        {
                            _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDSSDIcon");
                            _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("MUI_Not_Supported");
                            _pDiagnosticCgElement.TestStart.IsEnabled = false;
                            //add NVME feature flag
                            string NVME_Srn;
                            if (File.Exists(@"C:\ProgramData\Alririo\CareCenter\StorageSupport_NVMEDST.ini"))
                            {
                                for (int j = 0; j < 10; j++)
                                {
                                    NVME_Srn = "";
                                    writeIni.GetSurrpotNVME(ref NVME_Srn, j, 1);
                                    if (NVME_Srn != "" && storage._HDDName.Equals(NVME_Srn))
                                    {
                                        _pDiagnosticCgElement.Status.Visibility = Visibility.Visible;
                                        _pDiagnosticCgElement.HWResult.Visibility = Visibility.Visible;
                                        _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Visible;
                                        _pDiagnosticCgElement.TestStart.Visibility = Visibility.Visible;
                                        _pDiagnosticCgElement.TestStart.IsEnabled = true;
                                        break;
                                    }
                                }
                            }
                            break;
                        }
                        else if (storage._DeviceType.ToString() == DriveType.EMMC.ToString())
                        {
                            _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageEMMCIcon");
                            _pDiagnosticCgElement.TestStart.IsEnabled = true;
                            break;
                        }
                        else if (storage._DeviceType.ToString() == DriveType.UFS.ToString())
                        {
                            _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDIcon");
                            _pDiagnosticCgElement.TestStart.IsEnabled = true;
                            break;
                        }
                        else if (storage._DeviceType.ToString() == DriveType.OPTANE.ToString())
                        {
                            _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDIcon");
                            _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("MUI_Not_Supported");
                            _pDiagnosticCgElement.TestStart.IsEnabled = false;
                            find_HDDName = true;
                            storageType = "OPTANE_HDD";
                            break;
                        }
                        else if (storage._DeviceType.ToString() == DriveType.OPTANE_SSD.ToString())
                        {
                            _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDSSDIcon");
                            _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("MUI_Not_Supported");  
                            _pDiagnosticCgElement.TestStart.IsEnabled = false;
                            find_HDDName = true;
                            storageType = "OPTANE_SSD";
                            break;
                        }
                        else
                        {
                            _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDIcon");
                            _pDiagnosticCgElement.TestStart.IsEnabled = true;
                            break;
                        }
                    }
                }
            }
            // Appends size and OPTANE suffix; for example, title "Disk A", size "256 GB" and no
            // suffix become "Disk A 256 GB". The same text is set as the image's UI Automation
            // name, so assistive tools read the drive title.
            if (modelname != "")
            {
                _pDiagnosticCgElement.HWName.Text = modelname + " " + WMIList[index].HardDriveSize + OptaneStr;
                _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
                _pDiagnosticCgElement.HWImage.SetValue(AutomationProperties.NameProperty, _pDiagnosticCgElement.HWName.Text);
            }
            else
            {
                _pDiagnosticCgElement.HWName.Text = _pDiagnosticCgElement.HWName.Text + " " + WMIList[index].HardDriveSize + OptaneStr;
                _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
                _pDiagnosticCgElement.HWImage.SetValue(AutomationProperties.NameProperty, _pDiagnosticCgElement.HWName.Text);
            }
            // Overrides both passes for drives that ParseOptaneName resolves: start is disabled
            // and the text says not supported. Here storageType OPTANE_SSD selects the SSD icon,
            // and any other value, including empty, selects the HDD icon.
            if (modelname != "")
            {
                if (storageType == "OPTANE_SSD")
                {
                    _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDSSDIcon");
                }
                else
                {
                    _pDiagnosticCgElement.HWImage.Style = (Style)_pDiagnosticCg.FindResource("PageHDDIcon");
                }
                _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("MUI_Not_Supported");  //"Not supported for this disk
                _pDiagnosticCgElement.TestStart.IsEnabled = false;
            }
            //Hide storage
            Hide_Storage(WMIList, index);
        }
        //Hide storage
        private void Hide_Storage(List<HardwareDeviceManager.HardDriveName> WMIList, int index)
        {
            // Collapses all four result controls when a value name under HKLM
            // SOFTWARE\OEM\Hiding_Storage equals the drive's model name exactly, with a
            // case-sensitive Equals. A missing key leaves the card unchanged, and any exception,
            // such as an index outside WMIList, is logged and ignored.
            try
            {
                LogDebug.Log.i("WMIList:" + WMIList[index].HardModelName);
                RegistryKey Key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\OEM\\Hiding_Storage");
                if (Key != null)
                {
                    string[] valueNames = Key.GetValueNames();
                    foreach (var valueName in valueNames)
                    {
                        // Only value names are compared; the data stored in the values is never
                        // read.
                        if (valueName.Equals(WMIList[index].HardModelName))
                        {
                            LogDebug.Log.i("Hide_Storage:" + valueName);
                            _pDiagnosticCgElement.Status.Visibility = Visibility.Collapsed;
                            _pDiagnosticCgElement.HWResult.Visibility = Visibility.Collapsed;
                            _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Collapsed;
                            _pDiagnosticCgElement.TestStart.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("Hide issue's storage error" + ex.Message);
            }
        }

        /// <summary>      
        /// Returns the Optane accelerated description for the drive with the given serial number,
        /// or an empty string when the drive is not of an Optane type.
        /// </summary>
        /// <param name="HDDName"></param>
        /// <returns></returns>
        public string ParseOptaneType(string HDDName)
        {
            string retStr = "";
            List<HDDDeviceInfo> storages = ACCADSManager._Instance.GetCurrentDrive_detail();
            // Every detail is checked without a break, so when two details share the serial the
            // last one decides. The serial comparison ignores case, and the types are matched by
            // their ToString names.
            foreach (HDDDeviceInfo storage in storages)
            {
                if (HDDName.Equals(storage._HDDSN, StringComparison.OrdinalIgnoreCase))
                {
                    if (storage._DeviceType.ToString() == "OPTANE" || storage._DeviceType.ToString() == "OPTANE_SSD")
                    {
                        retStr = "(" + (string)Application.Current.FindResource("MUI_OptaneAccelerated") + ")"; //(Optane accelerated)
                    }
                }
            }
            return retStr;
        }

        /// <summary>
        /// Same lookup as ParseOptaneType, but returns the manufacturer that
        /// GetManufacturerFromModelName derives from the matched detail's name. The argument is
        /// compared with serials, and a non-empty result is what makes both card overloads mark the
        /// drive as not supported.
        /// </summary>
        public string ParseOptaneName(string HDDName)
        {
            string retStr = "";
            List<HDDDeviceInfo> storages = ACCADSManager._Instance.GetCurrentDrive_detail();
            foreach (HDDDeviceInfo storage in storages)
            {
                if (HDDName.Equals(storage._HDDSN, StringComparison.OrdinalIgnoreCase))
                {
                    if (storage._DeviceType.ToString() == "OPTANE" || storage._DeviceType.ToString() == "OPTANE_SSD")
                    {
                        retStr = HardwareDeviceManager.GetManufacturerFromModelName(storage._HDDName);
                    }
                }
            }
            return retStr;
        }


        /// <summary>
        /// Any result other than Pass, Failed, Warning or None skips the text and
        /// the date, and only runs the full update with true. The other results set the text, the
        /// colour and the last-check line, then run the full update with false.
        /// </summary>
        protected override void UpdateTestResult(TestResult result, DateTime dateTime)
        {
            // strTime is "None" for MinValue, the localized today text when the date falls on the
            // current day, and otherwise the short date in the current culture.
            string strTime = dateTime == DateTime.MinValue ? "None" :
                                dateTime.Date == DateTime.Today.Date ? (string)System.Windows.Application.Current.FindResource("Checkup_Today") :
                                                                            dateTime.ToShortDateString();
            BrushConverter converter = new BrushConverter();
            switch (result)
            {
                case TestResult.Pass:
                    _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("SystemCheckupGood");
                    // Pass and None choose the result colour from CheckModelTypeStr: "Consumer"
                    // uses the first colour and any other value uses the second.
                    if (CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer")
                    {
                        _pDiagnosticCgElement.HWResult.Foreground = (Brush)converter.ConvertFromString("#FF83B81A");
                    }
                    else
                    {
                        _pDiagnosticCgElement.HWResult.Foreground = (Brush)converter.ConvertFromString("#FF9BD71E");
                    }
                    _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Collapsed;
                    break;

                // Failed and Warning share the attention text and make the suggestion area
                // visible.
                case TestResult.Failed:
                case TestResult.Warning:
                    _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("SystemCheckupNeedAttention");
                    _pDiagnosticCgElement.HWResult.Foreground = (Brush)converter.ConvertFromString("#FFFCA000");
                    _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Visible;
                    break;

                case TestResult.None:
                    if (CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer")
                    {
                        _pDiagnosticCgElement.HWResult.Foreground = (Brush)converter.ConvertFromString("#FF83B81A");
                    }
                    else
                    {
                        _pDiagnosticCgElement.HWResult.Foreground = (Brush)converter.ConvertFromString("#FF9BD71E");
                    }
                    _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("SystemCheckupNoCheck");
                    _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Collapsed;
                    break;

                // The Testing and Cancelled values that this class passes elsewhere land in this
                // branch.
                default:
                    CgElementFullUpdate_Harddrive(_WMIList, _iHWIndex, true, _lHWList);
                    return;
            }

            // The MinValue check repeats, so the no-check text is used instead of strTime, and its
            // "None" placeholder is never shown.
            if (dateTime == DateTime.MinValue)
            {
                _pDiagnosticCgElement.OtherMg.Text = (string)Application.Current.FindResource("SystemCheckupLastCheckedNone");

            }
            else
            {

                _pDiagnosticCgElement.OtherMg.Text = (string)Application.Current.FindResource("SystemCheckupLastCheck") + strTime;
            }
            CgElementFullUpdate_Harddrive(_WMIList, _iHWIndex, false, _lHWList);
        }

        /// <summary>
        /// The self-test runs in ACCStd, so the stop request goes there.
        /// </summary>
        protected override void CancelTest()
        {
            TransferData cmd = new TransferData();
            cmd.Command = Commands.StopTestHardDrive;
            PipeClient pipeClient = new PipeClient();
            try
            {
                pipeClient.SendMsg(PipeDef._ACCPipeName, cmd, 10 * 1000);
            }
            catch (Exception)
            {
            }
            // The card shows Cancelled at 0 whether or not the stop command was delivered.
            // Finish_HDDTesting is left unchanged, so progress values that still arrive are
            // handled as before.
            CgElementUpdate(TestResult.Cancelled, 0);
        }

        /// <summary>
        /// Starts a test on the drive whose HardIndex equals _iHWIndex. It shows the progress
        /// controls, disables paging, and chooses the NVMe command when the support ini lists the
        /// drive's serial, or the generic command with the serial otherwise. A refused or failed
        /// send leaves the card in a waiting state, and isTesting is set either way.
        /// </summary>
        protected override void RunTest()
        {
            _pDiagnosticCgElement.TestProgressBarItemsControl.Visibility = Visibility.Visible;
            _pDiagnosticCgElement.CheckingItemsControl.Visibility = Visibility.Visible;
            _pDiagnosticCgElement.CheckingItemsControl.IsTabStop = true;
            _pDiagnosticCgElement.TestProgressItemsControl.Visibility = Visibility.Visible;
            _pDiagnosticCgElement.TestProgressItemsControl.IsTabStop = true;
            HDD_testing = true;
            // Both paging buttons are disabled here; nothing in this class enables them again.
            this._pDiagnosticCgElement.PageRightBtn.IsEnabled = false;
            this._pDiagnosticCgElement.PageLeftBtn.IsEnabled = false;
            LogDebug.Log.d("[HddElementCtl] Click check now Button");

            // selected stays 0 when no drive has a matching HardIndex, so the first drive's serial
            // is sent.
            int selected = 0;
            int i = 0;
            for (i = 0; i < _WMIList.Count; i++)
            {
                if (_WMIList[i].HardIndex.Equals(_iHWIndex.ToString()))
                {
                    selected = i;
                    break;
                }
            }
            string NVMEM_index = "";
            string Hard_index = "";
            string HardmodelName = "";
            int k;
            // NVMe check: finds the drive again by HardIndex, then compares its serial with slots
            // 0 to 9 of the ini, read with 0 as the last argument. A match sets NVMEM_index to the
            // drive's HardIndex, not its list position.
            if (File.Exists(@"C:\ProgramData\Alririo\CareCenter\StorageSupport_NVMEDST.ini"))
            {
                for (k = 0; k < _WMIList.Count; k++)
                {
                    if (_WMIList[k].HardIndex.Equals(_iHWIndex.ToString()))
                    {
                        HardmodelName = _WMIList[k].HardDriveSN;
                        Hard_index = _WMIList[k].HardIndex;
                        break;
                    }
                }
                for (int j = 0; j < 10; j++)
                {
                    string NVME_Srn = "";
                    writeIni.GetSurrpotNVME(ref NVME_Srn, j, 0);
                    if (NVME_Srn != "" && HardmodelName.Equals(NVME_Srn))
                    {
                        NVMEM_index = Hard_index;
                        break;
                    }
                }
                
            }

            bool check = false;
            // The NVMe command carries the HardIndex as its only argument. This path also records
            // it in NowNVMEDIndex and sets NowNVMEDST, which the progress handler clears on -1 or
            // 100.
            if (NVMEM_index != "")
            {
                NowNVMEDIndex = NVMEM_index;
                TransferData cmd1= new TransferData();
                cmd1.argList.Add(NVMEM_index);
                LogDebug.Log.d("NVME_index:" + NVMEM_index);
                Finish_HDDTesting = false;
                NowNVMEDST = true;
                cmd1.Command = Commands.StartNVMETestHardDrive;
                PipeClient pipeClient = new PipeClient();
                try
                {
                    check = pipeClient.SendMsg(PipeDef._ACCPipeName, cmd1, 10 * 1000);
                }
                catch (System.Exception)
                {

                }
            }
            else if (NVMEM_index == "")
            {
                // The generic command carries the selected drive's serial; NowNVMEDST is not
                // changed on this path.
                TransferData cmd = new TransferData();
                cmd.argList.Add(_WMIList[selected].HardDriveSN);
                LogDebug.Log.d("[HddElementCtl] HardSN:" + _WMIList[selected].HardDriveSN);
                LogDebug.Log.d("[HddElementCtl] Hard_index:" + _WMIList[selected].HardIndex);
                LogDebug.Log.i("[HddElementCtl] StartTestHardDrive_Pipe_Command");
                Finish_HDDTesting = false;
                cmd.Command = Commands.StartTestHardDrive;
                PipeClient pipeClient = new PipeClient();
                try
                {
                    check = pipeClient.SendMsg(PipeDef._ACCPipeName, cmd, 10 * 1000);
                }
                catch (System.Exception)
                {

                }
            }
            // check is false when SendMsg returns false or throws. The card then shows Testing at
            // 0 with the waiting text.
            if (check == false)
            {
                LogDebug.Log.d(LogPrefix + "TestStart_Click: Network or Battery test is running! Just return.");
                CgElementUpdate(TestResult.Testing, 0);
                _pDiagnosticCgElement.TestProgress.Text = (string)Application.Current.FindResource("SystemCheckupWaitting");
            }

            // isTesting is set to True even when the command was not accepted. In this class only
            // a -1 or 100 from the service sets it back to False.
            MonitorDataHelper md = new MonitorDataHelper(MonitorEnums.Plugins.HWMonitoring);
            md.UpdateValue("HWMonitor_Smart", "isTesting", "True", MonitorEnums.RegistryValueType.toString);

            // GA
           GA.Inst.ga_name.SendData(Alririo.CareCenter.ACCUtilities.GADefine.ActionName.DIAGNOSTIC_RUN_DIAGNOSTIC, Alririo.CareCenter.ACCUtilities.GADefine.ActionValue.VALUE_DIAGNOSTIC_HDD_TEST, null);
        }

        /// <summary>
        /// Shows a single-button dialog with the drive suggestion text from resources; it does not
        /// depend on the current drive or result.
        /// </summary>
        protected override void SuggestionMessageUpdate()
        {
            DialogType_S.arg args = new DialogType_S.arg((string)System.Windows.Application.Current.FindResource("SystemCheckupSuggest"),
                                                           (string)System.Windows.Application.Current.FindResource("Checkup_HddSg"),
                                                           (string)System.Windows.Application.Current.FindResource("MUI_OK"));
            Box._Show(Alririo.CareCenter.ACCUIElements.Dialog.Type.S, args);
        }


    }
}

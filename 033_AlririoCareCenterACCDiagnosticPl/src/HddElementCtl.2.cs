/*
 * Drives the hard-drive tile of a diagnostic checkup screen: it collects the disk list, fills in
 * each disk's title, icon and test-button state, starts a disk test over a named pipe, and shows
 * progress and results as messages come back. BaseInit fills _WMIList and shares it with
 * DiagnosticManager, and BuildCgElement styles the tile and routes both monitor status events and
 * pipe messages into _pipeServer_ReceiveMessage. RunTest sets HDD_testing, clears
 * Finish_HDDTesting and sends a start command for the selected disk. The handler then shows each
 * progress value, and a value of 100 or -1 ends the run and resets the stored isTesting flag. The
 * two update overloads choose icon and test availability by matching serial numbers or model names
 * against the drive-detail list, and Hide_Storage then collapses the controls of drives listed in
 * the registry.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.Diagnostic;
using System.Windows.Automation;

using DiagnosticPlugin;

using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.HDDType;

using LogDebug;

using System.Threading;
using System.IO;

using ACCPipes;

using Microsoft.Win32;
using Monitor_daNetLib4;


namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    public partial class HddElementCtl : CgElementCtl
    {
        /// <summary>
        /// Created in BuildCgElement and listening on the hard-drive checkup pipe name; every
        /// message it raises is handled by _pipeServer_ReceiveMessage.
        /// </summary>
        private PipeServer _pipeServer;

        /// <summary>
        /// Set to true by the handler when a run reports 100 or -1, and set back to false by
        /// RunTest just before a command is sent. While it is true, every incoming progress value
        /// is ignored, so late or repeated messages cannot change a finished tile.
        /// </summary>
        private bool Finish_HDDTesting = false;
        /// <summary>
        /// Set to true by RunTest, and nothing in this file sets it back to false. It decides only
        /// whether intermediate progress values are drawn on the tile; the 100 and -1 cases do not
        /// check it.
        /// </summary>
        private bool HDD_testing = false;

        /// <summary>
        /// Reader for the NVMe support INI file. GetSurrpotNVME is called with slot numbers 0 to 9
        /// and a column argument: column 0 is compared with drive serial numbers and column 1 with
        /// drive model names.
        /// </summary>
        private ReadWriteIni writeIni = new ReadWriteIni();
        #region Method
        /// <summary>
        /// All setup happens in the overridden BaseInit and BuildCgElement rather than in this
        /// constructor.
        /// </summary>
        public HddElementCtl(DiagnosticCg diagnosticCg)
            : base(diagnosticCg)
        {
          
        }
        /// <summary>
        /// The disk list and the volume-check command are handled only when Get_IS_S_Mode_Result
        /// returns false. When it returns true, _WMIList keeps whatever value it already had and no
        /// pipe command is sent, so later code that indexes _WMIList depends on it having been
        /// filled elsewhere.
        /// </summary>
        protected override void BaseInit()
        {
            LogPrefix = "HddElementCtl, ";
            _strDeviceType = DiagnosticManager.Instance.HDD_TYPE;
            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                _WMIList = new List<HardwareDeviceManager.HardDriveName>();
                // The list is filled in place through the ref parameter.
                HardwareDeviceManager.GetDeviceHardDrive(ref _WMIList, false);

              
                // Each entry's name, model, serial, size and HardIndex are logged. HardIndex is a
                // string, and the update methods and RunTest later match it against an integer
                // disk index converted with ToString.
                for (int i = 0; i < _WMIList.Count; i++)
                {
                    Log.i("WMIList Manufacture:" + _WMIList[i].HardDeviceName);
                    Log.i("WMIList HardModelName:" + _WMIList[i].HardModelName);
                    Log.i("WMIList SN:" + _WMIList[i].HardDriveSN);
                    Log.i("WMIList Size:" + _WMIList[i].HardDriveSize);
                    Log.i("WMIList HardIndex:" + _WMIList[i].HardIndex);
                }

                // Only the reference is assigned, so DiagnosticManager and this control hold the
                // same list object and see the same entries.
                DiagnosticManager.Instance._WMIList = _WMIList;


                // A volume-check command is sent to the main ACC pipe with a timeout argument of
                // 10000. Every exception is caught and dropped, so initialisation continues even
                // if the send fails.
                TransferData trans_data = new TransferData();
                trans_data.Command = (Commands)DiagConstants.PIPE_CHECK_HDDVOLUEM;
                PipeClient pipeClient = new PipeClient();
                try
                {
                    pipeClient.SendMsg(PipeDef._ACCPipeName, trans_data, 10000);
                }
                catch (Exception ex)
                {
                }
            }
        }
        /// <summary>
        /// Sets the tile's default title, tooltip, icon and page and cancel button styles. It then
        /// connects the progress handler to two sources: monitor status events and the checkup
        /// pipe.
        /// </summary>
        protected override void BuildCgElement()
        {
            _pDiagnosticCgElement.HWName.Text = (string)Application.Current.FindResource("SystemCheckupHDDHealth");
            _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
            _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDIcon") as Style;

            // Stays hidden until UpdateTestResult reports Bad or NeedAdvanceCheck.
            _pDiagnosticCgElement.Suggestion.Visibility = Visibility.Hidden;

            // update button style
            _pDiagnosticCgElement.PageLeftBtn.Style = _pDiagnosticCg.FindResource("LeftButton") as Style;
            _pDiagnosticCgElement.PageRightBtn.Style = _pDiagnosticCg.FindResource("RightButton") as Style;
            _pDiagnosticCgElement.CancelButton.Style = _pDiagnosticCg.FindResource("CancelButton") as Style;

                        // The HDDMonitor running-status event and the pipe server below both call
                        // _pipeServer_ReceiveMessage, so progress from either source goes through
                        // the same path and the same Finish_HDDTesting gate.
                        MonitorToUICallBackTable.Instance.AddRunningStatusChangeEvent(
                MonitorEnums.MonitorObjectNames.HDDMonitor.ToString(),
                new MonitorToUIEvent.RunningChangeTriggerHandler(this._pipeServer_ReceiveMessage));

            // The server listens on the hard-drive checkup pipe name, which is a different name
            // from _ACCPipeName that commands are sent to, so replies come in on their own
            // channel.
            _pipeServer = new PipeServer(PipeServer.PipeServerType.UI);
            _pipeServer.Listen(PipeDef._ACCPipeName_Checkup_HardDrive);
            _pipeServer.PipeMessage_BG_To_UI += new DelegateMessage_BG_To_UI(_pipeServer_ReceiveMessage);
        }

        /// <summary>
        /// Reads argList[0] as a float percentage, with three outcomes: -1 is a failed run, 100 is
        /// a finished run, and any other value is progress. A null or empty argList returns at
        /// once, so status messages without arguments change nothing.
        /// </summary>
        private void _pipeServer_ReceiveMessage(RunningStatusData data)
        {
            if (data.argList == null)
            {
                return;
            }

            if (data.argList.Count == 0)
            {
                return;
            }

            // The value is read on the calling thread. All UI work is queued with
            // Dispatcher.BeginInvoke, so it runs on the UI thread, and this method returns without
            // waiting for it.
            float percentage = (float)data.argList[0];

            Log.i("[_pipeServer_ReceiveMessage_hdd] Disk test Percentage: " + percentage.ToString());
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Log.i("Finish_HDDTesting:" + Finish_HDDTesting.ToString());
                // Once a run has finished, this check drops every later message until RunTest
                // starts a new run.
                if (Finish_HDDTesting == false)
                {
                    // Handles a failed run. It ends the run and clears NowNVMEDST and _bTesting,
                    // writes isTesting as False under HWMonitor_Smart, and shows a warning dialog.
                    // The tile result is not updated here.
                    if (percentage == -1)
                    {
                        Finish_HDDTesting = true;
                        NowNVMEDST = false;
                        _bTesting = false;
                        MonitorDataHelper mdh = new MonitorDataHelper(MonitorEnums.Plugins.Monitor);
                        mdh.UpdateValue("HWMonitor_Smart", "isTesting", "False", MonitorEnums.RegistryValueType.String);
                        String title = (string)Application.Current.FindResource("Warning");
                        String message = (string)Application.Current.FindResource("MUI_Warning_ExecuteDSTfailedbyinbox10minslimitation_message");
                        DialogType_S.arg arg = new DialogType_S.arg(title, message, (string)Application.Current.FindResource("MUI_OK"));
                        Alririo.CareCenter.ACCUIElements.Dialog.Box._Show(Alririo.CareCenter.ACCUIElements.Dialog.Type.Message, arg);
                    }
                    else if (percentage == 100)
                    {
                        // Handles a finished run. It marks the run finished, sends the volume-stop
                        // command and ignores any send error, then shows Good at 100. After that
                        // it does a full hard-drive refresh, clears _bTesting and writes isTesting
                        // as False. The comparisons are exact, so a value such as 99.9 still
                        // counts as progress.
                        Finish_HDDTesting = true;

                        NowNVMEDST = false;

                        TransferData trans_data = new TransferData();
                        trans_data.Command = (Commands)DiagConstants.PIPE_CHECK_VOLUEM_STOP;

                        PipeClient pipeClient = new PipeClient();
                        try
                        {
                            pipeClient.SendMsg(PipeDef._ACCPipeName, trans_data, 10000);
                        }
                        catch (Exception ex)
                        {
                        }

                        // The Good result is shown first, and then CgElementFullUpdate_Harddrive
                        // is called with true to redraw the tile from _WMIList, _iHWIndex and
                        // _lHWList.
                        CgElementUpdate(TestResult.Good, percentage);

                        CgElementFullUpdate_Harddrive(_WMIList, _iHWIndex, true, _lHWList);
                        _bTesting = false;

                        MonitorDataHelper mdh = new MonitorDataHelper(MonitorEnums.Plugins.Monitor);
                        mdh.UpdateValue("HWMonitor_Smart", "isTesting", "False", MonitorEnums.RegistryValueType.String);
                    }
                    else
                    {
                        // Any value other than -1 or 100, for example 42.5, is drawn as Testing at
                        // 42.5, but only after RunTest has set HDD_testing.
                        Log.i("[Hdd] HDD_testing:" + HDD_testing.ToString());
                        if (HDD_testing)
                        {
                            _bTesting = true;
                            CgElementUpdate(TestResult.Testing, percentage);
                        }
                    }
                }
            }));

        }
        /// <summary>
        /// _lHWList is later passed to CgElementFullUpdate_Harddrive together with _WMIList.
        /// </summary>
        protected override void DiagDeviceInfoUpdate()
        {
            // get HDD list
            _lHWList = DiagnosticManager.Instance.GetSpecificDeviceInfo(DeviceType.HardDisk);
        }
        /// <summary>
        /// Counts the controller's devices, not the entries of hwList. A device adds 1 at most
        /// once: it is counted at the first customize entry whose third ';' field is not one of the
        /// two RAID0 component IDs, and the inner loop then stops. For example, the entries
        /// "a;b;RAID0COMPONENT_SSD;x" and "a;b;DISK;y" count that device once. A device whose
        /// entries are all RAID0 components, or that has null customize data, is not counted.
        /// </summary>
        protected override int GetHwListCount(List<MultiDevicesTests> hwList)
        {
            int total = 0;
            foreach (Device de in DiagnosticController._DiagnosticControllerInstance._Devices)
            {
                if (de.m_CustomizeData != null)
                {
                    foreach (string str in de.m_CustomizeData)
                    {
                        // If an entry has fewer than three fields, reading tmpStr[2] throws
                        // IndexOutOfRangeException. The catch below swallows it and the loop moves
                        // on to the next entry.
                        string[] tmpStr = str.Split(new char[] { ';' });
                        try
                        {
                            // R0Component should not take in account
                            string ChannelId = tmpStr[2].ToUpperInvariant();
                            if ((ChannelId != "RAID0COMPONENT_HDD") && (ChannelId != "RAID0COMPONENT_SSD"))
                            {
                                total++;
                                break;
                            }
                        }
                        catch (Exception ex)
                        {               
                        }
                    }
                }
            }
            return total;
        }
        /// <summary>
        /// Builds the tile from hwList[0].m_lDeviceList[index] and returns the serial number
        /// through the ref parameter. The steps run in this order: read the hardware ID; if the
        /// model name is blank, repair the model, serial and device name from controller and WMI
        /// data; look up the OptaneName and OptaneDescription; walk the entries to set the title,
        /// serial, icon and button state; and finally apply Hide_Storage.
        /// </summary>
        protected override void CgElementUpdate(List<MultiDevicesTests> hwList, int index, ref string serialNumber)
        {
            // handle specific UI part
            _pDiagnosticCgElement.Status.Visibility = Visibility.Visible;
            _pDiagnosticCgElement.HWResult.Visibility = Visibility.Visible;
            _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Visible;
            _pDiagnosticCgElement.TestStart.Visibility = Visibility.Visible;

            // Only the first entry of hwList is read. index chooses a device inside that entry's
            // m_lDeviceList.
            List<DiagDeviceInfo> deviceList = hwList[0].m_lDeviceList[index].m_lDeviceInfo;

            String hardwareID = String.Empty;
            String HardDeviceName = String.Empty;

            // Becomes true when the model name is made only of NUL characters. An empty model name
            // also qualifies, because its length 0 equals its NUL count 0.
            bool bModelName = false;

            // get hardware ID
            foreach (DiagDeviceInfo di in deviceList)
            {
                if (di.m_key == DiagDeviceInfo.Key.HardwareID)
                {
                    hardwareID = di.m_value;
                    break;
                }
            }

            Log.i("HardwareID: " + hardwareID);


            foreach (DiagDeviceInfo di in deviceList)
            {
                Log.i(di.m_key + " " + di.m_value + " " + di.m_value.Length + " ");
                if (di.m_key == DiagDeviceInfo.Key.ModelName)
                {
                    // Counts the '\0' characters in the model name. For example, "\0\0\0\0" gives
                    // i = 4, which equals its length, so the name counts as blank. "ST\0\0" gives
                    // 2 against a length of 4, so it does not.
                    char[] chArray1 = di.m_value.ToCharArray();
                    int i = 0;
                    foreach (char ch1 in chArray1)
                    {
                        if (Convert.ToInt32(ch1) == 0)
                        {
                            i++;
                        }
                    }
                    if (di.m_value.Length == i)
                    {
                        bModelName = true;
                        break;
                    }
                }
            }

            Log.i("bModelName: " + bModelName.ToString());

            // Repairs a blank model name. It takes the serial from the controller device whose
            // m_HWIDs equals the hardware ID, then looks for a non-USB WMI entry with that serial.
            // If no WMI entry matches, the model and device names are overwritten with empty
            // strings.
            if (bModelName)
            {
                List<DiagnosticPlugin.Device> _Devices = DiagnosticController._DiagnosticControllerInstance._Devices;
                String sn = string.Empty;
                foreach (DiagnosticPlugin.Device de in _Devices)
                {
                    Log.i("device.m_HWIDs: " + de.m_HWIDs);
                    if (de.m_HWIDs.Equals(hardwareID))
                    {
                        foreach (string item in de.m_CustomizeData)
                        {
                            try
                            {
                                // The serial is the fourth ';' field. Entries with fewer fields
                                // throw and are skipped, and the loop does not break, so the last
                                // entry that parses gives the value.
                                sn = item.Split(new char[] { ';' })[3];
                                Log.i("serialNumber " + sn);
                            }
                            catch
                            {
                            }
                        }
                        break;
                    }
                }
                String Disk_modelname = String.Empty;

                // The USB comparison ignores case. The loop does not break, so if several WMI
                // entries share the serial, the last one wins.
                for (int i = 0; i < _WMIList.Count; i++)
                {
                    if (!_WMIList[i].HardDriveType.Equals("USB",StringComparison.OrdinalIgnoreCase) && (_WMIList[i].HardDriveSN == sn))
                    {
                        Disk_modelname = _WMIList[i].HardModelName;
                        HardDeviceName = _WMIList[i].HardDeviceName;
                    }
                }

                Log.i("Disk_modelname " + Disk_modelname);

                // The loop assigns to fields of the iterated elements, which C# allows only
                // because DiagDeviceInfo is a class. The repaired values therefore stay in the
                // shared hwList and are read again by the walk below.
                foreach (DiagDeviceInfo di in deviceList)
                {
                    if (di.m_key == DiagDeviceInfo.Key.ModelName)
                    {
                        di.m_value = Disk_modelname;
                    }
                    if (di.m_key == DiagDeviceInfo.Key.SerialNumber)
                    {
                        di.m_value = sn;
                    }
                    if (di.m_key == DiagDeviceInfo.Key.DeviceName)
                    {
                        di.m_value = HardDeviceName;
                    }
                }
            }
            // HaveName records that a DeviceName entry has set the title, so that a later
            // ModelName entry does not replace it.
            bool HaveName = false;
            String OptaneName = "";
            String OptaneDescription = "";
            String OptaneType = "";
            // Matches entries by the property name "Model Name" rather than by key, then finds the
            // WMI entry with the same model and passes its serial to both parsers. The outer loop
            // does not break, so the last matching entry decides OptaneName and OptaneDescription.
            foreach (DiagDeviceInfo di in deviceList)
            {
                if (di.m_PropertyName.Equals("Model Name"))
                {
                    for (int i = 0; i < _WMIList.Count; i++)
                    {
                        if (di.m_value.Equals(_WMIList[i].HardModelName))
                        {
                            OptaneDescription = ParseOptaneType(_WMIList[i].HardDriveSN);
                            OptaneName = ParseOptaneName(_WMIList[i].HardDriveSN);
                            break;
                        }
                    }
                }
            }
            Log.i("[CgElementUpdate_disk] Optane description:" + OptaneDescription + " OptaneName:" + OptaneName);

            // The order of the entries matters here. A Capacity entry appends to whatever title
            // exists when it is reached, and a DeviceName that starts with "{" is skipped, which
            // leaves the title to the ModelName branch.
            foreach (DiagDeviceInfo di in deviceList)
            {
                Log.i("[CgElementUpdate_disk] DiagDeviceInfo.Key-> " + di.m_key + " DiagDeviceInfo.m_value-> " + di.m_value);
                if (di.m_key == DiagDeviceInfo.Key.SerialNumber)
                {
                    // A SerialNumber entry always sets the output. The ModelName branch fills it
                    // from drive details only while it is still empty, and a later SerialNumber
                    // entry overwrites that value.
                    serialNumber = di.m_value;
                }
                else if (di.m_key == DiagDeviceInfo.Key.DeviceName && !di.m_value.StartsWith("{"))
                {
                    _pDiagnosticCgElement.HWName.Text = di.m_value;
                    _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
                    HaveName = true;
                }
                else if (di.m_key == DiagDeviceInfo.Key.ModelName && HaveName == false)
                {
                    {
                        {
                            _pDiagnosticCgElement.HWName.Text = di.m_value;
                            _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;

                            // GetCurrentDrive is called first, and then the detail list is read
                            // for matching by drive name.
                            ACCADSManager._Instance.GetCurrentDrive();
                            List<HDDDeviceInfo> HDDInfolist = ACCADSManager._Instance.GetCurrentDrive_detail();

                            // Becomes true when a drive-name match sets the type. The OPTANE and
                            // OPTANE_SSD branches leave it false, so the serial-based fallback
                            // below still runs for those drives.
                            bool find_HDD_Type = false;
                            foreach (HDDDeviceInfo deviceInfo in HDDInfolist)
                            {
                                Log.i("Hard drive info: " + "Name-> " + deviceInfo._HDDName + " " + "Type->" + deviceInfo._DeviceType + " " + "Partition->" + deviceInfo._Partition + " " + "SN->" + deviceInfo._HDDSN);

                                // Matches by drive name. SSD, EMMC and unrecognised types get
                                // their icon and an enabled Check button. NvME and both OPTANE
                                // types collapse the status, result, last-check and start
                                // controls, and the OPTANE types also record OptaneType for the
                                // icon choice at the end.
                                if (di.m_value == deviceInfo._HDDName)
                                {
                                    if (serialNumber == String.Empty)
                                    {
                                        serialNumber = deviceInfo._HDDSN;
                                    }
                                    if (deviceInfo._DeviceType.ToString() == "SSD")
                                    {
                                        _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDSSDIcon") as Style;
                                        _pDiagnosticCgElement.TestStart.IsEnabled = true;
                                        find_HDD_Type = true;
                                        break;
                                    }
                                    else if (deviceInfo._DeviceType.ToString() == "NvME")
                                    {
                                        _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDSSDIcon") as Style;
                                        _pDiagnosticCgElement.Status.Visibility = Visibility.Collapsed;
                                        _pDiagnosticCgElement.HWResult.Visibility = Visibility.Collapsed;
                                        _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Collapsed;
                                        _pDiagnosticCgElement.TestStart.Visibility = Visibility.Collapsed;
                                        find_HDD_Type = true;
                                        break;
                                    }
                                    else if (deviceInfo._DeviceType.ToString() == "EMMC")
                                    {
                                        _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageEMMCIcon") as Style;
                                        _pDiagnosticCgElement.TestStart.IsEnabled = true;
                                        find_HDD_Type = true;
                                        break;
                                    }
                                    else if (deviceInfo._DeviceType.ToString() == "OPTANE")
                                    {
                                        _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDIcon") as Style;
                                        _pDiagnosticCgElement.Status.Visibility = Visibility.Collapsed;
                                        _pDiagnosticCgElement.HWResult.Visibility = Visibility.Collapsed;
                                        _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Collapsed;
                                        _pDiagnosticCgElement.TestStart.Visibility = Visibility.Collapsed;
                                        OptaneType = "OPTANE_HDD";
                                        break;
                                    }
                                    else if (deviceInfo._DeviceType.ToString() == "OPTANE_SSD")
                                    {
                                        Log.i("OPTANE_SSD");
                                        _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDSSDIcon") as Style;
                                        _pDiagnosticCgElement.Status.Visibility = Visibility.Collapsed;
                                        _pDiagnosticCgElement.HWResult.Visibility = Visibility.Collapsed;
                                        _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Collapsed;
                                        _pDiagnosticCgElement.TestStart.Visibility = Visibility.Collapsed;
                                        OptaneType = "OPTANE_SSD";
                                        break;
                                    }
                                    else
                                    {
                                        _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDIcon") as Style;
                                        _pDiagnosticCgElement.TestStart.IsEnabled = true;
                                        find_HDD_Type = true;
                                        break;
                                    }
                                }
                            }
                            Log.i("find_HDDName:" + find_HDD_Type.ToString());
                            // Fallback by serial number. The serial comes from the controller
                            // device with the same hardware ID, using the last fourth ';' field
                            // that parses. If no device matches, sn stays empty and only detail
                            // entries with an empty _HDDSN can match.
                            if (find_HDD_Type == false)
                            {
                                Log.i("not find_HDDName");

                                List<DiagnosticPlugin.Device> _Devices = DiagnosticController._DiagnosticControllerInstance._Devices;
                                String sn = string.Empty;
                                foreach (DiagnosticPlugin.Device de in _Devices)
                                {
                                    if (de.m_HWIDs.Equals(hardwareID))
                                    {
                                        Log.i("ADS's HardwareID: " + de.m_HWIDs);

                                        foreach (string item in de.m_CustomizeData)
                                        {
                                            try
                                            {
                                                sn = item.Split(new char[] { ';' })[3];
                                                Log.i("ADS's serialNumber " + sn);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        break;
                                    }
                                }

                                // At the serial match, NvME and both OPTANE types show the Not
                                // Supported text and disable the Check button instead of
                                // collapsing the controls. SSD and any other type get their icon
                                // and an enabled button.
                                foreach (HDDDeviceInfo deviceInfo in HDDInfolist)
                                {
                                    if (deviceInfo._HDDSN == sn)
                                    {
                                        Log.i("find HDD_SN");
                                        if (deviceInfo._DeviceType.ToString() == "SSD")
                                        {
                                            _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDSSDIcon") as Style;
                                            _pDiagnosticCgElement.TestStart.IsEnabled = true;
                                            break;
                                        }
                                        if (deviceInfo._DeviceType.ToString() == "NvME")
                                        {
                                            _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDSSDIcon") as Style;
                                            _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("MUI_Not_Supported");
                                            _pDiagnosticCgElement.TestStart.IsEnabled = false;
                                            break;
                                        }
                                        if (deviceInfo._DeviceType.ToString() == "OPTANE")
                                        {
                                            _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDIcon") as Style;
                                            _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("MUI_Not_Supported");
                                            _pDiagnosticCgElement.TestStart.IsEnabled = false;
                                            OptaneType = "OPTANE_HDD";
                                            break;
                                        }
                                        if (deviceInfo._DeviceType.ToString() == "OPTANE_SSD")
                                        {
                                            _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDSSDIcon") as Style;
                                            _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("MUI_Not_Supported");
                                            _pDiagnosticCgElement.TestStart.IsEnabled = false;
                                            OptaneType = "OPTANE_SSD";
                                            break;
                                        }
                                        _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDIcon") as Style;
                                        _pDiagnosticCgElement.TestStart.IsEnabled = true;
                                        break;
                                    }
                                }
                            }  

                            // If the launch flag read here is set, the test starts at once through
                            // TestStart_Click, and setHDDLaunchByCortana(false) is called right
                            // after. This happens only in the ModelName branch, once the drive
                            // type has been resolved.
                            if (getHDDLaunchByCortana() == true)
                            {
                                TestStart_Click(this, null);
                                setHDDLaunchByCortana(false);
                            }
                        }
                    }
                }
                else if (di.m_key == DiagDeviceInfo.Key.Capacity)
                {
                    // With OptaneName set, the title is rebuilt from it. Otherwise the capacity is
                    // appended to the current title, so "Disk X" with capacity "512 GB" and an
                    // empty description becomes "Disk X 512 GB".
                    if(OptaneName != "")
                    {
                        _pDiagnosticCgElement.HWName.Text = OptaneName + " " + di.m_value + OptaneDescription;
                    }
                    else
                    {
                        _pDiagnosticCgElement.HWName.Text = _pDiagnosticCgElement.HWName.Text + " " + di.m_value + OptaneDescription;
                    }
                    _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
                }
            }
            // Runs after the walk and replaces the icon and button state chosen above.
            // "OPTANE_HDD" gets the HDD icon, and any other value, including empty, gets the SSD
            // icon. The result shows Not Supported and the Check button is disabled.
            if (OptaneName != "")
            {
                if (OptaneType == "OPTANE_HDD")
                {
                    _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDIcon") as Style;
                }
                else
                {
                    _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDSSDIcon") as Style;
                }
                _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("MUI_Not_Supported");
                _pDiagnosticCgElement.TestStart.IsEnabled = false;
            }
            // Runs last, so its collapse overrides any visibility set earlier in this method.
            Hide_Storage(_WMIList , index);
        }
        /// <summary>
        /// Builds the tile from the WMI list instead of hwList. index arrives as a HardIndex value
        /// and is turned into a list position: with HardIndex values ["1","0"], an index of 0
        /// becomes position 1. If no entry matches, index is used as a position unchanged.
        /// </summary>
        protected override void CgElementUpdate_Harddrive(List<HardwareDeviceManager.HardDriveName> WMIList, int index, ref string serialNumber)
        {
            // handle specific UI part
            _pDiagnosticCgElement.Status.Visibility = Visibility.Visible;
            _pDiagnosticCgElement.HWResult.Visibility = Visibility.Visible;
            _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Visible;
            _pDiagnosticCgElement.TestStart.Visibility = Visibility.Visible;

            for (int i = 0; i < WMIList.Count; i++)
            {
                if (WMIList[i].HardIndex.Equals(index.ToString()))
                {
                    index = i;
                    break;
                } 
            }

            Log.i("[CgElementUpdate_Harddrive] index:" + index);
            Log.i("[CgElementUpdate_Harddrive] Manufacture:" + _WMIList[index].HardDeviceName);
            Log.i("[CgElementUpdate_Harddrive] HardModelName:" + _WMIList[index].HardModelName);
            Log.i("[CgElementUpdate_Harddrive] SN:" + _WMIList[index].HardDriveSN);
            Log.i("[CgElementUpdate_Harddrive] Size:" + _WMIList[index].HardDriveSize);
            Log.i("[CgElementUpdate_Harddrive] HardIndex:" + _WMIList[index].HardIndex);

            bool HaveName = false;
            String OptaneName = "";
            String OptaneDescription = "";
            String OptaneType = "";
            // Both values are looked up by the selected drive's serial, and both are empty unless
            // the drive-detail list marks that serial as OPTANE or OPTANE_SSD.
            OptaneDescription = ParseOptaneType(WMIList[index].HardDriveSN);
            OptaneName = ParseOptaneName(WMIList[index].HardDriveSN);
            Log.i("[CgElementUpdate_disk] Optane description:" + OptaneDescription + " OptaneName:" + OptaneName);

            // Always set to the selected entry's serial, whatever the drive-detail lookups find.
            serialNumber = WMIList[index].HardDriveSN;

            String HardDeviceName = String.Empty;
            HardDeviceName = WMIList[index].HardDeviceName;
            // A device name that starts with "{" is not shown, and the model name becomes the
            // title instead.
            if (!HardDeviceName.StartsWith("{"))
            {
                _pDiagnosticCgElement.HWName.Text = HardDeviceName;
                _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
                HaveName = true;
            }
            else if (HaveName == false)
            {
                _pDiagnosticCgElement.HWName.Text = WMIList[index].HardModelName;
                _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
            }

            // The drive type is looked up by serial first. The loop at the next check retries by
            // model name only when no serial matched.
            List<HDDDeviceInfo> HDDInfolist = ACCADSManager._Instance.GetCurrentDrive_detail();
            bool find_HDD_Type = false;
            
            foreach (HDDDeviceInfo deviceInfo in HDDInfolist)
            {
                Log.i("Hard drive info: " + "Name-> " + deviceInfo._HDDName + " " + "Type->" + deviceInfo._DeviceType + " " + "Partition->" + deviceInfo._Partition + " " + "SN->" + deviceInfo._HDDSN);
                if (WMIList[index].HardDriveSN == deviceInfo._HDDSN)
                {
                    if (deviceInfo._DeviceType.ToString() == "SSD")
                    {
                        _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDSSDIcon") as Style;
                        _pDiagnosticCgElement.TestStart.IsEnabled = true;
                        find_HDD_Type = true;
                        break;
                    }
                    else if (deviceInfo._DeviceType.ToString() == "NvME")
                    {
                        _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDSSDIcon") as Style;
                        _pDiagnosticCgElement.Status.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.HWResult.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.TestStart.Visibility = Visibility.Collapsed;
                        // An NvME drive starts with its controls collapsed. If the INI file exists
                        // and its serial appears in column 0 of any slot from 0 to 9, the controls
                        // are shown again and the Check button is enabled. Empty slots are
                        // skipped.
                        if (File.Exists(@"C:/ProgramData/Alririo/CareCenter/StorageSupport_NVMEDST.ini"))
                        {
                            for (int i = 0; i < 10; i++)
                            {
                                String nvme_name = "";
                                writeIni.GetSurrpotNVME(ref nvme_name, i, 0);
                                if ((nvme_name != "") && deviceInfo._HDDSN.Equals(nvme_name))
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
                        find_HDD_Type = true;
                        break;
                    }
                    else if (deviceInfo._DeviceType.ToString() == "EMMC")
                    {
                        _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageEMMCIcon") as Style;
                        _pDiagnosticCgElement.TestStart.IsEnabled = true;
                        find_HDD_Type = true;
                        break;
                    }
                    else if (deviceInfo._DeviceType.ToString() == "OPTANE")
                    {
                        _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDIcon") as Style;
                        _pDiagnosticCgElement.Status.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.HWResult.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.TestStart.Visibility = Visibility.Collapsed;
                        find_HDD_Type = true;
                        OptaneType = "OPTANE_HDD";
                        break;
                    }
                    else if (deviceInfo._DeviceType.ToString() == "OPTANE_SSD")
                    {
                        Log.i("OPTANE_SSD");
                        _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDSSDIcon") as Style;
                        _pDiagnosticCgElement.Status.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.HWResult.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Collapsed;
                        _pDiagnosticCgElement.TestStart.Visibility = Visibility.Collapsed;
                        find_HDD_Type = true;
                        OptaneType = "OPTANE_SSD";
                        break;
                    }
                    else
                    {
                        _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDIcon") as Style;
                        _pDiagnosticCgElement.TestStart.IsEnabled = true;
                        find_HDD_Type = true;
                        break;
                    }
                }
            }
            // Fallback by model name. Here NvME shows Not Supported with a disabled button, which
            // is re-enabled when the model name appears in column 1 of the INI file. SSD, EMMC and
            // other types enable testing.
            if (find_HDD_Type == false)
            {
                foreach (HDDDeviceInfo deviceInfo in HDDInfolist)
                {
                    Log.i("Hard drive info: " + "Name-> " + deviceInfo._HDDName + " " + "Type->" + deviceInfo._DeviceType + " " + "Partition->" + deviceInfo._Partition + " " + "SN->" + deviceInfo._HDDSN);
                    if (WMIList[index].HardModelName == deviceInfo._HDDName)
                    {
                        if (deviceInfo._DeviceType.ToString() == "SSD")
                        {
                            _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDSSDIcon") as Style;
                            _pDiagnosticCgElement.TestStart.IsEnabled = true;
                            break;
                        }
                        else if (deviceInfo._DeviceType.ToString() == "NvME")
                        {
                            _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDSSDIcon") as Style;
                            _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("MUI_Not_Supported");
                            _pDiagnosticCgElement.TestStart.IsEnabled = false;
                            if (File.Exists(@"C:/ProgramData/Alririo/CareCenter/StorageSupport_NVMEDST.ini"))
                            {
                                for (int i = 0; i < 10; i++)
                                {
                                    String nvme_name = "";
                                    writeIni.GetSurrpotNVME(ref nvme_name, i, 1);
                                    if ((nvme_name != "") && deviceInfo._HDDName.Equals(nvme_name))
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
                        else if (deviceInfo._DeviceType.ToString() == "EMMC")
                        {
                            _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageEMMCIcon") as Style;
                            _pDiagnosticCgElement.TestStart.IsEnabled = true;
                            break;
                        }
                        else if (deviceInfo._DeviceType.ToString() == "OPTANE")
                        {
                            _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDIcon") as Style;
                            _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("MUI_Not_Supported");
                            _pDiagnosticCgElement.TestStart.IsEnabled = false;
                            find_HDD_Type = true;
                            OptaneType = "OPTANE_HDD";
                            break;
                        }
                        else if (deviceInfo._DeviceType.ToString() == "OPTANE_SSD")
                        {
                            _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDSSDIcon") as Style;
                            _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("MUI_Not_Supported");
                            _pDiagnosticCgElement.TestStart.IsEnabled = false;
                            find_HDD_Type = true;
                            OptaneType = "OPTANE_SSD";
                            break;
                        }
                        else
                        {
                            _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDIcon") as Style;
                            _pDiagnosticCgElement.TestStart.IsEnabled = true;
                            break;
                        }
                    }
                }
            }
            
            // The title gets the size and the OptaneDescription added, for example "Disk X" with
            // "256 GB" gives "Disk X 256 GB". The same text is set as the icon's
            // AutomationProperties.Name, so assistive tools read the full title.
            if (OptaneName != "")
            {
                _pDiagnosticCgElement.HWName.Text = OptaneName + " " + WMIList[index].HardDriveSize + OptaneDescription;
                _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
                _pDiagnosticCgElement.HWImage.SetValue(AutomationProperties.NameProperty, _pDiagnosticCgElement.HWName.Text);
            }
            else
            {
                _pDiagnosticCgElement.HWName.Text = _pDiagnosticCgElement.HWName.Text + " " + WMIList[index].HardDriveSize + OptaneDescription;
                _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
                _pDiagnosticCgElement.HWImage.SetValue(AutomationProperties.NameProperty, _pDiagnosticCgElement.HWName.Text);
            }

            // Replaces the icon chosen above for drives that have an OptaneName. "OPTANE_SSD" gets
            // the SSD icon, and any other value, including empty, gets the HDD icon. Testing is
            // reported as Not Supported.
            if (OptaneName != "")
            {
                if (OptaneType == "OPTANE_SSD")
                {
                    _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDSSDIcon") as Style;
                }
                else
                {
                    _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageHDDIcon") as Style;
                }
                _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("MUI_Not_Supported");
                _pDiagnosticCgElement.TestStart.IsEnabled = false;
            }
            // Runs last, so registry-listed drives end with their controls collapsed whatever was
            // set above.
            Hide_Storage(WMIList , index);
        }

        /// <summary>
        /// Collapses the status, result, last-check and start controls when a value name under the
        /// HKLM Hiding_Storage key equals the drive's model name, compared case-sensitively. If the
        /// key is missing, OpenSubKey returns null and nothing changes. Exceptions, such as an
        /// index out of range or a denied registry read, are logged and leave the UI as it is.
        /// </summary>
        private void Hide_Storage( List<HardwareDeviceManager.HardDriveName> WMIList, int index)
        {
            try
            {
                Log.i("WMIList:" + WMIList[index].HardModelName);

                RegistryKey _RegPath;
                _RegPath = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\Hiding_Storage");

                if (_RegPath != null)
                {
                    // Value names are read, not subkey names.
                    foreach (string SubKeyName in _RegPath.GetValueNames())
                    {
                        if (SubKeyName.Equals(WMIList[index].HardModelName))
                        {
                            Log.i("Hide_Storage:" + SubKeyName);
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
                Log.e("Hide issue's storage error" + ex.Message);
            }
        }

        /// <summary>
        /// Returns the localised accelerated text wrapped in parentheses, for example "(" + text +
        /// ")". This happens only when a drive-detail entry whose serial equals the argument,
        /// ignoring case, has type OPTANE or OPTANE_SSD; otherwise it returns an empty string. The
        /// detail list is fetched again on every call.
        /// </summary>
        public string ParseOptaneType(string HDDName)
        {
            String _Intel_OPTANE = "";
            List<HDDDeviceInfo> HDDInfolist = ACCADSManager._Instance.GetCurrentDrive_detail();

            foreach (HDDDeviceInfo deviceInfo in HDDInfolist)
            {
                if (HDDName.Equals(deviceInfo._HDDSN,StringComparison.OrdinalIgnoreCase))
                {
                    if (deviceInfo._DeviceType.ToString() == "OPTANE" || deviceInfo._DeviceType.ToString() == "OPTANE_SSD")
                    {
                        _Intel_OPTANE = "(" + (string)Application.Current.FindResource("MUI_OptaneAccelerated") + ")";
                    }
                }
            }
            return _Intel_OPTANE;
        }

        /// <summary>
        /// Returns the manufacturer that GetManufacturerFromModelName derives from the matching
        /// drive's model name. Matching uses the same serial and type rule as ParseOptaneType. The
        /// loop does not break, so the last matching entry wins, and the result is empty when
        /// nothing matches.
        /// </summary>
        public string ParseOptaneName(string HDDName)
        {
            String _Intel_OPTANE_Name = "";
            List<HDDDeviceInfo> HDDInfolist = ACCADSManager._Instance.GetCurrentDrive_detail();

            foreach (HDDDeviceInfo deviceInfo in HDDInfolist)
            {
                if (HDDName.Equals(deviceInfo._HDDSN, StringComparison.OrdinalIgnoreCase))
                {
                    if (deviceInfo._DeviceType.ToString() == "OPTANE" || deviceInfo._DeviceType.ToString() == "OPTANE_SSD")
                    {
                        _Intel_OPTANE_Name = HardwareDeviceManager.GetManufacturerFromModelName(deviceInfo._HDDName);
                    }
                }
            }
            return _Intel_OPTANE_Name;
        }

        /// <summary>
        /// Writes the result text, colour and Suggestion visibility, then the last-check line, then
        /// calls a full refresh with false. Results not listed below, such as Testing, take the
        /// default branch: a full refresh with true, then an immediate return that leaves the
        /// last-check line unchanged.
        /// </summary>
        protected override void UpdateTestResult(TestResult result, DateTime dateTime)
        {
            // DateTime.MinValue means the disk was never checked. A date equal to today shows the
            // localised today text, and any other date shows ToShortDateString in the current
            // culture.
            String dateString = dateTime == DateTime.MinValue ? "None" : dateTime.Date == DateTime.Today.Date ? (string)Application.Current.FindResource("Checkup_Today") : dateTime.ToShortDateString();

            var bc = new BrushConverter();
            switch (result)
            {
                // Good uses one of two colours, chosen by whether CheckModelTypeStr returns
                // "Consumer", and hides the suggestion.
                case TestResult.Good:
                    _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("SystemCheckupGood");
                    if (CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer")
                    {
                        _pDiagnosticCgElement.HWResult.Foreground = (Brush)bc.ConvertFromString("#FF83B81A");
                    }
                    else
                    {
                        _pDiagnosticCgElement.HWResult.Foreground = (Brush)bc.ConvertFromString("#FF9BD71E");
                    }
                    _pDiagnosticCgElement.Suggestion.Visibility = Visibility.Collapsed;
                    break;
                // Bad and NeedAdvanceCheck share one display, and both show the Suggestion control
                // that opens SuggestionMessageUpdate.
                case TestResult.Bad:
                case TestResult.NeedAdvanceCheck:
                    _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("SystemCheckupNeedAttention");
                    _pDiagnosticCgElement.HWResult.Foreground = (Brush)bc.ConvertFromString("#FFFCA000"); // orange
                    _pDiagnosticCgElement.Suggestion.Visibility = Visibility.Visible;
                    break;
                // NoCheck uses the same colour choice as Good but shows the no-check text.
                case TestResult.NoCheck:
                    if (CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer")
                    {
                        _pDiagnosticCgElement.HWResult.Foreground = (Brush)bc.ConvertFromString("#FF83B81A");
                    }
                    else
                    {
                        _pDiagnosticCgElement.HWResult.Foreground = (Brush)bc.ConvertFromString("#FF9BD71E");
                    }
                    _pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("SystemCheckupNoCheck");
                    _pDiagnosticCgElement.Suggestion.Visibility = Visibility.Collapsed;
                    break;
                default:
                    CgElementFullUpdate_Harddrive(_WMIList, _iHWIndex, true, _lHWList);
                    return;
            }

            // The never-checked text replaces the date line, so the "None" value in dateString is
            // not shown here.
            if (dateTime == DateTime.MinValue)
            {
                _pDiagnosticCgElement.OtherMg.Text = (string)Application.Current.FindResource("SystemCheckupLastCheckedNone");
            }
            else
            {
                _pDiagnosticCgElement.OtherMg.Text = (string)Application.Current.FindResource("SystemCheckupLastCheck") + dateString;
            }

            CgElementFullUpdate_Harddrive(_WMIList, _iHWIndex, false, _lHWList);
        }

        /// <summary>
        /// Shows the progress controls, sets HDD_testing and disables both page buttons; nothing in
        /// this method enables them again. It then sends one of two commands for the disk whose
        /// HardIndex equals _iHWIndex. If that disk's serial is listed in the NVMe INI file,
        /// PIPE_CHECK_NVME is sent with the HardIndex. Otherwise HARDDRIVE_START_TEST is sent with
        /// the serial.
        /// </summary>
        protected override void RunTest()
        {
            _pDiagnosticCgElement.TestProgressBarItemsControl.Visibility = Visibility.Visible;
            
            _pDiagnosticCgElement.CheckingItemsControl.Visibility = Visibility.Visible;
			_pDiagnosticCgElement.CheckingItemsControl.IsTabStop = true;
            _pDiagnosticCgElement.TestProgressItemsControl.Visibility = Visibility.Visible;
			_pDiagnosticCgElement.TestProgressItemsControl.IsTabStop = true;

            HDD_testing = true;
            _pDiagnosticCgElement.PageRightBtn.IsEnabled = false;
            _pDiagnosticCgElement.PageLeftBtn.IsEnabled = false;

            Log.d("[HddElementCtl] Click check now Button");
            // start pipe sent command to background to test HDD here, default HARDDISK_INFDEX_0 

            int index = 0;
            // Stays 0 when no HardIndex matches, so the first listed disk is used in that case.
            for (int i = 0; i < _WMIList.Count; i++)
            {
                if (_WMIList[i].HardIndex.Equals(_iHWIndex.ToString()))
                {
                    index = i;
                    break;
                }
            }
            String Optane_name = "";
            String NVME_HddSN = "";
            String NVME_HddIndex = "";
            // Only when the INI file exists is the selected disk's serial compared with column 0
            // of slots 0 to 9. If it matches, Optane_name holds the disk's HardIndex string.
            if (File.Exists(@"C:/ProgramData/Alririo/CareCenter/StorageSupport_NVMEDST.ini"))
            {
                for (int i = 0; i < _WMIList.Count; i++)
                {
                    if (_WMIList[i].HardIndex.Equals(_iHWIndex.ToString()))
                    {
                        NVME_HddSN = _WMIList[i].HardDriveSN;
                        NVME_HddIndex = _WMIList[i].HardIndex;
                        break;
                    }
                }

                for (int i = 0; i < 10; i++)
                {
                    String nvme_name = "";
                    writeIni.GetSurrpotNVME(ref nvme_name, i, 0);
                    if (nvme_name != "" && NVME_HddSN.Equals(nvme_name))
                    {
                        Optane_name = NVME_HddIndex;
                        break;
                    }
                }
            }
            bool ret = false;
            if (Optane_name != "")
            {
                // Records the NVMe run through NowNVMEDIndex and NowNVMEDST. The -1 and 100
                // handlers clear NowNVMEDST.
                NowNVMEDIndex = Optane_name;
                TransferData trans_data = new TransferData();
                trans_data.argList.Add(Optane_name);
                Log.d("NVME_index:" + Optane_name);
                Finish_HDDTesting = false;
                NowNVMEDST = true;
                trans_data.Command = (Commands)DiagConstants.PIPE_CHECK_NVME;

                PipeClient pipeClient = new PipeClient();
                try
                {
                    ret = pipeClient.SendMsg(PipeDef._ACCPipeName, trans_data, 10000);
                }
                catch (Exception ex)
                {
                }
            }
            else if (Optane_name == "")
            {
                TransferData trans_data = new TransferData();

                // The standard test identifies the disk by its serial, not by its index.
                trans_data.argList.Add(_WMIList[index].HardDriveSN);

                Log.d("[HddElementCtl] HardSN:" + _WMIList[index].HardDriveSN);
                Log.d("[HddElementCtl] Hard_index:" + _WMIList[index].HardIndex);
                Log.i("[HddElementCtl] StartTestHardDrive_Pipe_Command");
                Finish_HDDTesting = false;
                trans_data.Command = (Commands)DiagConstants.HARDDRIVE_START_TEST;

                PipeClient pipeClient = new PipeClient();
                try
                {
                    ret = pipeClient.SendMsg(PipeDef._ACCPipeName, trans_data, 10000);
                }
                catch (Exception ex)
                {
                }
            }

            // ret stays false when the send returns false or throws. The tile then shows Testing
            // at 0 with the waiting text instead of reporting an error.
            if (!ret)
            {
                Log.d(LogPrefix + "TestStart_Click: Network or Battery test is running! Just return.");

                // update CG ui to testing
                CgElementUpdate(TestResult.Testing, 0f);

                // update Diag Test pannel wait for 
                _pDiagnosticCgElement.TestProgress.Text = (string)Application.Current.FindResource("SystemCheckupWaitting");
            }

            // The flag is set even when the send failed. It is cleared only by the -1 or 100% handler.
            MonitorDataHelper mdh = new MonitorDataHelper(MonitorEnums.Plugins.Monitor);
            mdh.UpdateValue("HWMonitor_Smart", "isTesting", "True", MonitorEnums.RegistryValueType.String);
                        // Records an analytics event for the Check button click, after the
                        // isTesting value has been written.
                        ACCUtilities.GA.Inst.ga_name.SendData(GADefine.ActionName.ClickButoon_Test_Or_Cancel, GADefine.ActionValue.Click_Test, null);
        }

        /// <summary>
        /// Opens a message dialog with the localised hard-disk suggestion text and an OK button. It
        /// is reached from the Suggestion control that UpdateTestResult shows for Bad and
        /// NeedAdvanceCheck results.
        /// </summary>
        protected override void SuggestionMessageUpdate()
        {
            String title = (string)Application.Current.FindResource("SystemCheckupSuggest");
            String message = (string)Application.Current.FindResource("Checkup_HddSg");
            DialogType_S.arg arg = new DialogType_S.arg(title, message, (string)Application.Current.FindResource("MUI_OK"));
            Alririo.CareCenter.ACCUIElements.Dialog.Box._Show(Alririo.CareCenter.ACCUIElements.Dialog.Type.Message, arg);
        }
        #endregion Method

    }
}

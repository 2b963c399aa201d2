/*
 * Reads hardware health from firmware through WMI, records it in an INI log, and runs a periodic
 * storage self-check whose verdict is written back to the firmware. The firmware interface version
 * and the machine type pick one of two reading paths. The constructor, the UI pipe command, the
 * 20-second refresh timer and the WMI event handlers all make that same choice before reloading
 * the log. StartMonitor registers a WMI event watcher, uses the refresh timer when no watcher was
 * started, and creates a DiagnosticController whose init-complete event arms the test timer. Each
 * test waits for an idle system, selects the SMART status test on non-USB hard disks, and ends in
 * endTest once summed progress reaches 100. The isTesting field and the stored "isTesting"
 * registry value mark a running test; endTest and StopMonitor clear both.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Threading;
using Alririo.CareCenter.Diagnostic;
using Alririo.CareCenter.ACCEvents;
using System.Reflection;
using System.Management;
using System.IO;
using System.Timers;
using System.Linq;
using System.Diagnostics;
using Alririo.CareCenter.ACCUtilities;
using Microsoft.Win32;

using Monitor_daNetLib4;
using MonitorControlLib;
using ACCPipes;
using FullScreenDetector;
using LogDebug;
using Library;

using HardwareDeviceManager = Alririo.CareCenter.ACCUtilities.HardwareDeviceManager;


namespace VelriVio
{
    /// <summary>
    /// Plugs into the monitor framework through the StartMonitor, StopMonitor and UpdateMonitor
    /// overrides. Everything else is driven by timers, pipe messages, WMI events and diagnostic
    /// events, so most methods run on threads other than the caller's.
    /// </summary>
    class MonitorHWare : IMonitorObject
    {
        /// <summary>
        /// Root of the drive that holds the system folder, for example "C:\" for a system folder
        /// under C. The field is static, so every instance shares the value the last constructor
        /// wrote.
        /// </summary>
        static string _str_SystemDrive = String.Empty;
        private const string HDD_SMART_SELF_TEST = "SMART SelfTest";
        /// <summary>
        /// Matched against each test item's option name in FillHDDTestItems. A switch compares
        /// strings exactly and case-sensitively, so the text must equal the option name the
        /// diagnostic engine reports.
        /// </summary>
        private const string HDD_SMART_STATUS_TEST = "SMART Status Test";
        private const string HDD_SMART_THRESHOLD_TEST = "SMART Threshold Test";
        private const string HDD_RANDOM_SEEK_TEST = "Random Seek Test";
        private const string HDD_SMART_WEAR_LEVEL_TEST = "SMART Wear Level Test";

        /// <summary>
        /// Set by both load paths from IsSupportGetHardDriveInfo. It decides whether drives are
        /// read slot by slot from firmware or enumerated from the OS. It also gates the NVMe and
        /// eMMC status reads, and the Update timer rewrites drive entries only while it is false.
        /// </summary>
        private bool isSupportNewHWMFunc = false;

        //Event
        private PipeServer _pipeServer;

        /// <summary>
        /// Test schedule timer. DiagErrorHandler sets its interval from the registry "period" value
        /// and attaches _timer_Elapsed. startTest stops it on entry, and endTest or the "switched
        /// off" branch starts it again, so the next test is counted from when the last one
        /// finished.
        /// </summary>
        System.Timers.Timer _timer = new System.Timers.Timer();
        /// <summary>
        /// Periodic refresh timer used when no WMI event watcher was started. The constructor sets
        /// it up, StartMonitor starts it and StopMonitor stops it.
        /// </summary>
        System.Timers.Timer _InfoUpdateTimer = new System.Timers.Timer();

        /// <summary>
        /// Firmware interface version read once in the constructor. It is compared with 2.81 for
        /// Notebook and Tablet and with 6.00 for Desktop and AIO. If the read leaves it at 0, the
        /// older load path is used.
        /// </summary>
        private double WMI_Version = 0;

        /// <summary>
        /// Reads and writes the "HWMonitor_Smart" registry values used here: isTesting, SMARTtest,
        /// HWMEnable and period.
        /// </summary>
        MonitorDataHelper MDH = new MonitorDataHelper(MonitorEnums.Plugins.HWMonitoring);

        /// <summary>
        /// HardDisk entries handed to the diagnostic controller. startTest clears and refills it
        /// for each run. The progress handler, endTest, StopMonitor and the pipe stop command all
        /// read this same list.
        /// </summary>
        List<MultiDevicesTests> lSpecificTestItems = new List<MultiDevicesTests>();

        private PipeClient _pipeClient = new PipeClient();
        /// <summary>
        /// Main pipe server for the SMART checkup pipe. Its integer commands reach
        /// _pipeServer_ReceiveMessage.
        /// </summary>
        private PipeServer _pipe = new PipeServer(PipeServer.PipeServerType.Main);

        /// <summary>
        /// Writer for the INI log. The string fields below are its section names.
        /// </summary>
        ReadWriteIni writeIni = new ReadWriteIni();
        /// <summary>
        /// Firmware access object, used to read the version, health items and drive slots and to
        /// write the storage verdict.
        /// </summary>
        WMIManagementWMI wmimanagementwmi = new WMIManagementWMI();

        /// <summary>
        /// These exact strings are both the INI section names and the labels in log lines, so
        /// changing one renames its section for every reader of the file.
        /// </summary>
        string HealthMonitorMaster = "System Health Monitor Master";
        string SysFANLED = "System Fan LED";
        string CPUFanLED = "CPU Fan LED";
        string SystemTemFanLED = "System Temperature LED";
        string CPUTemFanLED = "CPU Temperature LED";
        string MemLED = "Memery LED";
        string HDDLED = "HDD LED";
        string NvMELED = "NvME LED";
        string EMMCLED = "EMMC LED";


        /// <summary>
        /// Threading timer created by the generic path when the storage status INI file is missing.
        /// It calls Update at once and then every 30 seconds. Each time that branch runs, a new
        /// timer replaces the reference.
        /// </summary>
        private System.Threading.Timer _timeForDriveChange;

        /// <summary>
        /// Candidate executables for LaunchMain, resolved in StartMonitor from the folder above
        /// this assembly's folder.
        /// </summary>
        private string _mainProgramNameRALVIBEX;
        private string _mainProgramNameQuateLin;
        /// <summary>
        /// Path that LaunchMain starts. It stays empty when neither candidate exists, and
        /// LaunchMain then does nothing.
        /// </summary>
        private string _targetName;
        /// <summary>
        /// In-memory mark of a running test. startTest sets it, and endTest and StopMonitor clear
        /// it. StopMonitor uses it to decide whether to stop the test and report 100 percent.
        /// </summary>
        private bool isTesting;
        /// <summary>
        /// Set to true by either load path when the master health item reads back error code 0.
        /// Nothing here sets it back to false. StartMonitor does nothing further while it is false.
        /// </summary>
        private bool isBiosSupportHWMonitor;
        /// <summary>
        /// Created anew by each StartMonitor and released by StopMonitor. Its events drive
        /// scheduling (init complete) and completion (progress).
        /// </summary>
        private DiagnosticController _pDiagnosticController;
        private List<MultiDevicesTests> lAllTestItems;
        private ManagementEventWatcher wmiWatcher;
        /// <summary>
        /// Six drive names loaded by loadHDDindex. Slot i is stored at index i - 1, and
        /// findHDDindex returns that 1-based slot.
        /// </summary>
        private string[] HDDnameList;

        /// <summary>
        /// The order matters. The pipes are opened first and the version is read before the load
        /// path is chosen. That first load sets isBiosSupportHWMonitor, which StartMonitor checks
        /// later. The refresh timer is only configured here, not started.
        /// </summary>
        public MonitorHWare()
        {
            // For example, a system folder of "C:\Windows\System32" gives "C:\".
            _str_SystemDrive = System.IO.Path.GetPathRoot(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System));

            // The server starts listening before the handler is attached, so a message that
            // arrives in between has no handler.
            _pipe.Listen(PipeDef._ACCPipeName_Checkup_SMART);
            _pipe.PipeMessage_Checkup_SMART += new DelegateMessage_Checkup_SMART(_pipeServer_ReceiveMessage);

            _pipeServer = new PipeServer();
            _pipeServer.Listen(PipeDef._ACCPipeName_SystemHealthMonitor);
            _pipeServer.PipeMessage_UI_To_BG += new DelegateMessage_UI_To_BG(_pipeServer_PipeMessage);
            // Filled through the ref argument. The value stays 0 if the call does not set it.
            wmimanagementwmi.WMIGetFunction_BIOSVersion(ref WMI_Version);
            // The same four-way test appears in the pipe handler, StartMonitor and the refresh
            // timer. For example, a Desktop at 5.90 takes the older path, while a Notebook at 2.81
            // takes the generic one. Machine types outside these four always take the older path.
            if ((HardwareDeviceManager.GetMachineType().ToString() == "Notebook" && WMI_Version >= 2.81) ||
                (HardwareDeviceManager.GetMachineType().ToString() == "Tablet" && WMI_Version >= 2.81) ||
                (HardwareDeviceManager.GetMachineType().ToString() == "Desktop" && WMI_Version >= 6.00) ||
                (HardwareDeviceManager.GetMachineType().ToString() == "AIO" && WMI_Version >= 6.00))
            {
                LoadStatusFromWMI_AlririoGenericMethod();

            }
            else
            {
                LoadStatusFromWMI();
            }
            //Timer for StorageUpdate
            _InfoUpdateTimer.Interval = 20000; // 1000=1sec
            // The handler is attached once here, so repeated StartMonitor and StopMonitor calls
            // only start and stop the timer without adding handlers.
            _InfoUpdateTimer.Elapsed += new ElapsedEventHandler(_InfoUpdateTimer_Elapsed);

            try
            {
                // A missing key or value leaves isWMIRegKeyEnable false.
                RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\OEM\\CareCenter");
                if (key != null)
                {
                    // The value is unboxed to int. A value stored as another type makes the cast
                    // throw, the catch logs it, and the flag keeps its default.
                    Object o = key.GetValue("hwHeahthPullingWMIEvt");
                    if (o != null)
                    {
                        Log.i("[HWMonitorSmart] val=" + (int)o);
                        // A value of 1 makes both register methods build the watcher without
                        // starting it. isWMIEvtSupport then stays false, so StartMonitor falls
                        // back to the 20-second refresh timer.
                        isWMIRegKeyEnable = ((int)o == 1) ? true : false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Only logged: construction finishes either way.
                Log.i("[HWMonitorSmart] Initialization: " + ex.ToString());
            }

            Log.i("[HWMonitorSmart] Initialized");
        }

        /// <summary>
        /// Handles commands from the UI pipe. Only StartSystemHealthMonitor acts, by reloading the
        /// health log through the version-selected path. Any other command is just logged.
        /// </summary>
        private void _pipeServer_PipeMessage(TransferData args)
        {
            Log.i("[MonitorHWare] [_pipeServer_PipeMessage] args ==> " + args.Command);
            switch (args.Command)
            {
                case Commands.StartSystemHealthMonitor:
                    Log.i("Dex1 LoadStatusFromWMI()");
                    // Same path choice as in the constructor, so a UI request writes the log in
                    // the same format as the startup load.
                    if ((HardwareDeviceManager.GetMachineType().ToString() == "Notebook" && WMI_Version >= 2.81) ||
                (HardwareDeviceManager.GetMachineType().ToString() == "Tablet" && WMI_Version >= 2.81) ||
                (HardwareDeviceManager.GetMachineType().ToString() == "Desktop" && WMI_Version >= 6.00) ||
                (HardwareDeviceManager.GetMachineType().ToString() == "AIO" && WMI_Version >= 6.00))
                    {
                        LoadStatusFromWMI_AlririoGenericMethod();

                    }
                    else
                    {
                        LoadStatusFromWMI();
                    }
                    break;
               
            }
        }

        /// <summary>
        /// Restarts only when the base status is Enable. A restart rebuilds the watcher and the
        /// controller, re-resolves the launch target, and drops any running test through
        /// StopMonitor.
        /// </summary>
        public override bool UpdateMonitor()
        {
            if (_monitorStatus == MonitorEnums.MonitorStatus.Enable)
            {
                StopMonitor();
                StartMonitor();
            }
            return true;
        }

        /// <summary>
        /// The launch target is resolved first, so notification clicks work even when the firmware
        /// check below ends the method early.
        /// </summary>
        public override bool StartMonitor()
        {
            // The executables are looked for one folder above this assembly's folder, for example
            // in X when the assembly lives in X\Plugins.
            string sPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            sPath = Directory.GetParent(sPath).FullName;
            _mainProgramNameRALVIBEX = sPath + "\\CareCenter.exe";
            _mainProgramNameQuateLin = sPath + "\\ControlCenter.exe";

            _targetName = "";
            // The first existing candidate wins.
            if (File.Exists(_mainProgramNameRALVIBEX))
            {
                _targetName = _mainProgramNameRALVIBEX;
            }
            else if (File.Exists(_mainProgramNameQuateLin))
            {
                _targetName = _mainProgramNameQuateLin;
            }

            Log.i("[HWMonitorSmart] isBiosSupportHWMonitor=" + isBiosSupportHWMonitor);
            // Without firmware support this returns true having started no watcher, timer or
            // controller. StopMonitor still works afterwards because it null-checks what it
            // releases.
            if (!isBiosSupportHWMonitor)
            {
                return true;
            }

            if ((HardwareDeviceManager.GetMachineType().ToString() == "Notebook" && WMI_Version >= 2.81) ||
                (HardwareDeviceManager.GetMachineType().ToString() == "Tablet" && WMI_Version >= 2.81) ||
                (HardwareDeviceManager.GetMachineType().ToString() == "Desktop" && WMI_Version >= 6.00) ||
                (HardwareDeviceManager.GetMachineType().ToString() == "AIO" && WMI_Version >= 6.00))
            {

                // Registers the watcher on the event class that matches the load path chosen
                // above. Each event handler reloads the log through that same path.
                WMIRegisterEvent_AlririoGenericEvent();
            }
            else
            {
                WMIRegisterEvent();
            }
            
            //Enable Storage Update
            if (!isWMIEvtSupport)
                _InfoUpdateTimer.Start();

            // A new controller is made on every start. Its handlers are attached before the
            // engines start on the thread pool, so the init-complete event that arms the test
            // timer cannot fire before DiagErrorHandler is listening.
            _pDiagnosticController = new DiagnosticController();
            _pDiagnosticController.ErrorEvent += new ErrorTypeHandler(DiagErrorHandler);
            _pDiagnosticController.TestProgressEvent += new TestProgressEventHandler(DiagTestProgressHandler);
            _pDiagnosticController.TestAllDoneEvent += new TestAllDoneEventHandler(DiagTestAllDoneHandler);
            _pDiagnosticController.DeviceInfoUpdateEvent += new DeviceInfoUpdateEventArgsHandler(DeviceInfoUpdate);
            // Both engines scan their devices; when both have answered, DiagErrorHandler gets
            // Diagnostic_InitComplete and arms the periodic test.
            ThreadPool.QueueUserWorkItem(stateInfo =>
            {
                _pDiagnosticController.Initial_pADSPlgSimpleCtl();
                _pDiagnosticController.Initial_pDeviceDiagnoser();
            });
            
            // Returns without waiting for the engines. Test scheduling starts only when their
            // init-complete event arrives.
            Log.i("[HWMonitorSmart] Starts");

            return true;
        }

        /// <summary>
        /// Runs on a thread-pool thread. startTest can block this thread for many minutes while it
        /// waits for idle.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Log.i("[HWMonitorSmart] timer_Elapsed");
            startTest();
        }

        /// <summary>
        /// Every 20 seconds, reloads the health log only when both registry switches are nonzero.
        /// Convert.ToInt32 turns a missing (null) value into 0, so a missing switch counts as off.
        /// </summary>
        private void _InfoUpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            int iSMARTtest = Convert.ToInt32(MDH.GetRegistryKeyValue("HWMonitor_Smart", "SMARTtest"));
            int _int_HWMonEnable = Convert.ToInt32(MDH.GetRegistryKeyValue("HWMonitor_Smart", "HWMEnable"));
            // HWMEnable set to 0 overrides SMARTtest, so the master switch alone can stop
            // refreshes.
            if (_int_HWMonEnable == 0)
                iSMARTtest = 0;

            if (iSMARTtest == 0)
                return;

            if ((HardwareDeviceManager.GetMachineType().ToString() == "Notebook" && WMI_Version >= 2.81) ||
                (HardwareDeviceManager.GetMachineType().ToString() == "Tablet" && WMI_Version >= 2.81) ||
                (HardwareDeviceManager.GetMachineType().ToString() == "Desktop" && WMI_Version >= 6.00) ||
                (HardwareDeviceManager.GetMachineType().ToString() == "AIO" && WMI_Version >= 6.00))
            {
                LoadStatusFromWMI_AlririoGenericMethod();

            }
            else
            {
                LoadStatusFromWMI();
            }
        }

        /// <summary>
        /// Can be called before StartMonitor, or twice, because the watcher and controller are
        /// null-checked and stopping an idle timer has no effect. Timers stop first so no new test
        /// or refresh starts while the controller is torn down.
        /// </summary>
        public override bool StopMonitor()
        {
            _timer.Stop();
            _InfoUpdateTimer.Stop();
            if (wmiWatcher != null)
            {
                wmiWatcher.Stop();
                wmiWatcher.Dispose();
                wmiWatcher = null;
            }

            if (_pDiagnosticController != null)
            {
                // Removal with new delegate objects works because delegates compare equal by
                // target and method.
                _pDiagnosticController.ErrorEvent -= new ErrorTypeHandler(DiagErrorHandler);
                _pDiagnosticController.TestProgressEvent -= new TestProgressEventHandler(DiagTestProgressHandler);
                _pDiagnosticController.TestAllDoneEvent -= new TestAllDoneEventHandler(DiagTestAllDoneHandler);
                _pDiagnosticController.DeviceInfoUpdateEvent -= new DeviceInfoUpdateEventArgsHandler(DeviceInfoUpdate);

                //Stop the test
                if (isTesting)
                {
                    // Stops the running test, clears the stored flag so a later startTest wait is
                    // not held up, and reports 100 percent through MonitorIsNotRunning.
                    _pDiagnosticController.StopTest(lSpecificTestItems);
                    MDH.UpdateValue("HWMonitor_Smart", "isTesting", "False", MonitorEnums.RegistryValueType.toString);

                    RunningStatusData _RunStatusData = new RunningStatusData("HWMonitor_Smart", MonitorEnums.MonitorRunningStatus.Executing);
                    List<Object> _list_RunningStatus = new List<Object>();
                    float f = 100;
                    _list_RunningStatus.Add(f);
                    MonitorIsNotRunning(_list_RunningStatus);
                    isTesting = false;
                }

                // Released after its handlers are detached and any test is stopped. The reference
                // itself is kept, so the pipe stop command can still reach the released
                // controller.
                _pDiagnosticController.Release();
            }

            Log.i("[HWMonitorSmart] Stops");

            return true;
        }

        /// <summary>
        /// Called from the test timer. It returns early when testing is switched off. Otherwise it
        /// blocks until the system is idle, marks the test as running, picks the HardDisk tests and
        /// starts them. The outcome arrives later through DiagTestProgressHandler.
        /// </summary>
        public void startTest()
        {
            // Stopping first keeps the periodic timer from calling this method again during the
            // long wait and the test itself. endTest starts it again.
            _timer.Stop();
            // This first read is replaced inside the loop before it is ever compared.
            String _str_isTesting = (String)MDH.GetRegistryKeyValue("HWMonitor_Smart", "isTesting");

            int iSMARTtest = Convert.ToInt32(MDH.GetRegistryKeyValue("HWMonitor_Smart", "SMARTtest"));
            int _int_HWMonEnable = Convert.ToInt32(MDH.GetRegistryKeyValue("HWMonitor_Smart", "HWMEnable"));
            if (_int_HWMonEnable == 0)
                iSMARTtest = 0;

            // When switched off, the timer is rearmed and the next check comes one full period
            // later.
            if (iSMARTtest == 0)
            {
                Log.i("[HWMonitorSmart] SMARTtest or HWMEnable is off");
                _timer.Start();
                return;
            }

            Log.i("[HWMonitorSmart] Waiting for idle");
            // The wait always sleeps 3 minutes before its first check. It keeps waiting while the
            // stored isTesting flag is "True", a full-screen app is on the main display, or the
            // system is not idle. The test starts only when none of those holds.
            do
            {
                System.Threading.Thread.Sleep(1000 * 60 * 3);
                _str_isTesting = (String)MDH.GetRegistryKeyValue("HWMonitor_Smart", "isTesting");
            } while (_str_isTesting == "True" || CFullScreenDetector.Instance.CurrentAppFullScreenOnMainDisplay() || DetectIdle.Inst.GetSysLoadingStatus() != MonitorEnums.SystemLoadingStatus.Idle);

            // Written before the test starts, so a later call's wait loop keeps waiting while this
            // test is marked "True".
            MDH.UpdateValue("HWMonitor_Smart", "isTesting", "True", MonitorEnums.RegistryValueType.toString);

            //Start Testing
            lAllTestItems = _pDiagnosticController.GetAllTestItems();

            //filter the test list to the specific device list that we want to check
            lSpecificTestItems.Clear();
            // Only entries whose device type is exactly "HardDisk" are kept. Every other type is
            // skipped, and the kept entries get the status test selected before being added.
            for (int i = 0; i < lAllTestItems.Count; i++)
            {
                MultiDevicesTests Daitem = lAllTestItems[i];
                if (Daitem.m_strDeviceType != "HardDisk")
                {
                    continue;
                }
                else
                {
                    //After gets test lists from diag, fill in all lists that we expect to test, 
                    //but some of those items may not be supported by a specific device (ex. PCIE card), 
                    //Diag will distinguish by device type and return correspond test items only
                    FillHDDTestItems(ref Daitem);

                    //Add specific test items to our spec list that related to HDD only 
                    lSpecificTestItems.Add(Daitem);
                }
            }

            // Set before StartTest, so a StopMonitor during the test sees it and stops the run.
            isTesting = true;

            Log.i("[HWMonitorSmart] Start Testing");
            // Returns at once. Progress comes back through DiagTestProgressHandler, which calls
            // endTest when the total reaches 100.
            _pDiagnosticController.StartTest(lSpecificTestItems);
        }

        private void DiagErrorHandler(object source, Alririo.CareCenter.ACCEvents.ErrorEventArgs e)
        {
            // Diagnostic_InitComplete (both engines ready) is the signal that arms the periodic
            // schedule. The period is read from the registry and written with a default on first
            // use: 24 * 60 * 60 * 1000 = 86,400,000 ms, which is one day.
            if (e.m_enErrorType == ErrorType.Diagnostic_InitComplete)
            {
                Log.i("[HWMonitorSmart] Timer Starts");
                //Use registry value
                object period = MDH.GetRegistryKeyValue("HWMonitor_Smart", "period");
                // A missing value is seeded with one day, as the existing comment notes. A stored
                // value is used as it is, in milliseconds.
                if (period == null)
                {
                    period = 24 * 60 * 60 * 1000;
                    MDH.UpdateValue("HWMonitor_Smart", "period", period, MonitorEnums.RegistryValueType.toInteger);
                }
                // For example, a stored value of 3,600,000 runs the test hourly.
                _timer.Interval = (int)period;
                // The ready signal comes again on later device scans: the handler is kept once.
                _timer.Elapsed -= new ElapsedEventHandler(_timer_Elapsed);
                _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
                // Starting the timer again on a repeat ready signal resets its countdown to the
                // full interval.
                _timer.Start();
            }
            return;

        }

        /// <summary>
        /// Recomputes total progress on each event by asking every selected HardDisk entry for its
        /// share. Events for other device types report a total of 0 to the framework.
        /// </summary>
        private void DiagTestProgressHandler(object source, TestProgressEventArgs e)
        {
            float totalTestProgress = 0;
            if (e.m_strDeviceType == "HardDisk")
            {
                foreach (MultiDevicesTests multitests in lSpecificTestItems)
                {
                    // Each entry updates itself from the event and returns its contribution, and
                    // the contributions are summed.
                    totalTestProgress += multitests.UpdateProgress(e.m_strDeviceTypeForMultiDevice, e.m_strFunctionType, e.m_fPercentage, e.m_enTestStatus);
                }
                Log.i("[HWMonitorSmart] totalTestProgress=" + totalTestProgress);
            }
            RunningStatusData _RunningStatusData = new RunningStatusData("HWMonitor_Smart", MonitorEnums.MonitorRunningStatus.Executing);
            List<Object> _list_RunningStatus = new List<Object>();
            _list_RunningStatus.Add(totalTestProgress);
            // Reports the running total to the framework.
            MonitorIsRunning(_list_RunningStatus);
            // Sleeps 100 ms on the diagnostic event thread before checking for completion.
            System.Threading.Thread.Sleep(100);
            // Only a total of exactly 100 ends the test. For example, a total of 99.5 reports
            // progress and waits for the next event.
            if (totalTestProgress == 100)
            {
                Log.i("[HWMonitorSmart] GetFinalTestResult Finished");
                endTest();
            }
            return;

        }

        /// <summary>
        /// Completion is taken from progress reaching 100, not from this event.
        /// </summary>
        private void DiagTestAllDoneHandler(object source, TestAllDoneEventArgs e)
        {
            //nothing to do
            return;

        }

        private void DeviceInfoUpdate(object source, DeviceInfoUpdateEventArgs e)
        {
            //not used
            return;
        }


        private void _pipeServer_ReceiveMessage(int arg)
        {
            // Only command 1 is handled, and only once StartMonitor has made the controller. Any
            // other value is ignored.
            if (arg == 1 && _pDiagnosticController != null)   //1:Stop SMART Test
            {
                // Only the controller is told to stop here. A finished run still reaches endTest
                // only through the progress handler.
                _pDiagnosticController.StopTest(lSpecificTestItems);
            }
        }

        /// <summary>
        /// Clears the stored flag first, then computes the verdict, reports it to firmware and
        /// rearms the timer. The next test therefore comes one period after this one ended, not
        /// after it started.
        /// </summary>
        public void endTest()
        {
            //Stop Testing
            MDH.UpdateValue("HWMonitor_Smart", "isTesting", "False", MonitorEnums.RegistryValueType.toString);
            // Computing the verdict also writes the per-device and Status entries to the INI log.
            TestResult finalResult = GetFinalTestResult(lSpecificTestItems);
            Log.i("[HWMonitorSmart] GetFinalTestResult=" + finalResult);
            // NotSupported (no device or no supported item) reports nothing to the firmware. Pass
            // writes 1, and every other result, such as Warning, writes 3.
            if (finalResult != TestResult.NotSupported)
            {
                // The error code returned by SetBIOSOption is not checked; the timer is rearmed
                // either way.
                long _long_errorcode = 0;
                if (finalResult == TestResult.Pass)
                {
                    wmimanagementwmi.SetBIOSOption(BIOSOption.OEMMultiHDStatus, 1, ref _long_errorcode);
                }
                else
                {
                    wmimanagementwmi.SetBIOSOption(BIOSOption.OEMMultiHDStatus, 3, ref _long_errorcode);
                }

            }
            isTesting = false;

            // Rearms the periodic timer that startTest stopped.
            _timer.Start();
        }


        //Watch monitor
        #region Setup WMI Monitor for Alririo HWM
        private void WMIRegisterEvent_AlririoGenericEvent()
        {
            // Subscribes to every instance of the event class in root\wmi, because the condition
            // is empty. A failure anywhere leaves wmiWatcher null and isWMIEvtSupport unchanged,
            // so StartMonitor falls back to polling.
            Log.i("[HWMonitorSmart] WMIRegisterEvent_AlririoGenericEvent Started");
            try
            {
                ManagementObject _mgtObject = new ManagementObject();
                ManagementScope scope = null;

                    scope = new ManagementScope("\\root\\wmi");
                // Connect throws when the namespace cannot be reached, which leads to the catch
                // below.
                scope.Connect();

                WqlEventQuery query = new WqlEventQuery();
                query.EventClassName = "AlririoGenericEvent";
                query.Condition = @"";

                wmiWatcher = new ManagementEventWatcher(scope, query);
                // The handler is attached before the registry check, so even a watcher that is
                // never started has a handler.
                wmiWatcher.EventArrived += new EventArrivedEventHandler(WaitForWMIEvent_AlririoGenericEvent);
                // With the registry flag set, the watcher exists but never starts and
                // isWMIEvtSupport stays false. StopMonitor still stops and disposes this unstarted
                // watcher.
                if (isWMIRegKeyEnable)
                    return;
                wmiWatcher.Start();

                // Set only after Start succeeds. StartMonitor reads it right after registering to
                // decide whether to start the refresh timer.
                isWMIEvtSupport = true;
                Log.i("[HWMonitorSmart] WMIRegisterEvent_AlririoGenericEvent Finished");
            }
            catch (Exception ex)
            {
                wmiWatcher = null;
                Log.e("[HWMonitorSmart] WMIRegisterEvent_AlririoGenericEvent " + ex.ToString());
            }
        }

        /// <summary>
        /// True after a watcher has been started. It is read only in StartMonitor.
        /// </summary>
        bool isWMIEvtSupport = false;
        /// <summary>
        /// Filled from the registry in the constructor. When true, watchers are built but not
        /// started.
        /// </summary>
        bool isWMIRegKeyEnable = false;
        /// <summary>
        /// Runs on the watcher's thread. It reads the EventDetail byte array, logs every byte, and
        /// reloads the generic-path log only when the first byte is 0x01. An empty or missing array
        /// throws on the index and is caught and logged.
        /// </summary>
        private void WaitForWMIEvent_AlririoGenericEvent(object sender, EventArrivedEventArgs e)
        {
            try
            {
           

                byte[] tmpqq = (byte[])e.NewEvent.Properties["EventDetail"].Value;
                Log.i("[HWM] WMIEvent Get Event:" + tmpqq[0]);
                foreach (byte var in tmpqq)
                {
                    Log.i("[HWM] WMIEvent=" + var);
                }
                // Any other first byte is logged and ignored.
                if (tmpqq[0] == 0x01)
                {
                    Log.i("[HWM] WMIEvent[0]");
                    LoadStatusFromWMI_AlririoGenericMethod();
                }
            }
            catch (Exception ex)
            {
                Log.e("[HWMonitorSmart] WaitForWMIEvent_AlririoGenericEvent " + ex.ToString());
            }
        }



        #endregion
                #region Setup WMI Monitor for Alririo HWM
        private void WMIRegisterEvent()
        {
            // Same steps as the generic registration, but for the older event class and the older
            // handler. The same fallback to the refresh timer applies when it fails or is held
            // back by the registry flag.
            Log.i("[HWMonitorSmart] WMIRegisterEvent Started");
            try
            {
                ManagementObject _mgtObject = new ManagementObject();
                ManagementScope scope = null;

                scope = new ManagementScope("\\root\\wmi");
                scope.Connect();

                WqlEventQuery query = new WqlEventQuery();
                query.EventClassName = "APGeEvent";
                query.Condition = @"";

                wmiWatcher = new ManagementEventWatcher(scope, query);
                wmiWatcher.EventArrived += new EventArrivedEventHandler(WaitForWMIEvent);
                // As in the generic registration, the registry flag leaves the watcher built but
                // not started.
                if(isWMIRegKeyEnable)
                    return;
                wmiWatcher.Start();

                isWMIEvtSupport = true;
                Log.i("[HWMonitorSmart] WMIRegisterEvent Finished");
            }
            catch (Exception ex)
            {
                wmiWatcher = null;
                Log.e("[HWMonitorSmart] WMIRegisterEvent " + ex.ToString());
            }
        }



        /// <summary>
        /// Handles the older event class the same way as the generic handler: a first byte of 0x01
        /// reloads the log through the older path. Failures are logged.
        /// </summary>
        private void WaitForWMIEvent(object sender, EventArrivedEventArgs e)
        {
            try
            {

                byte[] tmpqq = (byte[])e.NewEvent.Properties["EventDetail"].Value;
                Log.i("[HWM] WMIEvent Get Event:" + tmpqq[0]);
                foreach (byte var in tmpqq)
                {
                    Log.i("[HWM] WMIEvent=" + var);
                }
                if (tmpqq[0] == 0x01)
                {
                    Log.i("[HWM] WMIEvent[0]");
                    LoadStatusFromWMI();
                }
            }
            catch (Exception ex)
            {
                Log.e("[HWMonitorSmart] WaitForWMIEvent " + ex.ToString());
            }
        }



        #endregion
   

        /// <summary>
        /// Only the first HardDisk entry counts toward the result. If the list has none, the result
        /// is None.
        /// </summary>
        public TestResult GetFinalTestResult(List<MultiDevicesTests> testList)
        {
            // Stays None when the list has no HardDisk entry, for example when it is empty.
            TestResult finalDcl = TestResult.None;
            foreach (MultiDevicesTests item in testList)
            {
                if (item.m_strDeviceType == "HardDisk")
                {

                    // Returns at the first match, so later HardDisk entries are never examined.
                    return HDDTestResult(item);
                }
            }

            return finalDcl;
        }

        /// <summary>
        /// Each device is recorded with its own result. DevContainer keeps the last non-Pass
        /// result of any device for the overall Status.
        /// </summary>
        private TestResult HDDTestResult(MultiDevicesTests input)
        {

            // Marks the hard-disk section as coming from the SMART run. Both load paths write "0"
            // here when they refresh the section.
            writeIni.WriteIni_WMILog(HDDLED, "FromSMART", "1", true);

            // Refreshes the six names that findHDDindex matches against before any device is
            // looked at.
            loadHDDindex();
            // Stays Pass unless some selected item converts to another result. The overall result
            // is the last non-Pass result seen across all devices.
            TestResult DevContainer = TestResult.Pass;//default data
            bool isHasOne = false;
            TestResult tmpOK;

            foreach (DeviceTests document in input.m_lDeviceList)
            {
                Log.i("[HWMonitorSmart] HDDTestResult device=" + document.m_strDeviceTypeForMulitDevice);
                TestResult deviceResult = TestResult.Pass;
                foreach (TestItem ti in document.m_lTestItemList)
                {
                    // Only items selected by FillHDDTestItems count, and isHasOne records whether
                    // any device had one.
                    if (ti.m_bSelectStatus == true)
                    {
                        isHasOne = true;
                        // For example, when device 1's status item converts to NotSupported and
                        // device 2's to Warning, the overall result is Warning. In the reverse
                        // order it is NotSupported, because the later result replaces the earlier
                        // one.
                        tmpOK = resultConvert(ti);
                        if (tmpOK != TestResult.Pass)
                        {
                            DevContainer = tmpOK;
                            deviceResult = tmpOK;
                        }
                        Log.i("    [HWMonitorSmart] TestItem=" + ti.m_strOptionName + " result=" + tmpOK);
                    }
                }

                // A per-device result is written only when the device's SerialNumber matches one of the
                // six loaded names. The key uses that name's 1-based slot, for example "HDD2res".
                if (deviceResult == TestResult.Pass || deviceResult == TestResult.Warning)
                {
                    foreach (DiagDeviceInfo item in document.m_lDeviceInfo)
                    {
                        // The first SerialNumber entry decides. Both the "no match" and the
                        // "written" branches stop the search for this device.
                        if (item.m_key == DiagDeviceInfo.Key.SerialNumber)
                        {
                            int index = findHDDindex(item.m_value);
                            if (index == -1)
                                break;
                            // For example, a Warning on the drive loaded in slot 2 writes
                            // "Warning" under "HDD2res".
                            writeIni.WriteIni_WMILog(HDDLED, "HDD" + index + "res", deviceResult.ToString(), true);
                            break;
                        }
                    }
                }
            }

            // When no item was selected on any device, the result is NotSupported, and the overall
            // Status entry is left untouched.
            if (isHasOne == false)
            {
                return TestResult.NotSupported;
            }
            else
            {
                // The file Status entry uses the same values as the firmware report: 1 for Pass, 3
                // otherwise.
                writeIni.WriteIni_WMILog(HDDLED, "Status", DevContainer == TestResult.Pass ? "1" : "3", true);
                return DevContainer;
            }
        }

        /// <summary>
        /// Builds a fresh six-slot array on every call, reading names for slots 1 to 6 in order.
        /// </summary>
        private void loadHDDindex()
        {
            HDDnameList = new string[6];
            String _readHDDnamelist = "";
            for (int index = 1; index <= 6; index++)
            {

                // The same string variable is passed for every slot, and whatever it holds after
                // the call is stored.
                writeIni.GetHDDfromIni(ref _readHDDnamelist, index, 1);
                HDDnameList[index - 1] = _readHDDnamelist;

            }

        }

        /// <summary>
        /// Returns the 1-based slot whose name equals HDDinfo exactly (ordinal, case-sensitive), or
        /// -1 when none does. For example, a match in HDDnameList[1] returns 2.
        /// </summary>
        private int findHDDindex(string HDDinfo)
        {
            int i;
            bool isFind = false;
            for (i = 1; i <= 6; i++)
            {
                if (HDDinfo == HDDnameList[i - 1])
                {
                    isFind = true;
                    break;
                }
            }

            // After a break, i holds the matching slot. Without a match the loop leaves i at 7,
            // which is why the flag decides the result.
            if (isFind)
                return i;
            else
                return -1;
        }


        /// <summary>
        /// None and NotSupported both map to NotSupported. Failed, Warning and Timeout all map to
        /// Warning. Any other result, including Pass, maps to Pass.
        /// </summary>
        private TestResult resultConvert(TestItem ti)
        {
            TestResult tr = TestResult.Pass;

            // Testing and Cancelled also land here, so an item that was stopped or still running
            // counts as not supported rather than as a pass or a warning.
            if (ti.m_enTestResult == TestResult.None || ti.m_enTestResult == TestResult.NotSupported || ti.m_enTestResult == TestResult.Testing || ti.m_enTestResult == TestResult.Cancelled)
            {
                tr = TestResult.NotSupported;
            }
            else if (ti.m_enTestResult == TestResult.Failed || ti.m_enTestResult == TestResult.Warning || ti.m_enTestResult == TestResult.Timeout)

            {
                tr = TestResult.Warning;
            }

            return tr;
        }

        /// <summary>
        /// Selects the SMART status test on each device that supports it and is not USB. Other
        /// items keep whatever selection the diagnostic engine gave them, and this method never
        /// clears a selection.
        /// </summary>
        private void FillHDDTestItems(ref MultiDevicesTests input)
        {
            bool isUSB;
            foreach (DeviceTests document in input.m_lDeviceList)
            {
                // Reset for each device, so one USB device does not mark the devices that follow
                // it.
                isUSB = false;
                foreach (DiagDeviceInfo item in document.m_lDeviceInfo)
                {
                    if (item.m_key == DiagDeviceInfo.Key.DiskType)
                    {
                        // Only the first DiskType entry is checked, and only the exact text
                        // "USB" marks the device as USB.
                        if (item.m_value.Equals("USB"))
                            isUSB = true;
                        break;
                    }
                }
                foreach (TestItem ti in document.m_lTestItemList)
                {
                    switch (ti.m_strOptionName)
                    {
                        case HDD_SMART_STATUS_TEST:
                            // A USB device never gets the status test selected, so if none of its
                            // items is selected it contributes nothing to the verdict.
                            if (ti.m_bIsSupport == true && isUSB == false)
                            {
                                ti.m_bSelectStatus = true;
                            }
                            break;
                        default:
                            break;

                    }
                }
            }
        }

        /// <summary>
        /// Balloon and toast clicks both open the main program.
        /// </summary>
        private void NPI_BalloonClick(object sender, EventArgs e)
        {
            LaunchMain();
        }

        private void NPI_ToastClick(object sender, EventArgs e)
        {
            LaunchMain();
        }
        private void LaunchMain()
        {

            // Does nothing when StartMonitor found neither executable or has not run yet.
            if (_targetName != "")
            {
                ProcessStartInfo proc = new ProcessStartInfo(_targetName);
                // Passes an argument that tells the started program it was opened from a
                // notification.
                proc.Arguments = "FromNotification";
                Process.Start(proc);
            }

        }
        /// <summary>
        /// Older load path. It prunes the log folder, clears the drive data, reads each health item
        /// into its INI section, and then writes up to six hard-disk entries and four NVMe entries.
        /// The drive entries come from firmware slots when per-slot queries are supported, and from
        /// the OS device list otherwise.
        /// </summary>
        private void LoadStatusFromWMI()
        {
            Log.i("Dex2 start");
            // The support flag is refreshed on every load and also written to the General section.
            isSupportNewHWMFunc = wmimanagementwmi.IsSupportGetHardDriveInfo();
            writeIni.WriteIni_WMILog("General", "IsSupportGetHardDriveInfo", isSupportNewHWMFunc.ToString(), true);
            Log.i("[HWMonitor] .IsSupportGetHardDriveInfo = " + isSupportNewHWMFunc);
            // Fixed log folder, created when missing.
            string MyFolder = "C:\\ProgramData\\Alririo\\CareCenter\\HWM";
            if (!Directory.Exists(MyFolder))
            {
                Directory.CreateDirectory(MyFolder);
            }
            // For example, with 35 files they are sorted newest first, the first 31 are skipped
            // and the 4 oldest are deleted. At exactly 31 files, Skip(31) leaves nothing to
            // delete.
            int files_num = Directory.GetFiles(MyFolder, "*", System.IO.SearchOption.TopDirectoryOnly).Length;
            const int maxnum = 31;
            if (files_num >= maxnum)  //keep only the newest files
            {
                DirectoryInfo dirInfo = new DirectoryInfo(MyFolder);
                System.IO.FileInfo[] files = dirInfo.GetFiles();
                files = files.OrderByDescending(x => x.LastWriteTime).Skip(maxnum).ToArray();
                foreach (System.IO.FileInfo file in files)
                    file.Delete();

            }


            int _int_State = 0;
            long _long_errorcode = 0;
            long _long_Status = 0;

            // Clears old drive data before the new entries are written, so drives that are gone do
            // not linger.
            writeIni.ResetDriveData();

            writeIni.WriteIni_WMILog("General", "Time", System.DateTime.Now.ToString(), true);
            // The three ref variables are shared by all the reads. CheckHWStatusFromWMI resets
            // them before each read, so after each call they hold only that item's values.
            CheckHWStatusFromWMI(BIOSOption.OEMMasterHSM, ref _int_State, ref _long_errorcode, ref _long_Status);

            // Only the master item's error code decides firmware support. A nonzero or unset (-1)
            // code leaves the flag as it was.
            if (_long_errorcode == 0)
            {
                isBiosSupportHWMonitor = true;
            }

            CheckHWStatusFromWMI(BIOSOption.OEMSysFANLED, ref _int_State, ref _long_errorcode, ref _long_Status);
            CheckHWStatusFromWMI(BIOSOption.OEMCPUFanLED, ref _int_State, ref _long_errorcode, ref _long_Status);
            CheckHWStatusFromWMI(BIOSOption.OEMSysTemFanLED, ref _int_State, ref _long_errorcode, ref _long_Status);
            CheckHWStatusFromWMI(BIOSOption.OEMCPUTemFanLED, ref _int_State, ref _long_errorcode, ref _long_Status);
            CheckHWStatusFromWMI(BIOSOption.OEMMemLED, ref _int_State, ref _long_errorcode, ref _long_Status);
            CheckHWStatusFromWMI(BIOSOption.OEMMultiHDStatus, ref _int_State, ref _long_errorcode, ref _long_Status);
            // The NVMe status is read only when per-slot drive queries are supported.
            if (isSupportNewHWMFunc)
            {
                CheckHWStatusFromWMI(BIOSOption.NVMEStatus, ref _int_State, ref _long_errorcode, ref _long_Status);
            }

            Log.i("[HWMonitor] isSupportNewHWMFunc:" + isSupportNewHWMFunc);



            if (isSupportNewHWMFunc)
            {
                    int newHDDindex = 0;
                    // Slots 1 to 6 are queried, and drives that answer are written one after
                    // another without gaps. For example, if only slots 1 and 4 answer, they become
                    // HDD1 and HDD2.
                    for (int _deviceNum = 1; _deviceNum <= 6; _deviceNum++)
                    {
                        string _str_ModelName = String.Empty;
                        string _str_SN = String.Empty;
                        int _int_Size = 0;
                        long _long_Errorcode = -1;

                        // The reported error code is only logged. Whether the drive counts depends
                        // on the method's return value alone.
                        if (wmimanagementwmi.GetHardDriveInfo(_deviceNum, ref _long_Errorcode, ref _str_ModelName, ref _str_SN, ref _int_Size))
                        {
                            Log.i("[HWMonitor] [GetHardDriveInfo] errorcode=0x" + _long_Errorcode.ToString("X") + "\tModelName=" + _str_ModelName + "\tSN=" + _str_SN + "\tSize=" + _int_Size);
                            writeIni.WriteIni_WMILog(HDDLED, "HDD" + (newHDDindex + 1), _str_ModelName, true);
                            writeIni.WriteIni_WMILog(HDDLED, "HDDsn" + (newHDDindex + 1), _str_SN, true);
                            writeIni.WriteIni_WMILog(HDDLED, "HDDsize" + (newHDDindex + 1), _int_Size.ToString() + "GB", true);
                            newHDDindex++;
                        }
                    }
                    int newNVMeindex = 0;
                    // Slots 161 to 164 are queried the same way and written compactly to the NVMe
                    // section.
                    for (int _deviceNum = 161; _deviceNum <= 164; _deviceNum++)
                    {
                        string _str_ModelName = String.Empty;
                        string _str_SN = String.Empty;
                        int _int_Size = 0;
                        long _long_Errorcode = -1;

                        if (wmimanagementwmi.GetHardDriveInfo(_deviceNum, ref _long_Errorcode, ref _str_ModelName, ref _str_SN, ref _int_Size))
                        {
                            Log.i("[HWMonitor] [GetHardDriveInfo] errorcode=0x" + _long_Errorcode.ToString("X") + "\tModelName=" + _str_ModelName + "\tSN=" + _str_SN + "\tSize=" + _int_Size);
                            writeIni.WriteIni_WMILog(NvMELED, "HDD" + (newNVMeindex + 1), _str_ModelName, true);
                            writeIni.WriteIni_WMILog(NvMELED, "HDDsn" + (newNVMeindex + 1), _str_SN, true);
                            writeIni.WriteIni_WMILog(NvMELED, "HDDsize" + (newNVMeindex + 1), _int_Size.ToString() + "GB", true);
                            newNVMeindex++;
                        }
                    }
                    writeIni.WriteIni_WMILog(HDDLED, "FromSMART", "0", true);
                    writeIni.WriteIni_WMILog(NvMELED, "FromSMART", "0", true);
            }
            else
            {
                List<HardwareDeviceManager.HardDriveName> deviceNames = new List<HardwareDeviceManager.HardDriveName>();
                HardwareDeviceManager.GetDeviceHardDrive(ref deviceNames, true);
                // Clears 20 entries by writing null before refilling, so the OS path can list up
                // to 20 drives.
                for (int _deviceNum = 0; _deviceNum < 20; _deviceNum++)
                {
                    writeIni.WriteIni_WMILog(HDDLED, "HDD" + (_deviceNum + 1), null, true);
                    writeIni.WriteIni_WMILog(HDDLED, "HDDsn" + (_deviceNum + 1), null, true);
                    writeIni.WriteIni_WMILog(HDDLED, "HDDsize" + (_deviceNum + 1), null, true);
                }
                for (int _deviceNum = 0; _deviceNum < deviceNames.Count; _deviceNum++)
                {
                    // Skips a drive when its type is "USB" or its model name contains "USB". Keys
                    // follow list positions, so a skipped drive leaves a gap: a USB drive at
                    // position 2 gives entries HDD1 and HDD3.
                    if ((deviceNames[_deviceNum].HardDriveType != "USB") && (!deviceNames[_deviceNum].HardModelName.Contains("USB")))
                    {
                        Log.i("[HWMonitor] HardModelName:" + deviceNames[_deviceNum].HardModelName);

                        Log.i("[HWMonitor] HardDeviceName:" + deviceNames[_deviceNum].HardDeviceName);
                        writeIni.WriteIni_WMILog(HDDLED, "HDD" + (_deviceNum + 1), deviceNames[_deviceNum].HardModelName, true);
                        writeIni.WriteIni_WMILog(HDDLED, "HDDsn" + (_deviceNum + 1), deviceNames[_deviceNum].HardDriveSN, true);
                        writeIni.WriteIni_WMILog(HDDLED, "HDDsize" + (_deviceNum + 1), deviceNames[_deviceNum].HardDriveSize, true);
                    }
                }
                writeIni.WriteIni_WMILog(HDDLED, "FromSMART", "0", true);
            }


            Log.i("Dex3 finish");
        }
        /// <summary>
        /// Generic-method load path. It uses the same folder pruning and health reads as the older
        /// path, adds eMMC for Notebook and Tablet, and writes drive entries through one of three
        /// branches chosen by machine type and per-slot support.
        /// </summary>
        private void LoadStatusFromWMI_AlririoGenericMethod()
        {
            Log.i("LoadStatusFromWMI_AlririoGenericMethod start");
            isSupportNewHWMFunc = wmimanagementwmi.IsSupportGetHardDriveInfo();
            writeIni.WriteIni_WMILog("General", "IsSupportGetHardDriveInfo", isSupportNewHWMFunc.ToString(), true);
            Log.i("[HWMonitor] .IsSupportGetHardDriveInfo = " + isSupportNewHWMFunc);
            string MyFolder = "C:\\ProgramData\\Alririo\\CareCenter\\HWM";
            if (!Directory.Exists(MyFolder))
            {
                Directory.CreateDirectory(MyFolder);
            }
            int files_num = Directory.GetFiles(MyFolder, "*", System.IO.SearchOption.TopDirectoryOnly).Length;
            const int maxnum = 31;
            if (files_num >= maxnum)  //keep only the newest files
            {
                DirectoryInfo dirInfo = new DirectoryInfo(MyFolder);
                System.IO.FileInfo[] files = dirInfo.GetFiles();
                 files = files.OrderByDescending(x => x.LastWriteTime).Skip(maxnum).ToArray();
                foreach (System.IO.FileInfo file in files)
                    file.Delete();

            }

            int _int_State = 0;
            long _long_errorcode = 0;
            long _long_Status = 0;

            writeIni.ResetDriveData();

            writeIni.WriteIni_WMILog("General", "Time", System.DateTime.Now.ToString(), true);

            // Only this first read's error code decides firmware support. The reads after it reuse
            // the same variables.
            CheckHWStatusFromWMI_AlririoGenericMethod(Library.BIOSOption_AlririoGenericMethod.HSM_OnOff, ref _int_State, ref _long_errorcode, ref _long_Status);
            if (_long_errorcode == 0)
            {
                isBiosSupportHWMonitor = true;
            }
            CheckHWStatusFromWMI_AlririoGenericMethod(Library.BIOSOption_AlririoGenericMethod.SysFANLED, ref _int_State, ref _long_errorcode, ref _long_Status);
            CheckHWStatusFromWMI_AlririoGenericMethod(Library.BIOSOption_AlririoGenericMethod.CpuFANLED, ref _int_State, ref _long_errorcode, ref _long_Status);
            CheckHWStatusFromWMI_AlririoGenericMethod(Library.BIOSOption_AlririoGenericMethod.SysTempLED, ref _int_State, ref _long_errorcode, ref _long_Status);
            CheckHWStatusFromWMI_AlririoGenericMethod(Library.BIOSOption_AlririoGenericMethod.CPUTempLED, ref _int_State, ref _long_errorcode, ref _long_Status);
            CheckHWStatusFromWMI_AlririoGenericMethod(Library.BIOSOption_AlririoGenericMethod.MEMLED, ref _int_State, ref _long_errorcode, ref _long_Status);
            CheckHWStatusFromWMI_AlririoGenericMethod(Library.BIOSOption_AlririoGenericMethod.HDDLED, ref _int_State, ref _long_errorcode, ref _long_Status);

            // Reads NVMe status unless the machine is a Notebook or Tablet with per-slot support.
            // For example, a Desktop always reads it, and a Tablet reads it only when
            // isSupportNewHWMFunc is false.
            if(!((HardwareDeviceManager.GetMachineType().ToString() == "Notebook") || (HardwareDeviceManager.GetMachineType().ToString() == "Tablet")) || !isSupportNewHWMFunc)
            CheckHWStatusFromWMI_AlririoGenericMethod(Library.BIOSOption_AlririoGenericMethod.NVME_Status, ref _int_State, ref _long_errorcode, ref _long_Status);

            // The eMMC status is read only for Notebook or Tablet with per-slot support, which is
            // exactly the case where the NVMe read above is skipped.
            if ((HardwareDeviceManager.GetMachineType().ToString() == "Notebook") || (HardwareDeviceManager.GetMachineType().ToString() == "Tablet"))
            {
                if (isSupportNewHWMFunc)
                {
                    CheckHWStatusFromWMI_AlririoGenericMethod(Library.BIOSOption_AlririoGenericMethod.EMMC_Status, ref _int_State, ref _long_errorcode, ref _long_Status);

                }
            }
            Log.i("[HWMonitor] isSupportNewHWMFunc:" + isSupportNewHWMFunc);



            // Desktop or AIO with per-slot support uses the same slot queries as the older path: 1
            // to 6 for hard disks and 161 to 164 for NVMe.
            if (isSupportNewHWMFunc && ((HardwareDeviceManager.GetMachineType().ToString() == "Desktop") || (HardwareDeviceManager.GetMachineType().ToString() == "AIO")))
            {
                    int newHDDindex = 0;
                    for (int _deviceNum = 1; _deviceNum <= 6; _deviceNum++)
                    {
                        string _str_ModelName = String.Empty;
                        string _str_SN = String.Empty;
                        int _int_Size = 0;
                        long _long_Errorcode = -1;

                        if (wmimanagementwmi.GetHardDriveInfo( _deviceNum, ref _long_Errorcode, ref _str_ModelName, ref _str_SN, ref _int_Size))
                        {
                            Log.i("[HWMonitor] [GetHardDriveInfo] errorcode=0x" + _long_Errorcode.ToString("X") + "\tModelName=" + _str_ModelName + "\tSN=" + _str_SN + "\tSize=" + _int_Size);
                            writeIni.WriteIni_WMILog(HDDLED, "HDD" + (newHDDindex + 1), _str_ModelName, true);
                            writeIni.WriteIni_WMILog(HDDLED, "HDDsn" + (newHDDindex + 1), _str_SN, true);
                            writeIni.WriteIni_WMILog(HDDLED, "HDDsize" + (newHDDindex + 1), _int_Size.ToString() + "GB", true);
                            newHDDindex++;
                        }
                    }
                    int newNVMeindex = 0;
                    for (int _deviceNum = 161; _deviceNum <= 164; _deviceNum++)
                    {
                        string _str_ModelName = String.Empty;
                        string _str_SN = String.Empty;
                        int _int_Size = 0;
                        long _long_Errorcode = -1;

                        if (wmimanagementwmi.GetHardDriveInfo( _deviceNum, ref _long_Errorcode, ref _str_ModelName, ref _str_SN, ref _int_Size))
                        {
                            Log.i("[HWMonitor] [GetHardDriveInfo] errorcode=0x" + _long_Errorcode.ToString("X") + "\tModelName=" + _str_ModelName + "\tSN=" + _str_SN + "\tSize=" + _int_Size);
                            writeIni.WriteIni_WMILog(NvMELED, "HDD" + (newNVMeindex + 1), _str_ModelName, true);
                            writeIni.WriteIni_WMILog(NvMELED, "HDDsn" + (newNVMeindex + 1), _str_SN, true);
                            writeIni.WriteIni_WMILog(NvMELED, "HDDsize" + (newNVMeindex + 1), _int_Size.ToString() + "GB", true);
                            newNVMeindex++;
                        }
                    }
                    writeIni.WriteIni_WMILog(HDDLED, "FromSMART", "0", true);
                    writeIni.WriteIni_WMILog(NvMELED, "FromSMART", "0", true);
            }
            else if (isSupportNewHWMFunc && ((HardwareDeviceManager.GetMachineType().ToString() == "Notebook") || (HardwareDeviceManager.GetMachineType().ToString() == "Tablet")))
            {
                    int index = 0;
                    // Notebook or Tablet with per-slot support queries slots 1 to 6 through
                    // GetStorageInformation and writes them compactly to the hard-disk section.
                    for (int _deviceNum = 1; _deviceNum <= 6; _deviceNum++)
                    {
                        string _str_ModelName = String.Empty;
                        string _str_SN = String.Empty;
                        int _int_Size = 0;
                        long _long_Errorcode = -1;

                        if (wmimanagementwmi.GetStorageInformation(_deviceNum, ref _long_Errorcode, ref _str_ModelName, ref _str_SN, ref _int_Size))
                        {
                            Log.i("[HWMonitor] [GetStorageInfo] errorcode=0x" + _long_Errorcode.ToString("X") + "\tModelName=" + _str_ModelName + "\tSN=" + _str_SN + "\tSize=" + _int_Size);
                            writeIni.WriteIni_WMILog(HDDLED, "HDD" + (index + 1), _str_ModelName, true);
                            writeIni.WriteIni_WMILog(HDDLED, "HDDsn" + (index + 1), _str_SN, true);
                            writeIni.WriteIni_WMILog(HDDLED, "HDDsize" + (index + 1), _int_Size.ToString() + "GB", true);
                            index++;
                        }
                    }
                    int index1 = 0;
                    int _deviceNum1 = 177;
                    string _str_ModelName1 = String.Empty;
                    string _str_SN1 = String.Empty;
                    int _int_Size1 = 0;
                    long _long_Errorcode1 = -1;

                    // A single slot, 177, is queried and written as entry 1 of the eMMC section
                    // when it answers.
                    if (wmimanagementwmi.GetStorageInformation(_deviceNum1, ref _long_Errorcode1, ref _str_ModelName1, ref _str_SN1, ref _int_Size1))
                    {
                        Log.i("[HWMonitor] [GetStorageInfo] errorcode=0x" + _long_Errorcode1.ToString("X") + "\tModelName=" + _str_ModelName1 + "\tSN=" + _str_SN1 + "\tSize=" + _int_Size1);
                        writeIni.WriteIni_WMILog(EMMCLED, "HDD" + (index1 + 1), _str_ModelName1, true);
                        writeIni.WriteIni_WMILog(EMMCLED, "HDDsn" + (index1 + 1), _str_SN1, true);
                        writeIni.WriteIni_WMILog(EMMCLED, "HDDsize" + (index1 + 1), _int_Size1.ToString() + "GB", true);
                        index1++;
                    }
                    writeIni.WriteIni_WMILog(HDDLED, "FromSMART", "0", true);
                    writeIni.WriteIni_WMILog(EMMCLED, "FromSMART", "0", true);
            }
            else
            {
                // Every other case needs the storage status INI file. When the file is missing,
                // this starts a 30-second Update timer and returns at once, so no drive entries
                // are written in this call and the finish log line is skipped.
                if (!File.Exists("C:\\ProgramData\\Alririo\\CareCenter\\StorageStatus_From_ADS.ini"))
                {
                    Log.d("Start Monitor StorageStatus_From_ADS.ini");
                    //S3 or S0 change
                    TimerCallback timeForDriveChangeDelegate = new TimerCallback(Update);
                    _timeForDriveChange = new System.Threading.Timer(timeForDriveChangeDelegate);
                    // A due time of 0 runs the first Update immediately on a pool thread, then
                    // every 30,000 ms.
                    _timeForDriveChange.Change(0, 30 * 1000);
                    return;
                }
                
                    List<HardwareDeviceManager.HardDriveName> deviceNames = new List<HardwareDeviceManager.HardDriveName>();
                    HardwareDeviceManager.GetDeviceHardDrive(ref deviceNames, true);
                    // Clears 20 entries by writing null first, as in the older OS path.
                    for (int _deviceNum = 0; _deviceNum < 20; _deviceNum++)
                    {
                        writeIni.WriteIni_WMILog(HDDLED, "HDD" + (_deviceNum + 1), null, true);
                        writeIni.WriteIni_WMILog(HDDLED, "HDDsn" + (_deviceNum + 1), null, true);
                        writeIni.WriteIni_WMILog(HDDLED, "HDDsize" + (_deviceNum + 1), null, true);
                    }
                    int _int_HDDIndex = 0;
                    int newNVMe_HDDIndex = 0;
                    for (int _deviceNum = 0; _deviceNum < deviceNames.Count; _deviceNum++)
                    {
                        if ((deviceNames[_deviceNum].HardDriveType != "USB") && (!deviceNames[_deviceNum].HardModelName.Contains("USB")))
                        {
                            Log.i("[HWMonitor] HardModelName:" + deviceNames[_deviceNum].HardModelName);

                            Log.i("[HWMonitor] HardDeviceName:" + deviceNames[_deviceNum].HardDeviceName);
                            // An NVMe match is tried only until the first NVMe drive is found. For
                            // example, with two non-USB drives both listed as NVMe in the file,
                            // the first becomes NVMe entry 1 and the second goes to the hard-disk
                            // section as HDD1.
                            if (newNVMe_HDDIndex == 0)
                            {
                                bool isfind = false;
                                // Scans file entries 1 to 20 for a device type equal to "nvme" in
                                // any case and a serial number that equals this drive's serial
                                // exactly.
                                for (int i = 0; i <= 19; i++)
                                {
                                    string mode = string.Empty;
                                    string serial = string.Empty;
                                    writeIni.GetDriveInfo_ADS(ref mode, i + 1, CompareStates.DEVICETYPE, true);
                                    writeIni.GetDriveInfo_ADS(ref serial, i + 1, CompareStates.DRVIESN, true);
                                    if (mode.ToLower().Equals("nvme") && deviceNames[_deviceNum].HardDriveSN.Equals(serial))
                                    {
                                        writeIni.WriteIni_WMILog(NvMELED, "HDD" + (newNVMe_HDDIndex + 1), deviceNames[_deviceNum].HardModelName, true);
                                        writeIni.WriteIni_WMILog(NvMELED, "HDDsn" + (newNVMe_HDDIndex + 1), deviceNames[_deviceNum].HardDriveSN, true);
                                        writeIni.WriteIni_WMILog(NvMELED, "HDDsize" + (newNVMe_HDDIndex + 1), deviceNames[_deviceNum].HardDriveSize, true);
                                        writeIni.WriteIni_WMILog(NvMELED, "FromSMART", "0", true);
                                        newNVMe_HDDIndex++;
                                        isfind = true;
                                        break;
                                    }
                                }
                                // A drive with no NVMe match takes the next hard-disk slot. Unlike
                                // the older OS path, these keys have no gaps for skipped USB
                                // drives.
                                if (!isfind)
                                {
                                    writeIni.WriteIni_WMILog(HDDLED, "HDD" + (_int_HDDIndex + 1), deviceNames[_deviceNum].HardModelName, true);
                                    writeIni.WriteIni_WMILog(HDDLED, "HDDsn" + (_int_HDDIndex + 1), deviceNames[_deviceNum].HardDriveSN, true);
                                    writeIni.WriteIni_WMILog(HDDLED, "HDDsize" + (_int_HDDIndex + 1), deviceNames[_deviceNum].HardDriveSize, true);
                                    _int_HDDIndex++;
                                }
                            }
                            else
                            {
                                writeIni.WriteIni_WMILog(HDDLED, "HDD" + (_int_HDDIndex + 1), deviceNames[_deviceNum].HardModelName, true);
                                writeIni.WriteIni_WMILog(HDDLED, "HDDsn" + (_int_HDDIndex + 1), deviceNames[_deviceNum].HardDriveSN, true);
                                writeIni.WriteIni_WMILog(HDDLED, "HDDsize" + (_int_HDDIndex + 1), deviceNames[_deviceNum].HardDriveSize, true);
                                _int_HDDIndex++;
                            }
                        }
                    }
                    writeIni.WriteIni_WMILog(HDDLED, "FromSMART", "0", true);
                


            }
            Log.i("LoadStatusFromWMI_AlririoGenericMethod finish");
        }
        /// <summary>
        /// Timer callback for the generic fallback branch. It runs on a pool thread every 30
        /// seconds and rewrites the hard-disk and NVMe entries with the same matching rules, but
        /// only while per-slot support is false. It does not check whether the storage status file
        /// now exists.
        /// </summary>
        private void Update(object state)
        {
            Log.i("[HWMonitor] Update: HWStatus.ini by StorageStatus_From_ADS.ini");

            // When per-slot support is true, each tick only writes the log line and changes
            // nothing.
            if (!isSupportNewHWMFunc)
            {
            
           
                    List<HardwareDeviceManager.HardDriveName> deviceNames = new List<HardwareDeviceManager.HardDriveName>();
                    HardwareDeviceManager.GetDeviceHardDrive(ref deviceNames, true);
                    for (int _deviceNum = 0; _deviceNum < 20; _deviceNum++)
                    {
                        writeIni.WriteIni_WMILog(HDDLED, "HDD" + (_deviceNum + 1), null, true);
                        writeIni.WriteIni_WMILog(HDDLED, "HDDsn" + (_deviceNum + 1), null, true);
                        writeIni.WriteIni_WMILog(HDDLED, "HDDsize" + (_deviceNum + 1), null, true);
                    }
                    int _int_HDDIndex = 0;
                    int newNVMe_HDDIndex = 0;
                    for (int _deviceNum = 0; _deviceNum < deviceNames.Count; _deviceNum++)
                    {

                        if ((deviceNames[_deviceNum].HardDriveType != "USB") && (!deviceNames[_deviceNum].HardModelName.Contains("USB")))
                        {
                            Log.i("[HWMonitor] HardModelName:" + deviceNames[_deviceNum].HardModelName);

                            Log.i("[HWMonitor] HardDeviceName:" + deviceNames[_deviceNum].HardDeviceName);
                            // As in the generic branch, only the first drive found as NVMe goes to
                            // the NVMe section, and every later drive goes to the hard-disk
                            // section.
                            if (newNVMe_HDDIndex == 0)
                            {
                                bool isfind = false;
                                for (int i = 0; i <= 19; i++)
                                {
                                    string mode = string.Empty;
                                    string serial = string.Empty;
                                    writeIni.GetDriveInfo_ADS(ref mode, i + 1, CompareStates.DEVICETYPE, true);
                                    writeIni.GetDriveInfo_ADS(ref serial, i + 1, CompareStates.DRVIESN, true);
                                    if (mode.ToLower().Equals("nvme") && deviceNames[_deviceNum].HardDriveSN.Equals(serial))
                                    {
                                        writeIni.WriteIni_WMILog(NvMELED, "HDD" + (newNVMe_HDDIndex + 1), deviceNames[_deviceNum].HardModelName, true);
                                        writeIni.WriteIni_WMILog(NvMELED, "HDDsn" + (newNVMe_HDDIndex + 1), deviceNames[_deviceNum].HardDriveSN, true);
                                        writeIni.WriteIni_WMILog(NvMELED, "HDDsize" + (newNVMe_HDDIndex + 1), deviceNames[_deviceNum].HardDriveSize, true);
                                        writeIni.WriteIni_WMILog(NvMELED, "FromSMART", "0", true);
                                        newNVMe_HDDIndex++;
                                        isfind = true;
                                        break;
                                    }
                                }
                                if (!isfind)
                                {
                                    writeIni.WriteIni_WMILog(HDDLED, "HDD" + (_int_HDDIndex + 1), deviceNames[_deviceNum].HardModelName, true);
                                    writeIni.WriteIni_WMILog(HDDLED, "HDDsn" + (_int_HDDIndex + 1), deviceNames[_deviceNum].HardDriveSN, true);
                                    writeIni.WriteIni_WMILog(HDDLED, "HDDsize" + (_int_HDDIndex + 1), deviceNames[_deviceNum].HardDriveSize, true);
                                    _int_HDDIndex++;
                                }
                            }
                            else
                            {
                                writeIni.WriteIni_WMILog(HDDLED, "HDD" + (_int_HDDIndex + 1), deviceNames[_deviceNum].HardModelName, true);
                                writeIni.WriteIni_WMILog(HDDLED, "HDDsn" + (_int_HDDIndex + 1), deviceNames[_deviceNum].HardDriveSN, true);
                                writeIni.WriteIni_WMILog(HDDLED, "HDDsize" + (_int_HDDIndex + 1), deviceNames[_deviceNum].HardDriveSize, true);
                                _int_HDDIndex++;
                            }
                        }
                    }
                    writeIni.WriteIni_WMILog(HDDLED, "FromSMART", "0", true);
                





            }
        }

        /// <summary>
        /// Reads one health item from firmware and writes four keys for it: Status, Errorcode,
        /// StatusDetail and BIOSfunResult. The item's section comes from the switch below. Callers
        /// rely on the errorcode output rather than on the returned bool.
        /// </summary>
        private bool CheckHWStatusFromWMI(Library.BIOSOption item, ref int state, ref long errorcode, ref long status)
        {
            try
            {
                string volStr = "";
                // Options that are not listed leave the section name as the initial value.
                switch (item)
                {
                    case BIOSOption.OEMMasterHSM:
                        volStr = HealthMonitorMaster;
                        break;
                    case BIOSOption.OEMSysFANLED:
                        volStr = SysFANLED;
                        break;
                    case BIOSOption.OEMCPUFanLED:
                        volStr = CPUFanLED;
                        break;
                    case BIOSOption.OEMSysTemFanLED:
                        volStr = SystemTemFanLED;
                        break;
                    case BIOSOption.OEMCPUTemFanLED:
                        volStr = CPUTemFanLED;
                        break;
                    case BIOSOption.OEMMemLED:
                        volStr = MemLED;
                        break;
                    case BIOSOption.OEMMultiHDStatus:
                        volStr = HDDLED;
                        break;
                    case BIOSOption.NVMEStatus:
                        volStr = NvMELED;
                        break;
                    default:
                        break;
                }
                // Resets the outputs so a read that does not fill them leaves state 0, error code
                // -1 and status 0. The -1 then fails the callers' check for a zero error code.
                state = 0;
                errorcode = -1;
                status = 0;
                bool BIOSfunResult = wmimanagementwmi.GetBIOSOption(item, ref state, ref errorcode, ref status);

                // The error code and state are logged in hex, while the INI keys below store them
                // in decimal.
                Log.i("[HWMonitor] [" + volStr + "] " + "errorcode=0x" + errorcode.ToString("X") + "\tstate=0x" + state.ToString("X") + "\tBIOSfunResult=" + BIOSfunResult);

                writeIni.WriteIni_WMILog(volStr, "Status", state.ToString(), true);
                writeIni.WriteIni_WMILog(volStr, "Errorcode", errorcode.ToString(), true);
                writeIni.WriteIni_WMILog(volStr, "StatusDetail", status.ToString(), true);
                writeIni.WriteIni_WMILog(volStr, "BIOSfunResult", BIOSfunResult.ToString(), true);

                return BIOSfunResult;
            }
            catch (Exception ex)
            {
                // Any exception returns false. The ref outputs keep whatever was assigned before
                // the throw.
                Log.e("[HWMonitor] CheckHWStatusFromWMI ex=" + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Same as CheckHWStatusFromWMI but for the generic option set, which adds the eMMC item
        /// and reads through GetBIOSOption_AlririoGenericMethod.
        /// </summary>
        private bool CheckHWStatusFromWMI_AlririoGenericMethod(Library.BIOSOption_AlririoGenericMethod item, ref int state, ref long errorcode, ref long status)
        {
            try
            {
                string volStr = "";
                switch (item)
                {
                    case Library.BIOSOption_AlririoGenericMethod.HSM_OnOff:
                        volStr = HealthMonitorMaster;
                        break;
                    case Library.BIOSOption_AlririoGenericMethod.SysFANLED:
                        volStr = SysFANLED;
                        break;
                    case Library.BIOSOption_AlririoGenericMethod.CpuFANLED:
                        volStr = CPUFanLED;
                        break;
                    case Library.BIOSOption_AlririoGenericMethod.SysTempLED:
                        volStr = SystemTemFanLED;
                        break;
                    case Library.BIOSOption_AlririoGenericMethod.CPUTempLED:
                        volStr = CPUTemFanLED;
                        break;
                    case Library.BIOSOption_AlririoGenericMethod.MEMLED:
                        volStr = MemLED;
                        break;
                    case Library.BIOSOption_AlririoGenericMethod.HDDLED:
                        volStr = HDDLED;
                        break;
                    case Library.BIOSOption_AlririoGenericMethod.NVME_Status:
                        volStr = NvMELED;
                        break;
                    case Library.BIOSOption_AlririoGenericMethod.EMMC_Status:
                        volStr = EMMCLED;
                        break;
                    default:
                        break;
                }
                // The same reset as in the older reader, so an unfilled error code reads as -1 for
                // the support check in the generic load path.
                state = 0;
                errorcode = -1;
                status = 0;
                bool BIOSfunResult = wmimanagementwmi.GetBIOSOption_AlririoGenericMethod(item, ref state, ref errorcode, ref status);

                Log.i("[HWMonitor] [" + volStr + "] " + "errorcode=0x" + errorcode.ToString("X") + "\tstate=0x" + state.ToString("X") + "\tBIOSfunResult=" + BIOSfunResult);

                writeIni.WriteIni_WMILog(volStr, "Status", state.ToString(), true);
                writeIni.WriteIni_WMILog(volStr, "Errorcode", errorcode.ToString(), true);
                writeIni.WriteIni_WMILog(volStr, "StatusDetail", status.ToString(), true);
                writeIni.WriteIni_WMILog(volStr, "BIOSfunResult", BIOSfunResult.ToString(), true);

                return BIOSfunResult;
            }
            catch (Exception ex)
            {
                // Any exception returns false after logging. Callers go on to the next item
                // regardless.
                Log.e("[HWMonitor] CheckNewHWStatusFromWMI ex=" + ex.ToString());
                return false;
            }
        }

    }
}

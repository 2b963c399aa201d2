/*
 * Works out facts about the machine once and caches them: the brand name and its default install
 * folder, whether a particular product's uninstall entry exists, a restricted-mode flag, and
 * whether the OS architecture is ARM. All detection runs in the constructor, and the Get methods
 * only return the cached fields. _Instance lazily creates one shared instance, but the constructor
 * is public, and each new instance reruns every check, including launching the external detection
 * tool. Brand and model type come from CheckEnvironment, and the architecture string comes from
 * HardwareDeviceManager's WMI query.
 */
using System;
using System.Linq;
using System.Management;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using static Alririo.CareCenter.Plugin.ACCPlugin;

namespace Alririo.CareCenter.ACCUtilities
{
    public class EnvironmentHelper
    {
        #region Define Struct
        private enum TextColorType : int
        {
            MouseEventNorm = 0,
            MouseEventHover = 1,
            MouseEventPressed = 2,
            Normal = 3,
            Disable = 4,
        }
        #endregion

        #region Variables
        /// <summary>
        /// Created on first read of _Instance and reused after that.
        /// </summary>
        private static EnvironmentHelper _instance = null;

        private string _installPath = null;

        private string _currentBrandName = null;

        private bool _Is_S_Mode = false;

        private bool _Is_Get_S_mode_Success = false;

        private string _appDataTestPath = null;
        #endregion

        #region Properties
        /// <summary>
        /// Lazily builds the shared instance on first access, which is when all detection work,
        /// including the external process, actually runs.
        /// </summary>
        public static EnvironmentHelper _Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EnvironmentHelper();
                }
                return _instance;
            }
        }
        #endregion

        private bool _Is_BG_Installed = false;

        /// <summary>
        /// User Decided whether launch PromoteLoader or not
        /// </summary>
        private bool _Is_ModeChange = false;

        private bool _Is_ARM_Mode = false;
        /// <summary>
        /// Constructor
        /// </summary>
        public EnvironmentHelper()
        {
            // The brand is lowercased and compared with four fixed names. Any other brand leaves
            // both _currentBrandName and _installPath null, so GetInstallPath and
            // GetCurrentBrandName return null.
            string _brand = CheckEnvironment.Instance.CheckBrand();
            _brand = _brand.ToLower();
            // Commercial models install under ControlCenter; every other model type installs under
            // Care Center.
            if (CheckEnvironment.Instance.CheckModelType() == ModelType.Commercial)
            {
                if (_brand == "alririo")
                {
                    _currentBrandName = "Alririo";
                    // Paths are rooted in Program Files (x86) and end with a separator, so callers
                    // can append a file name directly.
                    _installPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Alririo\\ControlCenter\\"); 
                }
                else if (_brand == "gateway")
                {
                    _currentBrandName = "Gateway";
                    _installPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Gateway\\ControlCenter\\");
                }
                else if (_brand == "packard bell")
                {
                    _currentBrandName = "Packard Bell";
                    _installPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Packard Bell\\ControlCenter\\");
                }
                else if (_brand == "founder")
                {
                    _currentBrandName = "Founder";
                    _installPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Founder\\ControlCenter\\");
                }
            }
            else
            {
                if (_brand == "alririo")
                {
                    _currentBrandName = "Alririo";
                    _installPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Alririo\\Care Center\\"); //set default value
                }
                else if (_brand == "gateway")
                {
                    _currentBrandName = "Gateway";
                    _installPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Gateway\\Care Center\\");
                }
                else if (_brand == "packard bell")
                {
                    _currentBrandName = "Packard Bell";
                    _installPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Packard Bell\\Care Center\\");
                }
                else if (_brand == "founder")
                {
                    _currentBrandName = "Founder";
                    _installPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Founder\\Care Center\\");
                }
            }

            // This must be computed before the mode switch below, because the UNLOCKED case
            // depends on it.
            _Is_BG_Installed = Is_BG_Installed();
            WLDP_WINDOWS_LOCKDOWN_MODE iSModeResult;
            try
            {
                iSModeResult = SModeDetect();
                switch (iSModeResult)
                {
                    // UNLOCKED means restricted mode only when the product is not installed. TRIAL
                    // and LOCKED always mean restricted. Any other value, such as MAX or an exit
                    // code outside the enum, e.g. 7, matches no case and leaves the flag false.
                    case WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_UNLOCKED:
                        if (_Is_BG_Installed)
                            _Is_S_Mode = false;
                        else
                            _Is_S_Mode = true;
                        break;
                    case WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_TRIAL:
                        _Is_S_Mode = true;
                        break;
                    case WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_LOCKED:
                        _Is_S_Mode = true;
                        break;
                }
                
                // If this marker file exists under ProgramData, restricted mode is forced on
                // whatever the lockdown result was.
                _appDataTestPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "alririo\\CareCenter\\LightMode.dat");
                if (System.IO.File.Exists(_appDataTestPath))
                    _Is_S_Mode = true;
            }
            catch (Exception)
            {
                // An exception here leaves _Is_S_Mode at whatever value was assigned before the
                // throw. SModeDetect catches its own errors, so this path covers the marker-file
                // check.
                _Is_Get_S_mode_Success = false;
            }
            
            try
            {
                string _tmpValue = string.Empty;
                // The WMI OSArchitecture string is matched case-insensitively against "arm", e.g.
                // "ARM 64-bit" sets the flag and "64-bit" does not. An empty result or any
                // exception leaves it false.
                HardwareDeviceManager.Get_WMI_Info("SELECT * FROM Win32_OperatingSystem", "OSArchitecture", ref _tmpValue);
                if (_tmpValue.ToLower(CultureInfo.InvariantCulture).Contains("arm"))
                {
                    _Is_ARM_Mode = true;
                    LogDebug.Log.i("[EnvironmentHelper] OperatingSystem is ARM");
                }
                LogDebug.Log.i("[EnvironmentHelper] OperatingSystem Name : " +_tmpValue);
            }
            catch
            {
                _Is_ARM_Mode = false;
                LogDebug.Log.e("[EnvironmentHelper] OperatingSystem Name Get Error");
            }
        }

        #region Promote related function

        /// <summary>
        /// We need CheckModelType first before we call this method in order to filter as
        /// CC model or DCC(B/M Side) & ND(cc/md/bg)
        /// </summary>
        /// <returns></returns>
        public bool Is_BG_Installed()
        {
            // Picks one of two product GUIDs by model type, then looks for a DisplayVersion value
            // under that product's Uninstall key. It checks the 32-bit registry view first and the
            // native view second, and any non-null value counts as installed. If neither key or
            // value exists, the result is false, and registry access errors also give false.
            string _productGuid = string.Empty;
            ModelType _modelType = CheckEnvironment.Instance.CheckModelType();

            // Consumer models and all other models check the uninstall entry under different
            // product GUIDs.
            if(_modelType == ModelType.Consumer)
            {
                _productGuid = "{AFB52E98-7597-4484-9202-58F0FD3512ED}";
            }
            else
            {
                _productGuid = "{3F567CF1-F0C6-4BC5-99E2-28CF97003985}";
            }

            try
            {
                object _installInfo = null;
                _installInfo = Microsoft.Win32.Registry.GetValue(string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{0}", _productGuid), "DisplayVersion", null);
                if (_installInfo != null)
                    return true;

                if (_installInfo == null) _installInfo = Microsoft.Win32.Registry.GetValue(string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{0}", _productGuid), "DisplayVersion", null);
                if (_installInfo != null)
                    return true;
                
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Runs the detection tool from the folder of the executing assembly with a hidden window
        /// and waits for it to exit without a timeout. The exit code is cast straight to the enum,
        /// so 0 means UNLOCKED, 1 TRIAL and 2 LOCKED. If the tool is missing or fails to start,
        /// LOCKED is returned, which the constructor turns into restricted mode.
        /// </summary>
        private WLDP_WINDOWS_LOCKDOWN_MODE SModeDetect()
        {
            string _checktoolpath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\SModeChangeDetection.exe";
            
            try
            {
                if (System.IO.File.Exists(_checktoolpath))
                {
                    Process myProcess = new Process();
                    myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    myProcess.StartInfo.FileName = _checktoolpath;
                    myProcess.Start();
                    myProcess.WaitForExit();

                    int ExitCode = myProcess.ExitCode;

                    return (WLDP_WINDOWS_LOCKDOWN_MODE)ExitCode;

                }
                else
                {
                    return WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_LOCKED;
                }
            }
            catch (Exception)
            {
                return WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_LOCKED;
            }
        }
        #endregion
        public string GetInstallPath()
        {
            return _installPath;
        }

        public string GetCurrentBrandName()
        {
            return _currentBrandName;
        }

        public bool Get_IS_S_Mode_Result()
        {
            return _Is_S_Mode;
        }

        /// <summary>
        /// Returns whether the uninstall entry was found, as cached by the constructor; it does not
        /// query the registry again.
        /// </summary>
        public bool Get_IS_BG_Installed_Result_Success()
        {
            return _Is_BG_Installed;
        }

        public bool Get_IS_Need_To_Launch_Promote_Window()
        {
            return _Is_ModeChange;
        }
        public bool Get_IS_ARM_Result()
        {
            return _Is_ARM_Mode;
        }
        /// <summary>
        /// The tool's exit code is cast directly to this enum, so the declaration order (0 to 3)
        /// has to match the values the tool returns.
        /// </summary>
        public enum  WLDP_WINDOWS_LOCKDOWN_MODE
        {
            WLDP_WINDOWS_LOCKDOWN_MODE_UNLOCKED,
            WLDP_WINDOWS_LOCKDOWN_MODE_TRIAL,
            WLDP_WINDOWS_LOCKDOWN_MODE_LOCKED,
            WLDP_WINDOWS_LOCKDOWN_MODE_MAX
        }
    }
}

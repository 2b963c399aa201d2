/*
 * Picks a set of wear-level strategy objects for each drive (support check, test, default
 * threshold, custom-threshold flag) and uses them to record which drives support a wear-level
 * test. NVMe drive types go straight to the NVMe set. Other drives are looked up by model and
 * firmware in two static tables, which GetMethodList rebuilds from an XML file through
 * GetMethodTag, GetParametersTag and GetDrivesTag. SetAction fills the strategy fields that the
 * public test methods forward to, so it must run before them. Retrieve applies this to every drive
 * in a list, then hands the list on.
 */
using ADCommonType;
using LogDebug;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace HardDisk
{
    public class WearLevel : DiskDetailRetriever, WearLevelTestItem
    {
        #region IDEWear Const & Data

        public const int DRIVE_HEAD_REG = 0xA0;
        /// <summary>
        /// File name that GetMethodList loads from the process's current directory, not from the
        /// executable's folder.
        /// </summary>
        public const string m_fname_AttList = "WearLevel.xml";

        private const int FILE_ATTRIBUTE_SYSTEM = 0x4;

        /// <summary>
        /// unchecked is needed because 0x80000000 exceeds the int range; the cast keeps the bit
        /// pattern as a negative int.
        /// </summary>
        private const int GENERIC_READ = unchecked((int)0x80000000);
        private const int GENERIC_WRITE = 0x40000000;
        private const int FILE_SHARE_READ = 0x00000001;
        private const int FILE_SHARE_WRITE = 0x00000002;
        private const int OPEN_EXISTING = 0x00000003;
        private const int INVALID_HANDLE_VALUE = -1;

        private const Int32 ATA_FLAGS_DRDY_REQUIRED = 1;
        /// <summary>
        /// Each flag is a distinct single bit, so flags can be combined with OR.
        /// </summary>
        private const Int32 ATA_FLAGS_DATA_IN = 1 << 1;
        private const Int32 ATA_FLAGS_DATA_OUT = 1 << 2;
        private const Int32 ATA_FLAGS_48BIT_COMMAND = 1 << 3;
        private const Int32 ATA_FLAGS_USE_DMA = 1 << 4;
        private const Int32 ATA_FLAGS_NO_MULTIPLE = 1 << 5;

        private const int FILE_DEVICE_CONTROLLER = 0x00000004;
        private const int IOCTL_SCSI_BASE = FILE_DEVICE_CONTROLLER;

        private const int FILE_READ_ACCESS = (0x0001);    // file & pipe
        private const int FILE_WRITE_ACCESS = (0x0002);    // file & pipe

        private const int METHOD_BUFFERED = 0;

        private const int IOCTL_ATA_PASS_THROUGH = 315436;
        private const int IOCTL_ATA_PASS_THROUGH_DIRECT = 315440;
        #endregion

        #region Public data for base class
        /// <summary>
        /// Result callback shared with the current test object; SetAction assigns both in one
        /// chained statement.
        /// </summary>
        public WearLevelTestResultEventHandler m_WearLevelTestResultEventHandler = null;

        #endregion

        #region Private data for SwitchLevel

        /// <summary>
        /// Strategy fields replaced as a group by SetAction; the public test methods below each
        /// forward to one of them.
        /// </summary>
        private WearLevelSupport m_SupportCheck = null;
        private WearLevelTest m_Test = null;
        private GetDefaultThreshold m_GetThreshold = null;
        private EnableCustimizedThreshold m_enableThreshold = null;

        private WEARLEVELMETHODID m_wlmethodID = WEARLEVELMETHODID.UNKNOWN;

        /// <summary>
        /// Static, so every instance shares the rules. Because the nested Tuple keys compare by
        /// reference, two entries with the same model and firmware can coexist, and lookups scan
        /// the table as GetMethodID does.
        /// </summary>
        public static Dictionary<Tuple<string, string>, int> m_dictWearLevelRule = new Dictionary<Tuple<string, string>, int>();
        /// <summary>
        /// Maps a method id to its parsed parameter list; Add is used, so a second method with the
        /// same id throws while loading.
        /// </summary>
        public static Dictionary<int, List<WLMethodParam>> m_dictWLMethods = new Dictionary<int, List<WLMethodParam>>();
        #endregion

        #region P/Invoke
        [System.Runtime.InteropServices.DllImport("NativeUtilities.dll", EntryPoint = "ReadEduranceIndicator")]
        static extern ReadLogResult ReadEduranceIndicator(Int32 index);
        #endregion

        #region private data for base class
        private ADCommonType.DiskDriveDetail m_DriveDetail = new ADCommonType.DiskDriveDetail();
        private uint m_WearLevelThresh = 90u;
        private List<ADCommonType.SMARTInfo> m_lSMARTInfo = new List<ADCommonType.SMARTInfo>();
        #endregion

        #region DiskDetailRetriever
        public DiskDetailRetriever next { get; set; }

        #endregion

        #region class and structure definition
        /// <summary>
        /// Nested pair type that hides System.Tuple inside this class; it has no Equals or
        /// GetHashCode override, so instances compare by reference.
        /// </summary>
        public class Tuple<T1, T2>
        {
            public T1 First { get; private set; }
            public T2 Second { get; private set; }
            internal Tuple(T1 first, T2 second)
            {
                First = first;
                Second = second;
            }
        }

        /// <summary>
        /// Four-value variant whose internal constructor limits creation to this assembly.
        /// </summary>
        public class Tuple<T1, T2, T3, T4>
        {
            public T1 First { get; private set; }
            public T2 Second { get; private set; }
            public T3 Third { get; private set; }
            public T4 Fourth { get; private set; }

            internal Tuple(T1 first, T2 second, T3 third, T4 fourth)
            {
                First = first;
                Second = second;
                Third = third;
                Fourth = fourth;
            }
        }

        #endregion

        #region Method Detection and Parameter data

        /// <summary>
        /// Values equal the numeric id attribute of a Method element. SetAction casts that id
        /// straight to this enum, so an id such as 7 becomes an unnamed value and takes the default
        /// branch.
        /// </summary>
        public enum WEARLEVELMETHODID
        {
            UNKNOWN = 0,
            SandiskU = 1,
            SandiskX = 2,
            NVME = 3
        }

        /// <summary>
        /// Holds one &lt;Parameter&gt; element: the id parsed as an integer, an optional name, the
        /// required type, and the element text as the value.
        /// </summary>
        public class WLMethodParam
        {
            public int m_iID;
            public string m_strName;
            public string m_strType;
            public string m_strValue;
            public WLMethodParam()
            {
            }
        }


        public enum WEARLEVELRESULT
        {
            None,
            Testing,
            Pass,
            Failed,
            Cancelled,
            Timeout,
            Warning,
            NotSupported
        }

        #endregion

        #region constructor and destructor
        /// <summary>
        /// Leaves m_GetThreshold and m_enableThreshold null, so GetDefaultThreshold and
        /// isEnableCustimizedThreshold need SetAction to run first.
        /// </summary>
        public WearLevel()
        {
            LogDebug.Log.i("[WearLevel]WearLevel(): checking if the drive support default method");
            m_SupportCheck = new DefaultCheckSupport();
            m_Test = new DefaultTest();

        }

        public WearLevel(string str_Model, string str_FW, HDDDriveType driveType, WearLevelTestResultEventHandler _WearLevelTestResultEventHandler)
        {

            LogDebug.Log.i("[WearLevel]WearLevel(): Now call SetAction()");
            // SetAction already catches its own exceptions; this catch only logs anything that
            // still escapes.
            try
            {
                LogDebug.Log.i("[WearLevel]WearLevel(): , drive name " + str_Model + ", firmware: " + str_FW);
                SetAction(str_Model, str_FW, driveType, _WearLevelTestResultEventHandler);
            }
            catch (Exception ex)
            {
                LogDebug.Log.i("[WearLevel]WearLevel(): Exception => " + ex.ToString());
            }
            LogDebug.Log.i("[WearLevel]WearLevel(): the end");
        }

        ~WearLevel()
        {
        }
        #endregion

        #region Base class methods

        /// <summary>
        /// Chooses the strategy set by drive type first, then by the XML rule table. A SATA drive
        /// whose model and firmware match a rule with id 2 gets the SandiskX objects. An NVMe type
        /// never reads the XML, and a drive with no match gets the default set.
        /// </summary>
        public void SetAction(string str_Model, string str_FW, HDDDriveType driveType, WearLevelTestResultEventHandler _WearLevelTestResultEventHandler)
        {
            try
            {
                LogDebug.Log.i("[WearLevel]SetAction(): , drive name " + str_Model + ", firmware: " + str_FW);
                WEARLEVELMETHODID wlmethodid = WEARLEVELMETHODID.UNKNOWN;
                int iMethodID = 0;
                bool rt = false;
                if (driveType == HDDDriveType.NVME_SSD || driveType == HDDDriveType.NVME_HDD ||
                    driveType == HDDDriveType.RAID0Component_NVME_SSD || driveType == HDDDriveType.RAID0Component_NVME_HDD ||
                    driveType == HDDDriveType.RAID0Component_OPTANE_NVME_SSD)
                {
                    wlmethodid = WEARLEVELMETHODID.NVME;
                }
                else
                {
                    iMethodID = 0;
                    // Reloads the XML on every call, clearing and refilling the shared static
                    // tables, so changes to the file apply from the next drive onward.
                    WearLevel.GetMethodList();
                    // On no match GetMethodID returns false with an id of 0, and the else branch
                    // selects UNKNOWN.
                    rt = WearLevel.GetMethodID(str_Model, str_FW, out iMethodID);

                    if (rt)
                    {
                        wlmethodid = (WEARLEVELMETHODID)iMethodID;
                    }
                    else
                    {
                        wlmethodid = WEARLEVELMETHODID.UNKNOWN;
                    }
                }
                LogDebug.Log.i("[WearLevel]SetAction(): Method id " + wlmethodid.ToString());
                switch (wlmethodid)
                {

                    case WEARLEVELMETHODID.SandiskU:
                        LogDebug.Log.i("[WearLevel]SetAction(): checking if the drive support method: " + wlmethodid.ToString());
                        m_SupportCheck = new SandiskUCheckSupport();
                        m_Test = new SandiskUTest();
                        m_GetThreshold = new SandiskUGetThreshold();
                        m_enableThreshold = new SandiskUEnableCustimizedThreshold();
                        ((SandiskUTest)m_Test).m_WearLevelTestResultEventHandler = m_WearLevelTestResultEventHandler = _WearLevelTestResultEventHandler;
                        break;
                    case WEARLEVELMETHODID.SandiskX:
                        LogDebug.Log.i("[WearLevel]SetAction(): checking if the drive support method: " + wlmethodid.ToString());
                        m_SupportCheck = new SandiskXCheckSupport();
                        m_Test = new SandiskXTest();
                        m_GetThreshold = new SandiskXGetThreshold();
                        m_enableThreshold = new SandiskXEnableCustimizedThreshold();
                        ((SandiskXTest)m_Test).m_WearLevelTestResultEventHandler = m_WearLevelTestResultEventHandler = _WearLevelTestResultEventHandler;
                        break;

                    case WEARLEVELMETHODID.NVME:
                        LogDebug.Log.i("[WearLevel]SetAction(): checking if the drive support NVME method");
                        m_SupportCheck = new NVMEWearLevelCheckSupport();
                        m_Test = new NVMEWearLevelTest();
                        m_GetThreshold = new NVMEWearLevelGetThreshold();
                        m_enableThreshold = new NVMEWearLevelEnableCustimizedThreshold();
                        ((NVMEWearLevelTest)m_Test).m_WearLevelTestResultEventHandler = m_WearLevelTestResultEventHandler = _WearLevelTestResultEventHandler;
                        break;
                    default:

                        LogDebug.Log.i("[WearLevel]SetAction(): checking if the drive support default method");
                        m_SupportCheck = new DefaultCheckSupport();
                        m_Test = new DefaultTest();
                        m_GetThreshold = new DefaultGetThreshold();
                        m_enableThreshold = new DefaultEnableCustimizedThreshold();
                        ((DefaultTest)m_Test).m_WearLevelTestResultEventHandler = m_WearLevelTestResultEventHandler = _WearLevelTestResultEventHandler;
                        break;
                }

            }
            catch (Exception ex)
            {
                // On failure only the support check and test fall back to defaults; the threshold
                // objects keep what they held before this call, possibly null.
                LogDebug.Log.i("[WearLevel]SetAction(): Exception => " + ex.ToString());
                LogDebug.Log.i("[WearLevel]SetAction(): Set default action");
                m_SupportCheck = new DefaultCheckSupport();
                m_Test = new DefaultTest();
            }
            LogDebug.Log.i("[WearLevel]SetAction(): the end.");
        }

        /// <summary>
        /// Forwards to the support check chosen by the last SetAction and returns its answer
        /// unchanged.
        /// </summary>
        public bool CheckSupportWearLevel(ADCommonType.DiskDriveDetail _detail)
        {
            bool rt = false;
            rt = m_SupportCheck.CheckSupport(_detail);
            return rt;
        }

        public void DoWearLevelTest(ADCommonType.DiskDriveDetail _detail, uint _WearLevelThresh)
        {
            m_Test.Test(_detail, _WearLevelThresh);
        }


        public uint GetDefaultThreshold()
        {
            return m_GetThreshold.GetDefaultThreshold();
        }

        public bool isEnableCustimizedThreshold()
        {
            return m_enableThreshold.isEnableCustimizedThreshold();
        }


        /// <summary>
        /// Calls SetAction for each drive with a null result handler, so this pass only computes
        /// the support flag and runs no test. After the loop the instance keeps the strategies of
        /// the last drive that had a device ID.
        /// </summary>
        public void Retrieve(List<DiskDriveDetail> DiskDetailList)
        {
            foreach (var detail in DiskDetailList)
            {
                LogDebug.Log.i("[ATAWearLevel] Retrieve(): Now ready to detect if the drive " +
                    detail.m_ModelName + "( SN: " + detail.m_SerialNum + ", FW: " + detail.m_FirmwareVer + ") ");
                try
                {
                    // Drives without a device ID keep their existing support flag.
                    if (detail.m_DiskDeviceID != null && detail.m_DiskDeviceID != String.Empty)
                    {
                        SetAction(detail.m_ModelName, detail.m_FirmwareVer, detail.driveType, null);
                        detail.wearLevel.m_IsSupportWearLevel = CheckSupportWearLevel(detail);
                    }
                }
                catch (Exception Ex)
                {
                    LogDebug.Log.i("[ATAWearLevel] Retrieve(): Exception ==> " + Ex.ToString());
                }
            }
            // Called once after all drives, with the same list.
            this.TrySuccessor(DiskDetailList);
        }

        /// <summary>
        /// Parses one Method element into the two tables; GetMethodList ignores the return value.
        /// </summary>
        public static bool GetMethodTag(XElement _xeleMethod,
                                        Dictionary<Tuple<string, string>, int> _dictWearLevelRule,
                                        Dictionary<int, List<WLMethodParam>> _dictWLMethods)
        {
            bool rt = false;
            try
            {

                XAttribute xattrMethodId = _xeleMethod.Attribute("id");
                string strmethodid = string.Empty;
                if (xattrMethodId == null)
                {
                    LogDebug.Log.i("[WearLevel]GetMethodTag(): No method id was found, so continue to read the next tag.");
                    rt = false;
                    return rt;
                }
                //method id
                strmethodid = xattrMethodId.Value;
                if (strmethodid == null)
                {
                    LogDebug.Log.i("[WearLevel]GetMethodTag(): method id (string) was null, so continue to read the next tag.");
                    rt = false;
                    return rt;
                }
                int iMethodID = 0;
                try
                {
                    // Convert.ToInt32 rejects non-numeric text, and the whole Method element is
                    // then skipped, its drives included.
                    iMethodID = Convert.ToInt32(strmethodid);
                }
                catch (Exception convertex)
                {
                    LogDebug.Log.i("[WearLevel]GetMethodTag(): incorrect format of method id (string), so continue to read the next tag.");
                    rt = false;
                    return rt;
                }
                //method name
                XAttribute xattrMethodName = _xeleMethod.Attribute("name");
                string strmethodname = string.Empty;
                if (xattrMethodName == null)
                {
                    LogDebug.Log.i("[WearLevel]GetMethodList(): No method name was found, so we set the method name as empty string. ");
                    strmethodname = string.Empty;
                }
                else
                {
                    strmethodname = xattrMethodName.Value;
                }

                if (strmethodname == null)
                {
                    LogDebug.Log.i("[WearLevel]GetMethodList(): method name string was null, so we set the string as empty string. ");
                    strmethodname = string.Empty;
                }

                //Parameters tag
                List<WLMethodParam> listparam = new List<WLMethodParam>();
                // Parameters collected before an invalid one stay in listparam even when this
                // returns false.
                bool readparamok = WearLevel.GetParametersTag(_xeleMethod, listparam);
                if (readparamok)
                {
                    // Dictionary.Add throws for an id already registered; the outer catch logs it
                    // and this Method's drives are never read.
                    _dictWLMethods.Add(iMethodID, listparam);

                }


                // Drive rules are registered under the id even when the parameters failed.
                bool readdriveok = WearLevel.GetDrivesTag(iMethodID, _xeleMethod, _dictWearLevelRule);


                // A method whose parameters failed but whose drives loaded still gets an entry,
                // holding whatever parameters were collected, possibly none.
                if (readdriveok && !_dictWLMethods.ContainsKey(iMethodID))
                {
                    _dictWLMethods.Add(iMethodID, listparam);
                }

            }

            catch (Exception Ex)
            {
                LogDebug.Log.i("[WearLevel]GetMethodList(): Exception => " + Ex.ToString());

            }
            return rt;
        }

        /// <summary>
        /// Appends each &lt;Parameter&gt; of every &lt;Parameters&gt; child to _listparam. Returns
        /// true only if each set it meets reads completely, and false for a method with no
        /// &lt;Parameters&gt; at all.
        /// </summary>
        public static bool GetParametersTag(XElement _xeleMethod, List<WLMethodParam> _listparam)
        {
            bool rt = false;
            try
            {
                LogDebug.Log.i("[WearLevel]GetParametersTag(): Start parsing the Parameters tag.");
                var xeleParamSet =
                (
                    from xeleParamSet_tmp in _xeleMethod.Elements("Parameters")
                    select xeleParamSet_tmp
                );

                foreach (var xeleParamSet_tmp in xeleParamSet)
                {
                    var xeleParams =
                    (
                        from xeleParam in xeleParamSet_tmp.Elements("Parameter")
                        select xeleParam
                    );

                    foreach (var xeleParam in xeleParams)
                    {
                        string strparamvalue = xeleParam.Value;
                        // The first parameter that lacks an id or a type, or has empty text, ends
                        // parsing with false; entries added before it remain in the list.
                        XAttribute xattrParamID = xeleParam.Attribute("id");
                        string strparamid = string.Empty;
                        if (xattrParamID == null)
                        {
                            LogDebug.Log.i("[WearLevel]GetParametersTag(): At lease one parameter information was incorrect => ID was not found, so continue to read the next tag.");
                            rt = false;
                            return rt;
                        }

                        strparamid = xattrParamID.Value;
                        if (strparamid == null)
                        {
                            LogDebug.Log.i("[WearLevel]GetParametersTag(): At lease one parameter information was incorrect => ID string was null, so continue to read the next tag.");
                            rt = false;
                            return rt;
                        }




                        XAttribute xattrParamType = xeleParam.Attribute("type");
                        string strparamtype = string.Empty;
                        if (xattrParamType == null)
                        {
                            LogDebug.Log.i("[WearLevel]GetParametersTag(): At lease one parameter information was incorrect => type was not found, so continue to read the next tag.");
                            rt = false;
                            return rt;
                        }

                        strparamtype = xattrParamType.Value;
                        if (strparamtype == null)
                        {
                            LogDebug.Log.i("[WearLevel]GetParametersTag(): At lease one parameter information was incorrect => type string was null, so continue to read the next tag.");
                            rt = false;
                            return rt;
                        }

                        if (strparamvalue == null || strparamvalue == string.Empty)
                        {
                            LogDebug.Log.i("[WearLevel]GetParametersTag(): At lease one parameter information was incorrect => no parameter value was found, so continue to read the next tag.");
                            rt = false;
                            return rt;
                        }




                        XAttribute xattrParamName = xeleParam.Attribute("name");
                        string strparamname = string.Empty;
                        if (xattrParamName == null)
                        {
                            LogDebug.Log.i("[WearLevel]GetParametersTag(): parameter name was not found, so set the string to empty string.");
                            strparamname = string.Empty;
                        }
                        else
                        {
                            strparamname = xattrParamName.Value;
                        }


                        if (strparamname == null)
                        {
                            LogDebug.Log.i("[WearLevel]GetParametersTag(): parameter name was null, so set the string to empty string.");
                            strparamname = string.Empty;
                        }

                        // With a null list the elements are still validated, but nothing is
                        // stored.
                        if (_listparam != null)
                        {
                            WearLevel.WLMethodParam param = new WLMethodParam();
                            // A non-numeric id throws here, and the catch below turns that into
                            // false.
                            param.m_iID = Convert.ToInt32(strparamid);
                            param.m_strName = strparamname;
                            param.m_strType = strparamtype;
                            param.m_strValue = strparamvalue;
                            _listparam.Add(param);
                        }

                    }

                    // Reached only when every parameter in this set passed; a later bad set still
                    // returns false through its early return.
                    rt = true;

                }
            }
            catch (Exception Ex)
            {
                LogDebug.Log.i("[WearLevel]GetParametersTag(): Exception => " + Ex.ToString());
                rt = false;
            }

            LogDebug.Log.i("[WearLevel]GetParametersTag(): Finish parsinig the Parameters tag.");
            return rt;

        }

        /// <summary>
        /// Adds one rule per &lt;Drive&gt; element, keyed by the element text and firmware
        /// attribute, to the table passed as the third argument. Returns true once any rule has
        /// been added.
        /// </summary>
        public static bool GetDrivesTag(int _iMethodId, XElement _xeleMethod, Dictionary<Tuple<string, string>, int> _dictWLMethods)
        {
            bool rt = false;
            try
            {
                //Drive tag
                LogDebug.Log.i("[WearLevel]GetParametersTag(): Start parsing the Drives tag.");
                var xeleDriveSet =
                (
                    from xeleDriveSet_tmp in _xeleMethod.Elements("Drives")
                    select xeleDriveSet_tmp
                );
                foreach (var xeleDriveSet_tmp in xeleDriveSet)
                {
                    var xeleDrives =
                    (
                        from xeleDrive in xeleDriveSet_tmp.Elements("Drive")
                        select xeleDrive
                    );
                    foreach (var xeleDrive in xeleDrives)
                    {

                        string strdrivename = xeleDrive.Value;
                        // A drive element with empty text is skipped rather than failing the whole
                        // method.
                        if (strdrivename == null || strdrivename == string.Empty)
                        {
                            LogDebug.Log.i("[WearLevel]GetDrivesTag(): At lease one drive information was incorrect => no drive name was found, so continue to read the next tag.");
                            continue;
                        }



                        XAttribute xattrFW = xeleDrive.Attribute("firmware");
                        string strfw = string.Empty;
                        // A missing firmware is stored as empty, which GetMethodID treats as
                        // matching any firmware.
                        if (xattrFW == null)
                        {
                            LogDebug.Log.i("[WearLevel]GetDrivesTag(): No firmware information was found, so set the string to empty string.");
                            strfw = string.Empty;
                        }
                        else
                        {
                            strfw = xattrFW.Value;
                        }


                        if (strfw == null)
                        {
                            LogDebug.Log.i("[WearLevel]GetDrivesTag(): firmware information string is null, so set the string to empty string.");
                            strfw = string.Empty;
                        }

                        XAttribute xattrType = xeleDrive.Attribute("type");
                        string strtype = string.Empty;
                        if (xattrType == null)
                        {
                            LogDebug.Log.i("[WearLevel]GetDrivesTag(): No drive type was found, so set the string to empty string.");
                            strtype = string.Empty;
                        }
                        else
                        {
                            strtype = xattrType.Value;
                        }

                        if (strtype == null)
                        {
                            LogDebug.Log.i("[WearLevel]GetDrivesTag(): the drive type string is null, so set the string to empty string.");
                            strtype = string.Empty;
                        }

                        if (_dictWLMethods != null)
                        {
                            // A repeated model and firmware never makes Add throw, because each
                            // new Tuple is a distinct key.
                            _dictWLMethods.Add(new Tuple<string, string>(strdrivename, strfw), _iMethodId);
                            rt = true;
                        }
                    }

                }
                LogDebug.Log.i("[WearLevel]GetParametersTag(): Finish parsinig the Drives tag.");
            }
            catch (Exception Ex)
            {
                LogDebug.Log.i("[WearLevel]GetDrivesTag(): Exception => " + Ex.ToString());
                rt = false;
            }
            return rt;
        }

        /// <summary>
        /// Returns true only when both tables end up non-empty after loading.
        /// </summary>
        public static bool GetMethodList()
        {
            bool rt = false;
            string fpath = string.Empty;
            try
            {
                LogDebug.Log.i("[WearLevel]GetMethodList(): Now load the xml file from " + fpath);
                // The resulting path depends on the working directory at the time of the call.
                fpath = Directory.GetCurrentDirectory() + "\\" + WearLevel.m_fname_AttList;
                // Clearing before loading means a missing or malformed file leaves both tables
                // empty, so every later lookup fails.
                m_dictWearLevelRule.Clear();
                m_dictWLMethods.Clear();
                var root = XElement.Load(fpath);
                LogDebug.Log.i("[WearLevel]GetMethodList(): Step 1: Load the specific attribute set.");

                //Method tag
                var xeleMethods =
                (
                    from xeleMethod in root.Elements("Method")
                    select xeleMethod
                );

                
                // Each Method element is parsed on its own; one bad element does not stop the
                // others.
                foreach (var xeleMethod in xeleMethods)
                {
                    GetMethodTag(xeleMethod, m_dictWearLevelRule, m_dictWLMethods);
                }


                if (m_dictWearLevelRule.Count() > 0
                &&
                m_dictWLMethods.Count() > 0
                )
                {
                    rt = true;
                }

            }
            catch (Exception Ex)
            {
                LogDebug.Log.i("[WearLevel]GetMethodList(): Exception => " + Ex.ToString());
                LogDebug.Log.i("[WearLevel]GetMethodList(): Error occurs when loading the xml file.");
            }

            LogDebug.Log.i("[WearLevel]GetMethodList(): Finish loading the xml file.");
            return rt;
        }

        /// <summary>
        /// Scans for the first rule whose model equals _strModelname exactly and case-sensitively
        /// and whose firmware is empty or equal. With rules ("M1","")→1 and ("M1","F2")→2, drive M1
        /// with firmware F2 gets whichever rule the scan reaches first.
        /// </summary>
        public static bool GetMethodID(string _strModelname, string _strFirmware, out int _iMethodID)
        {
            bool rt = false;
            int iMethodID = 0;
            // Assigned first, so the out value is 0 on every path without a match, including an
            // exception.
            _iMethodID = iMethodID;
            try
            {
                LogDebug.Log.i("[WearLevel]GetMethodID(): Now search the method id for: " + _strModelname + "(FW: " + _strFirmware + ")");
                //search 
                foreach (var kvp in m_dictWearLevelRule)
                {
                    bool matchmodelname = true;
                    bool matchfirmware = true;
                    if (kvp.Key.First == _strModelname)
                    {
                        //search method id from specific model
                        if (kvp.Key.Second != string.Empty)
                        {
                            //need to check firmware...
                            if (kvp.Key.Second == _strFirmware)
                            {
                                matchfirmware = true;
                            }
                            else
                            {
                                matchfirmware = false;
                            }
                        }
                        else
                        {
                            matchfirmware = true;
                        }
                    }
                    else
                    {
                        matchmodelname = false;
                    }

                    if (matchmodelname)
                    {
                        if (matchfirmware)
                        {
                            _iMethodID = iMethodID = kvp.Value;
                            rt = true;
                            LogDebug.Log.i("[WearLevel]GetMethodID(): method id found for: " + _strModelname + "(FW: " + _strFirmware + ") => " + iMethodID);
                            break;
                        }

                    }


                }

                LogDebug.Log.i("[WearLevel]GetMethodID(): Now finish searching the method id for: " + _strModelname + "(FW: " + _strFirmware + ")");
            }
            catch (Exception Ex)
            {
                LogDebug.Log.i("[WearLevel]GetMethodID(): Exception => " + Ex.ToString());
            }

            return rt;
        }

        /// <summary>
        /// Scans the given table for _iMethodID. On a miss the out list is a new empty list and the
        /// method returns false. On a hit the stored list object itself is handed out, so any
        /// change the caller makes also changes the table.
        /// </summary>
        public static bool GetParameterList(Dictionary<int, List<WLMethodParam>> _dictWLMethods, int _iMethodID, out List<WLMethodParam> _listParam)
        {
            bool rt = false;
            _listParam = new List<WLMethodParam>();
            try
            {
                LogDebug.Log.i("[WearLevel]GetParameterList(): Now search the parameter list for method id: " + _iMethodID);
                //search
                foreach (var kvp in _dictWLMethods)
                {
                    if (kvp.Key == _iMethodID)
                    {
                        LogDebug.Log.i("[WearLevel]GetParameterList(): parameter list found for method id : " + _iMethodID);
                        _listParam = kvp.Value;
                        rt = true;
                        break;
                    }
                }

                LogDebug.Log.i("[WearLevel]GetParameterList(): Finish searching the parameter list for method id: " + _iMethodID);

            }
            catch (Exception Ex)
            {
                LogDebug.Log.i("[WearLevel]GetParameterList(): Exception => " + Ex.ToString());
            }

            return rt;
        }
        #endregion
    }
}

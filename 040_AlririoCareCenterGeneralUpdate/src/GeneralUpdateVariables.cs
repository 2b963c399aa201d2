/*
 * Loads the update list XML at GeneralUpdataCommTool.LISTXML_PATH into GeneralUpdateItem objects,
 * and declares plain data classes for a preload log report. Constructing
 * GeneralUpdateXMLManagement runs ReadListXML at once. That method turns each ItemInfomations
 * element into one item through small helpers that read child element text. The helpers log
 * failures and fall back to empty strings, zero or empty lists, so a missing element does not stop
 * the read. The two Enum.Parse fields have no such fallback, and a bad value there ends the read.
 * PreloadLogInformationStruct only nests data holders: SCLInformation gathers one chipset record
 * plus lists of module, local hardware and local software records.
 */
using Alririo.CareCenter.PelroRix;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using Alririo.CareCenter.BITS;
using Alririo.CareCenter.CommTool;
using Alririo.SharpBITS.Base;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Xml;
using System.Net.Security;
using System.IO;
using ACCUtilities;
using System.Security.Cryptography.X509Certificates;


namespace Alririo.CareCenter.GeneralUpdate
{
    // GeneralUpdate XML format
    // | GeneralUpdataList
    // |--ListItem
    //     |--ItemInfomations
    //         |--ItemID (1)
    //	       |--FileID
    //	       |--Name
    //	       |--Description
    //	       |--Version
    //	       |--Size
    //	       |--Driver
    //	       |--Category
    //	       |--Vendor
    //	       |--Progress
    //	       |--ProgressState
    //	       |--HWIDList
    //	          |--item (1)
    //	             |--HWID (1)
    //	             |--HWID (2)
    //         |--MatchHWID
    //	       |--SupportedOS
    //             |--OS (1)
    //                |--ID (1)
    //                |--VsersionMax (1)
    //                |--VsersionMin (1)
    //                |--VsersionMax (2)
    //                |--VsersionMin (2)
    //	       |--Date
    //	       |--Path

    #region XML Management

    class GeneralUpdateXMLManagement
    {
        /// <summary>
        /// Filled only by appending, from ReadListXML and WriteListXML, and never cleared here.
        /// </summary>
        private List<GeneralUpdateItem> _lListXMLItmes;
        /// <summary>
        /// Returns the same list instance rather than a copy, so callers can read and change the
        /// stored items directly.
        /// </summary>
        public List<GeneralUpdateItem> m_lListXMLItmes { get { return _lListXMLItmes; } }
        /// <summary>
        /// ReadListXML returns Read_Complete, Read_Fail or XMLFile_NotExist. WriteListXML returns
        /// Write_Complete or Write_Fail.
        /// </summary>
        public enum STATUS { Read_Complete, Read_Fail, Write_Complete, Write_Fail, XMLFile_NotExist }
        /// <summary>
        /// Shared by ReadListXML and WriteListXML. Each Load replaces whatever the document held
        /// before.
        /// </summary>
        private XmlDocument _XmlDoc = new XmlDocument();

        /// <summary>
        /// The read happens during construction and its STATUS is discarded. A caller can only tell
        /// a failed or skipped read by an empty or short m_lListXMLItmes.
        /// </summary>
        public GeneralUpdateXMLManagement()
        {
            _lListXMLItmes = new List<GeneralUpdateItem>();
            _XmlDoc = new XmlDocument();

            ReadListXML();
        }

        private STATUS ReadListXML()
        {

            // Only the folder is checked, not the file. If the folder exists but the file does
            // not, Load throws and the method returns Read_Fail instead of XMLFile_NotExist.
            if (!Directory.Exists(Path.GetDirectoryName(GeneralUpdataCommTool.LISTXML_PATH)))
                return STATUS.XMLFile_NotExist;
            else
            {

                try
                {
                    _XmlDoc.Load(GeneralUpdataCommTool.LISTXML_PATH);

                    // Only ItemInfomations elements under the GeneralUpdataList root and ListItem
                    // are read. If nothing matches, the method still returns Read_Complete with no
                    // items added.
                    foreach (XmlNode ModuleInfoItem in _XmlDoc.SelectNodes("GeneralUpdataList/ListItem/ItemInfomations"))
                    {
                        // Most fields go through helpers that return "" or 0 when an element is
                        // missing. Type (from Driver) and ProgressState go through Enum.Parse,
                        // which throws on empty or unknown text, and that jumps to the outer
                        // catch. For example, if the third item has an empty Driver, the first two
                        // items stay in the list and the method returns Read_Fail.
                        _lListXMLItmes.Add(new GeneralUpdateItem
                        {
                            ItemID = GetXMLNodeTextToInt32(ModuleInfoItem, "ItemID"),
                            strFileID = GetXMLNodeTextToString(ModuleInfoItem, "FileID"),
                            strName = GetXMLNodeTextToString(ModuleInfoItem, "Name"),
                            strDescription = GetXMLNodeTextToString(ModuleInfoItem, "Description"),
                            strVersion = GetXMLNodeTextToString(ModuleInfoItem, "Version"),
                            strSize = GetXMLNodeTextToString(ModuleInfoItem, "Size"),
                            strProvider = GetXMLNodeTextToString(ModuleInfoItem, "Vendor"),
                            strCategory = GetXMLNodeTextToString(ModuleInfoItem, "Category"),
                            Type = (GeneralUpdateItem.SOURCE_TYPE)Enum.Parse(typeof(GeneralUpdateItem.SOURCE_TYPE), GetXMLNodeTextToString(ModuleInfoItem, "Driver"), true),
                            strProgress = GetXMLNodeTextToString(ModuleInfoItem, "Progress"),
                            ProgressState = (GeneralUpdateItem.PROGRESS_STATUS)Enum.Parse(typeof(GeneralUpdateItem.PROGRESS_STATUS), GetXMLNodeTextToString(ModuleInfoItem, "ProgressState"), true),
                            lHWID = GetXMLNodeTextToList(ModuleInfoItem, "HWIDList", "item"),
                            strMatchHWID = GetXMLNodeTextToString(ModuleInfoItem, "MatchHWID"),
                            lSupportedOS = GetXMLNodeTextToListOS(ModuleInfoItem, "SupportedOS", "OS"),
                            strDate = GetXMLNodeTextToString(ModuleInfoItem, "Date"),
                            strURL = GetXMLNodeTextToString(ModuleInfoItem, "Path"),
                            uTotalBytes = GetXMLNodeTextToInt64(ModuleInfoItem, "TotalSize"),
                            uTransferredBytes = GetXMLNodeTextToInt64(ModuleInfoItem, "TransferredSize")
                        });

                    }

                    return STATUS.Read_Complete;
                }
                catch (Exception e)
                {
                    // Logs the exception and reports failure. Items added before the exception are
                    // kept.
                    LogDebug.Log.e("[GeneralUpdateXMLManagement.ReadListXML] (catch) Read XML fail.", e); return STATUS.Read_Fail;
                }
            }
        }


        /// <summary>
        /// Builds one OSItemInfomation per OS element under Nodekey. Only ID is filled. It takes
        /// the trimmed text of the ID child element, or of the whole OS element when it has no ID
        /// child. Version limit children are not used. If the
        /// Nodekey element is absent, SelectNodes matches nothing and an empty list is returned.
        /// </summary>
        private List<OSItemInfomation> GetXMLNodeTextToListOS(XmlNode Node, string Nodekey, string subkey)
        {
            List<OSItemInfomation> lList = new List<OSItemInfomation>();
            try
            {
                foreach (XmlNode OItem in Node.SelectNodes(Nodekey + "/" + subkey))
                {
                    OSItemInfomation qOSItemInfomation = new OSItemInfomation();

                    // Any exception while reading one OS entry leaves its ID empty, but the entry
                    // is still added, so the list keeps one element per OS node.
                    try
                    {
                        {
                            qOSItemInfomation.ID = OItem["ID"] != null ? OItem["ID"].InnerText.Trim() : OItem.InnerText.Trim();
                        }
                    }
                    catch
                    {
                        qOSItemInfomation.ID = string.Empty;
                    }
                   
                    lList.Add(qOSItemInfomation);
                }
            }
            catch (Exception e)
            {
                // On an outer failure the entries collected so far are returned, not an empty
                // list.
                LogDebug.Log.e("[GeneralUpdateXMLManagement.GetXMLNodeText]1 Read XML node fail.", e);
            }
            return lList;
        }

        /// <summary>
        /// Returns one string per HWID child of each subkey element, or the subkey element's own
        /// text when it has no HWID children. Gives an empty list when nothing matches.
        /// </summary>
        private List<string> GetXMLNodeTextToList(XmlNode Node, string Nodekey, string subkey)
        {
            List<string> lList = new List<string>();
            try
            {
                foreach (XmlNode HIDItem in Node.SelectNodes(Nodekey + "/" + subkey))
                {
                    // Example: <item><HWID>A</HWID><HWID>B</HWID></item><item>C</item> gives ["A",
                    // "B", "C"]. The element's own text is used only when it has no HWID children.
                    XmlNodeList HWIDNodes = HIDItem.SelectNodes("HWID");
                    if (HWIDNodes.Count == 0)
                        lList.Add(HIDItem.InnerText.Trim());
                    else
                        foreach (XmlNode HWIDNode in HWIDNodes)
                            lList.Add(HWIDNode.InnerText.Trim());
                }
            }
            catch (Exception e)
            {
                LogDebug.Log.e("[GeneralUpdateXMLManagement.GetXMLNodeText]2 Read XML node fail.", e);
            }
            return lList;
        }

        private string GetXMLNodeTextToString(XmlNode Node, string key)
        {
            try
            {
                // The indexer returns null when no child element has that name. The resulting
                // exception is caught and logged, so every absent optional element writes a log
                // entry and yields "".
                return Node[key].InnerText.Trim();
            }
            catch (Exception e)
            {
                LogDebug.Log.e("[GeneralUpdateXMLManagement.GetXMLNodeText]3 Read XML node fail.", e);
                return string.Empty;
            }
        }

        private int GetXMLNodeTextToInt32(XmlNode Node, string key)
        {
            try
            {
                // "12" gives 12. An empty value, a missing element, non-numeric text, or a number
                // above Int32.MaxValue all give 0 after a log entry, so 0 cannot be told apart
                // from a read failure.
                return Convert.ToInt32(Node[key].InnerText.Trim());
            }
            catch (Exception e)
            {
                LogDebug.Log.e("[GeneralUpdateXMLManagement.GetXMLNodeText]4 Read XML node fail.", e);
                return 0;
            }
        }

        private ulong GetXMLNodeTextToInt64(XmlNode Node, string key)
        {
            try
            {
                // Parses as unsigned 64-bit. "1048576" gives 1048576, while "-1" overflows and
                // gives 0, as does any missing or non-numeric TotalSize or TransferredSize.
                return Convert.ToUInt64(Node[key].InnerText.Trim());
            }
            catch (Exception e)
            {
                LogDebug.Log.e("[GeneralUpdateXMLManagement.GetXMLNodeText]5 Read XML node fail.", e);
                return 0;
            }
        }

        /// <summary>
        /// Replaces the text of the first child named TagName. When that child is missing, the null
        /// indexer throws and the catch path creates and appends a new element instead. That only
        /// happens when Text has a non-whitespace character, so a blank value for a missing tag
        /// adds nothing. Only the in-memory document changes, since this method does not save it.
        /// </summary>
        private void WriteXMLNodeText(XmlDocument XmlDoc, XmlNode ModuleInfoItem, string TagName, string Text)
        {
            try
            {
                ModuleInfoItem[TagName].InnerText = Text;
            }
            catch (Exception e)
            {
                LogDebug.Log.e("[GeneralUpdateXMLManagement.WriteXMLNodeText] Write XML \"" + TagName + "\" node not exist.", e);
                if (!Text.Equals(string.Empty) && !Text.Trim().Equals(String.Empty))
                {
                    XmlElement TagNode = XmlDoc.CreateElement(TagName);
                    TagNode.InnerText = Text;
                    ModuleInfoItem.AppendChild(TagNode);
                }
            }
        }

        /// <summary>
        /// Loads and parses the file the same way ReadListXML does and saves nothing. The list is
        /// not cleared first, so running it after the constructor's read appends every item a
        /// second time.
        /// </summary>
        private STATUS WriteListXML()
        {
            try
            {
                // Unlike ReadListXML there is no folder check, so a missing file or folder throws
                // here and returns Write_Fail.
                _XmlDoc.Load(GeneralUpdataCommTool.LISTXML_PATH);

                foreach (XmlNode ModuleInfoItem in _XmlDoc.SelectNodes("GeneralUpdataList/ListItem/ItemInfomations"))
                    _lListXMLItmes.Add(new GeneralUpdateItem
                    {
                        ItemID = GetXMLNodeTextToInt32(ModuleInfoItem, "ItemID"),
                        strFileID = GetXMLNodeTextToString(ModuleInfoItem, "FileID"),
                        strName = GetXMLNodeTextToString(ModuleInfoItem, "Name"),
                        strDescription = GetXMLNodeTextToString(ModuleInfoItem, "Description"),
                        strVersion = GetXMLNodeTextToString(ModuleInfoItem, "Version"),
                        strSize = GetXMLNodeTextToString(ModuleInfoItem, "Size"),
                        strProvider = GetXMLNodeTextToString(ModuleInfoItem, "Vendor"),
                        strCategory = GetXMLNodeTextToString(ModuleInfoItem, "Category"),
                        Type = (GeneralUpdateItem.SOURCE_TYPE)Enum.Parse(typeof(GeneralUpdateItem.SOURCE_TYPE), GetXMLNodeTextToString(ModuleInfoItem, "Driver"), true),
                        strProgress = GetXMLNodeTextToString(ModuleInfoItem, "Progress"),
                        ProgressState = (GeneralUpdateItem.PROGRESS_STATUS)Enum.Parse(typeof(GeneralUpdateItem.PROGRESS_STATUS), GetXMLNodeTextToString(ModuleInfoItem, "ProgressState"), true),
                        lHWID = GetXMLNodeTextToList(ModuleInfoItem, "HWIDList", "item"),
                        strMatchHWID = GetXMLNodeTextToString(ModuleInfoItem, "MatchHWID"),
                        lSupportedOS = GetXMLNodeTextToListOS(ModuleInfoItem, "SupportedOS", "OS"),
                        strDate = GetXMLNodeTextToString(ModuleInfoItem, "Date"),
                        strURL = GetXMLNodeTextToString(ModuleInfoItem, "Path"),
                        uTotalBytes = GetXMLNodeTextToInt64(ModuleInfoItem, "TotalSize"),
                        uTransferredBytes = GetXMLNodeTextToInt64(ModuleInfoItem, "TransferredSize")
                    });


                return STATUS.Write_Complete;
            }
            catch (Exception e)
            {
                LogDebug.Log.e("[GeneralUpdateXMLManagement.ReadListXML] (catch) Read XML fail.", e); return STATUS.Write_Fail;
            }
        }
    }

    #endregion

    #region GetCACLog


    /// <summary>
    /// Holds no state of its own. It only groups the nested record types used for one preload log
    /// report.
    /// </summary>
    public class PreloadLogInformationStruct
    {

        public PreloadLogInformationStruct()
        {
        }

        /// <summary>
        /// One report: header strings, a single chipset record and three record lists. The
        /// constructor creates all four objects, so the Add methods and Clear can use them without
        /// null checks.
        /// </summary>
        public class SCLInformation
        {
            public ChipsetInformation qChipsetInformation;
            public List<ModuleInformation> ModuleList;
            public List<LocalHWInformation> LocalHWList;
            public List<LocalSWInformation> LocalSoftwareList;

            public string ProjectName = string.Empty;
            public string OSSKU = string.Empty;
            public string SCLVersion = string.Empty;
            public string DateTime = string.Empty;
            public string ModelName = string.Empty;
            public string FileName = string.Empty;
            public string HWCheckerTool_Version = string.Empty;

            public SCLInformation()
            {
                qChipsetInformation = new ChipsetInformation();
                ModuleList = new List<ModuleInformation>();
                LocalHWList = new List<LocalHWInformation>();
                LocalSoftwareList = new List<LocalSWInformation>();
            }

            public void AddModule(ModuleInformation item)
            {
                ModuleList.Add(item);
            }

            public void AddLocalHW(LocalHWInformation item)
            {
                LocalHWList.Add(item);
            }

            public void AddLocalSoftware(LocalSWInformation item)
            {
                LocalSoftwareList.Add(item);
            }

            /// <summary>
            /// Resets the header strings and empties the lists in place, so other holders of the
            /// same list references also see them empty. HWCheckerTool_Version and
            /// qChipsetInformation are left unchanged.
            /// </summary>
            public void Clear()
            {
                ProjectName = string.Empty;
                OSSKU = string.Empty;
                SCLVersion = string.Empty;
                DateTime = string.Empty;
                ModelName = string.Empty;
                FileName = string.Empty;
                ModuleList.Clear();
                LocalHWList.Clear();
                LocalSoftwareList.Clear();
            }
        }

        public class ChipsetInformation
        {
            public string Provider = string.Empty;
            public string Version = string.Empty;
        }
        /// <summary>
        /// One module's check data, with its hardware ID lists kept both as single strings and as
        /// lists, plus the outcome of the check in CheckResult.
        /// </summary>
        public class ModuleInformation
        {
            public string ModuleNumber = string.Empty;
            public string Category = string.Empty;
            public string Provider = string.Empty;
            public string LocalVersion = string.Empty;
            public string PackageVersion = string.Empty;
            public string DrvierVersion = string.Empty;
            public string HWIDs = string.Empty;
            public string MatchHWID = string.Empty;
            public string IsAutoCheckHWID = string.Empty;        //AcpiIgnored
            public string IsInstalledComplete = string.Empty;    //AcpiDriversNotInstalled
            /// <summary>
            /// The constructor replaces HWIDList and MatchHWList with the caller's arguments, so
            /// these initial lists are discarded and a null argument leaves the field null.
            /// ModelList is not set by the constructor, so it always starts as a new empty list.
            /// </summary>
            public List<string> HWIDList = new List<string>();
            public List<string> MatchHWList = new List<string>();
            public List<string> ModelList = new List<string>();
            public CHECKRESULT CheckResult = CHECKRESULT.None;

            public ModuleInformation(string _strModuleNumber, string _strCategory, string _strProvider, string _strPackageVersion, string _strDrvierVersion,
            string _strHWIDs, List<string> _lHWIDList, string _strMatchHWID, List<string> _lMatchHWList, string _strLocalVersion,
            string _strIsAutoCheckHWID, string _strIsInstalledComplete, CHECKRESULT _qResult)
            {
                ModuleNumber = _strModuleNumber;
                Category = _strCategory;
                Provider = _strProvider;
                HWIDs = _strHWIDs;
                // Stores the caller's list reference, so later changes the caller makes to that
                // list show up here too.
                HWIDList = _lHWIDList;
                MatchHWID = _strMatchHWID;
                MatchHWList = _lMatchHWList;
                LocalVersion = _strLocalVersion;
                PackageVersion = _strPackageVersion;
                DrvierVersion = _strDrvierVersion;
                CheckResult = _qResult;
                IsAutoCheckHWID = _strIsAutoCheckHWID;
                IsInstalledComplete = _strIsInstalledComplete;
            }
            /// <summary>
            /// None is the field default, but the constructor always sets CheckResult from
            /// _qResult.
            /// </summary>
            public enum CHECKRESULT
            {
                Match,
                VersionDifferent,
                HWIDFail,
                Error,
                None
            }
        }

        public class LocalHWInformation
        {
            public string HwareID = string.Empty;
            public string HwareClass = string.Empty;
            public string HwareDescription = string.Empty;
            public string DriverProvider = string.Empty;
            public string DriverVersion = string.Empty;
            /// <summary>
            /// Has no initializer. It holds whatever list the constructor receives, by reference,
            /// including null.
            /// </summary>
            public List<string> AllHwareIDs;

            public LocalHWInformation(string _strHwareID, string _strHwareClass, string _strHwareDescription,
            string _strDriverProvider, string _strDriverVersion, List<string> lstAllHwareIDs)
            {
                HwareID = _strHwareID;
                HwareClass = _strHwareClass;
                HwareDescription = _strHwareDescription;
                DriverProvider = _strDriverProvider;
                DriverVersion = _strDriverVersion;
                AllHwareIDs = lstAllHwareIDs;
            }
        }

        /// <summary>
        /// One installed application, keyed by module part number and application GUID, with its
        /// name, provider and version stored as given.
        /// </summary>
        public class LocalSWInformation
        {
            public string ModulePN = string.Empty;
            public string AppGUID = string.Empty;
            public string AppName = string.Empty;
            public string Provider = string.Empty;
            public string Version = string.Empty;

            public LocalSWInformation(string _strModulePN, string _strAppGUID, string _strAppName, string _strProvider, string _strVersionn)
            {
                ModulePN = _strModulePN;
                AppGUID = _strAppGUID;
                AppName = _strAppName;
                Provider = _strProvider;
                Version = _strVersionn;
            }
        }

    }

    #endregion
}

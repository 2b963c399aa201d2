/*
 * Reads a hardware check result XML file on a background thread and loads it into
 * m_ResultFileInfo. The data read covers the project, OS, SCL and tool versions, model, chipset,
 * local hardware and software entries, and module comparison results tagged Match,
 * VersionDifferent or HWIDFail. The constructor starts the worker at once, and DoWork_ReadXml
 * fills the shared m_ResultFileInfo, so a caller should read that field only after
 * Get_XML_Complete. Failures, including an empty folder or an empty project name, raise
 * Get_XML_Error with an exception. Module entries go through AddModuleInfo and GetXMLNodeText, so
 * a missing module field becomes an empty string rather than a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.ComponentModel;
using LogDebug;

namespace Alririo.CareCenter.GeneralUpdate
{
    class PreloadHWLogManger
    {
        private readonly BackgroundWorker _worker;
        public event EventHandler<RunWorkerCompletedEventArgs> Get_XML_Complete;
        public event EventHandler<GDXMLParser.GetXMLErrorEventArgs> Get_XML_Error;
        /// <summary>
        /// Written from the worker thread during DoWork_ReadXml and replaced with a new instance
        /// only when at least one XML file is found; otherwise it is never assigned.
        /// </summary>
        public PreloadLogInformationStruct.SCLInformation m_ResultFileInfo;

        /// <summary>
        /// The read starts from the constructor, so the events can fire before a caller subscribes;
        /// a subscriber added after construction may miss them, and an event with no subscriber
        /// is not raised.
        /// </summary>
        public PreloadHWLogManger()
        {
            _worker = new BackgroundWorker();
            BackgroundWorker DoWork_Worker = new BackgroundWorker();
            DoWork_Worker.DoWork += new DoWorkEventHandler(DoWork_ReadXml);
            DoWork_Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_ReadXml);
            // DoWork_ReadXml runs on a thread-pool thread, and RunWorkerCompleted_ReadXml is
            // raised after it returns, through the synchronization context captured by
            // RunWorkerAsync when there is one.
            DoWork_Worker.RunWorkerAsync(); //trigger event 
        }

        #region RunWorkerCompleted
        /// <summary>
        /// Raised after every return of DoWork_ReadXml, including early returns and caught failures
        /// that already raised Get_XML_Error, so a failed read delivers both events; sender is the
        /// local worker, not this object.
        /// </summary>
        private void RunWorkerCompleted_ReadXml(object sender, RunWorkerCompletedEventArgs e)
        {
            Log.i("[RunWorkerCompleted_ReadXml] Get_XML_Complete");
            if (Get_XML_Complete != null)
                Get_XML_Complete(sender, e);
        }
        #endregion

        #region DoWork
        /// <summary>
        /// Runs on the worker thread, so Get_XML_Error handlers raised from here run on that
        /// thread, not the caller's.
        /// </summary>
        private void DoWork_ReadXml(object sender, DoWorkEventArgs e)
        {
            Log.i("[PreloadHWLogManger.DoWork_ReadXml] Start Read XML");
            try
            {
                DirectoryInfo dc = new DirectoryInfo(GeneralUpdataCommTool.PreloadHWLog_PATH);
                // Only the top level of PreloadHWLog_PATH is searched; a missing directory makes
                // GetFiles throw, and the catch below reports that through Get_XML_Error.
                List<FileInfo> lstFiles = dc.GetFiles("*.xml", SearchOption.TopDirectoryOnly).ToList();
                if (lstFiles.Count == 0)
                {
                    // An empty folder is reported before m_ResultFileInfo is created, so the field
                    // stays unassigned in this case.
                    ReadXML_Error();
                    return;
                }
                m_ResultFileInfo = new PreloadLogInformationStruct.SCLInformation();
                // The ProjectName check below depends on the value Clear leaves when the file has
                // no Project_Name node.
                m_ResultFileInfo.Clear();

                Log.i("[PreloadHWLogManger.DoWork_ReadXml] lstFiles.Count=" + lstFiles.Count);

                // The break at the end of the body stops after one pass, so with several XML files
                // only the first one returned by GetFiles is read, and GetFiles gives no
                // guaranteed order.
                foreach (FileInfo f in lstFiles)
                {
                    m_ResultFileInfo.FileName = f.FullName;

                    XmlDocument ResultFileXMLDoc = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched during Load.
                    ResultFileXMLDoc.XmlResolver = null;
                    ResultFileXMLDoc.Load(f.FullName);
                    Log.i("[PreloadHWLogManger.DoWork_ReadXml] f.FullName" + f.FullName);

                    XmlNode Hwchecker_Version_node = ResultFileXMLDoc.SelectSingleNode(@"AlririoCareCenter");
                    // If the root element is not AlririoCareCenter, SelectSingleNode returns null
                    // and this line throws into the outer catch.
                    if (Hwchecker_Version_node.Attributes["ToolVersion"] != null)
                    {
                        m_ResultFileInfo.HWCheckerTool_Version = Hwchecker_Version_node.Attributes["ToolVersion"].InnerText;
                    }
                    else
                    {
                        // A file without a ToolVersion attribute is treated as tool version
                        // 1.0.0.0.
                        m_ResultFileInfo.HWCheckerTool_Version = "1.0.0.0";
                    }


                    // Each of these loops keeps the text of the last matching node; when a path
                    // matches nothing, the field keeps the value Clear gave it.
                    foreach (XmlNode SCL_Info_Node in ResultFileXMLDoc.SelectNodes("AlririoCareCenter/SCL_Information/Project_Name"))
                    {
                        m_ResultFileInfo.ProjectName = SCL_Info_Node.InnerText;
                    }

                    // A file without a project name ends the read here with Get_XML_Error, and
                    // m_ResultFileInfo keeps the FileName and tool version already set.
                    if (m_ResultFileInfo.ProjectName == "")
                    {
                        //Failure
                        ReadXML_Error();
                        return;
                    }

                    foreach (XmlNode SCL_Info_Node in ResultFileXMLDoc.SelectNodes("AlririoCareCenter/SCL_Information/OS"))
                    {
                        m_ResultFileInfo.OSSKU = SCL_Info_Node.InnerText;
                    }

                    foreach (XmlNode SCL_Version_Node in ResultFileXMLDoc.SelectNodes("AlririoCareCenter/SCL_Information/SCL_Version"))
                    {
                        m_ResultFileInfo.SCLVersion = SCL_Version_Node.InnerText;
                    }

                    foreach (XmlNode SyStem_Node in ResultFileXMLDoc.SelectNodes("AlririoCareCenter/SystemInformation/ModelName"))
                    {
                        // Only ModelName is trimmed; the other SCL values keep any surrounding
                        // whitespace.
                        m_ResultFileInfo.ModelName =SyStem_Node.InnerText.Trim();
                    }

                    foreach (XmlNode qChipset_Node in ResultFileXMLDoc.SelectNodes("AlririoCareCenter/LocalMachineDriverInfo/LocalChipsetInfo"))
                    {
                        // Provider and Version are required: if either child is missing, the
                        // indexer returns null, InnerText throws, and the outer catch abandons the
                        // whole file.
                        m_ResultFileInfo.qChipsetInformation.Provider = qChipset_Node["Provider"].InnerText;
                        m_ResultFileInfo.qChipsetInformation.Version = qChipset_Node["Version"].InnerText;
                    }


                    #region Local HW node
                    foreach (XmlNode aLocalHW_Node in ResultFileXMLDoc.SelectNodes("AlririoCareCenter/LocalMachineDriverInfo/LocalHWInfo"))
                    {
						List<string> lstAllHWID;
						// AllHwareIDList is optional, because a missing child throws inside this
						// try and the list becomes null instead of failing the file. Split keeps
						// empty parts, so "A;B;" gives three entries, the last one empty.
						try
						{
							lstAllHWID = new List<string>();
							lstAllHWID = aLocalHW_Node["AllHwareIDList"].InnerText.Split(';').ToList();
						}catch
						{
							lstAllHWID = null;
						}

						// The other five children are required; any missing one throws into the
						// outer catch.
						m_ResultFileInfo.AddLocalHW(new PreloadLogInformationStruct.LocalHWInformation(
							aLocalHW_Node["HwareID"].InnerText,
							aLocalHW_Node["HwareClass"].InnerText,
							aLocalHW_Node["HwareDescription"].InnerText,
							aLocalHW_Node["DriverProvider"].InnerText,
							aLocalHW_Node["DriverVersion"].InnerText,
							lstAllHWID));
                    }
                    #endregion

                    #region Local Software Node
                    foreach (XmlNode aLocalSW_Node in ResultFileXMLDoc.SelectNodes("AlririoCareCenter/LocalMachineSoftwareInfo/LocalSoftwareInfo"))
                    {
						// AppGUID is the only optional software child and defaults to an empty
						// string; ModulePN, AppName, Publisher and Version must exist.
						string appGUID = string.Empty;
						if(aLocalSW_Node["AppGUID"] != null)
							appGUID = aLocalSW_Node["AppGUID"].InnerText;

						m_ResultFileInfo.AddLocalSoftware(new PreloadLogInformationStruct.LocalSWInformation(
							aLocalSW_Node["ModulePN"].InnerText,
							appGUID,
							aLocalSW_Node["AppName"].InnerText,
							aLocalSW_Node["Publisher"].InnerText,
							aLocalSW_Node["Version"].InnerText));
                    }
                    #endregion

                    #region Match Module

                    Log.i("[PreloadHWLogManger.DoWork_ReadXml] ModuleLists_Match");
                    // The element names in these paths must match the file exactly, spelling
                    // included; a path with no matches adds no modules.
                    XmlNodeList ModuleLists_Match = ResultFileXMLDoc.SelectNodes("AlririoCareCenter/Module_Compare_Reuslt/Success_Match_Case/HWID_Version_Match_Case/HardWare_List");
                    AddModuleInfo(ref ResultFileXMLDoc, ref ModuleLists_Match, PreloadLogInformationStruct.ModuleInformation.CHECKRESULT.Match);

                    Log.i("[PreloadHWLogManger.DoWork_ReadXml] ModuleLists_FailMatch");
                    XmlNodeList ModuleLists_FailMatch = ResultFileXMLDoc.SelectNodes("AlririoCareCenter/Module_Compare_Reuslt/Fail_Match_Case/HWID_Match_Version_difference/HardWare_List");
                    AddModuleInfo(ref ResultFileXMLDoc, ref ModuleLists_FailMatch, PreloadLogInformationStruct.ModuleInformation.CHECKRESULT.VersionDifferent);

                    Log.i("[PreloadHWLogManger.DoWork_ReadXml] ModuleLists_FailMatch_NotFind");
                    XmlNodeList ModuleLists_FailMatch_NotFind = ResultFileXMLDoc.SelectNodes("AlririoCareCenter/Module_Compare_Reuslt/Fail_Match_Case/HWID_NotFind/HardWare_List");
                    AddModuleInfo(ref ResultFileXMLDoc, ref ModuleLists_FailMatch_NotFind, PreloadLogInformationStruct.ModuleInformation.CHECKRESULT.HWIDFail);

                    Log.i("[PreloadHWLogManger.DoWork_ReadXml] ModuleLists_FailMatch_Must");
                    XmlNodeList ModuleLists_FailMatch_Must = ResultFileXMLDoc.SelectNodes("AlririoCareCenter/Module_Compare_Reuslt/Fail_Match_Case/HWID_Must_Result/HardWare_List");
                    // Modules whose HWID was not found and modules listed under HWID_Must_Result
                    // both get HWIDFail, so they cannot be told apart after loading.
                    AddModuleInfo(ref ResultFileXMLDoc, ref ModuleLists_FailMatch_Must, PreloadLogInformationStruct.ModuleInformation.CHECKRESULT.HWIDFail);

                    #endregion

                    break;
                }

                Log.i("[PreloadHWLogManger.DoWork_ReadXml] Read XML END");

            }
            catch (Exception ex)
            {
                // Any exception from listing, loading or reading a required node lands here, and
                // the entries added before the failure stay in m_ResultFileInfo.
                Log.e("[PreloadHWLogManger.DoWork_ReadXml] (catch) Read XML fail.", ex);
                GDXMLParser.GetXMLErrorEventArgs GetXMLError = new GDXMLParser.GetXMLErrorEventArgs();
                GetXMLError.exception = ex;
                if (Get_XML_Error != null)
                    Get_XML_Error(this, GetXMLError);
            }
        }
        #endregion


        /// <summary>
        /// Builds the same missing-file message for every caller, including the empty project name
        /// case.
        /// </summary>
        private void ReadXML_Error()
        {
            GDXMLParser.GetXMLErrorEventArgs GetXMLError = new GDXMLParser.GetXMLErrorEventArgs();
            Exception ex = new Exception("No exist log xml File. Path: " + GeneralUpdataCommTool.PreloadHWLog_PATH);
            GetXMLError.exception = ex;
            if (Get_XML_Error != null)
                Get_XML_Error(this, GetXMLError);
        }

        /// <summary>
        /// The document parameter is not read; each node in ModuleLists becomes one module, added
        /// in document order with the result type given by the caller.
        /// </summary>
        private void AddModuleInfo(ref XmlDocument XmlDoc_Result, ref XmlNodeList ModuleLists, PreloadLogInformationStruct.ModuleInformation.CHECKRESULT CheckResultType_ByResult)
        {
            if (ModuleLists == null)
                return;

            foreach (XmlNode aModule in ModuleLists)
            {
                PreloadLogInformationStruct.ModuleInformation newModule = ResultFileModuleObject_XMLToModuleInformationStruct(aModule, CheckResultType_ByResult);
                m_ResultFileInfo.AddModule(newModule);
            }
        }

        /// <summary>
        /// Every field goes through GetXMLNodeText, so a missing child becomes an empty string
        /// rather than an exception, unlike the local hardware entries.
        /// </summary>
        private PreloadLogInformationStruct.ModuleInformation ResultFileModuleObject_XMLToModuleInformationStruct(XmlNode ModuleInfoNode, PreloadLogInformationStruct.ModuleInformation.CHECKRESULT ModuleResult)
        {
            string strinfo_record = GetXMLNodeText(ModuleInfoNode, "Info_Record");
            string strcategory = GetXMLNodeText(ModuleInfoNode, "HW_Category");
            string strprovider = GetXMLNodeText(ModuleInfoNode, "HW_Provider");
            string strpackageVersion = GetXMLNodeText(ModuleInfoNode, "HW_PackageVersion");
            string strdriverVersion = GetXMLNodeText(ModuleInfoNode, "HW_DriverVersion");
            string strHwidList = GetXMLNodeText(ModuleInfoNode, "HWID_List");
            string strMatchHwid = GetXMLNodeText(ModuleInfoNode, "MatchHWID");
            string localVersion = GetXMLNodeText(ModuleInfoNode, "LocalDriverVersion");
            string strIsAutoCheckHWID = GetXMLNodeText(ModuleInfoNode, "IsAutoCheckHWID");
            string strIsInstalledComplete = GetXMLNodeText(ModuleInfoNode, "IsInstalledComplete");
            List<string> lstHWIDList = new List<string>();
            List<string> lstMatchHwid = new List<string>();

            // An empty HWID string gives an empty list rather than one empty entry: "" gives zero
            // items, while "X;Y" gives two; both the raw string and the split list are passed on.
            if (!strHwidList.Equals(string.Empty))
                lstHWIDList.AddRange(strHwidList.Split(';').ToList());
            if (!strMatchHwid.Equals(string.Empty))
                lstMatchHwid.AddRange(strMatchHwid.Split(';').ToList());


            Log.i("[PreloadHWLogManger.GetXMLNodeText] newModule strcategory=" + strcategory +
                                                  " strpackageVersion=" + strpackageVersion +
                                                  " strdriverVersion=" + strdriverVersion +
                                                  " localVersion=" + localVersion);

            PreloadLogInformationStruct.ModuleInformation newModule = new PreloadLogInformationStruct.ModuleInformation(
                       strinfo_record,
                       strcategory,
                       strprovider,
                       strpackageVersion,
                       strdriverVersion,
                       strHwidList,
                       lstHWIDList,
                       strMatchHwid,
                       lstMatchHwid,
                       localVersion,
                       strIsAutoCheckHWID,
                       strIsInstalledComplete,
                       ModuleResult);
            return newModule;
        }

        private string GetXMLNodeText(XmlNode Node, string key)
        {
            try
            {
                // A missing child makes Node[key] null, so InnerText throws and the catch logs the
                // key and returns an empty string; present values are trimmed.
                return Node[key].InnerText.Trim();
            }
            catch (Exception ex)
            {
                Log.e("[PreloadHWLogManger.GetXMLNodeText] key=" + key + " fail " + ex.ToString());
                return string.Empty;
            }
        }

    }
}

/*
 * Fetches a driver and application list for one machine from a web service, turns the XML reply
 * into item lists, and reports back through events. ReadXml first resolves the base URL from an
 * INI value, then stores the query and starts DoWork_ReadXml on a new BackgroundWorker. That
 * worker builds the query URL, downloads and saves the XML, and fills m_lDrive and m_lSoftware. If
 * the download fails in DriverListByServer mode, it loads a backup list file instead. Failures
 * raise Get_XML_Error from the worker thread, and the end of the run is reported through
 * Get_XML_Complete; the remaining types hold the parsed records and fixed file paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Alririo.CareCenter.ACCUtilities;
using System.Xml;
using LogDebug;

namespace Alririo.CareCenter.GeneralUpdate
{
    public class GDXMLParser
    {
        /// <summary>
        /// Raised from RunWorkerCompleted_ReadXml with the worker's own arguments, so an exception
        /// rethrown by DoWork_ReadXml arrives in Error and subscribers must check it before reading
        /// the lists.
        /// </summary>
        public event EventHandler<RunWorkerCompletedEventArgs> Get_XML_Complete;
        public class GetXMLErrorEventArgs : EventArgs
        {
            /// <summary>
            /// Carries the web service's m_ErrorInformation when the request fails and no backup
            /// list is loaded.
            /// </summary>
            public System.Exception exception { get; set; }
        }
        /// <summary>
        /// Raised on the worker thread only when the request fails and no backup is used;
        /// Get_XML_Complete still follows afterwards, with no error set.
        /// </summary>
        public event EventHandler<GetXMLErrorEventArgs> Get_XML_Error;

        /// <summary>
        /// Written by ReadXml just before the worker starts and read by CreateURL on the worker
        /// thread, so a second ReadXml call can replace a query a running worker has not yet read.
        /// </summary>
        private QUERY_PARAMETER _sQueryParameter;
        private GeneralUpdateController _pGeneralUpdateController;
        /// <summary>
        /// Base URL, replaced by the INI value in ReadXml; it prefixes both the query path and
        /// every item's Path, so it must end with "/".
        /// </summary>
        private string _strGDURL = "https://downloads.example/";
        /// <summary>
        /// m_lDrive and m_lSoftware are replaced on the worker thread only after a successful
        /// parse; on failure they keep their previous values, which may be null.
        /// </summary>
        public List<DriverInformation> m_lDrive;
        public List<SoftwareInformation> m_lSoftware;
        public List<OtherInformation> m_lUserGuides;
        public List<OtherInformation> m_lBIOS;
        private readonly BackgroundWorker _worker = new BackgroundWorker();

        /// <summary>
        /// Static, so it is shared by all instances; it holds the outcome of the last
        /// ConnectionHttp call.
        /// </summary>
        public static bool GetstrgdserviceurlResult = false;
        /// <summary>
        /// INI section and key under which the base URL is stored.
        /// </summary>
        private string strIniSection = "GeneralUpdate";
        private string strIniKey = "Query";

        public GDXMLParser(GeneralUpdateController generalUpdateController)
        {
            _pGeneralUpdateController = generalUpdateController;
        }

        /// <summary>
        /// The INI lookup runs on the caller's thread; if it throws, the failure is logged and the
        /// current base URL is kept. The method returns at once and results arrive only through the
        /// events.
        /// </summary>
        public void ReadXml(QUERY_PARAMETER sQueryParameter)
        {
            try
            {
                string strIniValue = string.Empty;
                ReadWriteIni iniReadWriteIni = new ReadWriteIni();
                strIniValue = iniReadWriteIni.GetIni(strIniSection, strIniKey, ReadWriteIni.IniLocation.Localwithpath);
                Log.i("[GeneralUpdate.GDXMLParser] Read Ini file config url:" + strIniValue);
                // An empty value or the literal "NULL" counts as unset; the default is then
                // written back so the INI holds a usable value next time.
                if (!strIniValue.Equals(string.Empty) && !strIniValue.Equals("") && !strIniValue.Equals("NULL"))
                {
                    _strGDURL = strIniValue;
                }
                else
                {
                    iniReadWriteIni.WriteIni(strIniSection, strIniKey, _strGDURL, ReadWriteIni.IniLocation.Localwithpath);
                }
            }
            catch (System.Exception ex)
            {
                Log.e("[GeneralUpdate.GDXMLParser] Read Ini file config fail.", ex);
            }

            _sQueryParameter = sQueryParameter;
            // Each call creates its own worker, so overlapping calls run in parallel and share the
            // result fields.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += DoWork_ReadXml;
            worker.RunWorkerCompleted += RunWorkerCompleted_ReadXml;
            worker.RunWorkerAsync();
        }
        private void RunWorkerCompleted_ReadXml(object sender, RunWorkerCompletedEventArgs e)
        {
            Get_XML_Complete(sender, e);
        }
        private void DoWork_ReadXml(object sender, DoWorkEventArgs e)
        {
            string strURL = CreateURL(_sQueryParameter);
            string strReceiveXMLString = "";
            try
            {
                WebService _objWebService = new WebService();
                XmlDocument xmlDoc = new XmlDocument();

                // The assignment inside the condition stores the connection result in the static
                // flag and branches on it in one step.
                if (GetstrgdserviceurlResult = _objWebService.ConnectionHttp(strURL, "GET", out strReceiveXMLString))
                {
                    // The reply is parsed before anything touches the disk, so text that is not
                    // well-formed XML throws here and the saved copy is not overwritten.
                    xmlDoc.LoadXml(strReceiveXMLString);
                    // Save Result
                    if (!System.IO.Directory.Exists(Path.GetDirectoryName(GeneralUpdataCommTool.SaveLocalXMLFilePath)))
                        Directory.CreateDirectory(Path.GetDirectoryName(GeneralUpdataCommTool.SaveLocalXMLFilePath));

                    xmlDoc.Save(GeneralUpdataCommTool.SaveLocalXMLFilePath);
                    // The paths are relative to the document, so the root element must be
                    // DriverResponse; no matching nodes simply give empty lists.
                    XmlNodeList xmlNodeListDrive = xmlDoc.SelectNodes("DriverResponse/DriverFiles/Driver");
                    m_lDrive = ReadXML_DriverNode(xmlNodeListDrive);
                    XmlNodeList xmlNodeListSoftware = xmlDoc.SelectNodes("DriverResponse/Applications/Application");
                    m_lSoftware = ReadXML_SoftwareNode(xmlNodeListSoftware);
                }
                else if (_pGeneralUpdateController.m_qMode.Equals(GeneralUpdateController.Mode.DriverListByServer) && System.IO.File.Exists(GeneralUpdataCommTool.LISTXML_PATH))
                {
                    xmlDoc.Load(GeneralUpdataCommTool.LISTXML_PATH);
                    XmlNodeList xmlNodeListDrive = xmlDoc.SelectNodes("DriverResponse/DriverFiles/Driver");
                    m_lDrive = ReadXML_DriverNode(xmlNodeListDrive);
                    XmlNodeList xmlNodeListSoftware = xmlDoc.SelectNodes("DriverResponse/Applications/Application");
                    m_lSoftware = ReadXML_SoftwareNode(xmlNodeListSoftware);
                }
                else
                {
                    // Neither list is touched on this path, so subscribers see whatever a previous
                    // run left in them.
                    Log.e("[GeneralUpdate.DoWork_ReadXml] Read XML fail.", _objWebService.m_ErrorInformation);
                    GetXMLErrorEventArgs getXMLException = new GetXMLErrorEventArgs();
                    getXMLException.exception = _objWebService.m_ErrorInformation;
                    Get_XML_Error(this, getXMLException);
                }
                
            }
            catch (System.Exception ex)
            {
                // Any exception here clears the flag, including exceptions from parsing a reply
                // that did arrive. Get_XML_Error is not raised on this path; the exception is
                // rethrown, so Get_XML_Complete fires with it set as the error.
                GetstrgdserviceurlResult = false;
                Log.e("[GeneralUpdate.DoWork_ReadXml] (catch) Read XML fail.", ex);
                throw;
            }
        }

        protected string CreateURL(QUERY_PARAMETER sQueryParameter)
        {
            string strURL = _strGDURL +
            "API/WsGDP.asmx/SNModel2DriverList?" +
            "Brand=" + sQueryParameter.strBrand +
            "&SerialNumber=" + sQueryParameter.strSerialNumber +
            "&BiosModel=" + sQueryParameter.strMachineModel +
            "&OS=" + sQueryParameter.strOSID +
            "&SiteID=" + sQueryParameter.strSitID +
            "&Language=" + sQueryParameter.strLanguage;

            Log.i("[GeneralUpdate.CreateURL]Query URL:" + strURL);
            return strURL;
        }

        /// <summary>
        /// Each of the nine child elements, plus HWIDList and SupportedOS, must exist. Otherwise
        /// the indexer yields null and the InnerText access throws, and the exception reaches the
        /// catch in DoWork_ReadXml.
        /// </summary>
        protected List<DriverInformation> ReadXML_DriverNode(XmlNodeList xmlNodeList)
        {
            List<DriverInformation> lstItem = new List<DriverInformation>();
            foreach (XmlNode item in xmlNodeList)
            {
                DriverInformation DrvInfo = new DriverInformation();
                List<OSItemInfomation> lstOSInfo = new List<OSItemInfomation>();
                DrvInfo.FileID = item["FileID"].InnerText.Trim();
                DrvInfo.Name = item["Name"].InnerText.Trim();
                DrvInfo.Category = item["Category"].InnerText.Trim();
                DrvInfo.Description = item["Description"].InnerText.Trim();
                DrvInfo.Size = item["Size"].InnerText.Trim();
                // Server paths are relative; for example, "Drv/a.zip" becomes the base URL
                // followed by "Drv/a.zip".
                DrvInfo.Path = _strGDURL + item["Path"].InnerText.Trim();
                DrvInfo.Vendor = item["Vendor"].InnerText.Trim();
                DrvInfo.Version = item["Version"].InnerText.Trim();
                DrvInfo.Date = item["Date"].InnerText.Trim();
                // Each ENC/HWIDs node replaces lHWID, so only the last one is kept, and lHWID
                // stays null when there is none. Splitting "A;B;" gives "A", "B" and an empty
                // string.
                foreach (XmlNode _xmlNode in item["HWIDList"].SelectNodes("ENC/HWIDs"))
                {
                    string strHWID = _xmlNode.InnerText.Trim();
                    DrvInfo.lHWID = strHWID.Split(';').ToList();
                }

                // Each OS/ID node adds one entry, so a driver with no OS nodes gets an empty list
                // rather than null.
                foreach (XmlNode _xmlNode in item["SupportedOS"].SelectNodes("OS/ID"))
                {
                    OSItemInfomation osInfo = new OSItemInfomation();
                    osInfo.ID = _xmlNode.InnerText.Trim();
                    lstOSInfo.Add(osInfo);
                }
                DrvInfo.SupportedOS = lstOSInfo;

                lstItem.Add(DrvInfo);
            }
            return lstItem;
        }

        /// <summary>
        /// Reads application nodes field for field like ReadXML_DriverNode, with the same required
        /// elements, Path prefixing and HWID handling, but builds SoftwareInformation items.
        /// </summary>
        protected List<SoftwareInformation> ReadXML_SoftwareNode(XmlNodeList xmlNodeList)
        {
            List<SoftwareInformation> lstItem = new List<SoftwareInformation>();
            foreach (XmlNode item in xmlNodeList)
            {
                SoftwareInformation SwInfo = new SoftwareInformation();
                List<OSItemInfomation> lstOSInfo = new List<OSItemInfomation>();
                SwInfo.FileID = item["FileID"].InnerText.Trim();
                SwInfo.Name = item["Name"].InnerText.Trim();
                SwInfo.Category = item["Category"].InnerText.Trim();
                SwInfo.Description = item["Description"].InnerText.Trim();
                SwInfo.Size = item["Size"].InnerText.Trim();
                SwInfo.Path = _strGDURL + item["Path"].InnerText.Trim();
                SwInfo.Vendor = item["Vendor"].InnerText.Trim();
                SwInfo.Version = item["Version"].InnerText.Trim();
                SwInfo.Date = item["Date"].InnerText.Trim();
                foreach (XmlNode _xmlNode in item["HWIDList"].SelectNodes("ENC/HWIDs"))
                {
                    string strHWID = _xmlNode.InnerText.Trim();
                    SwInfo.lHWID = strHWID.Split(';').ToList();
                }

                foreach (XmlNode _xmlNode in item["SupportedOS"].SelectNodes("OS/ID"))
                {
                    OSItemInfomation osInfo = new OSItemInfomation();
                    osInfo.ID = _xmlNode.InnerText.Trim();
                    lstOSInfo.Add(osInfo);
                }
                SwInfo.SupportedOS = lstOSInfo;

                lstItem.Add(SwInfo);
            }
            return lstItem;
        }

        /// <summary>
        /// Reads the shared fields and hardware IDs like the other readers, but does not read
        /// SupportedOS, so the SupportedOS element is not required here.
        /// </summary>
        protected List<OtherInformation> ReadXML_OtherNode(XmlNodeList xmlNodeList)
        {
            List<OtherInformation> lstItem = new List<OtherInformation>();
            foreach (XmlNode item in xmlNodeList)
            {
                OtherInformation OtherInfo = new OtherInformation();
                List<OtherInformation> lstOSInfo = new List<OtherInformation>();
                OtherInfo.FileID = item["FileID"].InnerText.Trim();
                OtherInfo.Name = item["Name"].InnerText.Trim();
                OtherInfo.Category = item["Category"].InnerText.Trim();
                OtherInfo.Description = item["Description"].InnerText.Trim();
                OtherInfo.Size = item["Size"].InnerText.Trim();
                OtherInfo.Path = _strGDURL + item["Path"].InnerText.Trim();
                OtherInfo.Vendor = item["Vendor"].InnerText.Trim();
                OtherInfo.Version = item["Version"].InnerText.Trim();
                OtherInfo.Date = item["Date"].InnerText.Trim();
                foreach (XmlNode _xmlNode in item["HWIDList"].SelectNodes("ENC/HWIDs"))
                {
                    string strHWID = _xmlNode.InnerText.Trim();
                    OtherInfo.lHWID = strHWID.Split(';').ToList();
                }
                lstItem.Add(OtherInfo);
            }
            return lstItem;
        }
    }

    /// <summary>
    /// Adds the supported-OS list to the shared fields of OtherInformation.
    /// </summary>
    public class DriverInformation : OtherInformation
    {
        public List<OSItemInfomation> SupportedOS { get; set; }
    }

    /// <summary>
    /// Declares its own SupportedOS with the same shape as DriverInformation's, so the two types
    /// are not interchangeable through a common SupportedOS member.
    /// </summary>
    public class SoftwareInformation : OtherInformation
    {
        public List<OSItemInfomation> SupportedOS { get; set; }
    }

    public class OSItemInfomation
    {
        public string ID { get; set; }
    }

    /// <summary>
    /// Every field holds the trimmed text from the XML; Size and Date are kept as strings and are
    /// not parsed.
    /// </summary>
    public class OtherInformation
    {
        public string FileID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Path { get; set; }
        public string Category { get; set; }
        public string Version { get; set; }
        public string Size { get; set; }
        public string Date { get; set; }
        public string Vendor { get; set; }
        public List<string> lHWID { get; set; }
    }

    /// <summary>
    /// Holds fixed locations shared by the update code, including the saved reply and the backup
    /// list used as a fallback in DoWork_ReadXml.
    /// </summary>
    internal class GeneralUpdataCommTool
    {
        public static string SaveLocalXMLFilePath = @"C:\ProgramData\Alririo\CareCenter\QueryGDXML.xml";
        public static string LISTXML_PATH = @"C:\ProgramData\Alririo\CareCenter\GUListXMLBackup.xml";
        public static string DOWNLOADTMPFOLDER_PATH = @"C:\ProgramData\Alririo\CareCenter\DownloadTmp\";
        public static string HISTORYFILE_Path = @"C:\ProgramData\Alririo\CareCenter\GeneralUpdatedHistory.xml";
        /// <summary>
        /// Computed during type initialization, so an exception from GetInstallPath would surface
        /// as a TypeInitializationException on first use of this class.
        /// </summary>
        public static string CategoryMappingTableXML = Path.Combine(EnvironmentHelper._Instance.GetInstallPath(), "ACC_CategoryMappingTable.xml");
        public static string PreloadHWLog_PATH = @"C:\OEM\CareCenter\PreloadHWLog";
        /// <summary>
        /// Maps names that differ between the two types: strProvider becomes Vendor and strURL
        /// becomes Path. The hardware-ID and OS lists are assigned, not copied, so they stay shared
        /// with Item.
        /// </summary>
        public static DriverInformation GeneralUpdateItemToDriverInformation(GeneralUpdateItem Item)
        {
            DriverInformation obj = new DriverInformation
            {
                FileID = Item.strFileID,
                Category = Item.strCategory,
                Vendor = Item.strProvider,
                Description = Item.strDescription,
                Name = Item.strName,
                Version = Item.strVersion,
                Size = Item.strSize,
                lHWID = Item.lHWID,
                SupportedOS = Item.lSupportedOS,
                Date = Item.strDate,
                Path = Item.strURL
            };
            return obj;
        }
        /// <summary>
        /// Uses the same field mapping as GeneralUpdateItemToDriverInformation but produces a
        /// SoftwareInformation, again sharing the list references with Item.
        /// </summary>
        public static SoftwareInformation GeneralUpdateItemToSoftwareInformation(GeneralUpdateItem Item)
        {
            SoftwareInformation obj = new SoftwareInformation
            {
                FileID = Item.strFileID,
                Category = Item.strCategory,
                Vendor = Item.strProvider,
                Description = Item.strDescription,
                Name = Item.strName,
                Version = Item.strVersion,
                Size = Item.strSize,
                lHWID = Item.lHWID,
                SupportedOS = Item.lSupportedOS,
                Date = Item.strDate,
                Path = Item.strURL
            };
            return obj;
        }
    }
}

/*
 * Marks each disk in a list as Intel or not and fills in its manufacturer, then passes the list
 * along the retriever chain. Retrieve visits every disk that has a device ID. For each one it
 * calls IsIntelDisk, which sets m_IsIntel from the model name. It then calls
 * GetManufacturerFromModelName, which returns a vendor from the first matching prefix rule in a
 * fixed XML file, or else falls back to the disk's hardware ID string.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using ADCommonType;
using LogDebug;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using HardDisk;
using System.ComponentModel;
using System.Management;
using System.Net.NetworkInformation;

namespace HardDisk
{
    public class CheckIntel : DiskDetailRetriever
    {
        #region DiskDetailRetriever
        /// <summary>
        /// Successor link of the retriever chain; this class only exposes it and never assigns it.
        /// </summary>
        public DiskDetailRetriever next { get; set; }

        public void Retrieve(List<DiskDriveDetail> DiskDetailList)
        {
            foreach (var detail in DiskDetailList)
            {
                LogDebug.Log.i("[CheckIntel] Retrieve(): Now ready to check if the drive vendor is intel for disk: " +
                    detail.m_ModelName + "( SN: " + detail.m_SerialNum + ", FW: " + detail.m_FirmwareVer + ") ");
                // The try sits inside the loop, so an exception from one disk is logged and the
                // remaining disks are still processed.
                try
                {
                    // Disks without a device ID are left untouched: neither m_IsIntel nor
                    // m_Manufacturer is written for them.
                    if (detail.m_DiskDeviceID != null && detail.m_DiskDeviceID != String.Empty)
                    {
                        IsIntelDisk(detail);
                        // If the lookup throws, for example when the XML has no /Harddisk/name
                        // node, the catch below logs it and m_Manufacturer keeps its previous
                        // value.
                        detail.m_Manufacturer = this.GetManufacturerFromModelName(detail.m_ModelName, detail.m_HWIDs);
                    }
                }
                catch (Exception Ex)
                {
                    LogDebug.Log.i("[CheckIntel] Retrieve(): Exception ==> " + Ex.ToString());
                }
            }
            // Runs once after the whole list, so the next retriever sees the flags and
            // manufacturers set above.
            this.TrySuccessor(DiskDetailList);
        }

        #region public method

        /// <summary>
        /// Case-insensitive substring test: a model "INTEL SSDSC2" lowercases to "intel ssdsc2" and
        /// yields true, while a null model yields false. The result is both returned and stored in
        /// m_IsIntel.
        /// </summary>
        public bool IsIntelDisk(DiskDriveDetail detail)
        {
            if (detail == null)
            {
                LogDebug.Log.i("[CheckIntel]IsIntelDisk(): disk information is null!");
                return false;
            }
            if (detail.m_ModelName != null && detail.m_ModelName.ToLowerInvariant().Contains("intel"))
            {
                LogDebug.Log.i("[CheckIntel]IsIntelDisk(): The disk " + detail.m_ModelName + " is intel disk");
                detail.m_IsIntel = true;
                return true;
            }
            else
            {
                LogDebug.Log.i("[CheckIntel]IsIntelDisk(): Disk " + detail.m_ModelName + "is not intel disk");
                detail.m_IsIntel = false;
                return false;
            }

        }
        #endregion


        #region private method
        /// <summary>
        /// Returns the Vender attribute of the first &lt;name&gt; child whose Description is a
        /// prefix of the lowercased model name. A null model, a missing file or no match all return
        /// the hardware ID string unchanged.
        /// </summary>
        private string GetManufacturerFromModelName(string str_ModelName, string str_HWID)
        {
            if (str_ModelName == null) return str_HWID;
            string configFile = "C:\\ProgramData\\Alririo\\CareCenter\\GetManufacturerFromDiskName.xml";
            XmlDocument myXmlDoc = new XmlDocument();
            // With no resolver, loading fetches no external DTDs or entities that the file refers
            // to.
            myXmlDoc.XmlResolver = null;
            if (File.Exists(configFile))
            {
                using (System.IO.Stream contentStream = System.IO.File.OpenRead(configFile))
                {
                    LogDebug.Log.i("readonly GetManufacturerFromDiskName.xml");
                    myXmlDoc.Load(contentStream);
                }

                XmlNodeList myXmlNodeLst = myXmlDoc.SelectSingleNode("/Harddisk/name").ChildNodes;
                bool bFind = false;
                foreach (XmlNode node in myXmlNodeLst)
                {
                    System.Xml.XmlElement attrNode = (System.Xml.XmlElement)node;
                    //取得attribute属性值

                    string moduername = attrNode.GetAttribute("Description");

                    string venderName = attrNode.GetAttribute("Vender");
                    // Only the model is lowercased: Description "st1" matches model "ST1000DM"
                    // because it becomes "st1000dm".
                    if (str_ModelName.ToLower().StartsWith(moduername))
                    {
                        LogDebug.Log.i("[GetManufacturerFromDiskName]ModelName: " + str_ModelName + " Vender:" + venderName);
                        bFind = true;
                        return venderName;
                    }

                }
                if (!bFind)
                {
                    LogDebug.Log.i("[GetManufacturerFromDiskName]ModelName: " + str_HWID);
                    return str_HWID;
                }
            }
            else
            {
                return str_HWID;
            }
            LogDebug.Log.i("[GetManufacturerFromDiskName]ModelName: " + str_HWID);
            return str_HWID;
        }
        #endregion

        #endregion
    }
}

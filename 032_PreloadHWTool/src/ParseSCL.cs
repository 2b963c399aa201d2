using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;

namespace PreloadHWTool
{
    /// <summary>
    /// SCL Parser
    /// </summary>
    public static class ParseSCL
    {
        /// <summary>
        /// Sheet name list
        /// </summary>
        public static List<string> m_SheetNameList = new List<string>();

        /// <summary>
        /// SCL Content info.
        /// </summary>
        public static List<List<string>> m_SCLInfo = new List<List<string>>();

        /// <summary>
        /// Driver list of SCL file
        /// </summary>
        public static List<ParseSCL.SCLInfoStructure> m_SCLDriverList = new List<ParseSCL.SCLInfoStructure>();

        /// <summary>
        /// Basic info of SCL file
        /// </summary>
        public static List<ParseSCL.SCLBasicInfo> m_SCLBasicInfoList = new List<ParseSCL.SCLBasicInfo>();

        /// <summary>
        /// It records the SCL Excel sequence info.
        /// </summary>
        private static string[] m_strArraySCLInfoSequence = new string[] { 
            "Project Name", "Brand", "Sub Brand", "ODM", "OS", "SP Version", 
            "Special Preload", "SCL Version", "Extra AP", "Group" };

        /// <summary>
        /// The structure of parsing result about the excel file.
        /// </summary>
        public struct SCLInfoStructure
        {
            /// <summary>
            /// Category info
            /// </summary>
            public string m_strCategory;

            /// <summary>
            /// Provider info
            /// </summary>
            public string m_strProvider;

            /// <summary>
            /// Package version info
            /// </summary>
            public string m_strPackageVersion;

            /// <summary>
            /// Driver version info
            /// </summary>
            public string m_strDriverVersion;

            /// <summary>
            /// HWID info
            /// </summary>
            public string m_strHWID;

            /// <summary>
            /// Local version info
            /// </summary>
            public string m_strLocalVersion;

            /// <summary>
            /// Row index inside the "SCL Content" sheet data, stored as text.
            /// </summary>
            public string m_SCLRowNumber;

            /// <summary>
            /// Constructor
            /// </summary>
            public SCLInfoStructure(string Category, string Provider,
                string PackageVersion, string DriverVersion,
                string HWID, string SCLRowNumber)
            {
                m_strCategory = Category;
                m_strProvider = Provider;
                m_strPackageVersion = PackageVersion;
                m_strDriverVersion = DriverVersion;
                m_strHWID = HWID;
                m_SCLRowNumber = SCLRowNumber;

                // "The_Same" is the default local version whenever no local version is given.
                m_strLocalVersion = "The_Same";
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public SCLInfoStructure(string Category, string Provider,
                string PackageVersion, string DriverVersion,
                string HWID, string LocalVersion, string SCLRowNumber)
            {
                m_strCategory = Category;
                m_strProvider = Provider;
                m_strPackageVersion = PackageVersion;
                m_strDriverVersion = DriverVersion;
                m_strHWID = HWID;
                m_SCLRowNumber = SCLRowNumber;
                m_strLocalVersion = LocalVersion;
            }
        }

        /// <summary>
        /// The class about the SCL basic info.
        /// </summary>
        public class SCLBasicInfo
        {
            /// <summary>
            /// Name attribute
            /// </summary>
            public string Name;

            /// <summary>
            /// Value attribute
            /// </summary>
            public string Value;

            /// <summary>
            /// The constructor, with two parameters.
            /// </summary>
            public SCLBasicInfo(string _strName, string _strValue)
            {
                Name = _strName;
                Value = _strValue;
            }
        }


        /// <summary>
        /// Load SCL excel file info by projects
        /// </summary>
        public static void LoadSCL(ref List<ParseSCL.SCLInfoStructure> _refSCLDriverList,
                                   ref List<ParseSCL.SCLBasicInfo> _refSCLBasicList,
                                   string filepath = @"C:\OEM\Preload\SCL")
        {
            List<string> allFiles = new List<string>();
            List<string> SCD = new List<string>();
            List<string> RCD = new List<string>();
            List<string> RV = new List<string>();
            List<string> pcdlist = new List<string>();

            DirectoryInfo path = new DirectoryInfo(filepath);

            // 获取RCD_RV*文件 先排序
            try
            {
                // Any failure while listing the folder, such as a missing directory, is swallowed.
                // The file lists stay empty or partly filled, and the method returns below.
                var dir_rv_info = path.GetFiles("RCD_RV*");
                foreach (FileInfo fi_dir_rv in dir_rv_info)
                {
                    string excelPath = Path.GetFileNameWithoutExtension(fi_dir_rv.FullName);

                    RCD.Add(fi_dir_rv.FullName);
                }

                // Each group is sorted by full path in descending ordinal-culture order, so within
                // a group the name that sorts last is tried first. For example, RV_2 is tried
                // before RV_1.
                RCD.Sort(delegate(string x, string y)
                {
                    return (-x.CompareTo(y));
                });

                // 获取SCD_RV*文件
                var scd_znzz_info = path.GetFiles("SCD_RV*");
                foreach (FileInfo fi_scd_znzz in scd_znzz_info)
                {
                    string datPath = Path.GetFileNameWithoutExtension(fi_scd_znzz.FullName);

                    SCD.Add(fi_scd_znzz.FullName);
                }

                SCD.Sort(delegate(string x, string y)
                {
                    return (-x.CompareTo(y));
                });

                // 获取RV*文件
                var rv_info = path.GetFiles("RV*");
                foreach (FileInfo fi_rv in rv_info)
                {
                    string excelPath = Path.GetFileNameWithoutExtension(fi_rv.FullName);

                    RV.Add(fi_rv.FullName);
                }

                RV.Sort(delegate(string x, string y)
                {
                    return (-x.CompareTo(y));
                });


                // Groups are tried in the order SCD, then RCD, then RV, whatever their names sort
                // as across groups.
                allFiles.AddRange(SCD);
                allFiles.AddRange(RCD);
                allFiles.AddRange(RV);


                //获取PCD*文件，custom用到的
                var pcd = path.GetFiles("PCD*");
                foreach (FileInfo fi in pcd)
                {
                    string excelPath = Path.GetFileNameWithoutExtension(fi.FullName);

                    pcdlist.Add(fi.FullName);
                }
            }
            catch
            {
            }

            // Check file path folder
            if (filepath == null || String.IsNullOrEmpty(filepath.Trim()))
            {
                return;
            }

            if (allFiles.Count == 0)
            {
                return;
            }

            for (int idx = 0; idx < allFiles.Count; idx++)
            {
                // Clear global variables
                m_SCLDriverList.Clear(); // This variable will be use by other class
                m_SCLBasicInfoList.Clear(); // This variable will be use by other class
                m_SheetNameList.Clear();
                m_SCLInfo.Clear();

                int driverName = 0; // The record of driver Name
                int Count = 0; // The record of driver Count

                bool bExt = false;


                // Load SCL sheet information - .xls .dat
                LoadSCLSheet(allFiles[idx]);


                // Parse SCL data - .dat
                ParseSCLData(allFiles[idx]);

                #region 解析后缀为.dat和RCD.xls的文件

                // Start to parse SCL info and driver list
                for (int rowIndex = 0; rowIndex < m_SCLInfo.Count; rowIndex++)
                {
                    // Parse SCL pramater info
                    foreach (string strArrayValue in m_strArraySCLInfoSequence)
                    {
                        // It's data row
                        if (String.Compare(m_SCLInfo[rowIndex][0], strArrayValue, true) == 0)
                        {
                            // 判断若project name为Generic则break
                            if (String.Compare(m_SCLInfo[rowIndex][0], "Project Name", true) == 0
                                && String.Compare(m_SCLInfo[rowIndex][1], "Generic", true) == 0)
                            {
                                // A "Generic" project name stops this file's scan before any
                                // driver rows are read. Basic info added from earlier rows stays
                                // in the list.
                                bExt = true;
                                break;
                            }


                            m_SCLBasicInfoList.Add(new SCLBasicInfo(strArrayValue, m_SCLInfo[rowIndex][1]));
                        }
                    }

                    if (bExt)
                    {
                        break;
                    }

                    // Only the first "Driver" row is used. Its block ends at the first row whose
                    // first cell is empty or "HotFix", scanning down from the header.
                    if (string.Compare(m_SCLInfo[rowIndex][0], "Driver", true) == 0)
                    {
                        driverName = rowIndex;
                        Count = m_SCLInfo.Count;
                        for (int add = rowIndex; add < m_SCLInfo.Count; add++)
                        {
                            if (String.IsNullOrEmpty(m_SCLInfo[add][0]) || string.Compare(m_SCLInfo[add][0], "HotFix", true) == 0)
                            {
                                Count = add;
                                break;
                            }
                        }
                        break;

                    }

                }

                // Both markers must be non-zero, so a "Driver" header in row 0 adds no drivers
                // and moves on to the next file.
                if (driverName != 0 && Count != 0)
                {
                    // Data starts two rows below the "Driver" header, so the row straight after
                    // the header is skipped. Column 3 is the package version, column 4 the driver
                    // version and column 11 the hardware ID; a shorter row throws.
                    for (int rowIndex = driverName + 2; rowIndex < Count; rowIndex++)
                    {
                        // Every "V" is removed after upper-casing, so "v1.2.3" becomes "1.2.3". A
                        // "V" inside the version text is dropped as well.
                        string PackageVersionString = m_SCLInfo[rowIndex][3].ToUpper().Replace("V", "");
                        string DriverVersionString = m_SCLInfo[rowIndex][4].ToUpper().Replace("V", "");

                        m_SCLDriverList.Add(new SCLInfoStructure(m_SCLInfo[rowIndex][0].Trim(),
                                                m_SCLInfo[rowIndex][1].Trim(), PackageVersionString.Trim(),
                                                DriverVersionString.Trim(), m_SCLInfo[rowIndex][11].Trim(), rowIndex.ToString().Trim()));
                    }

                    _refSCLDriverList = m_SCLDriverList;
                    _refSCLBasicList = m_SCLBasicInfoList;
                    // Only the first file in the SCD, RCD, RV order that yields a driver block is
                    // used. Files after it are never opened.
                    break;
                }


                #endregion
            }
            // Unlike the loop above, the driver and basic lists are not cleared here. Rows from
            // every PCD file are appended to whatever the accepted file left in them.
            for (int idx = 0; idx < pcdlist.Count; idx++)
            {
                // Clear global variables

                m_SheetNameList.Clear();
                m_SCLInfo.Clear();

                int driverName = 0; // The record of driver Name
                int Count = 0; // The record of driver Count



                // Load SCL sheet information - .xls .dat
                LoadSCLSheet(pcdlist[idx]);


                // Parse SCL data - .dat
                ParseSCLData(pcdlist[idx]);

                #region 解析PCD文件

                // Start to parse SCL info and driver list
                for (int rowIndex = 0; rowIndex < m_SCLInfo.Count; rowIndex++)
                {


                    if (string.Compare(m_SCLInfo[rowIndex][0], "Driver", true) == 0)
                    {
                        driverName = rowIndex;
                        Count = m_SCLInfo.Count;
                        for (int add = rowIndex; add < m_SCLInfo.Count; add++)
                        {
                            if (String.IsNullOrEmpty(m_SCLInfo[add][0]) || string.Compare(m_SCLInfo[add][0], "HotFix", true) == 0)
                            {
                                Count = add;
                                break;
                            }
                        }
                        break;

                    }

                }

                if (driverName != 0 && Count != 0)
                {
                    for (int rowIndex = driverName + 2; rowIndex < Count; rowIndex++)
                    {
                        string PackageVersionString = m_SCLInfo[rowIndex][3].ToUpper().Replace("V", "");
                        string DriverVersionString = m_SCLInfo[rowIndex][4].ToUpper().Replace("V", "");

                        m_SCLDriverList.Add(new SCLInfoStructure(m_SCLInfo[rowIndex][0].Trim(),
                                                m_SCLInfo[rowIndex][1].Trim(), PackageVersionString.Trim(),
                                                DriverVersionString.Trim(), m_SCLInfo[rowIndex][11].Trim(), rowIndex.ToString().Trim()));
                    }

                    // The caller's lists are reassigned only when a PCD file has a driver block.
                    // With no PCD files, or none with drivers, the earlier assignment stands.
                    _refSCLDriverList = m_SCLDriverList;
                    _refSCLBasicList = m_SCLBasicInfoList;
                }

                #endregion

            }

        } // End of function LoadSCL

        /// <summary>
        /// Load SCL sheet info
        /// </summary>
        private static void LoadSCLSheet(string filepath)
        {
            string connectionString = string.Empty;

            // Firstly type to call GetExcelConnectionString()
            // function program will check file to use which way to open.
            connectionString = GetExcelConnectionString(filepath);
            using (System.Data.OleDb.OleDbConnection objConn = new System.Data.OleDb.OleDbConnection(connectionString))
            {
                objConn.Open();
                DataTable dt = objConn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, null);

                foreach (DataRow row in dt.Rows)
                {
                    // OLE DB returns sheet names as "Name$", or quoted as 'Name$' when the name
                    // has spaces. The surrounding quotes are trimmed here.
                    string sheetName = row["TABLE_NAME"].ToString().Trim('\'');

                    // Just record the valid sheet
                    if (sheetName.EndsWith("$"))
                    {
                        // A name ending in "$$" keeps one "$", and a name ending in a single "$"
                        // gets it back. Either way the stored name ends in exactly one "$", ready
                        // for the SELECT below.
                        sheetName = sheetName.Substring(0, sheetName.Length - 1);

                        if (!sheetName.EndsWith("$"))
                        {
                            sheetName = sheetName + "$";
                        }

                        m_SheetNameList.Add(sheetName);
                    }
                }
                objConn.Close();
            }
        } // End of function LoadSCLSheet

        /// <summary>
        /// Parse SCL info and driver package info by sheet name.
        /// </summary>
        private static void ParseSCLData(string filepath)
        {
            string connectionString = string.Empty;

            // Firstly type to call GetExcelConnectionString()
            // function program will check file to use which way to open.
            connectionString = GetExcelConnectionString(filepath);
            using (System.Data.OleDb.OleDbConnection objConn = new System.Data.OleDb.OleDbConnection(connectionString))
            {
                objConn.Open();

                foreach (string strSheetName in m_SheetNameList)
                {
                    // Save SCL Info from sheet "SCL Content"
                    if (strSheetName.IndexOf("SCL Content") != -1)
                    {
                        System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand("SELECT * FROM [" + strSheetName + "]", objConn);
                        System.Data.OleDb.OleDbDataReader dr = myCommand.ExecuteReader();

                        while (dr.Read())
                        {
                            List<string> lstRowValue = new List<string>();

                            // Loop current row, save row info with list.
                            for (int i = 0; i < dr.FieldCount; i++)
                            {
                                // HDR=NO is set in the connection string, so the header row is
                                // read as data and columns are addressed only by position. A
                                // DBNull cell becomes an empty string.
                                lstRowValue.Add(dr[i].ToString());
                            }
                            m_SCLInfo.Add(lstRowValue);
                        }
                    }
                }
                objConn.Close();
            }

        } // End of function ParseSCLData


        /// <summary>
        /// 读取excel所通过的字符串设定
        /// </summary>
        private static string GetExcelConnectionString(string filePath)
        {
            string fileExtension = Path.GetExtension(filePath);

            // The extension comparison ignores case. Any extension other than .xls, .xlsx or .dat
            // throws, and LoadSCL does not catch this.
            if (string.Compare(fileExtension, ".xls", true) == 0)
            {
                // This is the extended property of old .xls file.
                return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath
                    + ";Extended Properties='Excel 8.0;HDR=NO;'";
            }
            else if (string.Compare(fileExtension, ".xlsx", true) == 0)
            {
                return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filePath
                     + ";Extended Properties='Excel 12.0 Xml;HDR=NO;'";
            }
            else if (string.Compare(fileExtension, ".dat", true) == 0)
            {
                //Try opening it with Excel 97-2003 - send an exception if it cant open.
                System.Data.OleDb.OleDbConnection myConnection = new System.Data.OleDb.OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath + ";Extended Properties='Excel 8.0;HDR=NO;'");
                try
                {
                    myConnection.Open();
                    myConnection.Close();
                    return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath
                        + ";Extended Properties='Excel 8.0;HDR=NO;'";
                }
                catch
                {
                    //Try to open as Excel 2007.
                    return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filePath
                        + ";Extended Properties='Excel 12.0 Xml;HDR=NO;'";
                }
            }
            else
            {
                throw new System.NotSupportedException(
                    "The file is not supported with the extension '*" + fileExtension + "'.");
            }

        }  // End of function GetExcelConnectionString

    }
}

/*
 * Records the result of each fix-pack install as a Node element in a local XML report and posts
 * the whole report to a web service. AddFPToResult takes the named mutex "ALU_FPRESULT", loads or
 * builds the report, appends the node, saves the file and calls SendReport. SendReport builds the
 * header strings with BuildStr_UserAgent_V2 and BuildStr_Alririo_V2 and hands off to PostResult,
 * which starts an asynchronous request. ReadCallback then takes the same mutex, sends the file as
 * the body and deletes the file once the server accepts it. The static HttpWResponse is shared
 * between callbacks.
 */
namespace Alririo.CareCenter.LiveUpdate
{
    #region Using Directives
    using System;
    using System.Text;
    using System.IO;
    using System.ComponentModel;
    using System.Net;
    using System.Management;
    using System.Security.Cryptography;
    using Alririo.CareCenter.ACCUtilities;
    using System.Xml;
    using System.Xml.XPath;
    using System.Threading;
    using Microsoft.Win32;
    #endregion
    /// <summary>
    /// Holds one fix-pack outcome; AddFPToResult copies each field into an attribute of the
    /// report's Node element, and sMessage becomes its text content.
    /// </summary>
    public class Result
    {
        public string sObjId = string.Empty;
        public string sFixpackName = string.Empty;
        public string sGUID = string.Empty;
        public string sURL = string.Empty;
        public string sReturnedCode = string.Empty;
        public string sMessage = string.Empty;

        public Result(string ObjId, string GUID, string FixpackName, string URL,
                       string ReturnCode, string Message)
        {
            sObjId = ObjId;
            sGUID = GUID;
            sFixpackName = FixpackName;
            sURL = URL;
            sReturnedCode = ReturnCode;
            sMessage = Message;
        }

    }
    public class Report
    {
        #region Static fileds
        #region Public
        /// <summary>
        /// Passed as the last argument to BuildStr_Alririo_V2 when SendReport builds its strings.
        /// </summary>
        public const string szClientVersion = "1";
        /// <summary>
        /// Shared by every ReadCallback in the process; when a callback finds it still set, that
        /// callback closes it and sends nothing.
        /// </summary>
        public static HttpWebResponse HttpWResponse = null;
        #endregion
        #endregion
        #region Member fileds
        private BackgroundWorker _pBackgroundWorker;
        #endregion

        #region Member functions
        #region Public
        /// <summary>
        /// Appends one Node for this fix pack under /Result/AlririoLiveUpdate, creating the report
        /// skeleton when needed, then uploads the whole report. The named mutex is held across
        /// load, save and upload.
        /// </summary>
        public void AddFPToResult(Result oResult)
        {
            LogDebug.Log.t("LiveUpdater.Report::AddFPToResult()");
            const bool m_fMutexFile = true;
            bool fResult2 = false;
            // If this call creates the mutex, initiallyOwned makes this thread its owner; if the
            // mutex already exists, ownership is not granted, so WaitOne blocks until the current
            // holder releases it.
            Mutex mutexFile = new Mutex(m_fMutexFile, "ALU_FPRESULT", out fResult2);
            if (m_fMutexFile && !fResult2)
                mutexFile.WaitOne();
            #region Add new element to report.xml
            XmlDocument xmldoc = new XmlDocument();
            bool fResult = true;
            try
            {
                // A missing file and a file that fails to parse are both handled by building a
                // fresh report skeleton below.
                if (File.Exists(UpdaterEnvironment.ReportLocalPath))
                    xmldoc.Load(UpdaterEnvironment.ReportLocalPath);
                else
                    fResult = false;
            }
            catch (Exception ex)
            {
                LogDebug.Log.w("LiveUpdater.Report::AddFPToResult()", ex);
                fResult = false;
            }
            // The skeleton is a UTF-8 declaration, a Result root and one AlririoLiveUpdate element
            // whose attributes come from UpdaterEnvironment; later Node elements are appended
            // under that element.
            if (!fResult)
            {
                try
                {
                    xmldoc = new XmlDocument();
                    XmlElement root = null, CnUElement = null;
                    XmlDeclaration decl = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                    root = xmldoc.CreateElement("Result");
                    xmldoc.InsertBefore(decl, xmldoc.DocumentElement);
                    xmldoc.AppendChild(root);
                    CnUElement = xmldoc.CreateElement("AlririoLiveUpdate");
                    CnUElement.SetAttribute("SN", UpdaterEnvironment.SN);
                    CnUElement.SetAttribute("SIID", UpdaterEnvironment.SIID);
                    CnUElement.SetAttribute("Lan", UpdaterEnvironment.Language);
                    CnUElement.SetAttribute("ALUVer", UpdaterEnvironment.Version);
                    CnUElement.SetAttribute("ResultVer", "2.0.1");
                    CnUElement.SetAttribute("OSSku", UpdaterEnvironment.OS);
                    CnUElement.SetAttribute("Model", UpdaterEnvironment.Model);
                    CnUElement.SetAttribute("Brand", UpdaterEnvironment.ComputerBrand.NameString);
                    root.AppendChild(CnUElement);
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.Report::AddFPToResult()", ex);
                }
            }
            try
            {
                XmlElement node = xmldoc.CreateElement("Node");
                node.SetAttribute("OBJID", oResult.sObjId);
                node.SetAttribute("FixpackName", oResult.sFixpackName);
                node.SetAttribute("GUID", oResult.sGUID);
                node.SetAttribute("URL", oResult.sURL);
                node.SetAttribute("RETURNEDCODE", oResult.sReturnedCode);
                // The "s" format gives the sortable yyyy-MM-ddTHH:mm:ss pattern, here in UTC but
                // with no zone suffix.
                node.SetAttribute("DATE", string.Format("{0:s}", DateTime.Now.ToUniversalTime()));
                // The message becomes the element's text only when it is not empty, so a Node
                // without a message has no child.
                if (oResult.sMessage != string.Empty)
                {
                    XmlText xmlText = xmldoc.CreateTextNode(oResult.sMessage);
                    node.AppendChild(xmlText);
                }
                // If a loaded report has no /Result/AlririoLiveUpdate element, SelectSingleNode
                // returns null, the call throws, and the catch below logs it without saving the
                // new node.
                xmldoc.SelectSingleNode("/Result/AlririoLiveUpdate").AppendChild(node);
                xmldoc.Save(UpdaterEnvironment.ReportLocalPath);
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.Report::AddFPToResult()", ex);
            }
            #endregion

            LogDebug.Log.i(String.Format(
                "[ALU Report] OBJID -> {0}, FixpackName -> {1}, GUID -> {2}, URL -> {3}, RETURNEDCODE -> {4}, Message -> {5}",
                oResult.sObjId, oResult.sFixpackName, oResult.sGUID, oResult.sURL,
                oResult.sReturnedCode, oResult.sMessage));

            // The upload starts while the mutex is still held, so ReadCallback's own wait on the
            // same mutex cannot finish before this method releases it.
            SendReport();
            mutexFile.ReleaseMutex();
        }
        public void SendReport()
        {
            LogDebug.Log.t("LiveUpdater.Report::SendReport()");
            try
            {
                // With no network the report stays on disk, and it is sent together with later
                // nodes on the next call.
                if (NetWorkStatus.IsNetworkAvailable(0, false) == true)
                {
                    string respResult = string.Empty, apiPostResult = string.Empty;
                    #region Post file to server
                    FileInfo ResultFile = new FileInfo(UpdaterEnvironment.ReportLocalPath);
                    // Nothing is sent for a missing or zero-byte report.
                    if (ResultFile.Exists == false || ResultFile.Length == 0)
                        return;
                    string FileXmlHashAndToArrayStr = string.Empty;
                    // The hex string built from this hash goes into the Alririo header. It is not
                    // derived from the report contents.
                    byte[] xmlHash = GetStringSHA1HashCode("");  // Not use this hash code on web
                    foreach (byte Tmpbyte in xmlHash)
                        FileXmlHashAndToArrayStr += string.Format("{0:X2}", Tmpbyte);

                    string userAgent = string.Empty, LoginId = string.Empty, LoginPassword = string.Empty;
                    // The User-Agent string is signed separately from the custom header string
                    // built below.
                    string UserAgent = BuildStr_UserAgent_V2(UpdaterEnvironment.Version);
                    userAgent = BuildStr_Alririo_V2(FileXmlHashAndToArrayStr, UpdaterEnvironment.SN, szClientVersion);
                    // This string becomes the value of the custom header in PostResult; it passes
                    // "4", matching the RT header that PostResult sets.
                    LoginId = BuildStr_Alririo_V2(FileXmlHashAndToArrayStr, UpdaterEnvironment.SN, "4");
                    PostResult(UpdaterEnvironment.WSRemotePath, UserAgent,
                        LoginId, UpdaterEnvironment.SN, UpdaterEnvironment.ReportLocalPath, out apiPostResult);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.Report::SendReport()", ex);
            }
        }

        /// <summary>
        /// Returns the single character at _loc. For "AB", _loc 1 gives "B" and true; _loc 2 gives
        /// an empty string and false. A negative _loc passes the check, and Substring then throws.
        /// </summary>
        public bool GetStrDigit(String _src, int _loc, out String _result)
        {
            LogDebug.Log.t("LiveUpdater.Report::GetStrDigit()");
            if (_loc + 1 > _src.Length)
            {
                _result = string.Empty;
                return false;
            }
            _result = _src.Substring(_loc, 1);
            return true;
        }
        #endregion
        #region Private
        #endregion

        #endregion

        #region Static functions
        /// <summary>
        /// Builds "ACC_&lt;version&gt;_1" followed by eight random hex digits and ten hex digits
        /// from the SHA-1 of the same parts with "*ALU" appended. For version "2.1" and random
        /// "C72BB35E", the result is "ACC_2.1_1C72BB35E" followed by the first five hash bytes as
        /// hex.
        /// </summary>
        public static string BuildStr_UserAgent_V2(string _szCurrentVersion)
        {
            LogDebug.Log.t("LiveUpdater.Report::BuildStr_UserAgent_V2()");
            // The "ACC" prefix is added only when missing, so a version already starting with
            // "ACC" is not prefixed twice.
            if (_szCurrentVersion.StartsWith("ACC") == false)
                _szCurrentVersion = "ACC_" + _szCurrentVersion;
            Random rHash = new Random();
            int iRandomV2 = Convert.ToInt32(0x0000ffff);
            // Next(0xffff) returns 0 to 65534, and X4 pads it to exactly four hex digits.
            string sRedCode1 = string.Format("{0:X4}", rHash.Next(iRandomV2));
            string sRedCode2 = string.Format("{0:X4}", rHash.Next(iRandomV2));
            string sTmpStrRandom = sRedCode1 + sRedCode2; //C72BB35E, 4 hex + 4 hex  
            byte[] b_SPFlag_md5 = GetStringSHA1HashCode(_szCurrentVersion + "_1" + sTmpStrRandom + "*ALU");
            string sTmpResult = string.Empty;
            for (int i = 0; i < 5; i++) //Use first 5 bytes of hashcode
                sTmpResult += string.Format("{0:X2}", b_SPFlag_md5[i]);
            string szResult = string.Empty;
            szResult = _szCurrentVersion + "_" + "1" + sTmpStrRandom + sTmpResult;
            return szResult;
        }

        /// <summary>
        /// Output is "1", the hash hex, seven random hex digits and ten hash hex digits. With a
        /// 40-character SHA-1 hex string this totals 58 characters. The serial number and _szRT go
        /// into the hash input but do not appear in the output.
        /// </summary>
        public static string BuildStr_Alririo_V2(string _szXmlFileHash, string _szSN, string _szRT)
        {
            LogDebug.Log.t("LiveUpdater.Report::BuildStr_Alririo_V2()");
            //String 1: fix value:1    
            //String 2: Result XML file hash code, hex ascii
            //String 3: Random hex, 7 digits
            //String 4: SHA1 of all data, first 5 bytes as hex
            string szResult = string.Empty;

            Random rHash = new Random();
            int iFirstRand = Convert.ToInt32(0x0000ffff);
            string RandomCode1 = string.Format("{0:X4}", rHash.Next(iFirstRand));
            string RandomCode2 = string.Format("{0:X4}", rHash.Next(iFirstRand));

            string sTmpResult = RandomCode1 + RandomCode2;
            // Dropping the first of the eight digits leaves the seven random digits described
            // above.
            sTmpResult = sTmpResult.Substring(1);
            byte[] b_md5 = GetStringSHA1HashCode("1" + _szXmlFileHash + sTmpResult + _szSN + _szRT);
            string sTmpResult2 = string.Empty;
            for (int i = 0; i < 5; i++) //Use first 5 bytes of hashcode
                sTmpResult2 += string.Format("{0:X2}", b_md5[i]);

            szResult = "1" + _szXmlFileHash + sTmpResult + sTmpResult2;
            return szResult;
        }
        #endregion

        /// <summary>
        /// ASCIIEncoding turns every character outside ASCII into '?', so strings that differ only
        /// in such characters hash the same. The result is always 20 bytes.
        /// </summary>
        public static byte[] GetStringSHA1HashCode(string szInString)
        {
            LogDebug.Log.t("LiveUpdater.Report::GetStringSHA1HashCode()");
            ASCIIEncoding ascenc = new ASCIIEncoding();

            byte[] bArrB = ascenc.GetBytes(szInString); //Attention the data

            HashAlgorithm halgo = HashAlgorithm.Create("SHA1");
            byte[] sha1 = halgo.ComputeHash(bArrB);

            return sha1;
        }

        /// <summary>
        /// Reads DisplayVersion from an Uninstall key, trying the WOW6432Node path first and
        /// falling back to the other path.
        /// </summary>
        public static string GetVersionString()
        {
            LogDebug.Log.t("LiveUpdater.Report::GetVersionString()");

            string AluALU64 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{EE171732-BEB4-4576-887D-CB62727F01CA}",
                AluALU86 = @"SOFTWARE\WOW6432NODE\Microsoft\Windows\CurrentVersion\Uninstall\{EE171732-BEB4-4576-887D-CB62727F01CA}",
                version = string.Empty;
            try
            {
                RegistryKey rkdALU64 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(AluALU86),
                            rkdALU86 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(AluALU64);
                if (rkdALU64 != null)
                    version = rkdALU64.GetValue("DisplayVersion") as string;
                else
                    version = rkdALU86.GetValue("DisplayVersion") as string;
            }
            catch (Exception)
            {
                // If neither key can be opened, dereferencing the null key throws, and the version
                // falls back to an empty string.
                version = string.Empty;
            }

            return version.Trim();
        }

        //ALU 2.0 Post files
        //http://docs.msdn.microsoft.com/en-us/library/debx8sh9.aspx
        //http://docs.msdn.microsoft.com/en-us/library/debx8sh9(v=vs.85).aspx
        public static void PostResult(string _szUrl, string _szUserAgent, string _szAlririo, string _szSN, string _szResultXmlPath, out string _szErrMsg)
        {
            LogDebug.Log.t("LiveUpdater.Report::PostResult()");
            try
            {
                Uri uri = new Uri(_szUrl);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                PostRequestState prs = new PostRequestState();
                prs.request = request;
                // The path travels in the state object so that the callback can reread the file
                // under the mutex.
                prs.szFixpackResultFile = _szResultXmlPath;
                string Result = string.Empty;
                _szErrMsg = string.Empty;

                request.UserAgent = _szUserAgent;
                request.Headers.Set("Alririo", _szAlririo);
                request.Headers.Set("SN", _szSN);
                request.Headers.Set("RT", "4");
                request.KeepAlive = true;
                request.Headers.Set("Pragma", "no-cache");
                // The 30-second timeout governs the synchronous GetResponse call made in the
                // callback.
                request.Timeout = 30 * 1000;
                request.Method = "POST";

                //Read file
                FileStream fileStream = new FileStream(_szResultXmlPath, FileMode.Open, FileAccess.Read);
                StreamReader streamReader = new StreamReader(fileStream);
                streamReader.ReadToEnd();
                streamReader.Close();
                fileStream.Close();
                request.ContentType = "application/xml";

                request.BeginGetRequestStream(new AsyncCallback(ReadCallback), prs);
            }
            catch (System.Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.Report::PostResult()", ex);
                _szErrMsg = ex.ToString();
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread once the request stream is available. If the stream cannot
        /// be obtained, it returns before touching the mutex, and the report file is kept.
        /// </summary>
        private static void ReadCallback(IAsyncResult asynchronousResult)
        {
            LogDebug.Log.t("LiveUpdater.Report::ReadCallback()");
            PostRequestState state = ((PostRequestState)(asynchronousResult.AsyncState));
            WebRequest request = state.request;

            Stream postStream;
            try
            {
                postStream = request.EndGetRequestStream(asynchronousResult);
            }
            catch (System.Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.Report::ReadCallback()", ex);
                return;
            }

            const bool m_fMutexFile = true;
            bool fResult2 = false;
            Mutex mutexFile = new Mutex(m_fMutexFile, "ALU_FPRESULT", out fResult2);
            if (m_fMutexFile && !fResult2)
                mutexFile.WaitOne();

            string fileStr = string.Empty;
            try
            {
                //Read file
                FileStream fileStream1 = new FileStream(state.szFixpackResultFile,
                                              FileMode.Open, FileAccess.Read);
                StreamReader streamReader1 = new StreamReader(fileStream1);
                fileStr = streamReader1.ReadToEnd();
                streamReader1.Close();
                fileStream1.Close();
            }
            catch (System.Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.Report::ReadCallback()", ex);
                // A file that cannot be read is replaced by the literal body "no file", and that
                // body is still posted.
                fileStr = "no file";
            }
            // UTF8Encoding(false) writes no byte-order mark, so the body begins directly with the
            // XML declaration.
            UTF8Encoding utf8enc = new UTF8Encoding(false);

            byte[] postdatabytes = utf8enc.GetBytes(fileStr);

            if (HttpWResponse != null)
            {
                HttpWResponse.Close();
                HttpWResponse = null;
            }
            else
            {
                // The body must be fully written and the stream closed before GetResponse is
                // called.
                postStream.Write(postdatabytes, 0, postdatabytes.Length);
                postStream.Close();

                try
                {
                    // Each handled failure closes any response, releases the mutex and returns, so
                    // the report file stays on disk for the next send.
                    HttpWResponse = (HttpWebResponse)request.GetResponse();
                }
                catch (ProtocolViolationException ex)
                {
                    LogDebug.Log.d("LiveUpdater.Report::ReadCallback()", ex);
                    if (HttpWResponse != null) HttpWResponse.Close();
                    mutexFile.ReleaseMutex();
                    return;
                }
                catch (NotSupportedException ex)
                {
                    LogDebug.Log.d("LiveUpdater.Report::ReadCallback()", ex);
                    if (HttpWResponse != null) HttpWResponse.Close();
                    mutexFile.ReleaseMutex();
                    return;
                }
                catch (WebException ex)
                {
                    LogDebug.Log.d("LiveUpdater.Report::ReadCallback()", ex);
                    // No internet..
                    if (HttpWResponse != null) HttpWResponse.Close();
                    mutexFile.ReleaseMutex();
                    return;
                }

                int iHttpResCode = (int)(HttpWResponse.StatusCode);
                // 200: OK
                if (iHttpResCode == (int)System.Net.HttpStatusCode.OK)
                {
                    string szRC = string.Empty;
                    {
                        // Process done!, ALU 2.0
                        if (HttpWResponse.Headers.Get("ALURC") != null && HttpWResponse.Headers["ALURC"] == "0")
                        {
                            try
                            {
                                if (HttpWResponse.Headers.Get("Connection") == null ||
                                    HttpWResponse.Headers["Connection"] != "close")
                                    File.Delete(state.szFixpackResultFile);
                            }
                            catch (System.Exception ex)
                            {
                                LogDebug.Log.d("LiveUpdater.Report::ReadCallback()", ex);
                            }
                        }
                    }
                }

                // Clearing the shared field lets the next callback send its body.
                if (HttpWResponse != null)
                {
                    HttpWResponse.Close();
                    HttpWResponse = null;
                }
            }
            mutexFile.ReleaseMutex();
        }
    }
}

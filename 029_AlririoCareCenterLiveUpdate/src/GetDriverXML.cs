/*
 * Asks an update server for a list of installable items and turns the reply into an Updates
 * collection. CheckForUpdate hashes the local XML file and builds a salted User-Agent and an
 * Alririo header with short SHA-1 check values. GetPlatformInfo then starts an asynchronous GET
 * and returns at once. RespCallback runs later: it requires HTTP 200 and an ALURC header, then
 * either saves the body over the local file or reuses that file, and finally parses the
 * Application element. Results reach callers only through EventParse, so a handler must be
 * attached before CheckForUpdate, since the callback invokes the delegate field directly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Security.Cryptography;
using System.Threading;
using System.Globalization;

namespace Alririo.CareCenter.LiveUpdate
{
    class GetDriverXML
    {
        /// <summary>
        /// Sent as the RT header and hashed into the Alririo string. Because it equals "1",
        /// GetPlatformInfo also appends ?SN= to any URL that has no query string.
        /// </summary>
        public const string szClientVersion = "1";
        /// <summary>
        /// Holds the decoded response body written by RespCallback before it is copied to a local
        /// and saved; it is shared by all calls on the same instance.
        /// </summary>
        string result_str = string.Empty;
        private static CultureInfo stCultureInfo_enUS = new CultureInfo("en-US", false);

        /// <summary>
        /// Passed as the AsyncState of BeginGetResponse. RespCallback reads Request and
        /// _szLocalPath from it and stores the response stream back into it.
        /// </summary>
        public class RequestState
        {
            // This class holds the state needed
            // for an asynchronous download.

            const int BufferSize = 1024;
            public StringBuilder RequestData;
            public StringBuilder _szErrMsg;
            public string _szLocalPath;
            public byte[] BufferRead;
            public WebRequest Request;
            public Stream ResponseStream;
            // Create Decoder for appropriate enconding type.
            public Decoder StreamDecode = Encoding.UTF8.GetDecoder();

            public RequestState()
            {
                BufferRead = new byte[BufferSize];
                RequestData = new StringBuilder(String.Empty);
                _szErrMsg = new StringBuilder(String.Empty);
                _szLocalPath = String.Empty;
                Request = null;
                ResponseStream = null;
            }
        }

        /// <summary>
        /// Sets the chunk size for each Read call and also the spare room added to the body buffer.
        /// The content-length check keeps the length plus this value within int range.
        /// </summary>
        const int buffer_size = 100;    // buffer for ReadAllBytesFromStream()
        private GetLAndParseXMLHandler g;
        public event GetLAndParseXMLHandler EventParse
        {
            add
            {
                // Lock-free add: read the current delegate, combine it with the new handler, and
                // publish the result only if the field still holds the value read, retrying
                // otherwise, so concurrent subscribers never overwrite each other.
                GetLAndParseXMLHandler older, newer;
                do
                {
                    older = this.g;
                    newer = (GetLAndParseXMLHandler)Delegate.Combine(older, value);
                }
                while (System.Threading.Interlocked.CompareExchange<GetLAndParseXMLHandler>(ref this.g, newer, older) != older);
            }
            remove
            {
                // Uses the same retry loop as add, but with Delegate.Remove; removing a handler
                // that is not attached leaves the list unchanged.
                GetLAndParseXMLHandler older, newer;
                do
                {
                    older = this.g;
                    newer = (GetLAndParseXMLHandler)Delegate.Remove(older, value);
                }
                while (System.Threading.Interlocked.CompareExchange<GetLAndParseXMLHandler>(ref this.g, newer, older) != older);
            }
        }

        /// <summary>
        /// Check if server has an update for ALU.
        /// </summary>
        /// <param name="URL">URL of the sever to check for available updates.</param>
        /// <param name="LocalPath">Local node containing software and version info.</param>
        /// <returns>0 -> Request sent; negative value -> error.</returns>
        public int CheckForUpdate(string URL, string LocalPath)
        {
            LogDebug.Log.t("LiveUpdater.GetDriverXML::CheckForUpdate()");
            
            string szXmlFileHash = string.Empty;
            string Msg = string.Empty;
            string szBuildUserAgent = string.Empty, szBuildAlririo = string.Empty;
            string szReRequestDelay = string.Empty;
            var stringHashCode = "";
            var stringHashByte = new byte[20];

            // 1. Build user agent string
            // <ServiceColumn>..</ServiceColumn>..0004..B3E98CB9D4..ALU
            if (File.Exists(LocalPath))
            {
                // Exists is checked first because GetFileSHA1HashCode opens the file without a
                // catch, so a missing file would throw out of CheckForUpdate.
                GetFileSHA1HashCode(LocalPath, ref szXmlFileHash);
            }
            else
            {
                stringHashCode = "";
                // With no local file, the empty string is hashed instead and formatted as two
                // uppercase hex digits per byte. The value is still 40 characters long, so the
                // Alririo string keeps its fixed layout.
                stringHashByte = GetStringSHA1HashCode("");

                foreach (byte data in stringHashByte)
                {
                    stringHashCode += string.Format("{0:X2}", data);
                }
                szXmlFileHash = stringHashCode;
            }

            szBuildUserAgent = BuildStr_UserAgent(UpdaterEnvironment.Version);

            // 2. Build ALRIRIO string
            // 317A7E5C569A6A2A08B5E40A2BB6605986CCCAD74B01K99330CC24AB.0B88.C3574A.283D1. 531BB9
            szBuildAlririo = BuildStr_Alririo(szXmlFileHash, UpdaterEnvironment.SN, szClientVersion);

            if (szBuildUserAgent == "" || szBuildAlririo == "")
            {
                LogDebug.Log.d("LiveUpdater.GetDriverXML::CheckForUpdate(): szUserAgent or szAlririo is empty.");
                // -3 marks a local build failure, distinct from the -1 that GetPlatformInfo
                // returns.
                return -3;
            }
           
            int iRe = 0;
           
            // An empty SN is reported as SN_EMPTY. The first such run finds no marker file, so it
            // creates one and sends an empty FUBDLR, which makes GetPlatformInfo omit that header;
            // later runs find the marker and send FUBDLR. A whitespace-only SN is sent trimmed,
            // that is as an empty string, and any other SN is sent unchanged.
            if (UpdaterEnvironment.SN.Equals(String.Empty))
            {
                if (File.Exists(UpdaterEnvironment.GetSNFailMetaFilePath))
                {
                    iRe = GetPlatformInfo(URL, szBuildUserAgent, szBuildAlririo, "SN_EMPTY", szClientVersion, LocalPath, UpdaterEnvironment.FUBDLR, UpdaterEnvironment.UUID, out Msg, out szReRequestDelay);
                }
                else
                {
                    // File.Create returns an open stream; closing it at once leaves a zero-byte
                    // marker file without holding a handle.
                    File.Create(UpdaterEnvironment.GetSNFailMetaFilePath).Close();
                    iRe = GetPlatformInfo(URL, szBuildUserAgent, szBuildAlririo, "SN_EMPTY", szClientVersion, LocalPath, "", UpdaterEnvironment.UUID, out Msg, out szReRequestDelay);
                }
            }
            else if (UpdaterEnvironment.SN.Trim().Equals(""))
            {
                iRe = GetPlatformInfo(URL, szBuildUserAgent, szBuildAlririo, UpdaterEnvironment.SN.Trim(), szClientVersion, LocalPath, UpdaterEnvironment.FUBDLR, UpdaterEnvironment.UUID, out Msg, out szReRequestDelay);
            }
            else
            {
                iRe = GetPlatformInfo(URL, szBuildUserAgent, szBuildAlririo, UpdaterEnvironment.SN, szClientVersion, LocalPath, UpdaterEnvironment.FUBDLR, UpdaterEnvironment.UUID, out Msg, out szReRequestDelay);
            }
            // A return of 0 only means the request was started; the server's answer arrives later
            // through EventParse.
            return iRe;
        }


      
        //http://msdn.microsoft.com/zh-tw/library/system.security.cryptography.hashalgorithm.computehash(VS.80).aspx
        /// <summary>
        /// Get file SHA1 hash code.
        /// </summary>
        /// <param name="szFilename">Local xml file.</param>
        /// <param name="szHashCode">Local xml file's hash code.</param>
        /// <returns>True - successful; False - failed.</returns>
        private bool GetFileSHA1HashCode(string szFilename, ref string szHashCode)
        {
            LogDebug.Log.t("LiveUpdater.GetDriverXML::GetFileSHA1HashCode()");

            // Any I/O error propagates to the caller because nothing here catches, so the method
            // returns true whenever it returns at all.
            FileStream FS = new FileStream(szFilename, FileMode.Open, FileAccess.Read);

            HashAlgorithm hasher = HashAlgorithm.Create("SHA1");
            byte[] SHA = hasher.ComputeHash(FS);
            szHashCode = string.Empty;
            // Twenty hash bytes become 40 hex characters, two uppercase digits per byte; for
            // example, byte 0x0A becomes 0A.
            foreach (byte data in SHA)
            {
                szHashCode += String.Format("{0:X2}", data);
            }
            FS.Close();

            return true;
        }

        //http://msdn.microsoft.com/zh-tw/library/system.security.cryptography.hashalgorithm.computehash(VS.80).aspx
        /// <summary>
        /// Get SHA1 hash code from string.
        /// </summary>
        /// <param name="szInString">In string.</param>
        /// <returns>Hash code string.</returns>
        private byte[] GetStringSHA1HashCode(string szInString)
        {
            LogDebug.Log.t("LiveUpdater.GetDriverXML::GetStringSHA1HashCode()");

            // ASCII encoding turns any non-ASCII character into '?' before hashing, so two inputs
            // that differ only in such characters give the same hash.
            ASCIIEncoding encoder = new ASCIIEncoding();
            byte[] encodedString = encoder.GetBytes(szInString);

            HashAlgorithm hasher = HashAlgorithm.Create("SHA1");
            // Returns the raw 20-byte digest; each caller chooses how many bytes to format.
            byte[] SHA = hasher.ComputeHash(encodedString);

            return SHA;
        }

        /// <summary>
        /// Build user agent string.
        /// </summary>
        /// <param name="_szCurrentVersion">Current used version (ex: ACC 3.3.964.0).</param>
        /// <returns>Build UserAgent string (ex: ACC 3.3.964.0_1444033259555AD4ADF.ALU).</returns>
        private string BuildStr_UserAgent(string _szCurrentVersion)
        {
            LogDebug.Log.t("LiveUpdater.GetDriverXML::BuildStr_UserAgent()");
            // A version that does not start with ACC is replaced by the configured
            // UpdaterEnvironment.Version.
            if (!_szCurrentVersion.StartsWith("ACC"))
            {
                _szCurrentVersion = UpdaterEnvironment.Version;
            }

            Random RandomKey = new Random();
            int nMax = Convert.ToInt32(65535);

            // Random.Next excludes its upper bound, so each part ranges from 0000 to FFFE; the two
            // parts together make an 8-character hex salt.
            string szSha2011 = String.Format("{0:X4}", RandomKey.Next(nMax));
            string szSha2012 = String.Format("{0:X4}", RandomKey.Next(nMax));
            string szSha2013 = szSha2011 + szSha2012;
            string szReqType = "_1";

            // The check value covers the version, "_1", the salt and the fixed suffix *ALU. Only
            // the first 5 digest bytes are kept, giving 10 hex characters, and the suffix itself
            // is hashed but never sent.
            byte[] stringHashCode = GetStringSHA1HashCode(_szCurrentVersion + "_1" + szSha2013 + "*ALU");

            string stringHashData = String.Empty;
            for (int i = 0; i < 5; i++)
            {
                stringHashData += String.Format("{0:X2}", stringHashCode[i]);
            }

            string szBuildUserAgent = String.Empty;
            szBuildUserAgent = _szCurrentVersion + szReqType + szSha2013 + stringHashData;

            return szBuildUserAgent;
        }

        /// <summary>
        /// Build Alririo string.
        /// </summary>
        /// <param name="_szXmlFileHash">Hash code of local xml file.</param>
        /// <param name="_szSN">System serial number in registry.</param>
        /// <param name="_szRT">Fix value: 1.</param>
        /// <returns>Build Alririo string (ex: 81C9BBF4CC3872419CD80AC4F46C8A59E3D86A9F76646ND3C36CB1A.5732.B2D.BEAD3.8OFC2.A92.EC.3376B27AE9).</returns>
        private string BuildStr_Alririo(string _szXmlFileHash, string _szSN, string _szRT)
        {
            LogDebug.Log.t("LiveUpdater.GetDriverXML::BuildStr_Alririo()");
            string szBuildAlririo = string.Empty;

            Random RandomKey = new Random();
            int nMax = Convert.ToInt32(65535);
            string szSha2014 = String.Format("{0:X4}", RandomKey.Next(nMax));
            string szSha2015 = String.Format("{0:X4}", RandomKey.Next(nMax));
            string szSha2016 = szSha2014 + szSha2015;
            // Dropping the first character leaves a 7-character salt; for example, 1A2B3C4D
            // becomes A2B3C4D.
            szSha2016 = szSha2016.Substring(1);

            // SN and RT go into the hash but not into the output, so the check value depends on
            // them even though they do not appear in this string.
            byte[] stringHashCode = GetStringSHA1HashCode("1" + _szXmlFileHash + szSha2016 + _szSN + _szRT);

            string stringHashData = String.Empty;
            for (int i = 0; i < 5; i++)
            {
                stringHashData += String.Format("{0:X2}", stringHashCode[i]);
            }

            // The layout is "1", the 40-character file hash, the 7-character salt and a
            // 10-character check: 58 characters in all.
            szBuildAlririo = "1" + _szXmlFileHash + szSha2016 + stringHashData;
            
            return szBuildAlririo;
        }

        /// <summary>
        /// Send the platform info request to the server (HTTP GET, asynchronous).
        /// </summary>
        /// <returns>0 -> Request sent; -1 -> error.</returns>
        private int GetPlatformInfo(string _szUrl, string _szUserAgent, string _szAlririo, string _szSN, string _szReqType
                        , string _szLocalXmlInfoPath,string _FUBDLR,string _UUID, out string _szErrMsg, out string _szReSeq)
        {
            LogDebug.Log.t("LiveUpdater.GetDriverXML::GetPlatformInfo()");
            string UrlAddition = string.Empty;
            if (_szReqType != null)
            {
                // ?SN= is appended only when the URL has no query string yet and the request type
                // is "1"; the SN text is appended as it is.
                if (!_szUrl.Contains("?"))
                {
                    if (_szReqType == "1")
                    {
                        UrlAddition = "?SN=" + _szSN;
                    }
                }
            }

            // The Uri is built before the try block, so a malformed URL throws out of this method
            // instead of returning -1.
            Uri CallURI;
            if (UrlAddition != string.Empty)
            {
                CallURI = new Uri(_szUrl + UrlAddition);
            }
            else
            {
                CallURI = new Uri(_szUrl);
            }

            string HttpRetData = string.Empty;
            // Both out values are set to empty here, and nothing below changes them.
            _szErrMsg = string.Empty;
            _szReSeq = string.Empty;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(CallURI);
                RequestState state = new RequestState();

                // Add user define header information.
                state.Request = request;
                state._szLocalPath = _szLocalXmlInfoPath;
                
                request.UserAgent = _szUserAgent;
                // Custom headers carry the salted check string, the serial number and the request
                // type; Set replaces any existing value.
                request.Headers.Set("Alririo", _szAlririo);
                request.Headers.Set("SN", _szSN);
                request.Headers.Set("RT", _szReqType);

                LogDebug.Log.d("LiveUpdater.GetDriverXML::GetPlatformInfo(): Alririo: " + _szAlririo);
                LogDebug.Log.d("LiveUpdater.GetDriverXML::GetPlatformInfo(): SN: " + _szSN);
                LogDebug.Log.d("LiveUpdater.GetDriverXML::GetPlatformInfo(): RT: " + _szReqType);

                // UUID and FUBDLR are added only when the URL lacks ALU_APP, and FUBDLR is skipped
                // when empty, as on a first SN_EMPTY run. A header value that Set rejects ends the
                // call with -1.
                if(_szUrl.IndexOf("ALU_APP") == -1)
                {
                    try
                    {
                        request.Headers.Set("UUID", _UUID);

                        if (_FUBDLR != String.Empty)
                        {
                            request.Headers.Set("FUBDLR", _FUBDLR);
                        }
                    }
                    catch(Exception ex)
                    {
                        LogDebug.Log.d("LiveUpdater.GetDriverXML::GetPlatformInfo(): Build FUBDLR failed.", ex);
                        return -1;
                    }
                }
                 
                request.KeepAlive = true;
                request.Headers.Set("Pragma", "no-cache");
                request.Timeout = 30000;
                request.Method = "GET";
                
                LogDebug.Log.d("LiveUpdater.GetDriverXML::GetPlatformInfo(): Call BeginGetResponse.");

                // The callback runs later on another thread and receives state as ar.AsyncState;
                // this method returns 0 without waiting.
                request.BeginGetResponse(new AsyncCallback(RespCallback), state);

                return 0;
            }
            catch (WebException webEx)
            {
                LogDebug.Log.d("LiveUpdater.GetDriverXML::GetPlatformInfo()", webEx);
                return -1;
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.GetDriverXML::GetPlatformInfo()", ex);
                return -1;
            }
        }

        private void RespCallback(IAsyncResult ar)
        {
            LogDebug.Log.t("LiveUpdater.GetDriverXML::RespCallback()");
            String _szResponseText;
            RequestState state = null;
            HttpWebResponse Response = null;
            Stream stream = null;

            // EndGetResponse throws WebException for failed requests and error statuses, which are
            // reported as -1. Response is still null in that case, hence the null check before
            // Close.
            try
            {
                // States is the RequestState returned from Response
                state = (RequestState)ar.AsyncState;
                // Request is request that was generated.
                WebRequest request = state.Request;
                // Retrieve the response headers 
                Response = (HttpWebResponse)request.EndGetResponse(ar);
                // Open data stream.
                stream = Response.GetResponseStream();
                // Save stream to state.ResponseStream
                state.ResponseStream = stream;
            }
            catch (WebException ex)
            {
                if (Response != null)
                {
                    Response.Close();
                }
                LogDebug.Log.d("LiveUpdater.GetDriverXML::RespCallback()", ex);
                // Every failure path in this callback raises the event with code -1 and a null
                // Updates.
                g(new GetAndParseXMLEventArgs(-1, null));
                return;

               
            }

            #region Show status information.
            int HttpReturnCode = (int)Response.StatusCode;

            // A response that did not throw can still carry another success code, such as 204,
            // which is also treated as a failure.
            if (HttpReturnCode != 200)
            {
                LogDebug.Log.d("LiveUpdater.GetDriverXML::RespCallback(): Http error. HttpReturnCode.." + HttpReturnCode );
                g(new GetAndParseXMLEventArgs(-1, null));
                stream.Close();
                return;
            }
            #endregion

            #region FUB_at_First_boot  

            // When FUBDLR is set and the local file is fp.xml, a first-boot entry is added to the
            // report before the body is read, so it is recorded even if later steps fail.
            if (UpdaterEnvironment.FUBDLR != String.Empty && state._szLocalPath.Contains("fp.xml")) //V3665
            {
                Report ReportFile = new Report();
                ReportFile.AddFPToResult(new Result(String.Empty, string.Empty, "User behavior", String.Empty, "0", "Send FUB at the first boot"));
            }
            #endregion

            string tempStr = string.Empty;
            string szLocalXmlInfoPath = state._szLocalPath;
            // ALURC selects what to do with the reply; without it the reply counts as a failure.
            if (Response.Headers.Get("ALURC") == null)
            {
                stream.Close();
                LogDebug.Log.d("LiveUpdater.GetDriverXML::RespCallback(): ALURC is null.");
                g(new GetAndParseXMLEventArgs(-1, null));
                return;
            }

            if (Response.Headers["ALURC"] == "0" || Response.Headers["ALURC"] == "2")
            {
                // ALURC: 0 -> Get all of response and store it as LCI.xml.
                // ALURC: 2 -> Get all of response and store it as FPI.xml.

                long responseLength = Response.ContentLength;
                // ContentLength is -1 when the server sends no length, so such replies are
                // rejected. The upper bound keeps contentLength + buffer_size from overflowing
                // int.
                if (responseLength < 0 || responseLength > int.MaxValue - buffer_size)
                {
                    stream.Close();
                    LogDebug.Log.d("LiveUpdater.GetDriverXML::RespCallback(): Invalid content length.." + responseLength);
                    g(new GetAndParseXMLEventArgs(-1, null));
                    return;
                }

                // After the range check the cast to int loses nothing. A zero length is rejected
                // next, since there would be nothing to parse.
                int contentLength = (int)responseLength;
                if (contentLength == 0)
                {
                    stream.Close();
                    LogDebug.Log.d("LiveUpdater.GetDriverXML::RespCallback(): No content.");
                    g(new GetAndParseXMLEventArgs(-1, null));
                    return;
                }

                Encoding enc = Encoding.UTF8;
                // The buffer has buffer_size spare bytes that stay zero. For example, a 500-byte
                // body gives a 600-byte buffer whose last 100 bytes decode to null characters,
                // which a later Trim of '\0' removes.
                byte[] returnBytes = new byte[contentLength + buffer_size];

                ReadAllBytesFromStream(stream, returnBytes);

                #region ContentEncoding
                // gzip unzip.
if( Response.ContentEncoding.ToLower(stCultureInfo_enUS) == "gzip" )
{
    // ----- Second version -----
    MemoryStream ms = null;
    // Only the gzip branch decompresses; ContentEncoding is compared lower-cased, so GZIP and gzip
    // both match.
    GZipStream _decompressionStream = null;
    
    try
    {
        ms = new MemoryStream(returnBytes);
        _decompressionStream = new GZipStream(ms, CompressionMode.Decompress);


        // Decompress into a growing buffer sized by the data actually produced.
        MemoryStream decompressed = new MemoryStream();
        _decompressionStream.CopyTo(decompressed);

        _decompressionStream.Close();

        byte[] returnResult = decompressed.ToArray();

        // Only the first two bytes of the UTF-8 byte order mark (EF BB) are tested, and then three
        // bytes are skipped. For example, EF BB BF 3C decodes starting at 3C, the '<'.
        if (returnResult.Length >= 3 && returnResult[0] == 0xEF && returnResult[1] == 0xBB) // Check if has "BOM" at beginning
        {
            // The returned XML string has "BOM" at beginning. Need to remove first 3 bytes.
            int nLength = returnResult.Length - 3;
            result_str = enc.GetString(returnResult, 3, nLength);
        }
        else
        {
            result_str = enc.GetString(returnResult);
        }

    }
    catch (Exception ex)
    {
        // Any decompression or decoding failure ends the callback with -1, and no file is written.
        LogDebug.Log.d("LiveUpdater.GetDriverXML::RespCallback()", ex);
        g(new GetAndParseXMLEventArgs(-1, null));
        return;
    }
}
else
{
    // Nothing need to do.
    LogDebug.Log.d("LiveUpdater.GetDriverXML::RespCallback(): Not gzip file.");
    // Non-gzip bodies are decoded together with the padding, leaving trailing null characters for
    // the later Trim.
    result_str = enc.GetString(returnBytes);
}
                #endregion

                tempStr = result_str;
                stream.Close();

                // thisLock serializes writes when several callbacks on this instance finish close
                // together and target the same local file.
                lock (this.thisLock)
                {
                    this.SaveToFile(tempStr, szLocalXmlInfoPath);
                }
            }
            else if (Response.Headers["ALURC"] == "1")
            {
                // ALURC: 1 -> Read result from local file.
                stream.Close();

                // ALURC 1 makes the callback reuse the file saved at the local path by an earlier
                // reply; if that file is missing, the check fails.
                string _strPath = szLocalXmlInfoPath;
                if (!File.Exists(_strPath))
                {
                    LogDebug.Log.d("LiveUpdater.GetDriverXML::RespCallback(): File doesn't exist.");
                    g(new GetAndParseXMLEventArgs(-1, null));
                    return;
                }

                // read from file
                FileStream _resultFile = null;
                StreamReader _objSF = null;

                try
                {
                    _resultFile = new FileStream(_strPath, FileMode.Open, FileAccess.Read);
                    _objSF = new StreamReader(_resultFile);
                    tempStr = _objSF.ReadToEnd();
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.GetDriverXML::RespCallback(): Read file failed.");
                    tempStr = String.Empty;
                    g(new GetAndParseXMLEventArgs(-1, null));
                    return;
                }
                finally
                {
                    if (_objSF != null)
                    {
                        _objSF.Close();
                    }

                    if (_resultFile != null)
                    {
                        _resultFile.Close();
                    }
                }
            }
            else
            {
                // Any other ALURC value is logged and treated as a failure.
                string getALURC = Response.Headers["ALURC"].ToString();
                LogDebug.Log.d("LiveUpdater.GetDriverXML::RespCallback(): ALURC: " + getALURC);
                stream.Close();
                g(new GetAndParseXMLEventArgs(-1, null));
                return;
            }

            // Empty text, whether from an empty saved file or an empty body, is reported as a
            // failure before any parsing.
            if (tempStr == String.Empty)
            {
                LogDebug.Log.d("LiveUpdater.GetDriverXML::RespCallback(): The file is empty.");
                g(new GetAndParseXMLEventArgs(-1, null));
            }
            else
            {
                #region Trim null characters
                string szXmlInfo = tempStr;
                // A new char[1] holds '\0', so Trim strips only leading and trailing null
                // characters, such as the buffer padding.
                char[] _trimChar = new char[1];
                tempStr = szXmlInfo.Trim(_trimChar);
                #endregion
                
                XmlDocument ViewItemInfoDoc = new XmlDocument();

                try
                {
                    // A body that is not well-formed XML ends the callback with -1.
                    ViewItemInfoDoc.LoadXml(tempStr);
                }
                catch (XmlException ex)
                {
                    LogDebug.Log.d("LiveUpdater.GetDriverXML::RespCallback(): Load XML failed.", ex);
                    g(new GetAndParseXMLEventArgs(-1, null));
                    return;
                }

                //XML document root element is: "ACC-ALU-Response".
                XmlElement mRoot = ViewItemInfoDoc.DocumentElement;
                // Only the first direct child of the root named Application is used; its element
                // children become the update items.
                XmlNode mNode = mRoot.SelectSingleNode("Application");
                if (mNode == null)
                {
                    LogDebug.Log.d("LiveUpdater.GetDriverXML::RespCallback(): Application node not found.");
                    g(new GetAndParseXMLEventArgs(-1, null));
                    return;
                }

                // The new Updates is filled by ParseXML and then handed to subscribers with code
                // 0.
                Updates result = new Updates(null);
                ParseXML(ref result, ref mNode);
                g(new GetAndParseXMLEventArgs(0, result));

                LogDebug.Log.d("LiveUpdater.GetDriverXML::RespCallback(): Done.");
            }
        }

        private readonly object thisLock = new object();

        /// <summary>
        /// Store file to local disk.
        /// </summary>
        /// <param name="Data">In data content.</param>
        /// <param name="path">To file local path.</param>
        private void SaveToFile(string Data, string path)
        {
            LogDebug.Log.t("LiveUpdater.GetDriverXML::SaveToFile()");
            string szXmlInfo = Data;

            #region Trim null characters
            char[] _trimChar = new char[1];
            Data = szXmlInfo.Trim(_trimChar);
            #endregion
                
            StreamWriter sw;
            try
            {
                // CreateText creates the file, or overwrites an existing one, with UTF-8 text.
                // Failures while opening it land in the outer catches, and failures while writing
                // land in the inner ones; each raises the event with -1.
                sw = File.CreateText(path);
                try
                {
                    sw.Write(Data);
                }
                catch (ObjectDisposedException ex)
                {
                    // The writer can be closed both here and in finally; closing a StreamWriter
                    // twice is harmless.
                    if (sw != null) sw.Close();
                    LogDebug.Log.d("LiveUpdater.GetDriverXML::SaveToFile()", ex);
                    g(new GetAndParseXMLEventArgs(-1, null));
                    return;
                }
                catch (NotSupportedException ex)
                {
                    if (sw != null) sw.Close();
                    LogDebug.Log.d("LiveUpdater.GetDriverXML::SaveToFile()", ex);
                    g(new GetAndParseXMLEventArgs(-1, null));
                    return;
                }
                catch (IOException ex)
                {
                    if (sw != null) sw.Close();
                    LogDebug.Log.d("LiveUpdater.GetDriverXML::SaveToFile()", ex);
                    g(new GetAndParseXMLEventArgs(-1, null));
                    return;
                }
                finally
                {
                    // Flush and close all data when the method exits.
                    if (sw != null) sw.Close();
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                LogDebug.Log.d("LiveUpdater.GetDriverXML::SaveToFile()", ex);
                g(new GetAndParseXMLEventArgs(-1, null));
            }
            catch (ArgumentNullException ex)
            {
                LogDebug.Log.d("LiveUpdater.GetDriverXML::SaveToFile()", ex);
                g(new GetAndParseXMLEventArgs(-1, null));
            }
            catch (ArgumentException ex)
            {
                LogDebug.Log.d("LiveUpdater.GetDriverXML::SaveToFile()", ex);
                g(new GetAndParseXMLEventArgs(-1, null));
            }
            catch (PathTooLongException ex)
            {
                LogDebug.Log.d("LiveUpdater.GetDriverXML::SaveToFile()", ex);
                g(new GetAndParseXMLEventArgs(-1, null));
            }
            catch (DirectoryNotFoundException ex)
            {
                LogDebug.Log.d("LiveUpdater.GetDriverXML::SaveToFile()", ex);
                g(new GetAndParseXMLEventArgs(-1, null));
            }
            catch (NotSupportedException ex)
            {
                LogDebug.Log.d("LiveUpdater.GetDriverXML::SaveToFile()", ex);
                g(new GetAndParseXMLEventArgs(-1, null));
            }
}

        /// <summary>
        /// Init string arrary.
        /// </summary>
        /// <param name="SA">Input string array.</param>
        private void InitStringArray(ref string[] SA)
        {
            LogDebug.Log.t("LiveUpdater.GetDriverXML::InitStringArray()");

            try
            {
                // Every element is set to the empty string in place. A null array throws inside
                // the try, the exception is swallowed, and nothing changes.
                for (int i = 0; i < SA.Length; i++)
                {
                    SA[i] = string.Empty;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Parse XML file and generate update item.
        /// </summary>
        /// <param name="alDiffItem">The updates result containing the parsed items.</param>
        /// <param name="oNode_Items">XML Node containing all applications.</param>
        private void ParseXML(ref Updates alDiffItem, ref XmlNode oNode_Items)
        {
            LogDebug.Log.t("LiveUpdater.GetDriverXML::ParseXML()");

            // Children are visited in document order, and whitespace, comments and other
            // non-element nodes are skipped.
            for (int i = 0; i < oNode_Items.ChildNodes.Count; i++)
            {
                XmlNode oNode_Item = oNode_Items.ChildNodes[i];
                if (oNode_Item.NodeType != XmlNodeType.Element) continue;

            // UpdateItem define.
            string ObjID = String.Empty;
            // These are declared inside the loop, so an attribute missing on one item yields an
            // empty string rather than the previous item's value.
            string FileID = String.Empty;
            string Version = String.Empty;
            string InstallFile = String.Empty;
            string FileSize = String.Empty;
            string Reboot = String.Empty;
            string Class = String.Empty;
            string Name = String.Empty;
            string ExecuteCmd = String.Empty;
            string Publisher = String.Empty;
            string Description = String.Empty;
            string GUID = String.Empty;
            string InstallType = String.Empty;
            string szDownloadMethod = String.Empty;     // 2014/4/24 New field

            // Local variable to store XML data.
            string RO = String.Empty;
            string R2 = String.Empty;
            string R3 = String.Empty;
            string R4 = String.Empty;
            string R5 = String.Empty;
            string R6 = String.Empty;
            string R7 = String.Empty;
            string R8 = String.Empty;
            string R9 = String.Empty;

                // Get attribute value
                if (oNode_Item.Attributes["ObjID"] != null) // "=SqlNullValue_String=" = SqL null item
                {
                    // Most values are trimmed, but ExecuteCmd and Reboot below keep their
                    // surrounding whitespace.
                    ObjID = oNode_Item.Attributes["ObjID"].Value.Trim();
                }

                if (oNode_Item.Attributes["FileID"] != null)   // "=SqlNullValue_String=" = SqL null item
                {
                    FileID = oNode_Item.Attributes["FileID"].Value.Trim();
                }

                if (oNode_Item.Attributes["Class"] != null) // "=SqlNullValue_String=" = SqL null item
                {
                    Class = oNode_Item.Attributes["Class"].Value.Trim();
                }

                if (oNode_Item.Attributes["Version"] != null)   // "xxxxxxxx" = SqL null item
                {
                    Version = oNode_Item.Attributes["Version"].Value.Trim();
                }

                if (oNode_Item.Attributes["Publisher"] != null)   // "xxxxxxxx" = SqL null item
                {
                    Publisher = oNode_Item.Attributes["Publisher"].Value.Trim();
                }

                if (oNode_Item.Attributes["GUID"] != null)   // "xxxxxxxx" = SqL null item
                {
                    GUID = oNode_Item.Attributes["GUID"].Value.Trim();
                }

                if (oNode_Item.Attributes["InstallFile"] != null)
                {
                    InstallFile = oNode_Item.Attributes["InstallFile"].Value.Trim();
                }

                if (oNode_Item.Attributes["FileSize"] != null)
                {
                    FileSize = oNode_Item.Attributes["FileSize"].Value.Trim();
                }

                if (oNode_Item.Attributes["ExecuteCmd"] != null)
                {
                    ExecuteCmd = oNode_Item.Attributes["ExecuteCmd"].Value;
                }

                if (oNode_Item.Attributes["Reboot"] != null)
                {
                    Reboot = oNode_Item.Attributes["Reboot"].Value;
                }

                if (oNode_Item.Attributes["Description"] != null)   // "xxxxxxxx" = SqL null item
                {
                    Description = oNode_Item.Attributes["Description"].Value.Trim();
                }

                if (oNode_Item.Attributes["Name"] != null)   // "xxxxxxxx" = SqL null item
                {
                    Name = oNode_Item.Attributes["Name"].Value.Trim();
                }

                if (oNode_Item.Attributes["InstallType"] != null)   // New in ProductV4 V3665
                {
                    InstallType = oNode_Item.Attributes["InstallType"].Value.Trim();
                }

                if (oNode_Item.Attributes["RO"] != null)   // New in ProductV4 V3665
                {
                    RO = oNode_Item.Attributes["RO"].Value.Trim();
                }

                if (oNode_Item.Attributes["R2"] != null)   // New in ProductV4 V3665
                {
                    R2 = oNode_Item.Attributes["R2"].Value.Trim();
                }

                if (oNode_Item.Attributes["R3"] != null)   // New in ProductV4 V3665
                {
                    R3 = oNode_Item.Attributes["R3"].Value.Trim();
                }

                if (oNode_Item.Attributes["R4"] != null)   // New in ProductV4 V3665
                {
                    R4 = oNode_Item.Attributes["R4"].Value.Trim();
                }

                if (oNode_Item.Attributes["R5"] != null)   // New in ProductV4 V3665
                {
                    R5 = oNode_Item.Attributes["R5"].Value.Trim();
                }
                if (oNode_Item.Attributes["R6"] != null)   // New in ProductV4 V3665
                {
                    R6 = oNode_Item.Attributes["R6"].Value.Trim();
                }

                if (oNode_Item.Attributes["R7"] != null)   // New in ProductV4 V3665
                {
                    R7 = oNode_Item.Attributes["R7"].Value.Trim();
                }

                if (oNode_Item.Attributes["R8"] != null)   // New in ProductV4 V3665
                {
                    R8 = oNode_Item.Attributes["R8"].Value.Trim();
                }

                if (oNode_Item.Attributes["R9"] != null)   // New in ProductV4 V3665
                {
                    R9 = oNode_Item.Attributes["R9"].Value.Trim();
                }

                if (oNode_Item.Attributes["RA"] != null)   // For new download method value ("http" or "object")
                {
                    // RA carries the download method and is stored as szDownloadMethod.
                    szDownloadMethod = oNode_Item.Attributes["RA"].Value.Trim();
                }
            
                // Arguments are positional, and their order differs from the reading order above:
                // RO and szDownloadMethod come before R2 to R9. Any change must follow the
                // UpdateItem constructor's parameter order.
                UpdateItem oDiffItem = new UpdateItem(ObjID, FileID, Version, InstallFile,
                    FileSize, Reboot, Class, Name,
                    ExecuteCmd, Publisher, Description,
                    GUID, InstallType, RO, szDownloadMethod,
                    R2, R3, R4, R5, R6, R7, R8, R9);

                // Add a update item to updateList.
                alDiffItem.Add(ObjID, oDiffItem);
            }
        }
    
        /// <summary>
        /// Read all data from stream.
        /// </summary>
        /// <param name="stream">IN: from stream.</param>
        /// <param name="buffer">OUT: all data stored in buffer.</param>
        /// <returns>The length of data.</returns>
        private int ReadAllBytesFromStream(Stream stream, byte[] buffer)
        {
            LogDebug.Log.t("LiveUpdater.GetDriverXML::ReadAllBytesFromStream()");

            int offset = 0;
            int totalBytesRead = 0;

            // Each Read asks for at most buffer_size bytes and never reads past the buffer end;
            // the loop stops when the buffer is full or Read returns 0. For a 250-byte stream read
            // into a 350-byte buffer, full reads of 100, 100 and 50 are followed by a 0 read, and
            // the result is 250.
            while (offset < buffer.Length)
            {
                // read in buffer_size every time, never past the end of buffer
                int bytesRead = stream.Read(buffer, offset, Math.Min(buffer_size, buffer.Length - offset));

                // read to end of stream
                if (bytesRead == 0) break;

                offset += bytesRead;
                totalBytesRead += bytesRead;
            }

            // Any bytes beyond the buffer's length are left unread in the stream.
            return totalBytesRead;
        }
    }
}

/*
 * Rewrites a startup-trace XML file using plain string searches, HTML-encoding chosen attribute
 * values and child-element text inside each Process element, and writes the result as UTF-16 to a
 * target path. Parser_DivideAndReplace keeps the XML declaration and the StartupData opening tag,
 * cuts out each Process element and passes it to ProcessSubParse. ProcessSubParse splits the
 * element into its opening tag, handled by ProcessAttributeSubParse, and its child elements,
 * handled by ProcessNodeSubParse. The rebuilt text, plus everything after the last Process, goes
 * to WriteXMLfile. Failures are logged and reported as false or as an empty string, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Web;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public class StartupInfoXMLParser
    {
        private static StartupInfoXMLParser _pStartupInfoXMLParser = null;
        private static Object _pInstanceLock = new object();
        private static string NAME = "[StartupInfoXMLParser] ";
        /// <summary>
        /// Static, so writes through WriteXMLfile are serialized across every instance, not only
        /// the shared one.
        /// </summary>
        private static object locker = new object();
        /// <summary>
        /// Attribute names on a Process opening tag whose values get HTML-encoded.
        /// </summary>
        private List<string> _lProcessAttribute;
        /// <summary>
        /// Names of child elements under a Process whose text content gets HTML-encoded.
        /// </summary>
        private List<string> _lProcessNode;

        /// <summary>
        /// Creates the shared parser lazily. The second null check inside the lock stops two
        /// threads that both saw null from each creating an instance. The constructor is public, so
        /// other instances can still be made.
        /// </summary>
        public static StartupInfoXMLParser Instance
        {
            get
            {
                if (_pStartupInfoXMLParser == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pStartupInfoXMLParser == null)
                        {
                            _pStartupInfoXMLParser = new StartupInfoXMLParser();
                        }
                    }
                }

                return _pStartupInfoXMLParser;
            }
        }

        public StartupInfoXMLParser()
        {
            _lProcessAttribute = new List<string>()
            {
                "Name",
                "PID",
                "StartedInTraceSec"
            };

            _lProcessNode = new List<string>()
            {
                "StartTime",
                "CommandLine",
                "DiskUsage",
                "CpuUsage",
                "ParentPID",
                "ParentStartTime",
                "ParentName"
            };
        }

        /// <summary>
        /// Returns true only after the target file is written. It returns false when the source is
        /// missing, when the declaration, the StartupData tag or a Process element cannot be found
        /// in order, on any exception, or when the write fails. Text between the StartupData
        /// opening tag and the first Process, and between one Process element and the next, is not
        /// copied to the output.
        /// </summary>
        public bool Parser_DivideAndReplace(string str_xmlFullPath, string str_TargetPath)
        {
            string strXMLHead = string.Empty;

            try
            {

                if (!File.Exists(str_xmlFullPath))
                {
                    return false;
                }
                else
                {
                    string str_read = File.ReadAllText(str_xmlFullPath);
                    //Obtain xml parameter
                    int iPos_xmlStart = str_read.IndexOf("<?xml");
                    int iPos_xmlEnd = -1;
                    if (iPos_xmlStart != -1)
                    {
                        iPos_xmlEnd = str_read.IndexOf("?>");
                        // A "?>" found at or before "<?xml" means there is no usable declaration
                        // end.
                        if (iPos_xmlEnd <= iPos_xmlStart)
                        {
                            return false;
                        }
                    }

                    // The length runs through "?>". With the declaration at 0 and "?>" at 19, 21
                    // characters are taken (indices 0 to 20). With no declaration the start is -1,
                    // so Substring throws and the catch returns false.
                    strXMLHead += str_read.Substring(iPos_xmlStart, iPos_xmlEnd - iPos_xmlStart + 2);

                    //Obtain startupdata head
                    int iPos_startupStart = str_read.IndexOf("<StartupData", iPos_xmlEnd + 2);
                    // The StartupData search starts just past "?>". If the tag is missing, the
                    // start stays -1 and the Substring below throws, so the method returns false.
                    int iPos_startupEnd = -1;
                    if (iPos_startupStart != -1)
                    {
                        iPos_startupEnd = str_read.IndexOf(">", iPos_startupStart);
                        if (iPos_startupEnd <= iPos_startupStart)
                        {
                            return false;
                        }
                    }

                    // The +1 keeps the closing ">": a tag starting at 40 and ending at 60 gives 21
                    // characters.
                    strXMLHead += str_read.Substring(iPos_startupStart, iPos_startupEnd - iPos_startupStart + 1);

                    //Obtain process data
                    int iPosProcessStart = str_read.IndexOf("<Process");
                    // The first Process is searched from the start of the file and must lie after
                    // the StartupData tag. A file with no Process at all gives -1, which also
                    // returns false.
                    if (iPosProcessStart < iPos_startupEnd)
                    {
                        return false;
                    }
                    int iPosProcessEnd = -1;
                    string strProcessData;
                    while (iPosProcessStart != -1)
                    {
                        // Each closing tag is searched from its own opening tag, so a Process with
                        // no later "</Process>" returns false.
                        iPosProcessEnd = str_read.IndexOf("</Process>", iPosProcessStart);
                        if (iPosProcessEnd <= iPosProcessStart)
                        {
                            return false;
                        }
                        
                        // "</Process>" is 10 characters long, so the chunk covers the element and
                        // its closing tag.
                        strProcessData = ProcessSubParse(str_read.Substring(iPosProcessStart, iPosProcessEnd - iPosProcessStart + 10));
                        // When ProcessSubParse fails it returns an empty string, so that process
                        // is left out of the output.
                        strXMLHead += strProcessData;
                        // The next search starts at the closing tag just found; "</Process>" does
                        // not match "<Process", so the loop moves on to the next element.
                        iPosProcessStart = str_read.IndexOf("<Process", iPosProcessEnd);
                        
                    }
                    
                    // After the loop this holds the last closing tag, so the +10 copies the rest
                    // of the file, such as the closing StartupData tag.
                    strXMLHead += str_read.Substring(iPosProcessEnd + 10);

                    if (!WriteXMLfile(str_TargetPath, strXMLHead))
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                LogDebug.Log.e(NAME + "[Parser_DivideAndReplace] parse xml fail.", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes any existing target, then writes the whole text with a trailing newline in
        /// UTF-16 (Encoding.Unicode). The static lock keeps two writers from interleaving. Any
        /// failure is logged and returns false.
        /// </summary>
        private bool WriteXMLfile(string str_xmlTargetPath, string xmlData)
        {
            lock (locker)
            {
                try
                {
                    if (File.Exists(str_xmlTargetPath))
                    {
                        File.Delete(str_xmlTargetPath);
                    }
                    using (FileStream fs = new FileStream(str_xmlTargetPath, FileMode.Create,FileAccess.Write, FileShare.Read))
                    {
                        using (StreamWriter sw = new StreamWriter(fs, Encoding.Unicode))
                        {
                            sw.WriteLine(xmlData);
                        }
                    }
                }
                catch (Exception e)
                {
                    LogDebug.Log.e(NAME + "[CreateTaskXML] TaskXML " + str_xmlTargetPath + " create fail.", e);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Takes one chunk running from "&lt;Process" to "&lt;/Process&gt;". The opening tag, up to
        /// its first "&gt;", goes through ProcessAttributeSubParse; the text from the next "&lt;"
        /// up to "&lt;/Process&gt;" goes through ProcessNodeSubParse; the closing tag is then
        /// appended. Anything between the opening tag's "&gt;" and the first child "&lt;", such as
        /// whitespace, is dropped. A missing marker or an exception returns an empty string.
        /// </summary>
        private string ProcessSubParse(string str_ProcessText)
        {
            string strReplaceString = string.Empty;
            int iPosProcessStart = str_ProcessText.IndexOf("<Process");
            int iPosNodeEnd = -1;
            while (iPosProcessStart != -1)
            {
                try
                {
                    iPosNodeEnd = str_ProcessText.IndexOf(">", iPosProcessStart);
                    if (iPosNodeEnd < iPosProcessStart)
                    {
                        return string.Empty;
                    }

                    string strMidParse = str_ProcessText.Substring(iPosProcessStart, iPosNodeEnd - iPosProcessStart + 1);
                    string strAttributeParse = ProcessAttributeSubParse(strMidParse);
                    strReplaceString += strAttributeParse;

                    //parse sub node
                    int iPostagStart = str_ProcessText.IndexOf("<", iPosNodeEnd + 1);
                    if (iPostagStart == -1)
                    {
                        return string.Empty;
                    }
                    int iPostagEnd = str_ProcessText.IndexOf("</Process>", iPostagStart + 1);
                    if (iPostagEnd == -1)
                    {
                        return string.Empty;
                    }
                    string strTagText = str_ProcessText.Substring(iPostagStart, iPostagEnd - iPostagStart);
                    string strNodeParse = ProcessNodeSubParse(strTagText);
                    strReplaceString += strNodeParse;

                    strReplaceString += str_ProcessText.Substring(iPostagEnd);
                    // With a single "<Process" in the chunk this finds nothing, and the loop ends
                    // after one pass.
                    iPosProcessStart = str_ProcessText.IndexOf("<Process", iPosNodeEnd + 1);
                }
                catch (Exception e)
                {
                    LogDebug.Log.e(NAME + "[ProcessSubParse] can't parse process element: " + iPosProcessStart.ToString() + " to " + iPosNodeEnd.ToString(), e);
                    return string.Empty;
                }
            }
            return strReplaceString;
        }

        /// <summary>
        /// Encodes each listed attribute's value in place within the opening tag, in list order;
        /// each replacement changes the string in which later names are searched. A name that is
        /// missing or whose value has no closing quote is skipped. An exception for one name is
        /// logged, and the loop goes on to the next.
        /// </summary>
        private string ProcessAttributeSubParse(string str_Text)
        {
            for (int index_AttributeList = 0; index_AttributeList < this._lProcessAttribute.Count(); index_AttributeList++)
            {
                try
                {
                    int iPosAttributeStart = str_Text.IndexOf(_lProcessAttribute[index_AttributeList] + "=\"");
                    if (iPosAttributeStart == -1)
                    {
                        continue;
                    }
                    // The +2 skips the =" after the name to reach the value, so Name="a&b" becomes
                    // Name="a&amp;b". Only the first occurrence of each name is encoded.
                    int iPosAttributeValueStart = iPosAttributeStart + _lProcessAttribute[index_AttributeList].Count() + 2;
                    // The value ends at the next double quote after its start.
                    int iPosAttributeValueEnd = str_Text.IndexOf("\"", iPosAttributeValueStart);
                    if (iPosAttributeValueEnd == -1)
                    {
                        continue;
                    }

                    // An empty value such as PID="" has equal start and end, encodes to nothing
                    // and stays as it was.
                    if (iPosAttributeValueEnd >= iPosAttributeValueStart)
                    {
                        string strEncodeHTML = HttpUtility.HtmlEncode(str_Text.Substring(iPosAttributeValueStart, iPosAttributeValueEnd - iPosAttributeValueStart));
                        str_Text = str_Text.Substring(0, iPosAttributeValueStart) + strEncodeHTML + str_Text.Substring(iPosAttributeValueEnd);
                    }
                }
                catch (Exception e)
                {
                    LogDebug.Log.e(NAME + "[ProcessAttributeSubParse] Parse process attribute fail: " + _lProcessAttribute[index_AttributeList], e);
                    continue;
                }
            }


            return str_Text;
        }

        /// <summary>
        /// For each listed element name, finds its first opening tag and takes the next "&lt;/"
        /// after it as the end of its text. That text is replaced with its HTML-encoded form unless
        /// it holds a CDATA section. Names not present are skipped. The leading "&lt;" in the
        /// search keeps "&lt;StartTime" from matching inside "&lt;ParentStartTime".
        /// </summary>
        private string ProcessNodeSubParse(string str_Text)
        {
            for (int index_NodeList = 0; index_NodeList < this._lProcessNode.Count(); index_NodeList++)
            {
                try
                {
                    int iPosNodeStart = str_Text.IndexOf("<" + _lProcessNode[index_NodeList]);
                    if (iPosNodeStart == -1)
                    {
                        continue;
                    }
                    int iPosNodeEnd = str_Text.IndexOf("</", iPosNodeStart);
                    if (iPosNodeEnd == -1)
                    {
                        continue;
                    }

                    // The opening tag's ">" is searched from just past "<" and the name, which
                    // also steps over any attributes on the tag.
                    int iPosValueEnd = str_Text.IndexOf(">", iPosNodeStart + _lProcessNode[index_NodeList].Count() + 1);

                    // An empty self-closing element has no value to encode.
                    if (iPosValueEnd < iPosNodeEnd && str_Text[iPosValueEnd - 1] != '/')
                    {
                        // The value is exactly the text between the opening tag's ">" and the next
                        // "</". A CommandLine of a.exe "x" & y becomes a.exe &quot;x&quot; &amp;
                        // y.
                        string strValue = str_Text.Substring(iPosValueEnd + 1, iPosNodeEnd - 1 - (iPosValueEnd + 1) + 1);
                        string strEncodeHTML = string.Empty;
                        // A value that holds a CDATA section is left exactly as written, so its
                        // markup is not encoded.
                        if (!CheckIfCDATA(strValue))
                        {
                            strEncodeHTML = HttpUtility.HtmlEncode(strValue);
                            str_Text = str_Text.Substring(0, iPosValueEnd + 1) + strEncodeHTML + str_Text.Substring(iPosNodeEnd);
                        }
                    }
                }
                catch (Exception e)
                {
                    LogDebug.Log.e(NAME + "[ProcessAttributeSubParse] Parse process node fail: " + _lProcessNode[index_NodeList], e);
                    continue;
                }
            }

            return str_Text;
        }

        /// <summary>
        /// True only when "&lt;![CDATA[" appears and a "]]&gt;" follows it; 9 is the length of
        /// "&lt;![CDATA[". The section need not cover the whole value.
        /// </summary>
        private bool CheckIfCDATA(string str_node)
        {
            int iPosCDATAStart = str_node.IndexOf("<![CDATA[");
            if (iPosCDATAStart == -1)
            {
                return false;
            }
            int iPosCDATAEnd = str_node.IndexOf("]]>", iPosCDATAStart + 9);
            if (iPosCDATAEnd == -1)
            {
                return false;
            }
            return true;
        }
    }
}

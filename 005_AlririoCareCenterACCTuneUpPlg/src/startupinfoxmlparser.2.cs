/*
 * Rewrites a startup-data XML file so that selected values are HTML-encoded, working on the raw
 * text with index searches instead of an XML parser. Parser_DivideAndReplace copies the XML
 * declaration and the StartupData start tag, then hands each Process block to ProcessSubParse.
 * That method encodes the listed attributes of the Process start tag through
 * ProcessAttributeSubParse and the text of the listed child elements through ProcessNodeSubParse.
 * The rest after the last </Process> is appended and the result is written by WriteXMLfile. A
 * missing marker, a failed write or an exception makes the top-level call return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Text;
using System.Web;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public class StartupInfoXMLParser
    {
        static private StartupInfoXMLParser _pStartupInfoXMLParser = null;
        static private object _pInstanceLock = new object();
        private static string NAME = "[StartupInfoXMLParser] ";
        /// <summary>
        /// Static, so writes from every parser instance are serialized in WriteXMLfile.
        /// </summary>
        private static object locker = new object();
        /// <summary>
        /// Names of the Process start-tag attributes whose values get encoded.
        /// </summary>
        private List<string> _lProcessAttribute;
        /// <summary>
        /// Names of the Process child elements whose text gets encoded.
        /// </summary>
        private List<string> _lProcessNode;

        static public StartupInfoXMLParser Instance {
            get {
                // The outer check skips the lock once the parser exists, and the inner check stops
                // two threads that both passed the first test from creating two parsers; the
                // public constructor still allows other instances.
                if( _pStartupInfoXMLParser == null )
                {
                    lock( _pInstanceLock )
                    {
                        if( _pStartupInfoXMLParser == null )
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
            _lProcessAttribute = new List<string>() { "Name", "PID", "StartedInTraceSec" };
            _lProcessNode = new List<string>() { "StartTime", "CommandLine" , "DiskUsage", "CpuUsage",  "ParentPID", "ParentStartTime", "ParentName" };
        }

        public bool Parser_DivideAndReplace( string str_xmlFullPath, string str_TargetPath)
        {
            string xmlWriteTo = string.Empty; //The string we are going to write to xml file

            try
            {
                if (!System.IO.File.Exists(str_xmlFullPath))
                {
                    return false;
                }

                //read all file string
                string strFull = System.IO.File.ReadAllText(str_xmlFullPath);

                //Find first element's end, from begin to the first element end
                int stPointer = strFull.IndexOf("<?xml");
                int endPointer = -1;
                if (stPointer != -1)
                {
                    endPointer = strFull.IndexOf("?>"); //1 + 1 for '?', '>'
                    if (endPointer <= stPointer)
                    {
                        return false;
                    }
                }
                // The slice runs through "?>", e.g. a declaration at 0 with "?>" at 36 gives
                // length 38; if no declaration is found both pointers stay -1 and Substring
                // throws, which the catch turns into false.
                xmlWriteTo += strFull.Substring(stPointer, endPointer - stPointer + 2);

                //Second element
                stPointer = strFull.IndexOf("<StartupData", endPointer + 2);
                endPointer = -1;
                if (stPointer != -1)
                {
                    endPointer = strFull.IndexOf(">", stPointer);
                    if (endPointer <= stPointer)
                    {
                        return false;
                    }

                }
                // The copied length ends at the first '>', so only the root start tag is taken.
                xmlWriteTo += strFull.Substring(stPointer, endPointer - stPointer + 1);

                //Next to parse process element
                stPointer = strFull.IndexOf("<Process");
                // The first Process must come after the root start tag; with no Process element
                // stPointer is -1, which is below that tag's end, and the call returns false.
                if (stPointer < endPointer)
                {
                    return false;
                }
                endPointer = -1;
                while( stPointer != -1 )
                {
                    endPointer = strFull.IndexOf("</Process>", stPointer);
                    if( endPointer <= stPointer )
                    {
                        return false;
                    }
                    // Each block runs from "<Process" through its "</Process>", the 10 added
                    // characters covering that closing tag; text between blocks, or between the
                    // root tag and the first block, is not copied, and an empty result from
                    // ProcessSubParse drops that block from the output.
                    string strProcess = ProcessSubParse(strFull.Substring(stPointer, endPointer - stPointer + 10)); //10 for '</Process>'
                    xmlWriteTo += strProcess;
                    stPointer = strFull.IndexOf("<Process", endPointer);
                }
                // endPointer still marks the last </Process>, so everything after it, such as the
                // root's closing tag, is copied unchanged.
                xmlWriteTo += strFull.Substring(endPointer+10);

                //Write to TargetPath file
                if (!WriteXMLfile( str_TargetPath, xmlWriteTo ))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[Parser_DivideAndReplace] parse xml fail.", ex);
                return false;
            }
            return true;
        }

        private bool WriteXMLfile(string str_xmlTargetPath, string xmlData)
        {
            lock (locker)
            {
                try
                {
                    // Any existing target is deleted and recreated; the text is written as UTF-16
                    // through Encoding.Unicode with a trailing newline from WriteLine, and
                    // FileShare.Read lets others read the file while it is open.
                    if (System.IO.File.Exists(str_xmlTargetPath))
                    {
                        System.IO.File.Delete(str_xmlTargetPath);
                    }

                    using (FileStream fs = new FileStream(str_xmlTargetPath, FileMode.Create, FileAccess.Write, FileShare.Read))
                    using (StreamWriter writer = new StreamWriter(fs, Encoding.Unicode))
                    {
                        writer.WriteLine(xmlData);
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e(NAME + "[CreateTaskXML] TaskXML " + str_xmlTargetPath + " create fail.", ex);
                    return false;
                }
            }
            return true;
        }

        private string ProcessSubParse(string str_ProcessText)
        {
            string strFull = string.Empty;   //Element append string

            // Given one Process block, encodes the start tag's attributes, then the child text
            // from the first '<' after that tag up to </Process>; a start tag without '>' or a
            // missing child or closing tag returns an empty string.
            int stPointer = str_ProcessText.IndexOf("<Process");
            int endPointer = -1;
            while (stPointer != -1)
            {
                try {
                    //A process element start from <Process...> to </Process>

                    //process open
                    endPointer = str_ProcessText.IndexOf(">", stPointer);
                    if (endPointer < stPointer)
                    {
                        return string.Empty;
                    }

                    // The slice ends at '>', so the '<' that starts the first child element is
                    // left for the node parse.
                    string strElementText = str_ProcessText.Substring(stPointer, endPointer - stPointer + 1); //1: '>'
                    string strAtrrText = ProcessAttributeSubParse(strElementText);
                    strFull += strAtrrText;

                    //Get Process Node Element
                    int nodeStPointer = str_ProcessText.IndexOf("<", endPointer + 1);
                    if (nodeStPointer == -1)
                    {
                        return string.Empty;
                    }
                    int nodeEndPointer = str_ProcessText.IndexOf("</Process>", nodeStPointer + 1 );
                    if (nodeEndPointer == -1)
                    {
                        return string.Empty;
                    }
                    string strProcessText = str_ProcessText.Substring(nodeStPointer, nodeEndPointer - nodeStPointer);
                    string strNodeText = ProcessNodeSubParse(strProcessText);

                    strFull += strNodeText;
                    // The remainder starts at </Process>, so the closing tag is kept.
                    strFull += str_ProcessText.Substring(nodeEndPointer);

                    // Searching again after the start tag lets a further "<Process" in the same
                    // text be handled; for a block whose children hold no "<Process" text, nothing
                    // is found and the loop ends.
                    stPointer = str_ProcessText.IndexOf("<Process", endPointer + 1);
                }
                catch ( Exception ex)
                {
                    LogDebug.Log.e(NAME + "[ProcessSubParse] can't parse process element: " + stPointer.ToString() + " to " + endPointer.ToString(), ex);
                }
            }

            return strFull;
        }

        private string ProcessAttributeSubParse(string str_Text)
        {
            // A missing attribute or closing quote skips that name, and a logged error moves on to
            // the next name.
            for (int i = 0; i < _lProcessAttribute.Count(); i++)
            {
                try
                {
                    //1: look up Attribute
                    int tempIndex = str_Text.IndexOf(_lProcessAttribute[i] + "=\"");
                    if (tempIndex == -1)
                    {
                        continue;
                    }

                    // The value starts right after the name plus '="', e.g. PID=" found at 10
                    // gives 10 + 3 + 2 = 15.
                    int startIndex = tempIndex + _lProcessAttribute[i].Count() + 2; //string start right behind '=\"'
                    int endIndex = str_Text.IndexOf("\"", startIndex);
                    if (endIndex == -1)
                    {
                        continue;
                    }

                    //2: replace string
                    if (endIndex >= startIndex)
                    {
                        // Only the first match of each name is encoded; the value is cut at the
                        // next quote and spliced back between its quotes, e.g. a&b becomes
                        // a&amp;b.
                        string str_Encode = HttpUtility.HtmlEncode(str_Text.Substring(startIndex, endIndex - startIndex));
                        str_Text = str_Text.Substring(0, startIndex) + str_Encode + str_Text.Substring(endIndex);
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e(NAME + "[ProcessAttributeSubParse] Parse process attribute fail: " + _lProcessAttribute[i], ex);
                }
            }
            return str_Text;
        }

        private string ProcessNodeSubParse(string str_Text)
        {
            //1: Find target string occur point
            for (int i = 0; i < _lProcessNode.Count(); i++)
            {
                try
                {
                    // The leading '<' keeps StartTime from matching inside ParentStartTime, and
                    // searching the updated text anew for each name keeps length changes from
                    // earlier encodings from shifting later positions.
                    int startIndex = str_Text.IndexOf("<" + _lProcessNode[i]);
                    if (startIndex == -1)
                    {
                        continue;
                    }
                    int endpoint = str_Text.IndexOf("</", startIndex);   //Just give a scope
                    if (endpoint == -1)
                    {
                        continue;
                    }
                    // The search starts right after the element name, to find the end of its start
                    // tag.
                    int nStartPoint = str_Text.IndexOf(">", startIndex + _lProcessNode[i].Count() + 1);

                    if (nStartPoint < endpoint)
                    {
                        // The length works out to endpoint - nStartPoint - 1, the text strictly
                        // between '>' and "</"; e.g. "<CommandLine>a<b</CommandLine>" has '>' at
                        // 12 and "</" at 16, giving "a<b", which encodes to "a&lt;b".
                        string str_Text_temp = str_Text.Substring(nStartPoint + 1, ((endpoint - 1) - (nStartPoint+1) + 1));
                        string str_Encode = string.Empty;
                        // Content holding a complete CDATA section is left as is, since encoding
                        // would turn its markers into escaped text.
                        if (!CheckIfCDATA(str_Text_temp))
                        {
                            str_Encode = HttpUtility.HtmlEncode(str_Text_temp);
                            str_Text = str_Text.Substring(0, nStartPoint + 1) + str_Encode + str_Text.Substring(endpoint);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e(NAME + "[ProcessAttributeSubParse] Parse process node fail: " + _lProcessNode[i], ex);
                }
            }
            return str_Text;
        }

        private bool CheckIfCDATA(string str_node)
        {
            // True only when "<![CDATA[" appears and a "]]>" follows it; the 9 skipped characters
            // are the length of the opening marker.
            int stIndex = str_node.IndexOf("<![CDATA[");
            if (stIndex == -1)
            {
                return false;
            }

            if (str_node.IndexOf("]]>", stIndex + 9) == -1)
            {
                return false;
            }
            return true;
        }
    }
}

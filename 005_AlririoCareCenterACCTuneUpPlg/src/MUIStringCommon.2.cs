/*
 * Keeps one shared instance that carries a localized drive-label template and builds WPF TextBlock
 * content in which chosen substrings appear bold or italic. ApplyStyle walks the caller's style
 * list over the text, appending the plain text between matches itself and passing each matched
 * piece to AddFontStyle, which appends it as a styled Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using LogDebug;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public class MUIStringCommon
    {
        // MUI string common instance.
        private static MUIStringCommon _pMUIString = null;
        private static object _pInstanceLock = new object();

        // Name.
        private static string NAME = "[MUIStringCleanDiskData] ";

        // Drive name.
        private string _strMUIdrive = String.Empty;

        // Return clean disk string common instance.
        public static MUIStringCommon Instance
        {
            // The unlocked null test skips the lock once the instance exists, and the second test
            // inside the lock stops two threads that both saw null from each creating an instance.
            get
            {

                if (_pMUIString == null)
                {
                    // Create instance.
                    lock (_pInstanceLock)
                    {
                        // Create class instance.
                        if (_pMUIString == null)
                        {
                            _pMUIString = new MUIStringCommon();
                        }
                    }
                }

                // Return instance.
                return _pMUIString;

            }
        }

        public MUIStringCommon()
        {
        }

        /// <summary>
        /// Template that TuneupUtility.DiskNameConvert fills by replacing %C% with a drive letter;
        /// it stays empty until a caller sets it.
        /// </summary>
        public string Drive
        {
            set
            {
                _strMUIdrive = value;
            }
                
            get
            {
                return _strMUIdrive;
            }
        }

        /// <summary>
        /// Each search starts after the previous match, so list entries must follow the order in
        /// which their targets appear in the text; a target that occurs only earlier is skipped.
        /// Only the first remaining occurrence of a target is styled. Example: "Delete 3 files now"
        /// with one Bold entry for "3" yields "Delete ", a bold "3", then " files now".
        /// </summary>
        public void ApplyStyle(ref TextBlock tb, string content, List<FontStyleApplyStructure> l_fontstyleApplyList)
        {
            string str_Content = content;

            try
            {
                // Get the count.
                for (int i = 0; i < l_fontstyleApplyList.Count(); i++)
                {
                    int iIndex = str_Content.IndexOf(l_fontstyleApplyList[i].Target);

                    if (iIndex != -1)
                    {
                        string strTemp = str_Content.Substring(0, iIndex);

                        tb.Inlines.Add(strTemp);

                        AddFontStyle(ref tb, l_fontstyleApplyList[i].Target, l_fontstyleApplyList[i].FontStyle);
 
                        str_Content = str_Content.Substring(iIndex + l_fontstyleApplyList[i].Target.Count());
                    }
                }

                // If an exception was thrown earlier, the inlines already added stay in place and
                // this remainder is never appended.
                tb.Inlines.Add(str_Content);
            }
            catch(Exception ex)
            {
                Log.e(NAME + "[ApplyStyle] cant't apply the font style.", ex);
            }
        }

        /// <summary>
        /// Any value other than Bold or Italic is added as plain text.
        /// </summary>
        private void AddFontStyle(ref TextBlock tb, string target, FontStyleApply fontstyle)
        {
            if(fontstyle == FontStyleApply.Bold)
            {
                Run run = new Run(target);
                run.FontWeight = System.Windows.FontWeights.Bold;

                tb.Inlines.Add(run);
                return;
            }
            else if(fontstyle == FontStyleApply.Italic)
            {
                Run run = new Run(target);
                run.FontStyle = System.Windows.FontStyles.Italic;

                tb.Inlines.Add(run);
                return;
            }

            tb.Inlines.Add(target);
        }
    }
}

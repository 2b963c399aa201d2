/*
 * Keeps one shared, lazily created instance that carries the Drive name template and builds styled
 * WPF text. TuneupUtility.DiskNameConvert and DiskNameReConvert read the Drive template through
 * Instance. ApplyStyle cuts the content around each target in turn, adds the plain parts as text,
 * and hands each target to AddFontStyle, which adds a Run with the matching weight or style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Drawing;

using LogDebug;
using System.Web.UI;
using Alririo.CareCenter.ACCTuneUpPlg.Properties;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public class MUIStringCommon
    {
        #region Singleton Instance
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two racing threads from each creating one.
        /// </summary>
        static MUIStringCommon _pMUIString = null;
        static object _pInstanceLock = new object();
        public static MUIStringCommon Instance
        {
            get
            {
                if (_pMUIString == null)
                {
                    lock (_pInstanceLock)
                    {
                        if (_pMUIString == null)
                        {
                            _pMUIString = new MUIStringCommon();
                        }
                    }
                }
                return _pMUIString;
            }
        }
        #endregion

        private static string NAME = "[MUIStringCleanDiskData] ";
        /// <summary>
        /// Empty until a caller sets Drive, and while it is empty DiskNameConvert returns an empty
        /// string.
        /// </summary>
        private string _strMUIdrive = string.Empty;
        public MUIStringCommon()
        {

        }

        public string Drive
        {
            get { return _strMUIdrive; }
            set { _strMUIdrive = value; }
        }

        public void ApplyStyle(ref TextBlock tb, string content, List<FontStyleApplyStructure> l_fontstyleApplyList)
        {
            // Example: the content "Free 5 GB now" with one entry ("5 GB", Bold) produces the
            // plain text "Free ", a bold "5 GB" and then the plain text " now".
            string str_source = content;
            try
            {
                //apply style for font----------
                for (int i = 0; i < l_fontstyleApplyList.Count(); i++)
                {
                    // The search covers only the text left after the previous target, so targets
                    // must appear in list order. A target that occurs earlier or not at all stays
                    // unstyled, and only its first occurrence is styled.
                    int int_playStyleBegin = str_source.IndexOf(l_fontstyleApplyList[i].Target);
                    if (int_playStyleBegin != -1)
                    {
                        string str_playStyleBefore = str_source.Substring(0, int_playStyleBegin);
                        tb.Inlines.Add(str_playStyleBefore);
                        AddFontStyle(ref tb, l_fontstyleApplyList[i].Target, l_fontstyleApplyList[i].FontStyle);
                        str_source = str_source.Substring(int_playStyleBegin + l_fontstyleApplyList[i].Target.Count());
                    }

                }
                //--end for 
                tb.Inlines.Add(str_source);

            }
            catch (Exception e)
            {
                // Inlines added before the error stay in the TextBlock. A null list fails at Count
                // and adds nothing.
                Log.e(NAME + "[ApplyStyle] cant't apply the font style.", e);
            }
        }

        private void AddFontStyle(ref TextBlock tb, string target, FontStyleApply fontstyle)
        {
            // Any value other than Bold or Italic, such as one cast from an int, is added as plain
            // text.
            if (fontstyle == FontStyleApply.Bold)
            {
                tb.Inlines.Add(new Run(target) { FontWeight = FontWeights.Bold });
            }
            else if (fontstyle == FontStyleApply.Italic)
            {
                tb.Inlines.Add(new Run(target) { FontStyle = FontStyles.Italic });
            }
            else
            {
                //no process
                tb.Inlines.Add(target);
            }

        }


    }
}

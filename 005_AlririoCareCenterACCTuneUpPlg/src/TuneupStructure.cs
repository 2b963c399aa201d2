/*
 * Two small data holders. SizePresent pairs a numeric size with a unit string and an extra
 * "Smaller" text, and none of them can change after construction. FontStyleApplyStructure pairs a
 * target string with a FontStyleApply value, and both can be changed.
 */
using System;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public class SizePresent
    {
        private string _strUnit;
        private double _dSize;
        private string _strSmaller;

        public SizePresent(double size = 0, String unit = "", String smaller = "")
        {
            _strUnit = unit;
            _dSize = size;
            _strSmaller = smaller;
        }

        public string Unit
        {
            get { return _strUnit; }
        }

        /// <summary>
        /// TuneupTile puts a non-empty Smaller text in front of the number when it shows free
        /// space; an empty one is left out.
        /// </summary>
        public string Smaller
        {
            get { return _strSmaller; }
        }

        public double Size
        {
            get { return _dSize; }
        }
    }

    public class FontStyleApplyStructure
    {
        string _strTarget = string.Empty;
        FontStyleApply _enFontStyle;

        public FontStyleApplyStructure(string target, FontStyleApply fontstyle)
        {
            _strTarget = target;
            _enFontStyle = fontstyle;
        }

        public string Target
        {
            get
            {
                return _strTarget;
            }
            set
            {
                _strTarget = value;
            }
        }

        public FontStyleApply FontStyle
        {
            get
            {
                return _enFontStyle;
            }
            set
            {
                _enFontStyle = value;
            }
        }
    }
}

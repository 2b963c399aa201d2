/*
 * Carries the outcome of one update check to EventParse handlers. GetDriverXML passes 0 with the
 * parsed Updates, or -1 with null on any failure. GetErrorCode casts the stored int, so -1 comes
 * back as an unnamed enum value.
 */
using System;

namespace Alririo.CareCenter.LiveUpdate
{
    public delegate void GetLAndParseXMLHandler(GetAndParseXMLEventArgs e);

    public class GetAndParseXMLEventArgs : EventArgs
    {
        Updates _alDiffItem;
        int _iErrorCode;

        public GetAndParseXMLEventArgs(int err, Updates result)
        {
            _alDiffItem = result;
            _iErrorCode = err;
        }

        public Updates GetDiffItem()
        {
            return _alDiffItem;
        }

        public GetLAndParseXMLErrorCode GetErrorCode()
        {
            return (GetLAndParseXMLErrorCode)_iErrorCode;
        }

        public enum GetLAndParseXMLErrorCode
        {
            SUCCESS = 0,
        }
    }
}

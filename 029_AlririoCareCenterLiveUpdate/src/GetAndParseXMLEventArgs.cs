using System;

namespace Alririo.CareCenter.LiveUpdate
{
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

        public int GetErrorCode()
        {
            return _iErrorCode;
        }
    }
}

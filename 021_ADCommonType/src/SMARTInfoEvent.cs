using System;
using System.Collections.Generic;

namespace ADCommonType
{
    /// <summary>
    /// Carries the SMART results of one read (one entry per drive that was read) and the message
    /// of the drives that could not be read.
    /// </summary>
    public class SMARTInfoEvent : EventArgs
    {
        private List<SMARTInfo> m_SMARTInfoList;
        private string m_Message;

        public SMARTInfoEvent(List<SMARTInfo> _list, string _msg)
        {
            m_SMARTInfoList = _list;
            m_Message = _msg;
        }

        public List<SMARTInfo> GetSMARTInfo()
        {
            return m_SMARTInfoList;
        }

        public string GetMessage()
        {
            return m_Message;
        }
    }
}

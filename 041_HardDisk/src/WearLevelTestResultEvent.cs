using System;

namespace HardDisk
{
    /// <summary>
    /// Customized Event to deliver data for wear level test! (from WearLevel.cs, which is left out of the build)
    /// </summary>
    public class WearLevelTestResultEvent : EventArgs
    {
        /// <summary>
        /// The result of wear level test
        /// </summary>
        WearLevel.WEARLEVELRESULT m_TestResult;

        /// <summary>
        /// The error message contains the reason why the result fail
        /// </summary>
        string m_ErrorMessage;

        /// <summary>
        /// Carries one result and one message, and both stay fixed after construction.
        /// </summary>
        public WearLevelTestResultEvent(WearLevel.WEARLEVELRESULT _result, string msg)
        {
            this.m_TestResult = _result;
            this.m_ErrorMessage = msg;
        }

        public string GetErrorMsg()
        {
            return this.m_ErrorMessage;
        }

        public WearLevel.WEARLEVELRESULT GetResult()
        {
            return this.m_TestResult;
        }
    }
}

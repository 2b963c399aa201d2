using System;

namespace Alririo.CareCenter.LiveUpdate
{
    public delegate void NotifyEventHandler(NotifyEventArgs e);

    /// <summary>
    /// One download step: status, bytes moved so far and the local file path, all fixed at
    /// construction.
    /// </summary>
    public class NotifyEventArgs : EventArgs
    {
        private DownloadManagerReturnCode _enStatusCode;
        private String _strLocalPath;
        private UInt64 _ulByteTransferred; /// 0 means transferring has been started but no data been transferred yet.

        public NotifyEventArgs(DownloadManagerReturnCode status, UInt64 progress, String path)
        {
            _ulByteTransferred = progress;
            _enStatusCode = status;
            _strLocalPath = path;
        }
        ///
        /// The pattern of all getter/set functions is: Type GetErrorCode()
        ///
        public DownloadManagerReturnCode GetStatus()
        {
            return _enStatusCode;
        }

        public String GetLocalPath()
        {
            return _strLocalPath;
        }
        public UInt64 GetByteTransferred()
        {
            return _ulByteTransferred;
        }

        public enum DownloadManagerReturnCode
        {
            TRANSFERRING = 0,
            JOBCOMPLETE = 1,
            ERROR = 2, /// Erorr. ex. network connection error
        }
    }
}

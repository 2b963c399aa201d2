using System;

namespace Alririo.CareCenter.LiveUpdate
{
    public delegate void InstallCompletedEventHandler(InstallCompletedEventArgs e);

    /// <summary>
    /// Event driven by updater
    /// </summary>
    public class InstallCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only result of an install. The constructor sets all four values, and they are only
        /// exposed through the Get methods.
        /// </summary>
        private InstallUpdateErrorCode _enErrorCode;
        private int _iExitCode;
        private String _strObjId;
        private DateTime _time;
        public InstallCompletedEventArgs(InstallUpdateErrorCode errorCode, String objId, int exitCode, DateTime time)
        {
            _enErrorCode = errorCode;
            _strObjId = objId;
            _iExitCode = exitCode;
            _time = time;
        }
        ///
        /// The pattern of all getter/set functions is: Type GetErrorCode()
        ///
        public InstallUpdateErrorCode GetErrorCode()
        {
            return _enErrorCode;
        }
        public int GetExitCode()
        {
            return _iExitCode;
        }
        public string GetObjectID()
        {
            return _strObjId;
        }
        public DateTime GetTime()
        {
            return _time;
        }
        /// 
        /// The enumeration of update return codes.
        /// 
        public enum InstallUpdateErrorCode
        {
            /// <summary>
            /// Numbering differs from PostCommandErrorCode, where FAILED is 1, so convert between
            /// the two by name, never by value.
            /// </summary>
            SUCCESS = 0, /// The FixPack has been installed successfully.
            POST = 1, /// The post command has been executed when this FixPack has successfully installed.
            FAILED = 2, 
            STARTTOINSTALLSUCCEEDED = 3, /// The installer has been started successfully.
            STARTTOINSTALLFAILED = 4, /// Can not start the installer this time.
        }

    }
}

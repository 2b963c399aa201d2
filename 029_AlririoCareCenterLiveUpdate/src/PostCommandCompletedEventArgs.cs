/*
 * Carries the outcome of a post command to PostCommandCompletedEventHandler subscribers: an error
 * code, an object id, an exit code and a time, stored by the constructor and returned unchanged by
 * the getters.
 */
using System;

namespace Alririo.CareCenter.LiveUpdate
{
    public delegate void PostCommandCompletedEventHandler(PostCommandCompletedEventArgs e);

    public class PostCommandCompletedEventArgs : EventArgs
    {
        private PostCommandErrorCode _enErrorCode;
        private Int32 _iExitCode;
        private String _strObjId;
        private DateTime _time;
        public PostCommandCompletedEventArgs(PostCommandErrorCode errorCode, String objId, Int32 exitCode, DateTime time)
        {
            this._enErrorCode = errorCode;
            this._strObjId = objId;
            this._iExitCode = exitCode;
            this._time = time;
        }
        ///
        /// The pattern of all getter/set functions is: Type GetErrorCode()
        ///
        public PostCommandErrorCode GetErrorCode()
        {
            return _enErrorCode;
        }
        public Int32 GetExitCode()
        {
            return _iExitCode;
        }
        public String GetObjectID()
        {
            return _strObjId;
        }
        public DateTime GetTime()
        {
            return _time;
        }

        /// <summary>
        /// The enumeration of update return codes.
        /// </summary>
        public enum PostCommandErrorCode
        {
            /// <summary>
            /// Values run 0 to 3 and do not line up with InstallUpdateErrorCode, where POST is 1
            /// and FAILED is 2. Here FAILED is 1, so compare these codes by name, not by number.
            /// </summary>
            SUCCESS = 0,
            FAILED = 1,
            STARTPOSTCOMMANDSUCCEEDED = 2,
            STARTPOSTCOMMANDFAILED = 3, /// Can not start the installer this time.
        }
    }
}

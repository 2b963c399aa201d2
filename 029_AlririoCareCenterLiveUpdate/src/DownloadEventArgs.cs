namespace Alririo.CareCenter.LiveUpdate
{
    using System;

    /// <summary>
    /// Handlers get one argument carrying the code, the item id and the byte count together.
    /// </summary>
    public delegate void DownloadEventHandler(DownloadEventArgs e);

    /// <summary>
    /// Argument passes for Download event.
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
        /// <summary>
        /// Member DownloadUpdateErrorCode
        /// </summary>
        #region DownloadUpdateErrorCode Definition
        public enum DownloadUpdateErrorCode : int
        {
            /// <summary>
            /// The enum is backed by int. Names are used exactly as spelled, including the
            /// STARTTODWONLOAD pair.
            /// </summary>
            COMPLETED = 0,
            TRANSFERRING = 1,
            ERROR = 2,
            STARTTODWONLOADSUCCEEDED = 3,
            STARTTODWONLOADFAILED = 4,
        }
        #endregion

        /// <summary>
        /// Member Data
        /// </summary>
        #region MemberData
        private DownloadUpdateErrorCode _enErrorCode;
        /// <summary>
        /// This is unsigned 64-bit, so it is never negative and holds sizes beyond 4 GB.
        /// </summary>
        private UInt64 _ulByteTransferred;
        private string _strObjId;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorCode">DownloadUpdateErrorCode</param>
        /// <param name="objId">Object ID</param>
        /// <param name="byteTransferred">Byte transfer size</param>
        public DownloadEventArgs(DownloadUpdateErrorCode errorCode, string objId, UInt64 byteTransferred)
        {
            this._enErrorCode = errorCode;
            this._strObjId = objId;
            // The count is stored as given. Its meaning under each code is up to the sender.
            this._ulByteTransferred = byteTransferred;
        }

        /// <summary>
        /// Method to query error code from event args
        /// </summary>
        /// <returns>Error code in unit</returns>
        public DownloadUpdateErrorCode GetErrorCode()
        {
            return this._enErrorCode;
        }

        /// <summary>
        /// Method to query object id from event args
        /// </summary>
        /// <returns>Object ID</returns>
        public string GetObjectID()
        {
            return this._strObjId;
        }

        /// <summary>
        /// Method to query byte size which transferred
        /// </summary>
        /// <returns>Byte size in long</returns>
        public UInt64 GetByteTransferred()
        {
            return this._ulByteTransferred;
        }
    }
}

namespace Alririo.CareCenter.LiveUpdate
{
    using System;

    /// <summary>
    /// Handlers get one argument carrying both the code and the id of the diagnosed item.
    /// </summary>
    public delegate void DiagnoseCompletedEventHandler(DiagnoseCompletedEventArgs e);

    /// <summary>
    /// Argument passes for diagnose end event.
    /// </summary>
    public class DiagnoseCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Member DiagnoseErrorCode
        /// </summary>
        #region DiagnoseErrorCode Definition
        public enum DiagnoseErrorCode : int
        {
            /// <summary>
            /// In CheckUpdatesJob only SUCCESSGOOD keeps an item in the working set, and only
            /// FAILED also marks the last check as bad.
            /// </summary>
            SUCCESSGOOD = 0,
            SUCCESSNOTGOOD = 1,
            FAILED = 2,
            STARTTODIAGNOSESUCCEEDED = 3,
            STARTTODIAGNOSEFAILED = 4,
        }
        #endregion

        /// <summary>
        /// Member Data
        /// </summary>
        #region MemberData
        private DiagnoseErrorCode _enErrorCode;
        private string _strObjId;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorCode">DiagnoseErrorCode</param>
        /// <param name="objId">Object ID</param>
        public DiagnoseCompletedEventArgs(DiagnoseErrorCode errorCode, string objId)
        {
            this._enErrorCode = errorCode;
            // CheckUpdatesJob removes the item from its working set by this id, so it must equal
            // the key the item is stored under.
            this._strObjId = objId;
        }

        /// <summary>
        /// Method to query error code from event args
        /// </summary>
        /// <returns>Error code in unit</returns>
        public DiagnoseErrorCode GetErrorCode()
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
    }
}

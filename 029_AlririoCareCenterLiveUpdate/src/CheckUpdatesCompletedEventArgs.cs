namespace Alririo.CareCenter.LiveUpdate
{
    using System;

    /// <summary>
    /// Handlers get one argument; the error code and the updates travel together in it.
    /// </summary>
    public delegate void CheckUpdatesCompletedHandler(CheckUpdatesCompletedEventArgs e);

    /// <summary>
    /// Argument passes for check updates event.
    /// </summary>
    public class CheckUpdatesCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Member CheckUpdatesErrorCode
        /// </summary>
        #region CheckUpdatesErrorCode Definition
        public enum CheckUpdatesErrorCode : int
        {
            /// <summary>
            /// The enum is backed by int, so these numbers are what a cast to int yields.
            /// </summary>
            SUCCESS = 0,
            STARTTOCHECK = 1,
            UNKNOWNERROR = 2,
        }
        #endregion

        /// <summary>
        /// Member Data
        /// </summary>
        #region MemberData
        private CheckUpdatesErrorCode _enErrorCode;
        private Updates _updates;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorCode">CheckUpdatesErrorCode</param>
        /// <param name="updates">The incoming updates</param>
        public CheckUpdatesCompletedEventArgs(CheckUpdatesErrorCode errorCode, Updates updates)
        {
            this._enErrorCode = errorCode;
            // Neither argument is checked, so GetUpdates returns null whenever a caller passed
            // null.
            this._updates = updates;
        }

        /// <summary>
        /// Method to query error code from event args
        /// </summary>
        /// <returns>Error code in unit</returns>
        public CheckUpdatesErrorCode GetErrorCode()
        {
            return this._enErrorCode;
        }

        /// <summary>
        /// Method to query object id from event args
        /// </summary>
        /// <returns>Updates</returns>
        public Updates GetUpdates()
        {
            return this._updates;
        }
    }
}

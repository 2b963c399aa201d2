/*
 * Carries an error category and an optional message to ErrorTypeHandler subscribers; both values
 * are fixed at construction and can only be read afterwards.
 */
using System;

namespace Alririo.CareCenter.ACCEvents
{
    public enum ErrorType
    {
        None,
        Diagnostic_InitComplete,
        Diagnostic_BasicDeviceInfo,        
        Diagnostic_UnknownError
    }

    public delegate void ErrorTypeHandler(object source, ErrorEventArgs e);    

    public class ErrorEventArgs : EventArgs
    {
        private ErrorType _enError;

        /// <summary>
        /// Starts empty so that the one-argument constructor leaves m_strErrorMsg as an empty
        /// string rather than null.
        /// </summary>
        private string _strErrorMsg = string.Empty;

        public ErrorEventArgs(ErrorType error)
        {
            _enError = error;
        }

        public ErrorEventArgs(ErrorType error, string errorMsg) : this(error)
        {
            _strErrorMsg = errorMsg;
        }

        public ErrorType m_enErrorType
        {
            get { return _enError; }
        }

        public string m_strErrorMsg
        {
            get { return _strErrorMsg; }
        }
    }    
}

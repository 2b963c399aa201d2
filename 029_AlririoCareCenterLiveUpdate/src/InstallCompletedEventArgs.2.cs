/*
 * Reports the end of an install. The constructor fixes the success flag, the status and the system
 * error text. errCode turns the status into a numeric exit code.
 */
using System;

namespace Alririo.CareCenter.LiveUpdate
{
    public delegate void InstallCompletedEventHandler(InstallCompletedEventArgs e);
    
    public class InstallCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Successful is set separately from Status, and the two are not checked against each
        /// other.
        /// </summary>
        private bool _Successful;
        private StatusInfo _Status;
        private string _ErrorMsg;

        /// <summary>
        /// SysErrMsg is stored as given, so ErrMsg can be null.
        /// </summary>
        public InstallCompletedEventArgs(bool success, StatusInfo status, string SysErrMsg)
        {
            this._Successful = success;
            this._Status = status;
            this._ErrorMsg = SysErrMsg;
        }
        
        public bool Successful
        {
            get { return _Successful; }
        }

        public StatusInfo Status
        {
            get { return _Status; }
        }

        /// <summary>
        /// Only SUCCESS gives 0, and NEED_REBOOT gives 3010. FAILED, EXCEPTION, SYS_EXCEPTION and
        /// any unlisted status give 1, so a status outside the switch, for example, returns 1
        /// through the final return.
        /// </summary>
        public int errCode
        {
            get 
            {
                switch (_Status)
                {
                    case StatusInfo.SUCCESS:
                        return 0;
                    case StatusInfo.FAILED:
                        return 1;                    
                    case StatusInfo.EXCEPTION:
                        return 1;
                    case StatusInfo.SYS_EXCEPTION:
                        return 1;
                    case StatusInfo.NEED_REBOOT:
                        return 3010; //this code means reboot the system
                    default:
                        break;
                }
                return 1;
            }
        }

        public string ErrMsg
        {
            get { return _ErrorMsg; }
        }
    }
}

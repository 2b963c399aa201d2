/*
 * Packages a notification kind, an optional message and an optional INotifiable reference for
 * NotifyHandler subscribers. The constructors chain from fewest to most arguments, so each longer
 * form reuses the assignments of the shorter one. All values are read-only once the object is
 * built.
 */
using System;
using Alririo.CareCenter.ACCInterfaces;

namespace Alririo.CareCenter.ACCEvents
{
    public enum NotifyType
    {
        None,
        PCCheckup_HwStatusChanged,
        App_UpgradeAvaliable,
        Driver_UpgradeAvaliable,
        Hardware_Warning,
        Hardware_Error
    }

    public delegate void NotifyHandler(object source, NotifyEventArgs e);    

    public class NotifyEventArgs : EventArgs
    {
        private NotifyType _enNotifyType;

        /// <summary>
        /// Empty by default, so the one-argument constructor yields an empty message rather than
        /// null.
        /// </summary>
        private string _strMessage = string.Empty;

        /// <summary>
        /// Stays null unless the three-argument constructor is used.
        /// </summary>
        private INotifiable _pNotifier;

        public NotifyEventArgs(NotifyType type)
        {
            _enNotifyType = type;
        }

        public NotifyEventArgs(NotifyType type, string message) : this(type)
        {
            _strMessage = message;
        }

        public NotifyEventArgs(NotifyType type, string message, INotifiable notifier) : this(type, message)
        {
            _pNotifier = notifier;
        }

        public NotifyType m_enNotifyType
        {
            get { return _enNotifyType; }
        }

        public string m_strMessage
        {
            get { return _strMessage;}
        }

        public INotifiable m_pNotifier
        {
            get { return _pNotifier; }
        }
    }
}

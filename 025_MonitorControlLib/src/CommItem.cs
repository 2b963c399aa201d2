using System.Windows.Forms;

namespace MonitorControlLib
{
    public class CommItem
    {
        private static NotifyIcon _appIcon;
        /// <summary>
        /// Application id the toast notifications of this process are shown under.
        /// </summary>
        public static string _AppID = "Alririo.CareCenter.ACCStd";
        /// <summary>
        /// Process-wide tray icon held in a static field; it is null until assigned.
        /// </summary>
        public static NotifyIcon _AppIcon {
            get
            {
                return _appIcon;
            }
            set
            {
                _appIcon = value;
            }
        }
    }
}

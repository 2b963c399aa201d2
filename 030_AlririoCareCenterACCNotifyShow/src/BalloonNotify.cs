/*
 * Shows a tray balloon through one shared, lazily created instance and relays its click and close
 * to a NotifyPopup. Each show call stores the given popup, so the click or close of any balloon
 * reaches whichever popup called show last.
 */
using System;
using System.Windows.Forms;
namespace Alririo.CareCenter.ACCNotifyShow
{
    public class BalloonNotify
    {
		/// <summary>
		/// Holds the popup from the latest show call; both handlers read it.
		/// </summary>
		private NotifyPopup Notify;
        private static BalloonNotify _instance;
        public static BalloonNotify Inst
        {
            get
            {
                if (_instance == null)
                    _instance = new BalloonNotify();
                return _instance;
            }
        }
        public enum Icon
        {
            Error,
            Info,
            None,
            Warning
        }
        public void show(NotifyPopup _Noti, NotifyIcon nIcon, string ballonTitle, string ballonDescrip, Icon tt)
        {
            Notify = _Noti;
            // Handlers are removed before being added, so each icon holds at most one of each.
            nIcon.BalloonTipClosed -= new EventHandler(ballon_Close);
            nIcon.BalloonTipClicked -= new EventHandler(ballon_Click);
            nIcon.BalloonTipClosed += new EventHandler(ballon_Close);
            nIcon.BalloonTipClicked += new EventHandler(ballon_Click);
            // The timeout is in milliseconds, so 4000 asks for four seconds; the icon enum is
            // first mapped to the WinForms ToolTipIcon.
            nIcon.ShowBalloonTip(4000, ballonTitle, ballonDescrip, convert_(tt));
        }
		private ToolTipIcon convert_(Icon ic)
        {
            switch (ic)
            {
                case Icon.Error:
                    return ToolTipIcon.Error;
                case Icon.Info:
                    return ToolTipIcon.Info;
                case Icon.None:
                    return ToolTipIcon.None;
                case Icon.Warning:
                    return ToolTipIcon.Warning;
                // Reached only by values outside the four named members, e.g. (Icon)7, which then
                // show no icon.
                default:
                    return ToolTipIcon.None;
            }
        }
        private void ballon_Click(object sender, EventArgs e)
        {
            Notify.ballonIsClicked();
        }
        private void ballon_Close(object sender, EventArgs e)
        {
            Notify.ballonIsClosing();
        }
    }
}

/*
 * Holds the caller's click and closing handlers and decides how a notification is shown: as a tray
 * balloon through BalloonNotify or as a Windows toast through ToastNotify. initial_Balloon must be
 * called first to store the tray icon and allow showing. BalloonNotify and ToastNotify then call
 * ballonIsClicked, toastIsClicked and their closing counterparts, which raise the matching events.
 */
using System;
using System.Windows.Forms;
using Alririo.CareCenter.ACCUtilities;
namespace Alririo.CareCenter.ACCNotifyShow
{
	public delegate void eventDelegate();
    public class NotifyPopup
    {
        private bool enableBalloon;
        private bool enableToast;
        public event EventHandler BalloonClick;
        public event EventHandler ToastClick;
        public event EventHandler BalloonClosing;
        public event EventHandler ToastClosing;
        private NotifyIcon nIcon;

        /// <summary>
        /// Without this call enableBalloon stays false and both show overloads do nothing.
        /// </summary>
        public void initial_Balloon(NotifyIcon _nIcon)
        {
            enableBalloon = true;
            nIcon = _nIcon;
        }
        public void initial_Toast()
        {
            enableToast = true;
        }
        /// <summary>
        /// When balloons are enabled and the OS reports Win10, future_later or future, a toast is
        /// shown instead and the method returns.
        /// </summary>
        public void show(string Title, string Descript, string APP_ID)
        {
            if(enableBalloon)
            {
                // GetOSVersion is queried once per comparison, so up to three times.
                if((Alririo.CareCenter.ACCUtilities.OSVersion.Instance.GetOSVersion() == OSVersionEnum.Win10) || (Alririo.CareCenter.ACCUtilities.OSVersion.Instance.GetOSVersion() == OSVersionEnum.future_later) || (Alririo.CareCenter.ACCUtilities.OSVersion.Instance.GetOSVersion() == OSVersionEnum.future))
                {
                    ToastNotify.Inst.show(this, Title, Descript, APP_ID);
                    return;
                }
                // Other systems get a balloon, always with the warning icon.
                BalloonNotify.Inst.show(this, nIcon, Title, Descript, BalloonNotify.Icon.Warning);
            }
        }
		public void show(string Title, string Descript, eventDelegate clickEvent)
        {
            // This overload never checks the OS, so it shows a balloon even where the other
            // overload would pick a toast.
            if (enableBalloon)
            {
                BalloonNotify.Inst.show(this, nIcon, Title, Descript, BalloonNotify.Icon.Warning);
            }
        }
        public void ballonIsClicked()
        {
            // The event is null when nobody has subscribed, so a click with no handlers is
            // ignored.
            if (BalloonClick != null)
            {
				BalloonClick(this, new EventArgs());
            }
        }
        public void toastIsClicked()
        {
            if (ToastClick != null)
            {
				ToastClick(this, new EventArgs());	
			}
        }
        public void ballonIsClosing()
        {
            if (BalloonClosing != null)
            {
                BalloonClosing(this, new EventArgs());
            }
        }
        public void toastIsClosing()
        {
            if (ToastClosing != null)
            {
                ToastClosing(this, new EventArgs());
            }
        }
    }
}

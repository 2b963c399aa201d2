/*
 * Shows a Windows toast for a NotifyPopup and passes its activation and dismissal back to that
 * popup. One lazily created instance is shared, and each show call replaces the stored popup, so
 * events from older toasts reach the most recent caller.
 */
using System;

using System.Runtime.InteropServices.WindowsRuntime;

using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

using LogDebug;

namespace Alririo.CareCenter.ACCNotifyShow
{
    public class ToastNotify
    {
        private NotifyPopup Notify;
        private static ToastNotify _instance;
        public static ToastNotify Inst
        {
            get
            {
                if (_instance == null)
                    _instance = new ToastNotify();
                return _instance;
            }
        }
        private ToastNotify()
        { }
        public void show(NotifyPopup _Noti, string toastTitle, string toastDescript, string APPID)
        {
            Notify = _Noti;
            // ToastText02 has two text elements: index 0 gets the title and index 1 gets the
            // description.
            var toastXml = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastText02);
            var textNodes = toastXml.GetElementsByTagName("text");

            textNodes[0].AppendChild(toastXml.CreateTextNode(toastTitle));
            textNodes[1].AppendChild(toastXml.CreateTextNode(toastDescript));

            var toast = new ToastNotification(toastXml);

            // Handlers are attached to a new toast object on each call, so no toast gets them
            // twice.
            toast.Activated += ToastActivated;
            toast.Dismissed += ToastDismissed;
            toast.Failed += ToastFailed;

            try
            {
                // APPID names the application the toast is shown for; any exception here is logged
                // and not rethrown.
                ToastNotificationManager.CreateToastNotifier(APPID).Show(toast);
            }
            catch(Exception ex)
            {
                Log.e("[Notification] Toast " + ex.ToString());
            }
        }
        private void ToastActivated(ToastNotification sender, object e)
        {
            
            Notify.toastIsClicked();
        }

        private void ToastDismissed(ToastNotification sender, ToastDismissedEventArgs e)
        {
            Notify.toastIsClosing();
        }

        private void ToastFailed(ToastNotification sender, ToastFailedEventArgs e)
        {
            Log.e("[Notification] Toast " + e.ErrorCode.ToString());
        }
    }
}

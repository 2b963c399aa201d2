// Stand-in for the WinRT namespaces Windows.UI.Notifications and Windows.Foundation (Windows.winmd): toast templates,
// the toast object and its events. There is no notification host here, so ToastNotifier.Show shows nothing.
using System;
using Windows.Data.Xml.Dom;
using Windows.Foundation;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.UI.Notifications
{
    public enum ToastTemplateType
    {
        ToastText02 = 5
    }

    public sealed class ToastDismissedEventArgs
    {
    }

    public sealed class ToastFailedEventArgs
    {
        public Exception ErrorCode { get; internal set; }
    }

    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
        }

        /// <summary>
        /// These events are never raised in this stub. On Windows they fire when the toast is
        /// clicked, dismissed or fails.
        /// </summary>
        public event TypedEventHandler<ToastNotification, object> Activated;
        public event TypedEventHandler<ToastNotification, ToastDismissedEventArgs> Dismissed;
        public event TypedEventHandler<ToastNotification, ToastFailedEventArgs> Failed;
    }

    public sealed class ToastNotifier
    {
        public void Show(ToastNotification notification)
        {
        }
    }

    public static class ToastNotificationManager
    {
        public static XmlDocument GetTemplateContent(ToastTemplateType type)
        {
            XmlDocument doc = new XmlDocument();
            doc._doc.LoadXml("<toast><visual><binding template=\"" + type + "\"><text id=\"1\"></text><text id=\"2\"></text></binding></visual></toast>");
            return doc;
        }

        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier();
        }
    }
}

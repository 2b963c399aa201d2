/*
 * Carries notification content to handlers. NotifyEventArgs wraps a NotifyEvent, which holds lists
 * of icons, titles and bodies, the notify completion event, and done and success flags set by
 * SetFinishFlag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

using Alririo.CareCenter.LiveUpdate.BITShelper.Events;

namespace Alririo.CareCenter.LiveUpdate
{
    public delegate void NotifyEventHandler(NotifyEventArgs e);
    
    public class NotifyEventArgs : EventArgs
    {
        public NotifyEvent m_NotifyEvent;
    }

    public partial class NotifyEvent : EventArgs
    {
        public NotifyEvent()
        {
        }

        /// <summary>
        /// Marks the notification finished. Until this is called, IsDone and IsSuccess both read
        /// false.
        /// </summary>
        public void SetFinishFlag(bool isSuccess)
        {
            m_done = true;
            m_success = isSuccess;
        }

        public bool IsSuccess
        {
            get { return m_success; }
        }

        public bool IsHandled
        {
            get { return Handled; }
        }

        public bool IsDone
        {
            get { return m_done; }
        }

        /// <summary>
        /// These lists are null unless assigned.
        /// </summary>
        public List<BitmapSource> Icons { get; set; }

        public List<String> Titles { get; set; }

        public List<String> Bodys { get; set; }

        public NotifyCompletedEvent CompletedEvent { get; set; }

        private bool m_done = false;
        private bool m_success = false;
    }


}

/*
 * Carries download progress and outcome to handlers. DownloadEvent records whether a download
 * finished and succeeded, along with the file name, a message and the job completion event.
 * ParameterDownload holds job state text and progress counters.
 */
using System;

using Alririo.CareCenter.LiveUpdate.BITShelper.Events;

namespace Alririo.CareCenter.LiveUpdate
{
    public delegate void DownloadEventHandler(DownloadEventArgs e);

    public class DownloadEventArgs : EventArgs
    {   
    }

    public class ParameterDownload
    {
        public string jobState;
        public string jobStateDescript;
        public ulong jobProgress;
        public ulong jobTotal;
    }

    public partial class DownloadEvent : EventArgs
    {
        public DownloadEvent()
        {
        }

        /// <summary>
        /// Call this once the download ends. Both flags start false, so IsDone and IsSuccess read
        /// false until this runs.
        /// </summary>
        public void SetFinishFlag(bool isSuccess)
        {
            m_done = true;
            m_success = isSuccess;
        }

        public bool ToHandleCompletedEvent { get; set; }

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

        public string FileName { get; set; }

        public string Message { get; set; }

        public JobCompletedEvent CompletedEvent { get; set; }

        private bool m_done = false;
        private bool m_success = false;
    }

}

// Stand-in for the SharpBITS.Base library (managed wrapper of the Windows BITS service): BitsManager, BitsJobs and the
// notification event args. Jobs live in one process-wide list, as BITS jobs outlive the manager that created them.
using System;
using System.Collections.Generic;

namespace SharpBits.Base
{
    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(BitsJob job)
        {
            this.Job = job;
        }

        public BitsJob Job { get; private set; }
    }

    public class ErrorNotificationEventArgs : NotificationEventArgs
    {
        public ErrorNotificationEventArgs(BitsJob job)
            : base(job)
        {
        }
    }

    public class BitsJobs : Dictionary<Guid, BitsJob>
    {
    }

    public class BitsManager
    {
        internal static readonly List<BitsJob> s_jobs = new List<BitsJob>();

        public event EventHandler<NotificationEventArgs> OnJobTransferred;
        public event EventHandler<ErrorNotificationEventArgs> OnJobError;

        public BitsJobs EnumJobs()
        {
            return EnumJobs(JobOwner.CurrentUser);
        }

        public BitsJobs EnumJobs(JobOwner owner)
        {
            BitsJobs jobs = new BitsJobs();
            lock (s_jobs)
            {
                foreach (BitsJob job in s_jobs)
                {
                    jobs[job.JobId] = job;
                }
            }
            return jobs;
        }

        public BitsJob CreateJob(string displayName, JobType jobType)
        {
            BitsJob job = new BitsJob(this, displayName, jobType);
            lock (s_jobs)
            {
                s_jobs.Add(job);
            }
            return job;
        }

        public string GetErrorDescription(int errorCode)
        {
            return "BITS error 0x" + errorCode.ToString("X8");
        }

        internal void RaiseTransferred(BitsJob job)
        {
            if (this.OnJobTransferred != null)
            {
                this.OnJobTransferred(this, new NotificationEventArgs(job));
            }
        }

        internal void RaiseError(BitsJob job)
        {
            if (this.OnJobError != null)
            {
                this.OnJobError(this, new ErrorNotificationEventArgs(job));
            }
        }
    }
}

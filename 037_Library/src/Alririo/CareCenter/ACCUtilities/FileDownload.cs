/*
 * Wraps SharpBits' BitsManager to run BITS download jobs for the current user, grouped under one
 * display name. InitFileDownload must run first. It creates the manager, subscribes to its
 * completion and error events, reloads any existing jobs with the same display name, and starts a
 * one-second timer that reports progress through OnJobTransferring. CreateDownload adds a job and
 * returns its GUID string; Resume, Stop, Cancel, the byte getters and GetJobFilesLocalPath then
 * find the job by that string in m_lDownloaJobs. On completion the job is completed before
 * OnJobTransferred is raised, and on error it is suspended before OnJobError is raised. These
 * events arrive on BitsManager or thread-pool threads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using SharpBits.Base;
using LogDebug;

namespace Alririo.CareCenter.ACCUtilities
{
    public class FileDownload
    {
        #region Member Variable

        /// <summary>
        /// Display Name
        /// </summary>
        public string _strDisplayName { get; set; }
        /// <summary>
        /// Created by InitFileDownload; CreateDownload and GetErrorInfo need it to be set.
        /// </summary>
        private BitsManager _bitsManager = null;
        /// <summary>
        /// Held in a field so the periodic progress timer stays referenced while downloads run.
        /// </summary>
        private System.Threading.Timer _tThreadIntervalTimer = null;
        #region Event
        public event EventHandler<NotificationEventArgs> OnJobTransferred;
        public event EventHandler<ErrorNotificationEventArgs> OnJobError;
        public event EventHandler<ProgressEventArgs> OnJobTransferring;
        #endregion

        #region EventArgs
        public NotificationEventArgs NotificationEventArgs;
        public ErrorNotificationEventArgs ErrorNotificationEventArgs;
        #endregion

        /// <summary>
        /// Download Job List
        /// </summary>
        public List<BitsJob> m_lDownloaJobs = new List<BitsJob>();
       
        #endregion
        
        #region Method

        #region 公開函數
        /// <summary>
        /// 初始檔案下載主程式
        /// </summary>
        /// <param name="strDisplayName">下載工作描述</param>
        public void InitFileDownload(string strDisplayName)
        {
            _strDisplayName = strDisplayName;
            _bitsManager = new BitsManager();
            _bitsManager.OnJobTransferred += new System.EventHandler<SharpBits.Base.NotificationEventArgs>(bitsManager_OnJobTransferred);
            _bitsManager.OnJobError += new System.EventHandler<SharpBits.Base.ErrorNotificationEventArgs>(bitsManager_OnJobError);

            // Replaces the job list with the current user's existing BITS jobs whose display name
            // matches exactly (case-sensitive), so downloads left from an earlier session are
            // tracked again.
            m_lDownloaJobs = _bitsManager.EnumJobs(JobOwner.CurrentUser).Values.ToList().FindAll(
                delegate(BitsJob bitsJob)
                {
                    return bitsJob.DisplayName.Equals(_strDisplayName);
                }
                );

            //add for percent update by internal thread
            System.Threading.TimerCallback _tThreadInteval = new System.Threading.TimerCallback(JobProgressUpdate);
            _tThreadIntervalTimer = new System.Threading.Timer(_tThreadInteval);
            // Due time 0 and period 1000 ms: the first progress tick fires at once, then every
            // second, on a thread-pool thread.
            _tThreadIntervalTimer.Change(0, 1000); //value by ms
            

        }

        /// <summary>
        /// 清除所有下載暫存
        /// </summary>
        public void Clear()
        {
            // Each job is cancelled in BITS but stays in m_lDownloaJobs, so GetJob can still
            // return it afterwards.
            foreach (BitsJob _bitsJob in m_lDownloaJobs)
            {
                _bitsJob.Cancel();
            }
        }

        /// <summary>
        /// Job File 完成時觸發
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _bitsManager_OnJobModified(object sender, NotificationEventArgs e)
        {
            e.Job.EnumFiles();
            var bytesTransferred = e.Job.Progress.BytesTransferred;
        }

        /// <summary>
        /// 下載檔案建立
        /// </summary>
        /// <param name="lURLs">需下載檔案定址</param>
        /// <param name="strlocalFolderPath">下載檔案存放檔案目錄</param>
        /// <returns></returns>
        public void CreateDownload(List<string> lURLs, string strlocalFolderPath, out string strDowloadJodGUID)
        {
            // Only an empty URL list or an empty folder string is rejected; the caller then gets a
            // null GUID and no job is created.
            if (lURLs.Count == 0 || strlocalFolderPath == string.Empty)
            {
                strDowloadJodGUID = null;
                return;
            }

            // BITS creates new jobs in the suspended state, so nothing downloads until the caller
            // passes the returned GUID to Resume.
            BitsJob _bitsJob = _bitsManager.CreateJob(_strDisplayName, JobType.Download);

            Collection<BitsFileInfo> bitsFileInfo = new Collection<BitsFileInfo>();
            foreach (string url in lURLs)
            {
                Uri _uriFileFullpath = new Uri(url);
                BitsFileInfo _bitsFileInfo = new BitsFileInfo(url, Path.Combine(strlocalFolderPath, Path.GetFileName(_uriFileFullpath.LocalPath)).ToString());
                bitsFileInfo.Add(_bitsFileInfo);
            }

            _bitsJob.AddFiles(bitsFileInfo);
            // Set the transfer properties
            _bitsJob.MinimumRetryDelay = 1; // seconds
            // If a transient error shows no progress for this many seconds, BITS moves the job to
            // the error state, which reaches bitsManager_OnJobError and suspends the job.
            _bitsJob.NoProgressTimeout = 6; // seconds
            _bitsJob.Priority = JobPriority.ForeGround;

            m_lDownloaJobs.Add(_bitsJob);
            // Guid.ToString() gives the lowercase hyphenated form; every lookup through GetJob
            // must pass the string in exactly this form.
            strDowloadJodGUID = _bitsJob.JobId.ToString();
        }


        /// <summary>
        /// 恢復檔案下載
        /// </summary>
        /// <param name="strDowloadJodGUID"></param>
        public void Resume(string strDowloadJodGUID)
        {
            // An unknown GUID makes GetJob return null, and the call below then throws
            // NullReferenceException to the caller; the same holds for Stop, Cancel and the byte
            // getters.
            BitsJob _bitsJob = GetJob(strDowloadJodGUID);
            _bitsJob.Resume();
        }


        /// <summary>
        /// 暫停檔案下載
        /// </summary>
        /// <param name="strDowloadJodGUID"></param>
        public void Stop(string strDowloadJodGUID)
        {
            BitsJob _bitsJob = GetJob(strDowloadJodGUID);
            // Suspending keeps the job and its partial data in BITS, so Resume can continue it
            // later.
            _bitsJob.Suspend();
        }

        /// <summary>
        /// 取消檔案下載
        /// </summary>
        /// <param name="strDowloadJodGUID"></param>
        public void Cancel(string strDowloadJodGUID)
        {
            BitsJob _bitsJob = GetJob(strDowloadJodGUID);
            // Cancelling removes the job from BITS, but the entry stays in m_lDownloaJobs.
            _bitsJob.Cancel();

        }

        /// <summary>
        /// Return Job Bytes Transferred
        /// </summary>
        /// <param name="strDowloadJodGUID"></param>
        /// <returns></returns>
        public UInt64 GetJobBytesTransferred(string strDowloadJodGUID)
        {
            BitsJob _bitsJob = GetJob(strDowloadJodGUID);
            return _bitsJob.Progress.BytesTransferred;
        }
        public UInt64 GetJobBytesTotal(string strDowloadJodGUID)
        {
            BitsJob _bitsJob = GetJob(strDowloadJodGUID);
            return _bitsJob.Progress.BytesTotal;
        }

        /// <summary>
        /// 取得下載工作
        /// </summary>
        /// <param name="strDowloadJodGUID"></param>
        /// <returns></returns>
        private BitsJob GetJob(string strDowloadJodGUID)
        {
            // Linear search by ordinal string equality. A GUID passed in uppercase, e.g., will not
            // match the lowercase form returned by CreateDownload.
            return m_lDownloaJobs.Find(
                delegate(BitsJob bitsJob)
                {
                    return bitsJob.JobId.ToString().Equals(strDowloadJodGUID);
                }
                );
        }

        
        #endregion 公開函數
        #region Event
        /// <summary>
        /// Job 錯誤發生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void bitsManager_OnJobError(object sender, ErrorNotificationEventArgs e)
        {
            try
            {
                // The job is suspended before the error is forwarded, so it stays in BITS and can
                // be resumed after the cause is dealt with. If OnJobError has no subscriber,
                // invoking it throws, and that exception is logged here.
                e.Job.Suspend();
                OnJobError(sender, e);
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("ACCUtilities.FileDownload::bitsManager_OnJobError()", ex);
            }
        }

        /// <summary>
        /// Job 完成時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void bitsManager_OnJobTransferred(object sender, NotificationEventArgs e)
        {
            try
            {
                // BITS makes downloaded files available under their local names only after
                // Complete is called, so this has to happen before subscribers are told the
                // transfer finished.
                e.Job.Complete();
                OnJobTransferred(sender, e);
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("ACCUtilities.FileDownload::bitsManager_OnJobTransferred()", ex);
            }
        }

        /// <summary>
        /// 更新 job 列表
        /// </summary>
        /// <param name="bitsManager"></param>
        public void RefreshDownloadJobs(BitsManager bitsManager)
        {
            // Uses the manager passed in, not the one from InitFileDownload, and replaces
            // m_lDownloaJobs with the matching jobs it lists.
            m_lDownloaJobs = bitsManager.EnumJobs(JobOwner.CurrentUser).Values.ToList().FindAll(
                delegate(BitsJob bitsJob)
                {
                    return bitsJob.DisplayName.Equals(_strDisplayName);
                }
                );
        }

        /// <summary>
        /// 重新整理Job FilesInfo 
        /// </summary>
        /// <param name="bitsJob"></param>
        public void RefreshJobFilesInfo(BitsJob bitsJob)
        {
            // Re-enumerates the job's files so that Files reflects their current names and
            // progress.
            bitsJob.EnumFiles();
        }



        /// <summary>
        /// 取得錯誤訊息
        /// </summary>
        /// <param name="iErrorCode"></param>
        /// <returns></returns>
        public string GetErrorInfo(int iErrorCode)
        {
            // Delegates to the manager, so InitFileDownload must have run first.
            return _bitsManager.GetErrorDescription(iErrorCode);
        }

        /// <summary>
        /// Get Transferd Files Information，Only  valid for job state：JobState.Transferred JobState.Acknowledged JobState.Cancelled
        /// </summary>
        /// <param name="strDowloadJodGUID"></param>
        /// <returns></returns>
        public List<string> GetJobFilesLocalPath(string strDowloadJodGUID)
        {
            List<string> _lstrLocalFile = new List<string>();
            BitsJob _bitsJob = GetJob(strDowloadJodGUID);

            // Files are refreshed first so the list reflects the job's current file set; paths are
            // returned in the job's file order.
            RefreshJobFilesInfo(_bitsJob);
            foreach (BitsFile _bitsFileInfo in _bitsJob.Files)
            {
                _lstrLocalFile.Add(_bitsFileInfo.LocalName);
            }
            return _lstrLocalFile;
        }
        #region Inner Class

        /// <summary>
        /// One snapshot per transferring job per timer tick, carrying job totals and one
        /// FileProgressInfo per file.
        /// </summary>
        public class ProgressEventArgs : EventArgs
        {
            public string JodGUID { get; set; }
            public UInt64 TransferredBytes { get; set; }
            public UInt64 TotalBytes { get; set; }
            public List<FileProgressInfo> Files { get; set; }
        }
        public class FileProgressInfo
        {
            public string RemoteName { get; set; }
            public string LocalName { get; set; }
            public UInt64 TransferredBytes { get; set; }
            public UInt64 TotalBytes { get; set; }
            public bool Completed { get; set; }
        }
        #endregion
        
        /// <summary>
        /// 檔下下載進度更新只能透過Thread 去跑,主要經由Windows Message event 去做處理
        /// </summary>
        /// <param name="sender"></param>
        private void JobProgressUpdate(System.Object sender)
        {
            // Runs every second on the timer thread. Only jobs whose state is Transferring produce
            // an event; queued, suspended, errored or finished jobs are skipped. Any exception,
            // including a missing OnJobTransferring subscriber, is logged and ends this tick, so
            // later jobs in the list get no report until the next tick.
            try
            {
                foreach (BitsJob _bitsJob in m_lDownloaJobs)
                {
                    if (_bitsJob.State == JobState.Transferring)
                    {
                        ProgressEventArgs _ProgressEventArgs = new ProgressEventArgs();
                        RefreshJobFilesInfo(_bitsJob);
                        _ProgressEventArgs.JodGUID = _bitsJob.JobId.ToString();
                        _ProgressEventArgs.TotalBytes = _bitsJob.Progress.BytesTotal;
                        _ProgressEventArgs.TransferredBytes = _bitsJob.Progress.BytesTransferred;

                        List<FileProgressInfo> _listFileProgressInfo = new List<FileProgressInfo>();
                        foreach (BitsFile _bitsFileInfo in _bitsJob.Files)
                        {
                            FileProgressInfo _FileProgressInfo = new FileProgressInfo();
                            _FileProgressInfo.LocalName = _bitsFileInfo.LocalName;
                            _FileProgressInfo.RemoteName = _bitsFileInfo.RemoteName;
                            _FileProgressInfo.TotalBytes = _bitsFileInfo.Progress.BytesTotal;
                            _FileProgressInfo.TransferredBytes = _bitsFileInfo.Progress.BytesTransferred;
                            _FileProgressInfo.Completed = _bitsFileInfo.Progress.Completed;
                            _listFileProgressInfo.Add(_FileProgressInfo);
                        }

                        _ProgressEventArgs.Files = _listFileProgressInfo;

                        OnJobTransferring(this, _ProgressEventArgs);
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("ACCUtilities.FileDownload::JobProgressUpdate()", ex);
            }
        }

        public void ResumeAllJob()
        {
            try
            {
                // Suspending and then resuming each job restarts active transfers and starts
                // suspended ones. If one job throws, the loop stops, and the jobs after it are
                // left as they were.
                foreach (BitsJob _bitsJob in m_lDownloaJobs)
                {
                    _bitsJob.Suspend();
                    _bitsJob.Resume();
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("ACCUtilities.FileDownload::ResumeAllJob()", ex);
            }
            return;
        }
        #endregion
        #endregion
    }
}

/*
 * Downloads an update package with BITS and installs it into a local folder. DownloadQueue records
 * the request in a shared list and hands it to Worker, which holds a static Mutex shared by all
 * instances so that only one download runs at a time. DownloadFile names the BITS job from a SHA1
 * of the last login user name and the url, then resumes an existing job of that name or creates
 * one that targets tmp.zip in a per-job temp folder; MonitorRunJob then polls checkJobState every
 * 200 ms. When BITS reports the transfer done, ProcessFile unzips the archive, replaces the local
 * folder with the extracted content and raises JOBCOMPLETE; failures go through CallError, which
 * deletes the local folder and raises ERROR. The paths of the current download live in instance
 * fields that DownloadFile sets and the later steps read.
 */
namespace Alririo.CareCenter.LiveUpdate
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using Alririo.CareCenter.ACCUtilities;
    using SharpBits.Base;

    /// <summary>
    ///  Donwany Manager
    /// </summary>
    class DownloadManager
    {
        /// <summary>
        /// Member Data
        /// </summary>
        #region MemberData
        private static string _strZipName;
        /// <summary>
        /// Static, so requests from every instance share one list; DownloadQueue adds to it, and
        /// checkJobState and CancelDownload remove from it, each under a lock on the list.
        /// </summary>
        private static List<DownloadFileArgs> _myDownloadList;
        /// <summary>
        /// Per-instance lock around BITS job lookup, state checks and the file processing that
        /// checkJobState triggers.
        /// </summary>
        private object _bitsJobLock = new object();
        /// <summary>
        /// One BITS manager shared by all instances.
        /// </summary>
        static BitsManager bmanager = new BitsManager();
        /// <summary>
        /// Held by Worker for the whole download, so downloads queued from any instance run one
        /// after another.
        /// </summary>
        static Mutex _mutex;
        private Guid referenceObj;
        /// <summary>
        /// The request Worker is running; checkJobState removes this same reference from the shared
        /// list when the job ends.
        /// </summary>
        private DownloadFileArgs _downloadJob;
        private string _strLocalZipName = String.Empty;
        /// <summary>
        /// Destination folder with a trailing separator; CallError deletes it on failure and
        /// ProcessFile replaces it with the extracted content.
        /// </summary>
        private string _strLocalFolder = String.Empty;
        private string _strTempFolder = String.Empty;
        /// <summary>
        /// Per-job folder that BITS downloads into and the zip is extracted into; DownloadFile
        /// appends a trailing separator after deriving the zip name from it.
        /// </summary>
        private string _strBITSTempFolder = String.Empty;
        #endregion

        #region SourceTemp

        /// <summary>
        /// Set by DownloadFile to localpath\fpex.xml; the two readers below need it set first and
        /// the file present, since XmlDocument.Load throws otherwise.
        /// </summary>
        private string _strFpEXLocalFilePath = String.Empty;
        /// <summary>
        /// Lists the Validation/Files/File entries of fpex.xml as full paths under the local
        /// folder: an entry a.dll with local folder C:\pkg\ gives C:\pkg\a.dll.
        /// </summary>
        private string[] GetfpdFileList()
        {
            LogDebug.Log.t("LiveUpdater.DownloadManager::GetfpdFileList()");

            List<string> arrlist = new List<string>();
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(_strFpEXLocalFilePath);
            XmlNodeList nodeFile = xmldoc.SelectNodes("/FixpackExtension/Validation/Files/File");
            foreach (XmlNode childnode in nodeFile)
            {
                arrlist.Add(Path.Combine(_strLocalFolder, childnode.InnerText));
            }

            return arrlist.ToArray();
        }

        /// <summary>
        /// Returns the Validation/Pattern text; a manifest without that node throws
        /// NullReferenceException on InnerText.
        /// </summary>
        private string GetfpexCypher()
        {
            LogDebug.Log.t("LiveUpdater.DownloadManager::GetfpexCypher()");

            string strCypher = String.Empty;
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(_strFpEXLocalFilePath);
            strCypher = xmldoc.SelectSingleNode("/FixpackExtension/Validation/Pattern").InnerText;
            return strCypher;
        }

        #endregion

        static DownloadManager()
        {
            _strZipName = String.Empty;
            _myDownloadList = new List<DownloadFileArgs>();
            _mutex = new Mutex();
        }

        public DownloadManager()
        {
            referenceObj = Guid.NewGuid();
        }

        #region Downloadlet Utility

        /// <summary>
        /// Method to compute the SHA1 hash string of the input
        /// </summary>
        /// <param name="szInString">Input string</param>
        /// <returns>Hash in hex</returns>
        private string GetStringSHA1HashCode(String szInString)
        {
            LogDebug.Log.t("LiveUpdater.DownloadManager::GetStringSHA1HashCode()");

            // ASCIIEncoding replaces each non-ASCII character with '?', so inputs that differ only
            // in such characters hash alike.
            ASCIIEncoding encoder = new ASCIIEncoding();

            byte[] szEncodedString = encoder.GetBytes(szInString);

            HashAlgorithm hashSHA1 = HashAlgorithm.Create("SHA1");

            // Compute string hash
            byte[] szHash = hashSHA1.ComputeHash(szEncodedString);

            // Convert encoded hash string into a readable string
            string szHashString = String.Empty;
            foreach (byte x in szHash)
            {
                // The 20-byte SHA1 becomes 40 uppercase hex characters, two per byte; 0x0A becomes
                // "0A".
                szHashString += String.Format("{0:X2}", x);
            }

            return (szHashString);
        }
        #endregion

        /// <summary>
        /// Member Functions Definition
        /// </summary>
        #region CarecenterUpdater and Core LiveUpdate used

        ///
        /// Pubic interface
        ///
        
        /// <summary>
        /// Method to invoke Download fun via thread pool
        /// </summary>
        /// <param name="url">input remote path</param>
        /// <returns>0 if OK. Else return -1</returns>
        public int DownloadQueue(string url, string localpath)
        {
            LogDebug.Log.t("LiveUpdater.DownloadManager::DownloadQueue()");

            // With no network the request is not queued and nothing is raised on NotifyEvent.
            if (!NetWorkStatus.IsNetworkAvailable())
            {
                return -1;
            }

            DownloadFileArgs downloadJob = new DownloadFileArgs(url, localpath);

            // The request is listed before its worker starts, so Worker's non-empty check passes
            // for it.
            lock (_myDownloadList)
            {
                _myDownloadList.Add(downloadJob);
            }

            try
            {
                // A return of 0 means only that the download was scheduled; its outcome arrives
                // later through NotifyEvent.
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.Worker), downloadJob);
            }
            catch (NotSupportedException nsEx)
            {
                LogDebug.Log.d("LiveUpdater.DownloadManager::DownloadQueue()", nsEx);

                // In case the work item queue is full or has been disabled.
                try
                {
                    Thread worker = new Thread(new ParameterizedThreadStart(this.Worker));
                    worker.Start(downloadJob);
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e("LiveUpdater.DownloadManager::DownloadQueue()", ex);

                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Method to Create a thread to call DownloadZip
        /// </summary>
        /// <param name="obj"></param>
        private void Worker(object obj)
        {
            LogDebug.Log.t("LiveUpdater.DownloadManager::Worker()");

            // Blocks until any other download, from any instance, has finished.
            _mutex.WaitOne();

            // Kept in an instance field because checkJobState reads it later on this same thread.
            _downloadJob = (DownloadFileArgs)obj;

            LogDebug.Log.d("LiveUpdater.DownloadManager::Worker(): Download Started. (" + _downloadJob.localpath + ")");

            DownloadFileArgs temp = _downloadJob;

            // PRECONDITION:
            if (0 < _myDownloadList.Count)
            {
                LogDebug.Log.d("LiveUpdater.DownloadManager::Worker(): _myDownloadList count is " + _myDownloadList.Count.ToString());

                // An empty url skips the download and raises no event.
                if (String.Empty != temp.url)
                {
                    DownloadFile(temp.url, temp.localpath);
                }
            }

            LogDebug.Log.d("LiveUpdater.DownloadManager::Worker(): Download Completed. (" + _downloadJob.localpath + ")");
            _mutex.ReleaseMutex();
        }

        /// <summary>
        /// Method to Download and save the zip file to local path
        /// </summary>
        /// <param name="url">remote path</param>
        /// <param name="localpath">local path</param>
        /// <returns>0 if OK. Else return -1</returns>
        private int DownloadFile(string url, string localpath)
        {
            LogDebug.Log.t("LiveUpdater.DownloadManager::DownloadFile()");

            // The same user and url always give the same name, "ACC_" plus 40 hex characters, so a
            // later call can find and resume a BITS job left by an earlier one.
            string szJobName = "ACC_" + this.GetStringSHA1HashCode(UpdaterEnvironment.LastLoginUserName + url);
            _strTempFolder = UpdaterEnvironment.LocalDownloadDirPath + "\\BITS_tmp";
            _strBITSTempFolder = _strTempFolder + "\\" + szJobName;
            _strFpEXLocalFilePath = localpath + "\\fpex.xml";
            // Set before the folder is created because the CallError that follows a failure
            // deletes and reports this folder.
            _strLocalFolder = localpath + "\\";

            try
            {
                Directory.CreateDirectory(_strBITSTempFolder);
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("LiveUpdater.DownloadManager::DownloadFile(): Create directory failed", ex);
                CallError();
                return -1;
            }

            // The zip name is derived before the trailing separator is appended to the BITS temp
            // folder, giving ...\ACC_<hash>\tmp.zip.
            _strLocalZipName = _strBITSTempFolder + "\\tmp.zip";
            _strLocalFolder = localpath + "\\";
            _strBITSTempFolder = _strBITSTempFolder + "\\";

            BitsJob job = null;

            lock (_bitsJobLock)
            {
                // Looks for an existing job by display name; an enumeration error is only logged
                // and leaves job null, so the code goes on as if no job existed.
                BitsJobs jobs = bmanager.EnumJobs();

                if (jobs.Count > 0)
                {
                    try
                    {
                        foreach (KeyValuePair<Guid, BitsJob> item in jobs)
                        {
                            if (szJobName == item.Value.DisplayName)
                            {
                                job = item.Value;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e("LiveUpdater.DownloadManager::DownloadFile(): BITS enumerate failed", ex);
                    }
                }

                // A job found in any other state is monitored as it is.
                if ((null != job) && (job.State == JobState.Suspended))
                {
                    LogDebug.Log.d("LiveUpdater.DownloadManager::DownloadFile(): Job's status is Suspended.");
                    job.Resume();
                }
                else if (null == job)
                {
                    // No existing job and an existing local folder means the package is already in
                    // place. It is reported complete with size 0 if fpex.xml is there; otherwise
                    // CallError deletes that folder and reports an error.
                    if (true == System.IO.Directory.Exists(localpath))
                    {
                        // The product is installed!
                        if (false == File.Exists(_strFpEXLocalFilePath))
                        {
                            LogDebug.Log.d("LiveUpdater.DownloadManager::DownloadFile(): " + _strFpEXLocalFilePath + " doesn't exist.");

                            CallError();
                            return -1;
                        }

                        this._notifyEvent(new NotifyEventArgs(NotifyEventArgs.DownloadManagerReturnCode.JOBCOMPLETE, 0, localpath));

                        return 0;
                    }

                    try
                    {
                        job = bmanager.CreateJob(szJobName, JobType.Download);
                        job.NotificationFlags = (NotificationFlags.JobTransferred | NotificationFlags.JobErrorOccured);
                        job.Priority = JobPriority.ForeGround;
                        job.AddFile(url, _strLocalZipName); // This adds a download file to the job.
                        // BITS counts these in seconds: a job that makes no progress for 60
                        // seconds after a transient error moves to Error, and retries wait at
                        // least 10 seconds.
                        job.NoProgressTimeout = 60;
                        job.MinimumRetryDelay = 10;     
                        // A newly created BITS job is suspended; Resume starts the transfer.
                        job.Resume();
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.d("LiveUpdater.DownloadManager::DownloadFile()", ex);
                        if (null != job)
                        {
                            job.Cancel();
                        }

                        CallError();
                        return -1;
                    }
                }
            }

            // Blocks this worker, still holding the static mutex, until the job finishes or fails.
            this.MonitorRunJob(job);

            return 0;
        }

        private void MonitorRunJob(BitsJob dojob)
        {
            // MSDN describe :
            // Continued being able to check to see if:
            // 1) It's complete or in an error state.
            while (this.checkJobState(dojob))
            {
                // Sleep 0.2s to avoid the CPU busy 100%.
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Returns true while polling should go on; each call reads the job state once under the
        /// BITS lock.
        /// </summary>
        private bool checkJobState(BitsJob dojob)
        {
            LogDebug.Log.t("LiveUpdater.DownloadManager::checkJobState()");

            bool bIsNeedContinue = false;

            lock (_bitsJobLock)
            {
                JobState jobState = dojob.State;

                switch (jobState)
                {
                    // A permanent error drops the request, cancels the job, and deletes and
                    // reports the local folder.
                    case JobState.Error:

                        lock (_myDownloadList)
                        {
                            if (_myDownloadList.Contains(_downloadJob))
                            {
                                _myDownloadList.Remove(_downloadJob);
                            }
                        }

                        dojob.Cancel();

                        this.CallError();

                        bIsNeedContinue = false;

                        break;

                    // Transient errors are left to BITS to retry within the no-progress timeout.
                    case JobState.TransientError:

                        bIsNeedContinue = true;

                        break;

                    case JobState.Queued:
                    case JobState.Connecting:

                        bIsNeedContinue = true;

                        break;

                    case JobState.Transferring:

                        // Each poll during transfer raises TRANSFERRING with the cumulative byte
                        // count, so subscribers get an event about every 200 ms.
                        if (dojob.Progress != null)
                        {
                            this._notifyEvent(new NotifyEventArgs(
                                NotifyEventArgs.DownloadManagerReturnCode.TRANSFERRING,
                                dojob.Progress.BytesTransferred,
                                this._strLocalFolder));
                        }

                        bIsNeedContinue = true;

                        break;

                    case JobState.Transferred:

                        // BITS keeps downloaded files under temporary .tmp names until Complete
                        // renames them. If none are left in the temp folder, the job is cancelled
                        // and an error is raised instead of processing a missing zip.
                        string[] bitFiles = Directory.GetFiles(_strBITSTempFolder, "*.tmp");

                        // Make sure the BITS temp file still exists before completing the job.

                        if (bitFiles.Length > 0)
                        {
                            dojob.Complete();

                            // ProcessFile runs inside _bitsJobLock, so CancelDownload on this
                            // instance waits for the unzip and copy to finish.
                            this.ProcessFile(_strLocalZipName);
                        }
                        else
                        {
                            dojob.Cancel();
                            LogDebug.Log.d("LiveUpdater.DownloadManager::checkJobState(): BITS temp file not exists, job canceled");
                            this.CallError();
                        }

                        lock (_myDownloadList)
                        {
                            if (_myDownloadList.Contains(_downloadJob))
                            {
                                _myDownloadList.Remove(_downloadJob);
                            }
                        }

                        bIsNeedContinue = false;

                        break;

                    // Any other state stops polling without raising an event or removing the
                    // request from the list.
                    default:

                        bIsNeedContinue = false;

                        break;
                }
            }

            return bIsNeedContinue;
        }

        /// <summary>
        /// To cancel the download package(updateitem), called by CareCenterUpdater.CancelDownload
        /// </summary>
        /// <param name="url">url being used to cancel job</param>
        /// <returns>0 if done.</returns>
        public int CancelDownload(string url, string localpath)
        {
            LogDebug.Log.t("LiveUpdater.DownloadManager::CancelDownload()");

            // 1. Get path
            string szJobName = "ACC_" + this.GetStringSHA1HashCode(UpdaterEnvironment.LastLoginUserName + url);
            // Path.Combine rebuilds the BITS_tmp\ACC_<hash> folder from the same user name and url
            // that DownloadFile used.
            string _strTempFolder_ = System.IO.Path.Combine(UpdaterEnvironment.LocalDownloadDirPath, "BITS_tmp");

            string _strBITSTempFolder_ = System.IO.Path.Combine(_strTempFolder_, szJobName);

            // 2. Remove the job from download list, to avoid to call error after the job been cancelled.
            int removeIndex;
            lock (_myDownloadList)
            {
                // Only the first request with that url is removed.
                removeIndex = _myDownloadList.FindIndex(arg => (arg.url == url));
                if (-1 != removeIndex)
                {
                    _myDownloadList.RemoveAt(removeIndex);
                }
            }

            // 3. Cancel job

            BitsJob job = null;
            lock (this._bitsJobLock)
            {
                BitsJobs jobs = bmanager.EnumJobs();

                if (jobs.Count > 0)
                {
                    try
                    {
                        foreach (KeyValuePair<Guid, BitsJob> item in jobs)
                        {
                            if (szJobName == item.Value.DisplayName)
                            {
                                job = item.Value;
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e("LiveUpdater.DownloadManager::CancelDownload(): BITS enumerate failed", ex);
                        // An enumeration failure returns -1 after the request has already been
                        // taken off the list.
                        return -1;
                    }
                }

                // A matching job is cancelled, and both its temp folder and the local package
                // folder are removed; a missing folder is only logged.
                if (null != job)
                {
                    job.Cancel();
                    try
                    {
                        Directory.Delete(_strBITSTempFolder_, true);
                    }
                    catch (Exception)
                    {
                        LogDebug.Log.d("LiveUpdater.DownloadManager::CancelDownload(): " + _strBITSTempFolder_ + " doesn't exist");
                    }
                    try
                    {
                        Directory.Delete(localpath, true);
                    }
                    catch (Exception)
                    {
                        LogDebug.Log.d("LiveUpdater.DownloadManager::CancelDownload(): " + localpath + " doesn't exist");
                    }

                    return 0;
                }

                LogDebug.Log.w("LiveUpdater.DownloadManager::CancelDownload(): BITS job doesn't exist");
                // Also -1 when no BITS job has that name, for example a package found locally that
                // never needed a download.
                return -1;
            }
        }

        #endregion

        /// <summary>
        /// Member Functions Definition
        /// </summary>
        #region LiveUpdate used only code

        public class DownloadFileArgs
        {
            /// <summary>
            /// Immutable pair of source url and destination folder. It does not override Equals, so
            /// Contains and Remove on the shared list match only the same instance.
            /// </summary>
            public readonly string url;
            public readonly string localpath;

            public DownloadFileArgs(string url, string localpath)
            {
                this.url = url;
                this.localpath = localpath;
            }
        }

        #region Define EventHandler
        /// <summary>
        /// Raised with TRANSFERRING, JOBCOMPLETE or ERROR, a byte count and the local folder path,
        /// on the download worker thread.
        /// </summary>
        private event NotifyEventHandler _notifyEvent;
        public event NotifyEventHandler NotifyEvent
        {
            add { this._notifyEvent += value; }
            remove { this._notifyEvent -= value; }
        }
        #endregion

        /// <summary>
        /// Method to allocate BITS's error process
        /// </summary>
        private void CallError()
        {
            LogDebug.Log.t("LiveUpdater.DownloadManager::CallError()");

            // about error status
            try
            {
                // Deletes whatever _strLocalFolder holds at the time, which DownloadFile sets to
                // the destination with a trailing separator; a missing folder is only logged.
                Directory.Delete(_strLocalFolder, true);
            }
            catch (Exception)
            {
                LogDebug.Log.d("LiveUpdater.DownloadManager::CallError(): " + _strLocalFolder + " doesn't exist");
            }

            // Errors always carry a byte count of 0.
            this._notifyEvent(new NotifyEventArgs(NotifyEventArgs.DownloadManagerReturnCode.ERROR, 0, _strLocalFolder));
        }

        /// <summary>
        /// Method to copy directory content
        /// </summary>
        /// <param name="sourceDirName">input source dir</param>
        /// <param name="destDirName">input dest dir</param>
        /// <param name="copySubDirs">input if need to copy the sub dir recursively</param>
        private void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            LogDebug.Log.t("LiveUpdater.DownloadManager::DirectoryCopy()");

            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // Copies refuse to overwrite, so an existing file of the same name throws;
                // ProcessFile empties the destination first.
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories , copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // Recurses with the same flag, so the whole tree below the source is copied.
                    this.DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Method to unzip and copy package to local path
        /// </summary>
        /// <param name="zipfile">input zip file path</param>
        private void ProcessFile(string zipfile)
        {
            LogDebug.Log.t("LiveUpdater.DownloadManager::ProcessFile()");

            _strZipName = zipfile;
            if (File.Exists(zipfile))
            {
                ulong lSize = 0;

                LogDebug.Log.t("LiveUpdater.DownloadManager::ProcessFile() zipfile = " + zipfile);

                try
                {
                    // The size is read before extraction because the zip is deleted right after; a
                    // 1,048,576-byte zip is reported as 1048576 in JOBCOMPLETE.
                    FileStream fs = new FileStream(zipfile, FileMode.Open);
                    lSize = (UInt64)fs.Length;
                    fs.Close();
                }
                catch (Exception)
                {
                    CallError();
                    return;
                }

                try
                {
                    // Extracts into the folder that also holds tmp.zip. Only ApplicationException
                    // becomes an error event; any other exception leaves this method.
                    UnZipper.UnZipTo(zipfile, _strBITSTempFolder);
                }
                catch (ApplicationException ex)
                {
                    CallError();
                    LogDebug.Log.e("LiveUpdater.DownloadManager::ProcessFile()", ex);
                    return;
                }
                finally
                {
                    // The zip is deleted whether or not extraction succeeded, so it is not copied
                    // along with the extracted files.
                    System.IO.File.Delete(zipfile);
                }

                try
                {
                    // Creating the folder first lets the Delete succeed even when it did not
                    // exist, so the copy always starts from an empty destination.
                    Directory.CreateDirectory(_strLocalFolder);
                    Directory.Delete(_strLocalFolder, true);
                    this.DirectoryCopy(_strBITSTempFolder, _strLocalFolder, true);
                }
                catch (Exception ex)
                {
                    CallError();
                    LogDebug.Log.e("LiveUpdater.DownloadManager::ProcessFile(): Copy" + _strBITSTempFolder + "to" + _strLocalFolder + "failed.", ex);
                    return;
                }

                try
                {
                    // A failure to remove the temp folder is only logged; completion is still
                    // reported.
                    Directory.Delete(_strBITSTempFolder, true);
                }
                catch (Exception ex)
                {
                    LogDebug.Log.e("LiveUpdater.DownloadManager::ProcessFile(): Delete" + _strBITSTempFolder + "failed.", ex);
                }

                this._notifyEvent(new NotifyEventArgs(NotifyEventArgs.DownloadManagerReturnCode.JOBCOMPLETE, lSize, _strLocalFolder));
            }
            else
            {
                LogDebug.Log.e("LiveUpdater.DownloadManager::ProcessFile(): File doesn't exist");
                // A missing zip is reported as an error through CallError.
                CallError();
            }
        }
        #endregion
    }
}

/*
 * Runs one background check for updates. A worker fetches the remote manifest through
 * GetDriverXML; the parse callback filters the differing items against the installed package list
 * and starts a diagnostic on each. The worker stays blocked on a Barrier until every diagnostic
 * has reported back or the job's token is cancelled. The barrier begins with two participants, the
 * worker and the manifest callback; the callback adds one per item and then leaves, and each
 * ItemDiagnoseCompleted leaves in turn. Items whose diagnosis is not SUCCESSGOOD are removed from
 * WorkingUpdates, so once JobDone is set it holds the survivors.
 */
namespace Alririo.CareCenter.LiveUpdate
{
    using System;
    using System.Collections;
    using System.Threading;
    using System.Xml;

    /// <summary>
    /// Member Data
    /// </summary>
    #region Private class for check upgrades job
    class CheckUpdatesJob
    {
        /// <summary>
        /// Member Data
        /// </summary>
        #region MemberData
        private Updates _workingUpdates;
        /// <summary>
        /// Passed to GetDriverXML.CheckForUpdate as the remote and local manifest locations.
        /// </summary>
        private string _remotePath;
        private string _localPath;
        /// <summary>
        /// Starts at two participants, Worker and GetManifestCallBack, and each diagnosed item adds
        /// one. Worker's SignalAndWait returns once every other participant has left. With 3 items
        /// the count goes 2 to 5, then 4 after the callback leaves, then down to 1 as the three
        /// diagnoses complete, which releases Worker.
        /// </summary>
        private Barrier _checkUpgradesBarrier;
        /// <summary>
        /// Cancelled when the manifest cannot be obtained or by Cancel; cancelling it aborts
        /// Worker's barrier wait with an exception, which Worker catches before setting JobDone.
        /// </summary>
        private CancellationTokenSource _checkUpgradesCancellationTokenSource;
        /// <summary>
        /// Object ids of items whose diagnostic was started; Cancel walks this list to stop them,
        /// and the list itself serves as the lock for its own access.
        /// </summary>
        private ArrayList _downloadJobs;
        /// <summary>
        /// Set only by Cancel; lets ManifestFailed tell an operator cancel apart from a manifest
        /// failure.
        /// </summary>
        ManualResetEventSlim _isCancel;
        /// <summary>
        /// Set in Worker's finally block whichever way the barrier wait ends; Cancel checks it to
        /// skip cancelling a job that has already finished.
        /// </summary>
        ManualResetEventSlim _jobDone;
        // The fp and ap jobs' callbacks run at the same time and share GetSNFail.meta.
        private static readonly object _snFailLock = new object();
        #endregion

        /// <summary>
        /// Member Functions
        /// </summary>
        #region MemberProperties
        internal Updates WorkingUpdates
        {
            get { return this._workingUpdates; }
        }

        internal ManualResetEventSlim IsCancel
        {
            get { return this._isCancel; }
        }

        internal ManualResetEventSlim JobDone
        {
            get { return this._jobDone; }
        }

        /// <summary>
        /// The manifest could not be fetched: the job's token was cancelled, but not by an operator.
        /// </summary>
        internal bool ManifestFailed
        {
            get { return this._checkUpgradesCancellationTokenSource.IsCancellationRequested && !this._isCancel.IsSet; }
        }
        #endregion

        /// <summary>
        /// Member Functions
        /// </summary>
        #region Constructor & public member function

        internal CheckUpdatesJob(string remoteManifestPath, string localManifestPath)
        {
            LogDebug.Log.t("LiveUpdater.CheckUpdatesJob::CheckUpdatesJob()");

            _remotePath = remoteManifestPath;
            _localPath = localManifestPath;
            _jobDone = new ManualResetEventSlim(false);
            _isCancel = new ManualResetEventSlim(false);
            _checkUpgradesBarrier = new Barrier(2);
            _checkUpgradesCancellationTokenSource = new CancellationTokenSource();
            // Empty until the manifest callback replaces it with the filtered diff, so
            // WorkingUpdates read before then holds no items.
            _workingUpdates = new Updates(null);
            _downloadJobs = new ArrayList();
        }

        internal void Start()
        {
            LogDebug.Log.t("LiveUpdater.CheckUpdatesJob::Start()");

            try
            {
                // Returns at once; completion is signalled through JobDone, not through this call.
                ThreadPool.QueueUserWorkItem(new WaitCallback(Worker));
            }
            catch (NotSupportedException ex)
            {
                LogDebug.Log.d("LiveUpdater.CheckUpdatesJob::Start()", ex);

                // In case the work item queue is full or has been disabled.
                try
                {
                    // Failures here are only logged, so if neither the pool nor this thread runs
                    // Worker, JobDone is never set.
                    Thread worker = new Thread(new ParameterizedThreadStart(Worker));
                    worker.Start();
                }
                catch (Exception exx)
                {
                    LogDebug.Log.d("LiveUpdater.CheckUpdatesJob::Start()", exx);
                }
            }
        }

        internal void Cancel()
        {
            LogDebug.Log.t("LiveUpdater.CheckUpdatesJob::Cancel()");

            // Stops each diagnostic already started; a lookup that yields null, such as an item
            // already dropped after a bad diagnosis, is skipped.
            lock (_downloadJobs)
            {
                foreach (string item in _downloadJobs)
                {
                    UpdateItem temp;
                    lock (_workingUpdates)
                    {
                        temp = (UpdateItem)_workingUpdates[item];
                    }

                    if (null != temp)
                    {
                        temp.CancelDiagnostic();
                    }
                }
            }

            // Set before the token is cancelled, so ManifestFailed does not see a cancelled token
            // without this flag during an operator cancel.
            _isCancel.Set();

            if ((null != _checkUpgradesBarrier) && (false == _jobDone.IsSet))
            {
                try
                {
                    // Cancelling releases Worker from SignalAndWait; the token's WaitHandle is
                    // signalled once cancellation is requested, so the WaitOne returns
                    // immediately.
                    _checkUpgradesCancellationTokenSource.Cancel();
                    _checkUpgradesCancellationTokenSource.Token.WaitHandle.WaitOne();
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.CheckUpdatesJob::Cancel()", ex);
                }
            }
        }
        #endregion

        /// <summary>
        /// Member Functions
        /// </summary>
        #region Public's private member function

        private void Worker(object obj)
        {
            LogDebug.Log.t("LiveUpdater.CheckUpdatesJob::Worker()");

            // Create and assigned our delegate to the event.
            GetDriverXML test = new GetDriverXML();
            // The callback may run on another thread or synchronously inside CheckForUpdate;
            // either way it is the barrier's second participant.
            test.EventParse += new GetLAndParseXMLHandler(this.GetManifestCallBack);

            LogDebug.Log.d("LiveUpdater.CheckUpdatesJob::Worker(): Ready to call CheckForUpdate()");
            int iRetValue = test.CheckForUpdate(_remotePath, _localPath);
            // A -1 return cancels the token here, which makes the SignalAndWait below throw at
            // once instead of waiting for the callback's participant to leave.
            if (-1 == iRetValue)
            {
                LogDebug.Log.d("LiveUpdater.CheckUpdatesJob::Worker(): CheckForUpdate() return -1");

                try
                {
                    _checkUpgradesCancellationTokenSource.Cancel();
                    _checkUpgradesCancellationTokenSource.Token.WaitHandle.WaitOne();
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.CheckUpdatesJob::Worker()", ex);
                }
            }

            LogDebug.Log.d("LiveUpdater.CheckUpdatesJob::Worker(): Waitng for callback.");

            try
            {
                // Returns when the callback and all diagnostic participants have left the barrier;
                // throws OperationCanceledException if the token is or becomes cancelled, which is
                // caught and logged.
                _checkUpgradesBarrier.SignalAndWait(_checkUpgradesCancellationTokenSource.Token);
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.CheckUpdatesJob::Worker()", ex);
            }
            finally
            {
                _jobDone.Set();
            }
        }

        private string GetAlririoMsg()
        {
            LogDebug.Log.t("LiveUpdater.CheckUpdatesJob::GetAlririoMsg()");

            string strMsg = "?SN=";

            // Without the local fixpack manifest the default query prefix is returned.
            if (!System.IO.File.Exists(UpdaterEnvironment.FpManifestLocalPath))
            {
                return strMsg;
            }

            XmlDocument node = new XmlDocument();
            try
            {
                node.Load(UpdaterEnvironment.FpManifestLocalPath);
                // Only a non-empty Msg value containing '?' replaces the default. A missing node
                // keeps it, and a missing Msg attribute throws inside the try, which also leaves
                // the default.
                XmlNode xnAlririoMsg = node.SelectSingleNode("/AlririoLiveUpdate/AlririoMsg");
                if (null != xnAlririoMsg)
                {
                    XmlAttribute xaMsg = xnAlririoMsg.Attributes["Msg"];
                    if ((String.Empty != xaMsg.Value) && (xaMsg.Value.Contains("?")))
                    {
                        strMsg = xaMsg.Value;
                    }
                }
            }
            catch
            {
                // do nothing, intend to do
            }

            return strMsg;
        }

        /// <summary>
        /// CallBack function for passing remote manifest
        /// </summary>
        /// <param name="e">Event args</param>
        private void GetManifestCallBack(GetAndParseXMLEventArgs e)
        {
            LogDebug.Log.t("LiveUpdater.CheckUpdatesJob::GetManifestCallBack()");

            // On a failed fetch the token is cancelled, so the callback's own SignalAndWait throws
            // at once and never waits; the same cancellation aborts Worker's wait.
            if (GetAndParseXMLEventArgs.GetLAndParseXMLErrorCode.SUCCESS != e.GetErrorCode())
            {
                UpdaterEnvironment.IsLastCheckStatusGood = false;
                LogDebug.Log.d("LiveUpdater.CheckUpdatesJob::GetManifestCallBack(): Error: " + e.GetErrorCode().ToString());

                // Hit end position and signal it.
                try
                {
                    _checkUpgradesCancellationTokenSource.Cancel();
                    _checkUpgradesCancellationTokenSource.Token.WaitHandle.WaitOne();
                    _checkUpgradesBarrier.SignalAndWait(_checkUpgradesCancellationTokenSource.Token);
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.CheckUpdatesJob::GetManifestCallBack()", ex);
                }

                return;
            }

            // Under the shared lock, a non-empty GetSNFail.meta, or no such file, sets
            // IsFUBDLRDone to true. An existing but empty file gets "2" written into it and the
            // flag is left alone.
            lock (_snFailLock)
            {
                if (System.IO.File.Exists(UpdaterEnvironment.GetSNFailMetaFilePath))
                {
                    if (0 != System.IO.File.ReadAllLines(UpdaterEnvironment.GetSNFailMetaFilePath).Length)
                    {
                        if (false == UpdaterEnvironment.IsFUBDLRDone)
                        {
                            UpdaterEnvironment.IsFUBDLRDone = true;
                        }
                    }
                    else
                    {
                        System.IO.File.WriteAllText(UpdaterEnvironment.GetSNFailMetaFilePath, "2");
                    }
                }
                else
                {
                    if (false == UpdaterEnvironment.IsFUBDLRDone)
                    {
                        UpdaterEnvironment.IsFUBDLRDone = true;
                    }
                }
            }

            // Specify message from the local manifest
            UpdaterEnvironment.HeaderAlririoMsg = GetAlririoMsg();

            Updates engineUpdates = e.GetDiffItem();

            // Sync for CareCenterUpdater a exclusive start.
            UpdaterEnvironment.XmlMutex.WaitOne();
            XmlNodeList settingsNodes = null;
            // Holds only the object ids of packages listed in the updater meta file; every other
            // UpdateItem argument is null.
            System.Collections.Generic.List<UpdateItem> alInstalledListInCurrent = new System.Collections.Generic.List<UpdateItem>();
            try
            {
                // Read under XmlMutex. A load failure leaves settingsNodes null; the loop below
                // then throws inside its try, so the installed list stays empty and no offered
                // item is filtered out.
                XmlDocument packagefpd = new XmlDocument();
                packagefpd.Load(UpdaterEnvironment.UpdaterMetaFilePath);
                settingsNodes = packagefpd.SelectNodes("/updater2/packages/node");
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.CheckUpdatesJob::GetManifestCallBack()", ex);
            }
            UpdaterEnvironment.XmlMutex.ReleaseMutex();
            // Sync for CareCenterUpdater a exclusive end.

            try
            {
                foreach (XmlNode nodefpd in settingsNodes)
                {
                    UpdateItem newitem = new UpdateItem(
                            nodefpd.Attributes["objId"].Value,
                            null, null, null, null, null, null,
                            null, null, null, null, null, null,
                            null, null, null, null, null, null,
                            null, null, null, null
                            );
                    alInstalledListInCurrent.Add(newitem);
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.CheckUpdatesJob::GetManifestCallBack()", ex);
            }

            // Drops an offered item when an installed or post-installed package has the same Guid
            // under a different object id.
            foreach (DictionaryEntry item in engineUpdates)
            {
                UpdateItem tempItem = (UpdateItem)item.Value;

                foreach (UpdateItem itemTemp in alInstalledListInCurrent)
                {
                    // If a fixpack is installed , it don't need to show pre or middle fixpack, show the final one.
                    if ((UpdateItem.FixpackStatus.INSTALLED == itemTemp.FPStatus) || 
                        (UpdateItem.FixpackStatus.POST == itemTemp.FPStatus))
                    {
                        if ((tempItem.ObjectId != itemTemp.ObjectId) && (tempItem.Guid == itemTemp.Guid))
                        {
                            // If guid is equal, remove tempItem out of map
                            engineUpdates.Remove(item.Key);
                            break;
                        }
                    }
                }
            }

            // From here Cancel and ItemDiagnoseCompleted work on the filtered set.
            _workingUpdates = engineUpdates;

            // Start to diagnose each updateItem.
            foreach (DictionaryEntry item in _workingUpdates)
            {
                UpdateItem updateItem = (UpdateItem)item.Value;

                // This new participant for diagnose update.
                _checkUpgradesBarrier.AddParticipant();

                // Subscribed before Diagnostic is called, so a completion raised during that call
                // is still handled and takes its participant off the barrier.
                updateItem.DiagnoseCompleted += new DiagnoseCompletedEventHandler(this.ItemDiagnoseCompleted);

                // Add the active download Job to _downloadJobs
                lock (_downloadJobs)
                {
                    // Recorded before Diagnostic starts so a concurrent Cancel can reach this
                    // item.
                    _downloadJobs.Add(updateItem.ObjectId);
                }
                updateItem.Diagnostic();
            }

            try
            {
                // Leave instead of waiting: a response that completes synchronously runs this callback
                // on the Worker's own thread, before the Worker reaches the barrier.
                _checkUpgradesBarrier.RemoveParticipant();
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.CheckUpdatesJob::GetManifestCallBack()", ex);
            }
        }

        private void ItemDiagnoseCompleted(DiagnoseCompletedEventArgs e)
        {
            LogDebug.Log.t("LiveUpdater.CheckUpdatesJob::ItemDiagnoseCompleted()");

            LogDebug.Log.d("LiveUpdater.CheckUpdatesJob::ItemDiagnoseCompleted(): Item: " + e.GetObjectID().ToString());

            // Any result other than SUCCESSGOOD drops the item from WorkingUpdates; only FAILED
            // also marks the last check as bad, so SUCCESSNOTGOOD drops the item silently.
            if (DiagnoseCompletedEventArgs.DiagnoseErrorCode.SUCCESSGOOD != e.GetErrorCode())
            {
                // Record the last diagnose failed to distinguish whether call CompleteDownload of CareCenterUpdater
                if (DiagnoseCompletedEventArgs.DiagnoseErrorCode.FAILED == e.GetErrorCode())
                {
                    UpdaterEnvironment.IsLastCheckStatusGood = false;
                }

                // Sync access.
                lock (_workingUpdates)
                {
                    _workingUpdates.Remove(e.GetObjectID());
                }
            }

            // Runs whatever the result, so each completion takes one participant off the barrier
            // and Worker is released once all have reported.
            _checkUpgradesBarrier.RemoveParticipant();
        }
        #endregion
    }
    #endregion
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using LogDebug;

namespace Alririo.CareCenter.LiveUpdate
{
    /// <summary>
    /// The class you operate to initalize check updates.
    /// </summary>
    public class LiveUpdateManager
    {
        private CheckUpdatesJob _fpJob;
        private CheckUpdatesJob _apJob;
        private Mutex _checkMutex;
        /// <summary>
        /// This event fires When CheckUpdate was executed.
        /// </summary>
        private event CheckUpdatesCompletedHandler _checkUpdatesCompleted;
        public event CheckUpdatesCompletedHandler CheckUpdatesCompleted
        {
            add { this._checkUpdatesCompleted += value; }
            remove { this._checkUpdatesCompleted -= value; }
        }
        private Updates _updates;
        /// <summary>
        /// Use this to obtain check updates result.
        /// </summary>
        public Updates Updates
        {
            get
            {
                HistorySync();
                // The program will check hidden item each time we check all updates
                HiddenHistorySync();
                return _updates;
            }
        }
        private Updates _updateHistories;
        /// <summary>
        /// Use this to obtain install updates result.
        /// </summary>
        public Updates UpdateHistories
        {
            get
            {
                HistorySync();
                return _updateHistories;
            }
        }
        private Updates _hiddenHistory;
        /// <summary>
        /// Use this to obtain hidden updates result.
        /// </summary>
        public Updates HiddenHistories
        {
            get
            {
                HiddenHistorySync();
                return _hiddenHistory;
            }
        }
        /// <summary>
        /// Move all the items in _updates which has been installed or post in fixpack status
        /// into _updateHistories.
        /// </summary>
        private void HistorySync()
        {
            LogDebug.Log.t("LiveUpdater.LiveUpdateManager::HistorySync()");
            lock (_updates)
            {
                foreach (DictionaryEntry pair in _updates)
                {
                    UpdateItem item = (UpdateItem)pair.Value;
                    if (item.FPStatus == UpdateItem.FixpackStatus.INSTALLED || item.FPStatus == UpdateItem.FixpackStatus.POST)
                    {
                        //Remove item from _updates
                        _updates.Remove(pair.Key);
                        lock (this._updateHistories)
                        {
                            this._updateHistories.Update(pair.Key, pair.Value);
                        }
                    }
                }
            }
            lock (_updateHistories)
            {
                //Drop items didn't satify predicate.
                foreach (DictionaryEntry pair in _updateHistories)
                {
                    UpdateItem item = (UpdateItem)pair.Value;
                    if (item.IsPresented == false)
                    {
                        _updateHistories.Remove(pair.Key);
                    }
                }
            }
        }

        private void HiddenHistorySync()
        {
            LogDebug.Log.t("LiveUpdater.LiveUpdateManager::HiddenHistorySync()");
            lock (_updates)
            {
                foreach (DictionaryEntry pair in _updates)
                {
                    UpdateItem item = (UpdateItem)pair.Value;
                    if (item.IsHidden == true)
                    {
                        lock (this._hiddenHistory)
                        {
                            this._hiddenHistory.Update(pair.Key, pair.Value);
                        }
                    }
                }
            }
            // _updates is taken first here too, in the same order as above, so two callers
            // cannot each hold one lock and wait for the other.
            lock (_updates)
            lock (_hiddenHistory)
            {
                //Drop items didn't satify predicate.
                foreach (DictionaryEntry pair in _hiddenHistory)
                {
                    UpdateItem item = (UpdateItem)pair.Value;
                    if (item.IsHidden == false)
                    {
                        _hiddenHistory.Remove(pair.Key);
                        lock (_updates)
                        {
                            _updates.Update(pair.Key, pair.Value);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// LiveUpdate constructor.
        /// </summary>
        public LiveUpdateManager()
        {
            this._updates = new Updates(null);
            this._checkMutex = new Mutex();

            //Init History store into: _updateHistories

            this._updateHistories = Updates.UpdateHistoryInit();
            //Init Hidden Store into: _hiddenHistory
            this._hiddenHistory = Updates.HiddenHistoryInit();
            ///Remove same version fixpack exist in _updateHistories
            List<Guid> dealedFpGuids = new List<Guid>();
            foreach (DictionaryEntry pair in this._updateHistories)
            {
                UpdateItem tmpItem = (UpdateItem)pair.Value;
                if (!dealedFpGuids.Contains(tmpItem.Guid))
                {
                    dealedFpGuids.Add(tmpItem.Guid);
                }
                else
                {
                    _updateHistories.Remove(pair.Key);
                }
            }
            dealedFpGuids.Clear();

        }

        /// <summary>
        /// Use this to check all available updates available.
        /// The result would be stored in Updates property.
        /// </summary>
        /// <returns></returns>
        public CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode CheckUpdates()
        {
            LogDebug.Log.t("LiveUpdater.LiveUpdateManager::CheckUpdates()");
            // If the job isn't done, cancel it first.
            if (this._fpJob != null && this._fpJob.JobDone.IsSet == false)
            {
                CancelCheckUpdates();
            }
            // If the job isn't done, cancel it first.
            if (this._apJob != null && this._apJob.JobDone.IsSet == false)
            {
                CancelCheckUpdates();
            }
            // Call thread pool in order to prevent Unmanaged Exception crash in our ACC agent program
            try
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(Worker));
            }
            catch (NotSupportedException e)
            {
                LogDebug.Log.d("LiveUpdater.LiveUpdateManager::CheckUpdates()", e);
                // Maybe it's a STAThread, try to fork a new thread
                try
                {
                    new Thread(new ParameterizedThreadStart(Worker)).Start();
                }
                catch (System.Exception e2)
                {
                    LogDebug.Log.d("LiveUpdater.LiveUpdateManager::CheckUpdates()", e2);
                    if (this._checkUpdatesCompleted != null)
                    {
                        this._checkUpdatesCompleted(new CheckUpdatesCompletedEventArgs(CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.UNKNOWNERROR, this.Updates));
                    }
                    return CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.UNKNOWNERROR;
                }
            }
            return CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.STARTTOCHECK;
        }

        /// <summary>
        /// Use this to cancel initial check updates.
        /// </summary>
        public void CancelCheckUpdates()
        {
            LogDebug.Log.t("LiveUpdater.LiveUpdateManager::CancelCheckUpdates()");
            if (this._fpJob != null)
            {
                this._fpJob.Cancel();
            }
            if (this._apJob != null)
            {
                this._apJob.Cancel();
            }
        }

        /// <summary>
        /// Worker thread.
        /// </summary>
        /// <param name="obj"></param>
        private void Worker(Object obj)
        {
            LogDebug.Log.t("LiveUpdater.LiveUpdateManager::Worker()");
            // Reported once, in finally; null when the operator cancelled.
            CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode? result = CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.SUCCESS;
            try
            {
                this._checkMutex.WaitOne();
                // A newer updater left in the self-upgrade folder is installed before the check.
                SelfUpgradeJob selfUpgrade = new SelfUpgradeJob();
                if (selfUpgrade.IsNeedSelfUpgrade())
                {
                    selfUpgrade.StartInstall();
                }
                this._fpJob = new CheckUpdatesJob(UpdaterEnvironment.FpManifestRemotePath, UpdaterEnvironment.FpManifestLocalPath);
                this._apJob = new CheckUpdatesJob(UpdaterEnvironment.ApManifestRemotePath, UpdaterEnvironment.ApManifestLocalPath);
                
                this._fpJob.Start();
                this._apJob.Start();
                this._fpJob.JobDone.Wait();
                this._apJob.JobDone.Wait();
                // If it was canceled by operator, shutdown the working thread and return.
                if (this._fpJob.IsCancel.IsSet || this._apJob.IsCancel.IsSet)
                {
                    this._checkMutex.ReleaseMutex();
                    result = null;
                    return;
                }
                lock (this._updates)
                {
                    foreach (DictionaryEntry pair in this._fpJob.WorkingUpdates)
                    {
                        this._updates.Update(pair.Key, pair.Value);
                    }
                    foreach (DictionaryEntry pair in this._apJob.WorkingUpdates)
                    {
                        this._updates.Update(pair.Key, pair.Value);
                    }
                }
                if (this._fpJob.ManifestFailed || this._apJob.ManifestFailed)
                {
                    UpdaterEnvironment.IsLastCheckStatusGood = false;
                    result = CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.UNKNOWNERROR;
                }
            }
            catch (System.Exception e)
            {
                LogDebug.Log.d("LiveUpdater.LiveUpdateManager::Worker()", e);
                result = CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.UNKNOWNERROR;
            }
            finally
            {
                if (result != null && this._checkUpdatesCompleted != null)
                {
                    this._checkUpdatesCompleted(new CheckUpdatesCompletedEventArgs(result.Value, this.Updates));
                    ///Set the flag to indicate it will download fp manifest last time its version is good or not
                    if (result == CheckUpdatesCompletedEventArgs.CheckUpdatesErrorCode.SUCCESS)
                    {
                        UpdaterEnvironment.IsLastCheckStatusGood = true;
                    }
                }
                ///Recorde the last check times.
                UpdaterEnvironment.LastUpdateTime = DateTime.Now;
            }
            this._checkMutex.ReleaseMutex();
        }

    }

}

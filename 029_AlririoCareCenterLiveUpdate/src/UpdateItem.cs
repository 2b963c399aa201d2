/*
 * Models one update package and drives it through diagnosis, download, install and post-install
 * steps, keeping its state in the shared updater metadata XML. Diagnostic downloads the Fixpack-D
 * archive and runs FpCheck.bat; its exit code sets fpStatus to GOOD or NOTGOOD, and for
 * TWOPHASEFORCE items a GOOD result chains on into Download and then Install through
 * SilentForceDownloadEvent. Download fetches Fixpack-B through DownloadManager, Install launches
 * the package command inside the B folder, and an install exit code of 128 leaves the item in POST
 * so RunPostCommand can run FpPost.bat. Each operation returns once its job is started, guards
 * against overlap with its own ManualResetEventSlim, and reports its end through an event raised
 * from the component's completion callback. The status values are written back by SetPackageStatus
 * and reloaded by the constructor, both under UpdaterEnvironment.XmlMutex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using System.Globalization;

namespace Alririo.CareCenter.LiveUpdate
{
    /// <summary>
    /// One instance stands for one package keyed by objId, and its results come back through four
    /// events, so callers subscribe before starting an operation. Download, Install, RunPostCommand
    /// and Diagnostic can also raise their failure event synchronously before they return. Every
    /// read and write of the shared metadata file is wrapped in UpdaterEnvironment.XmlMutex.
    /// </summary>
    public class UpdateItem
    {
        // Events
        private event DownloadEventHandler _downloadEvent;
        /// <summary>
        /// Raised for every progress and end notification of the Fixpack-B download, and also when
        /// Download refuses to start or cannot queue the job. Handlers run synchronously on the
        /// thread that raises the event. DiagnosticLaunchCompleted subscribes
        /// SilentForceDownloadEvent here for forced two-phase items.
        /// </summary>
        public event DownloadEventHandler DownloadEvent
        {
            add
            {
                _downloadEvent += value;
            }
            remove
            {
                _downloadEvent -= value;
            }
        }

        // ManualResetEvent
        private ManualResetEventSlim _downloadManualResetEvent;
        private ManualResetEventSlim _installManualResetEvent;
        private ManualResetEventSlim _postManualResetEvent;
        private ManualResetEventSlim _diagnoseManualResetEvent;

        // member variables
        private string objId;           // Once write, never modified, in order to use it to find nodes
        private string fileId;          // Once write, never modified
        /// <summary>
        /// The fields ro through r8 are only stored, persisted as attributes of the same name and
        /// returned trimmed by their properties. r9 is also interpreted, by the R9 property.
        /// </summary>
        private string ro;
        private string ra;
        private string r2;
        private string r3;
        private string r4;
        private string r5;
        private string r6;
        private string r7;
        private string r8;
        private string r9;
        /// <summary>
        /// These are raw strings as passed in or loaded from the metadata attributes. The public
        /// properties trim them and turn null into an empty string, and they write that empty
        /// string back into the field.
        /// </summary>
        private string version;
        /// <summary>
        /// Besides being persisted, installFile is cut apart by FPDRemoteFilePath and
        /// FPBRemoteFilePath to build both download addresses.
        /// </summary>
        private string installFile;
        private string fileSize;
        private string reboot;
        private string upgradeClass;
        private string displayName;
        /// <summary>
        /// executeCmd is a path to the install command, relative to the Fixpack-B folder. Install
        /// refuses to launch it when the combined path resolves outside that folder.
        /// </summary>
        private string executeCmd;
        private string publisher;
        private string desctiption;
        private string guid;
        private string installType;
        
        /// <summary>
        /// DateTime.MinValue means no install time is known. SetPackageStatus stores that case as
        /// an empty element and stores any other value in round-trip "o" format.
        /// </summary>
        private DateTime installedTime;
        /// <summary>
        /// The lifecycle state is persisted as the enum name. It is START by default, GOOD or
        /// NOTGOOD from the FpCheck.bat exit code, POST after an install exit code of 128, and
        /// INSTALLED after an install or post command exit code of 0.
        /// </summary>
        private FixpackStatus fpStatus;
        /// <summary>
        /// isPresented defaults to true. The diagnose path clears it for forced two-phase items and
        /// for NOTGOOD or failed diagnoses. Together with R9, it decides whether Diagnostic checks
        /// a GOOD item again.
        /// </summary>
        private bool isPresented;
        private bool isHidden;

        /// <summary>
        /// In this class currentIgnoreTimes changes only through the CurrentIgnoreTimes setter,
        /// which persists it at once. MaximumIgnoreTimes reads a separate limit from the Fixpack-D
        /// extension file.
        /// </summary>
        private int currentIgnoreTimes;


        /// <summary>
        /// Only an installType of exactly "P", after trimming, maps to FIXPACK. Diagnostic treats
        /// UNKNOWN as not applicable and reports SUCCESSNOTGOOD without downloading anything.
        /// </summary>
        public enum InstallTypeEnum
        {
            UNKNOWN,
            FIXPACK
        };

        /// <summary>
        /// The Reboot property computes this value. It gives SHUTDOWN when Fixpack-D's fpex.xml
        /// says so, otherwise REBOOT for a reboot field of exactly "Y", and otherwise NONEED.
        /// </summary>
        public enum RebootTypeEnum
        {
            NONEED,
            REBOOT,
            SHUTDOWN
        };

        /// <summary>
        /// The R9 property parses r9 into this enum: "2" gives TWOPHASENOTFORCE, "3" gives
        /// TWOPHASEFORCE, and anything else, empty included, gives UNSUPPORTED. UNSUPPORTED items
        /// skip diagnosis, and TWOPHASEFORCE items download and install silently after a good
        /// diagnosis.
        /// </summary>
        public enum R9TypeEnum
        {
            UNSUPPORTED,
            TWOPHASENOTFORCE,
            TWOPHASEFORCE
        };

        /// <summary>
        /// The member names are written verbatim to the fpStauts element and read back with a
        /// case-sensitive Enum.TryParse. Renaming a member therefore makes stored values
        /// unreadable, and they then load as START, the member with value 0.
        /// </summary>
        public enum FixpackStatus
        {
            START,
            GOOD,
            NOTGOOD,
            INSTALLED,
            POST
        }

        /// <summary>
        /// The launch callbacks compare exit codes against these values: 0 means success and 128
        /// moves the item to POST. FAILED is never compared, and every exit code other than 0 and
        /// 128 takes the failure branch.
        /// </summary>
        public enum ExecReturnCode
        {
            SUCCESS = 0,
            POST = 128,
            FAILED = 1,
        }

        /// <summary>
        /// Only objId is required. Any other argument may be null or empty, and GetPackageStatus
        /// then fills it from the stored node with the same objId. Non-empty arguments win over
        /// stored attributes, and the five status values always come from the file or their
        /// defaults. The constructor writes nothing, so a package not yet in the file stays absent
        /// until its first status change.
        /// </summary>
        public UpdateItem(string objId, string fileId = null,
            string version = null, string installFile = null, string fileSize = null,
            string reboot = null, string upgradeClass = null, string displayName = null,
            string executeCmd = null, string publisher = null, string desctiption = null,
            string guid = null, string installType = null, string ro = null, string ra = null,
            string r2 = null, string r3 = null, string r4 = null, string r5 = null,
            string r6 = null, string r7 = null, string r8 = null,string r9 = null)
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::UpdateItem()");
            // Necessary parameters validation
            if ((objId == null) || (objId == string.Empty) || (objId == ""))
            {
                throw new Exception("The objId can't be null or empty");
            }

            // Fields are stored as given, untrimmed. GetPackageStatus fills only the empty ones
            // afterwards, so these assignments must come before that call.
            this.objId = objId;
            this.version = version;
            this.installFile = installFile;
            this.fileSize = fileSize;
            this.reboot = reboot;
            this.upgradeClass = upgradeClass;
            this.displayName = displayName;
            this.executeCmd = executeCmd;
            this.publisher = publisher;
            this.desctiption = desctiption;
            this.guid = guid;
            this.installType = installType;
            this.fileId = fileId;
            this.ro = ro;
            this.ra = ra;
            this.r2 = r2;
            this.r3 = r3;
            this.r4 = r4;
            this.r5 = r5;
            this.r6 = r6;
            this.r7 = r7;
            this.r8 = r8;
            this.r9 = r9;
            // Initialize by metadata in UpdaterMetaFile.xml
            GetPackageStatus();
        }
        // Download
        public DownloadEventArgs.DownloadUpdateErrorCode Download()
        {
            // Starts the Fixpack-B download and returns at once; progress and the final result
            // arrive through DownloadEventFunc and DownloadEvent. A second call while a download
            // is in flight raises ERROR with zero bytes and returns STARTTODWONLOADFAILED, and it
            // leaves the running job untouched.
            LogDebug.Log.t("LiveUpdater.UpdateItem::Download()");

            if (_downloadManualResetEvent == null)
            {
                _downloadManualResetEvent = new ManualResetEventSlim(true);
            }
            if (_downloadManualResetEvent.IsSet == false)
            {
                if (_downloadEvent != null)
                {
                    _downloadEvent(new DownloadEventArgs(DownloadEventArgs.DownloadUpdateErrorCode.ERROR, objId, 0));
                }
                return DownloadEventArgs.DownloadUpdateErrorCode.STARTTODWONLOADFAILED;
            }
            else
            {
                // The flag is Reset before the job is queued. DownloadEventFunc drops
                // notifications while the flag is Set, so without this step it would ignore the
                // callbacks from this job.
                _downloadManualResetEvent.Reset();
            }

            // Call DownloadManager component
            DownloadManager downloadManager = new DownloadManager();
            // A fresh DownloadManager is created for each call. CancelDownload rebuilds the same
            // address and local directory to identify this job.
            downloadManager.NotifyEvent += DownloadEventFunc;
            // The request is the Fixpack-B address followed by
            // UpdaterEnvironment.HeaderAlririoMsg, UpdaterEnvironment.SN, "&VER=" and the trimmed
            // version; a version of " 1.2 " ends the string with "&VER=1.2". When installFile
            // cannot be parsed, FPBRemoteFilePath is empty and the string starts directly with the
            // header.
            string downloadUrl = FPBRemoteFilePath + UpdaterEnvironment.HeaderAlririoMsg + UpdaterEnvironment.SN + "&VER=" + Version;
            // A nonzero result from DownloadQueue means the job was never queued. The failure is
            // reported, the flag is Set again so that a retry is accepted, and both the event and
            // the return value signal failure.
            if (downloadManager.DownloadQueue(downloadUrl, FPBLocalDirPath) != 0)
            {
                Report report = new Report();
                report.AddFPToResult(new Result(ObjectId, Guid.ToString(), DisplayName, FPBRemoteFilePath, "0", "Download BITS error: DownloadQueue"));
                _downloadManualResetEvent.Set();
                if (_downloadEvent != null)
                {
                    _downloadEvent(new DownloadEventArgs(DownloadEventArgs.DownloadUpdateErrorCode.ERROR, objId, 0));
                }
                return DownloadEventArgs.DownloadUpdateErrorCode.STARTTODWONLOADFAILED;
            }

            // Success here only means the job was queued; COMPLETED arrives later through
            // DownloadEvent.
            return DownloadEventArgs.DownloadUpdateErrorCode.STARTTODWONLOADSUCCEEDED;
        }

        /// <summary>
        /// Maps DownloadManager notifications onto DownloadEvent. ERROR and JOBCOMPLETE end the job
        /// and Set the flag. TRANSFERRING keeps the job busy and forwards the byte count. Any other
        /// status is treated as an error and ends the job.
        /// </summary>
        private void DownloadEventFunc(NotifyEventArgs e)
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::DownloadEventFunc()");

            // Notifications that arrive after the flag is Set are dropped without raising
            // DownloadEvent. The flag is Set after completion, after an error and after
            // CancelDownload.
            if (_downloadManualResetEvent.IsSet)
            {
                return;
            }

            DownloadEventArgs.DownloadUpdateErrorCode downloadError;
            switch (e.GetStatus())
            {
                case NotifyEventArgs.DownloadManagerReturnCode.ERROR:
                    // The flag is Set before listeners run, so a handler of the final event that
                    // calls Download again is accepted rather than refused as busy.
                    _downloadManualResetEvent.Set();
                    downloadError = DownloadEventArgs.DownloadUpdateErrorCode.ERROR;
                    Report report = new Report();
                    report.AddFPToResult(new Result(ObjectId, Guid.ToString(), DisplayName, FPBRemoteFilePath, "0", "Download BITS error: Callback"));
                    break;
                case NotifyEventArgs.DownloadManagerReturnCode.JOBCOMPLETE:
                    _downloadManualResetEvent.Set();
                    downloadError = DownloadEventArgs.DownloadUpdateErrorCode.COMPLETED;
                    break;
                case NotifyEventArgs.DownloadManagerReturnCode.TRANSFERRING:
                    downloadError = DownloadEventArgs.DownloadUpdateErrorCode.TRANSFERRING;
                    break;
                default:
                    _downloadManualResetEvent.Set();
                    downloadError = DownloadEventArgs.DownloadUpdateErrorCode.ERROR;
                    break;
            }
            if (_downloadEvent != null)
            {
                // The transferred byte count is forwarded with every status, final ones included.
                _downloadEvent(new DownloadEventArgs(downloadError, objId, e.GetByteTransferred()));
            }
            
        }

        /// <summary>
        /// Does nothing if no download was ever started on this instance. Otherwise it rebuilds the
        /// address and directory used by Download, asks a new DownloadManager to cancel that job,
        /// and Sets the flag so that late callbacks are ignored. No DownloadEvent is raised for the
        /// cancellation itself.
        /// </summary>
        public void CancelDownload()
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::CancelDowload()");

            if (_downloadManualResetEvent == null)
            {
                return;
            }
            DownloadManager downloadManager = new DownloadManager();
            string downloadUrl = FPBRemoteFilePath + UpdaterEnvironment.HeaderAlririoMsg
                + UpdaterEnvironment.SN + "&VER=" + Version;
            downloadManager.CancelDownload(downloadUrl, FPBLocalDirPath);
            _downloadManualResetEvent.Set();
        }

        // Install
        private event InstallCompletedEventHandler _installCompleted;
        /// <summary>
        /// Raised for each Install call that is refused or fails to launch, with FAILED, exit code
        /// 0 and the current time. It is also raised from InstallLaunchCompleted with SUCCESS, POST
        /// or FAILED, carrying the real exit code and exit time.
        /// </summary>
        public event InstallCompletedEventHandler InstallCompleted
        {
            add
            {
                _installCompleted += value;
            }
            remove
            {
                _installCompleted -= value;
            }
        }

        /// <summary>
        /// Starts the package command from the Fixpack-B folder. Install is refused when fpStatus
        /// is already INSTALLED, when an install is still running, when the command path leaves the
        /// folder, or when the launch cannot be invoked. Each refusal raises FAILED and returns
        /// STARTTOINSTALLFAILED.
        /// </summary>
        public InstallCompletedEventArgs.InstallUpdateErrorCode Install()
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::Install()");
            // Only INSTALLED blocks a new install; START, GOOD, NOTGOOD and POST all proceed. This
            // test comes before the busy check, so this refusal never creates or changes the flag.
            if (fpStatus == FixpackStatus.INSTALLED)
            {
                if (_installCompleted != null)
                {
                    _installCompleted(new InstallCompletedEventArgs(InstallCompletedEventArgs.InstallUpdateErrorCode.FAILED, ObjectId, 0, DateTime.Now));
                }
                return InstallCompletedEventArgs.InstallUpdateErrorCode.STARTTOINSTALLFAILED;
            }

            if (_installManualResetEvent == null)
            {
                _installManualResetEvent = new ManualResetEventSlim(true);
            }
            if (_installManualResetEvent.IsSet == false)
            {
                if (_installCompleted != null)
                {
                    _installCompleted(new InstallCompletedEventArgs(InstallCompletedEventArgs.InstallUpdateErrorCode.FAILED, ObjectId, 0, DateTime.Now));
                }
                return InstallCompletedEventArgs.InstallUpdateErrorCode.STARTTOINSTALLFAILED;
            }
            else
            {
                // The flag is marked busy before launching. A second Install is then refused until
                // InstallLaunchCompleted or one of the failure paths below Sets it again.
                _installManualResetEvent.Reset();
            }

            // Call Laucher component
            Launcher launcher = new Launcher();
            launcher.LaunchCompleted += InstallLaunchCompleted;
            Report report = new Report();
            // The command path is computed once, so the string that is checked is the same string
            // that is launched.
            string localExecuteCmd = LocalExecuteCmd;
            // Example: for a B folder X:\dl\7\B, an executeCmd of "setup.bat" passes. "..\x.bat"
            // resolves to X:\dl\7\x.bat and fails. An absolute executeCmd replaces the folder
            // entirely inside Path.Combine and fails as well.
            if (!IsPathInsideDir(localExecuteCmd, FPBLocalDirPath))
            {
                report.AddFPToResult(new Result(ObjectId, Guid.ToString(), DisplayName, FPBRemoteFilePath, "0", "Install Launch error: command path outside package folder"));
                _installManualResetEvent.Set();
                if (_installCompleted != null)
                {
                    _installCompleted(new InstallCompletedEventArgs(InstallCompletedEventArgs.InstallUpdateErrorCode.FAILED, ObjectId, 0, DateTime.Now));
                }
                return InstallCompletedEventArgs.InstallUpdateErrorCode.STARTTOINSTALLFAILED;
            }
            // This entry is written before every launch attempt, so the report records the attempt
            // even when the launch then fails.
            report.AddFPToResult(new Result(ObjectId, Guid.ToString(), DisplayName, FPBRemoteFilePath, "0", "Before launch fixpack-B"));
            // Launch receives the entries listed under Validation/Files in Fixpack-B's fpex.xml,
            // each joined to the B folder, plus the Validation/Pattern text. The list is empty and
            // the pattern is an empty string when that file cannot be read.
            LaunchCompletedEventArgs.LaunchErrorCode err = launcher.Launch(localExecuteCmd, this.GetfpbFileList(), this.GetfpbCypher());
            // Only INVOKEFAILED counts as a start failure. Every other launch code returns
            // STARTTOINSTALLSUCCEEDED and leaves the outcome to InstallLaunchCompleted.
            if (err == LaunchCompletedEventArgs.LaunchErrorCode.INVOKEFAILED)
            {
                report.AddFPToResult(new Result(ObjectId, Guid.ToString(), DisplayName, FPBRemoteFilePath, "0", "Install Launch error: INVOKEFAILED"));
                _installManualResetEvent.Set();
                if (_installCompleted != null)
                {
                    _installCompleted(new InstallCompletedEventArgs(InstallCompletedEventArgs.InstallUpdateErrorCode.FAILED, ObjectId, 0, DateTime.Now));
                }
                return InstallCompletedEventArgs.InstallUpdateErrorCode.STARTTOINSTALLFAILED;
            }
            else
            {
                return InstallCompletedEventArgs.InstallUpdateErrorCode.STARTTOINSTALLSUCCEEDED;
            }
        }

        /// <summary>
        /// Both paths are made absolute, which resolves . and .. segments. The base gets exactly
        /// one trailing separator, so a sibling such as X:\dl\7\B2\a.bat is not taken as inside
        /// X:\dl\7\B, and the base folder itself does not count as inside. The comparison ignores
        /// case. Any exception from path resolution, such as a null argument or illegal characters,
        /// is logged and yields false.
        /// </summary>
        private static bool IsPathInsideDir(string path, string baseDir)
        {
            try
            {
                string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                    + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.UpdateItem::IsPathInsideDir()", ex);
                return false;
            }
        }

        /// <summary>
        /// Runs when the launched install command ends. The flag is Set first, so a new Install can
        /// start from an event handler. installedTime is taken from the exit time whenever the
        /// process exited normally, but only the SUCCESS and POST branches call SetPackageStatus to
        /// store it.
        /// </summary>
        private void InstallLaunchCompleted(LaunchCompletedEventArgs e)
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::InstallLaunchCompleted()");
            _installManualResetEvent.Set();
            Report report = new Report();
            if (e.GetErrorCode() == LaunchCompletedEventArgs.LaunchErrorCode.EXITSUCCEEDED)
            {
                installedTime = e.GetExitTime();
                // Exit code 0 marks the package INSTALLED and persists that status. Later Install
                // and RunPostCommand calls on this item are then refused.
                if (e.GetExitCode() == (int)(ExecReturnCode.SUCCESS))
                {
                    report.AddFPToResult(new Result(ObjectId, Guid.ToString(), DisplayName, FPBRemoteFilePath, "0", "Fixpack-B installation success"));
                    fpStatus = FixpackStatus.INSTALLED;
                    SetPackageStatus();
                    if (_installCompleted != null)
                    {
                        _installCompleted(new InstallCompletedEventArgs(InstallCompletedEventArgs.InstallUpdateErrorCode.SUCCESS, ObjectId, e.GetExitCode(), e.GetExitTime()));
                    }
                }
                else if (e.GetExitCode() == (int)(ExecReturnCode.POST))
                {
                    // Exit code 128 stores POST, a state that RunPostCommand accepts; no report
                    // entry is written in this branch.
                    fpStatus = FixpackStatus.POST;
                    SetPackageStatus();
                    if (_installCompleted != null)
                    {
                        _installCompleted(new InstallCompletedEventArgs(InstallCompletedEventArgs.InstallUpdateErrorCode.POST, ObjectId, e.GetExitCode(), e.GetExitTime()));
                    }
                }
                else
                {
                    // Any other exit code is treated as a failure. fpStatus is left as it was, so
                    // the item can be installed again.
                    report.AddFPToResult(new Result(ObjectId, Guid.ToString(), DisplayName, FPBRemoteFilePath, "0", "Fixpack-B installation failed"));
                    if (_installCompleted != null)
                    {
                        _installCompleted(new InstallCompletedEventArgs(InstallCompletedEventArgs.InstallUpdateErrorCode.FAILED, ObjectId, e.GetExitCode(), e.GetExitTime()));
                    }
                }
            }
            else
            {
                // The process did not exit normally, and the exit code and time are forwarded as
                // the launcher reported them.
                if (_installCompleted != null)
                {
                    _installCompleted(new InstallCompletedEventArgs(InstallCompletedEventArgs.InstallUpdateErrorCode.FAILED, ObjectId, e.GetExitCode(), e.GetExitTime()));
                }
            }
            // Send Hidden notify while installing 2-phase-force update failed
            if ((this.IsPresented == false) && (this.R9 == R9TypeEnum.TWOPHASEFORCE)
                && (_diagnoseCompleted != null))
            {
                // This notification fires after each of the outcomes above when the item is not
                // presented and is TWOPHASEFORCE. For such items DiagnosticLaunchCompleted raises
                // no diagnose event of its own, so DiagnoseCompleted listeners hear about them
                // here.
                _diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseCompletedEventArgs.DiagnoseErrorCode.SUCCESSNOTGOOD, ObjectId));
            }
        }
        
        // Post Command
        private event PostCommandCompletedEventHandler _postCommandCompleted;
        /// <summary>
        /// Unlike the other events, this add accessor keeps only the first handler. Any further
        /// subscription is dropped silently until the existing one is removed.
        /// </summary>
        public event PostCommandCompletedEventHandler PostCommandCompleted
        {
            add
            {
                if (_postCommandCompleted == null)
                {
                    _postCommandCompleted += value;
                }
            }
            remove
            {
                _postCommandCompleted -= value;
            }
        }

        /// <summary>
        /// Runs FpPost.bat from the Fixpack-B folder with the same file list and pattern as
        /// Install. It is refused when the item is INSTALLED or when a post command is already
        /// running. Any other status, START included, is allowed.
        /// </summary>
        public PostCommandCompletedEventArgs.PostCommandErrorCode RunPostCommand()
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::RunPostCommand()");
            if (fpStatus == FixpackStatus.INSTALLED)
            {
                if (_postCommandCompleted != null)
                {
                    _postCommandCompleted(new PostCommandCompletedEventArgs(PostCommandCompletedEventArgs.PostCommandErrorCode.FAILED, ObjectId, 0, DateTime.Now));
                }
                return PostCommandCompletedEventArgs.PostCommandErrorCode.STARTPOSTCOMMANDFAILED;
            }
            if (_postManualResetEvent == null)
            {
                _postManualResetEvent = new ManualResetEventSlim(true);
            }
            if (_postManualResetEvent.IsSet == false)
            {
                if (_postCommandCompleted != null)
                {
                    _postCommandCompleted(new PostCommandCompletedEventArgs(PostCommandCompletedEventArgs.PostCommandErrorCode.FAILED, ObjectId, 0, DateTime.Now));
                }
                return PostCommandCompletedEventArgs.PostCommandErrorCode.STARTPOSTCOMMANDFAILED;
            }
            else
            {
                // The flag is marked busy before launching. PostCommandLaunchCompleted, or the
                // INVOKEFAILED branch below, Sets it again.
                _postManualResetEvent.Reset();
            }

            // Call Laucher component
            Launcher launcher = new Launcher();
            launcher.LaunchCompleted += PostCommandLaunchCompleted;
            // The post command is a fixed file name inside the B folder rather than a value taken
            // from package data, and it is launched without the IsPathInsideDir test.
            LaunchCompletedEventArgs.LaunchErrorCode err = launcher.Launch(LocalExecuteCmdPost, this.GetfpbFileList(), this.GetfpbCypher());
            // Only INVOKEFAILED is handled here; every other code returns
            // STARTPOSTCOMMANDSUCCEEDED and waits for PostCommandLaunchCompleted.
            if (err == LaunchCompletedEventArgs.LaunchErrorCode.INVOKEFAILED)
            {
                Report report = new Report();
                report.AddFPToResult(new Result(ObjectId, Guid.ToString(), DisplayName, FPBRemoteFilePath, "0", "RunPostCommand Launch error: INVOKEFAILED"));
                _postManualResetEvent.Set();
                if (_postCommandCompleted != null)
                {
                    _postCommandCompleted(new PostCommandCompletedEventArgs(PostCommandCompletedEventArgs.PostCommandErrorCode.FAILED, ObjectId, 0, DateTime.Now));
                }
                return PostCommandCompletedEventArgs.PostCommandErrorCode.STARTPOSTCOMMANDFAILED;
            }
            else
            {
                return PostCommandCompletedEventArgs.PostCommandErrorCode.STARTPOSTCOMMANDSUCCEEDED;
            }
        }

        /// <summary>
        /// Sets the busy flag and records the exit code in the report, whatever the outcome. Only
        /// exit code 0 on a normal exit moves the item to INSTALLED and persists it. Other exit
        /// codes and abnormal exits raise FAILED and leave fpStatus unchanged, so RunPostCommand
        /// can be tried again.
        /// </summary>
        private void PostCommandLaunchCompleted(LaunchCompletedEventArgs e)
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::PostCommandLaunchCompleted()");
            _postManualResetEvent.Set();
            Report report = new Report();
            // This report entry carries the real exit code; most other entries in this class pass
            // "0".
            report.AddFPToResult(new Result(objId, Guid.ToString(), DisplayName, FPBRemoteFilePath, e.GetExitCode().ToString(), "post installation completed"));
            
            if (e.GetErrorCode() == LaunchCompletedEventArgs.LaunchErrorCode.EXITSUCCEEDED)
            {
                if (e.GetExitCode() == 0)
                {
                    fpStatus = FixpackStatus.INSTALLED;
                    SetPackageStatus();
                    if (_postCommandCompleted != null)
                    {
                        _postCommandCompleted(new PostCommandCompletedEventArgs(PostCommandCompletedEventArgs.PostCommandErrorCode.SUCCESS, ObjectId, e.GetExitCode(), e.GetExitTime()));
                    }
                }
                else
                {
                    if (_postCommandCompleted != null)
                    {
                        _postCommandCompleted(new PostCommandCompletedEventArgs(PostCommandCompletedEventArgs.PostCommandErrorCode.FAILED, ObjectId, e.GetExitCode(), e.GetExitTime()));
                    }
                }
            }
            else
            {
                if (_postCommandCompleted != null)
                {
                    _postCommandCompleted(new PostCommandCompletedEventArgs(PostCommandCompletedEventArgs.PostCommandErrorCode.FAILED, ObjectId, e.GetExitCode(), e.GetExitTime()));
                }
            }
        }

        // Diagnose
        private event DiagnoseCompletedEventHandler _diagnoseCompleted;
        /// <summary>
        /// Raised with SUCCESSGOOD, SUCCESSNOTGOOD or FAILED. Several Diagnostic branches raise it
        /// before they return, and InstallLaunchCompleted also raises SUCCESSNOTGOOD for forced
        /// items that are not presented.
        /// </summary>
        public event DiagnoseCompletedEventHandler DiagnoseCompleted
        {
            add
            {
                _diagnoseCompleted += value;
            }
            remove
            {
                _diagnoseCompleted -= value;
            }
        }

        /// <summary>
        /// Decides whether the package applies to this machine. Cached answers come from fpStatus,
        /// and only a START item, or a GOOD item that is not presented and is TWOPHASEFORCE,
        /// downloads Fixpack-D and runs its check. The return value only says whether diagnosis
        /// started. The verdict arrives through DiagnoseCompleted, possibly before this method
        /// returns.
        /// </summary>
        public DiagnoseCompletedEventArgs.DiagnoseErrorCode Diagnostic()
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::Diagnostic()");
            if (_diagnoseManualResetEvent == null)
            {
                _diagnoseManualResetEvent = new ManualResetEventSlim(true);
            }
            if (_diagnoseManualResetEvent.IsSet == false)
            {
                if (_diagnoseCompleted != null)
                {
                    _diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseCompletedEventArgs.DiagnoseErrorCode.FAILED, ObjectId));
                }
                return DiagnoseCompletedEventArgs.DiagnoseErrorCode.STARTTODIAGNOSEFAILED;
            }
            else
            {
                _diagnoseManualResetEvent.Reset();
            }

            // SKU invisible for current system or 1-phase
            if ((this.InstallType == InstallTypeEnum.UNKNOWN)
                || (this.R9 == R9TypeEnum.UNSUPPORTED))
            {
                // Items whose installType is not "P", or whose r9 is neither "2" nor "3", are
                // answered SUCCESSNOTGOOD at once, whatever fpStatus holds. For example,
                // installType "P" with r9 "1" stops here.
                _diagnoseManualResetEvent.Set();
                if (_diagnoseCompleted != null)
                {
                    _diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseCompletedEventArgs.DiagnoseErrorCode.SUCCESSNOTGOOD, ObjectId));
                }
                return DiagnoseCompletedEventArgs.DiagnoseErrorCode.STARTTODIAGNOSESUCCEEDED;
            }
            // fpStatus is INSTALLED or default
            if (this.fpStatus != FixpackStatus.START)
            {
                // Not need to read file and not 2-phase-force
                if (this.fpStatus == FixpackStatus.GOOD)
                {
                    // Trace for a GOOD item: if it is presented, the cached SUCCESSGOOD is
                    // returned. If it is not presented and is TWOPHASENOTFORCE, the answer is
                    // SUCCESSNOTGOOD. If it is not presented and is TWOPHASEFORCE, it falls
                    // through and is checked again, which can lead to another silent download and
                    // install.
                    if (this.IsPresented == true)
                    {
                        _diagnoseManualResetEvent.Set();
                        if (_diagnoseCompleted != null)
                        {
                            _diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseCompletedEventArgs.DiagnoseErrorCode.SUCCESSGOOD, ObjectId));
                        }
                        return DiagnoseCompletedEventArgs.DiagnoseErrorCode.STARTTODIAGNOSESUCCEEDED;
                    }
                    if (this.R9 != R9TypeEnum.TWOPHASEFORCE)
                    {
                        _diagnoseManualResetEvent.Set();
                        if (_diagnoseCompleted != null)
                        {
                            _diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseCompletedEventArgs.DiagnoseErrorCode.SUCCESSNOTGOOD, ObjectId));
                        }
                        return DiagnoseCompletedEventArgs.DiagnoseErrorCode.STARTTODIAGNOSESUCCEEDED;
                    }
                    // else, hidden, 2-phase-force, go on diagnosing
                }
                else
                {
                    // NOTGOOD, INSTALLED and POST are all answered SUCCESSNOTGOOD without running
                    // the check again. Diagnostic therefore reports an installed item as not
                    // needed.
                    _diagnoseManualResetEvent.Set();
                    if (_diagnoseCompleted != null)
                    {
                        _diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseCompletedEventArgs.DiagnoseErrorCode.SUCCESSNOTGOOD, ObjectId));
                    }
                    return DiagnoseCompletedEventArgs.DiagnoseErrorCode.STARTTODIAGNOSESUCCEEDED;
                }
            }
            // Call DownloadManager component
            DownloadManager downloadManager = new DownloadManager();
            // Unlike Download, the Fixpack-D address gets no query text appended. TRANSFERRING
            // notifications from this job are not forwarded anywhere.
            downloadManager.NotifyEvent += DiagnosticDownloadEvent;
            // A nonzero result means the job was not queued. The flag is Set again and FAILED is
            // raised, so Diagnostic can be called again.
            if (downloadManager.DownloadQueue(FPDRemoteFilePath, FPDLocalDirPath) != 0)
            {
                Report report = new Report();
                report.AddFPToResult(new Result(ObjectId, Guid.ToString(), DisplayName, FPDRemoteFilePath, "0", "Diagnostic BITS error: DownloadQueue"));
                _diagnoseManualResetEvent.Set();
                if (_diagnoseCompleted != null)
                {
                    _diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseCompletedEventArgs.DiagnoseErrorCode.FAILED, ObjectId));
                }
                return DiagnoseCompletedEventArgs.DiagnoseErrorCode.STARTTODIAGNOSEFAILED;
            }

            // STARTTODIAGNOSESUCCEEDED here only means the download was queued;
            // DiagnosticDownloadEvent carries the work on.
            return DiagnoseCompletedEventArgs.DiagnoseErrorCode.STARTTODIAGNOSESUCCEEDED;
        }

        /// <summary>
        /// Cancels the Fixpack-D download and Sets the flag. If the check script is already
        /// running, DiagnosticLaunchCompleted then ignores its result, so a cancelled run raises no
        /// DiagnoseCompleted. Does nothing if Diagnostic never ran on this instance.
        /// </summary>
        public void CancelDiagnostic()
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::CancelDiagnostic()");
            if (_diagnoseManualResetEvent == null)
            {
                return;
            }
            DownloadManager downloadManager = new DownloadManager();
            downloadManager.CancelDownload(FPDRemoteFilePath, FPDLocalDirPath);
            _diagnoseManualResetEvent.Set();
        }

        /// <summary>
        /// Continues Diagnostic once the Fixpack-D download ends. ERROR raises FAILED. Any other
        /// final status, JOBCOMPLETE or not, goes on to launch FpCheck.bat.
        /// </summary>
        private void DiagnosticDownloadEvent(NotifyEventArgs e)
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::DiagnosticDownloadEvent()");
            // TRANSFERRING notifications are skipped before the busy check, because they arrive
            // while the zip is still on its way.
            if (e.GetStatus() == NotifyEventArgs.DownloadManagerReturnCode.TRANSFERRING)
            {
                return;
            }
            // After CancelDiagnostic or a failure, the remaining notifications are dropped, so
            // FpCheck.bat is not launched for that run.
            if (_diagnoseManualResetEvent.IsSet)
            {
                return;
            }

            Report report = new Report();
            // Download fixpack D to cache directory failed
            if (e.GetStatus() == NotifyEventArgs.DownloadManagerReturnCode.ERROR)
            {
                report.AddFPToResult(new Result(ObjectId, Guid.ToString(), DisplayName, FPDRemoteFilePath, "0", "Diagnostic BITS error: Callback"));
                _diagnoseManualResetEvent.Set();
                if (_diagnoseCompleted != null)
                {
                    _diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseCompletedEventArgs.DiagnoseErrorCode.FAILED, ObjectId));
                }
                return;
            }

            // Record the remote FPB path for a self-upgrade
            if (IsSelfUpgrade())
            {
                // When Fixpack-D's fpex.xml has a SelfUpgrade element, the Fixpack-B address is
                // written as UTF-8 to b.aluurl in the D folder before FpCheck.bat runs, replacing
                // any earlier copy. A write failure is only logged, and the check still launches.
                try
                {
                    StreamWriter sw = new StreamWriter(Path.Combine(FPDLocalDirPath, "b.aluurl"), false, UTF8Encoding.UTF8);
                    sw.WriteLine(FPBRemoteFilePath);
                    sw.Close();
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.UpdateItem::DiagnosticDownloadEvent()", ex);
                }
            }

            // Call Laucher component
            Launcher launcher = new Launcher();
            launcher.LaunchCompleted += DiagnosticLaunchCompleted;
            report.AddFPToResult(new Result(ObjectId, Guid.ToString(), DisplayName, FPDRemoteFilePath, "0", "Before launch fixpack-D"));
            // FpCheck.bat runs from the D folder with the file list and pattern taken from
            // Fixpack-D's fpex.xml. Only INVOKEFAILED is handled here; other codes wait for
            // DiagnosticLaunchCompleted.
            LaunchCompletedEventArgs.LaunchErrorCode err = launcher.Launch(LocalExecuteCmdD, this.GetfpdFileList(), this.GetfpdCypher());
            if (err == LaunchCompletedEventArgs.LaunchErrorCode.INVOKEFAILED)
            {
                report.AddFPToResult(new Result(ObjectId, Guid.ToString(), DisplayName, FPDRemoteFilePath, "0", "Diagnostic Launch error: INVOKEFAILED"));
                _diagnoseManualResetEvent.Set();
                if (_diagnoseCompleted != null)
                {
                    _diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseCompletedEventArgs.DiagnoseErrorCode.FAILED, ObjectId));
                }
            }
        }

        /// <summary>
        /// Turns the FpCheck.bat result into fpStatus. The IsSet guard drops the result of a run
        /// that was cancelled by CancelDiagnostic or already ended by a failure path.
        /// </summary>
        private void DiagnosticLaunchCompleted(LaunchCompletedEventArgs e)
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::DiagnosticLaunchCompleted()");
            if (_diagnoseManualResetEvent.IsSet)
            {
                return;
            }
            _diagnoseManualResetEvent.Set();

            if (e.GetErrorCode() == LaunchCompletedEventArgs.LaunchErrorCode.EXITSUCCEEDED)
            {
                Report report = new Report();

                // Need to update
                if (e.GetExitCode() == (int)(ExecReturnCode.SUCCESS))
                {
                    // Exit code 0 means the package is needed. fpStatus becomes GOOD, which later
                    // Diagnostic calls answer from the cached status.
                    report.AddFPToResult(new Result(ObjectId, Guid.ToString(), DisplayName, FPDRemoteFilePath, "0", "After diagnosing fixpack-D: need update"));
                    fpStatus = FixpackStatus.GOOD;
                    // two-phase-force update item, install now
                    if (this.R9 == R9TypeEnum.TWOPHASEFORCE)
                    {
                        this.isPresented = false; // First initialize it with 'false'
                        // A forced item is persisted as GOOD and not presented, and Fixpack-B is
                        // then downloaded without raising DiagnoseCompleted here.
                        // SilentForceDownloadEvent installs it once DownloadEvent reports
                        // COMPLETED, and InstallLaunchCompleted then raises the diagnose
                        // notification.
                        SetPackageStatus();
                        // Do not downlaod FPB again if fpStatus = INSTALLED
                        if (fpStatus != FixpackStatus.INSTALLED)
                        {
                            // The handler is subscribed before Download starts, so it is already
                            // attached when any notification from the new job arrives. If Download
                            // is refused or cannot queue the job, only DownloadEvent reports it.
                            DownloadEvent += SilentForceDownloadEvent;
                            Download();
                        }
                    }
                    else
                    {
                        // A non-forced GOOD item is persisted with isPresented unchanged and
                        // reported as SUCCESSGOOD.
                        SetPackageStatus();
                        if (_diagnoseCompleted != null)
                        {
                            _diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseCompletedEventArgs.DiagnoseErrorCode.SUCCESSGOOD, ObjectId));
                        }
                    }

                }
                // Doesn't need to update
                else
                {
                    report.AddFPToResult(new Result(ObjectId, Guid.ToString(), DisplayName, FPDRemoteFilePath, "0", "After diagnosing fixpack-D: don't need update"));
                    // Any nonzero exit code, 1 and 128 included, means the package is not needed.
                    // NOTGOOD and not presented are persisted, and later Diagnostic calls answer
                    // SUCCESSNOTGOOD from the cached status.
                    fpStatus = FixpackStatus.NOTGOOD;
                    this.isPresented = false;
                    SetPackageStatus();
                    if (_diagnoseCompleted != null)
                    {
                        _diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseCompletedEventArgs.DiagnoseErrorCode.SUCCESSNOTGOOD, ObjectId));
                    }
                }
            }
            // Diagnose failed, the launch may be incorrect
            else
            {
                Report report = new Report();
                report.AddFPToResult(new Result(objId, Guid.ToString(), DisplayName, FPDRemoteFilePath, e.GetExitCode().ToString(), "fpd diagnose failed"));
                // On an abnormal exit, isPresented is cleared but nothing is written here, and
                // fpStatus keeps its value. The next Diagnostic of a START item therefore runs the
                // check again.
                this.isPresented = false;
                if (_diagnoseCompleted != null)
                {
                    _diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseCompletedEventArgs.DiagnoseErrorCode.FAILED, ObjectId));
                }
            }
        }

        /// <summary>
        /// Ignores TRANSFERRING and ERROR notifications and calls Install on COMPLETED. It discards
        /// Install's return value; the install outcome is reported through InstallCompleted.
        /// </summary>
        private void SilentForceDownloadEvent(DownloadEventArgs e)
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::SilentForceDownloadEvent()");
            if (e.GetErrorCode() == DownloadEventArgs.DownloadUpdateErrorCode.COMPLETED)
            {
                // Download FPB completed, install now
                this.Install();
            }
        }

        /// <summary>
        /// Writes the in-memory status to the metadata XML under the shared mutex. It loads the
        /// file, finds the node whose objId attribute matches, creates that node if it is absent,
        /// updates the status children and saves the whole file. Errors are logged and swallowed.
        /// The mutex is released after the catch, so a caught failure still releases it.
        /// </summary>
        private void SetPackageStatus()
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::SetPackageStatus()");
            UpdaterEnvironment.XmlMutex.WaitOne();
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(UpdaterEnvironment.UpdaterMetaFilePath);
                XmlNode rootNode = xmldoc.SelectSingleNode("/updater2/packages");
                // Set 'fpstatus' parameter in 'UpdaterMetaFile.xml'
                XmlNode packageNode = rootNode.SelectSingleNode("//node[@objId='"
                    + objId + "']");
                // A new node stores every descriptive field as an attribute, using the raw,
                // untrimmed field value, and then adds the five status child elements.
                if (packageNode == null)
                {
                    // node
                    packageNode = xmldoc.CreateElement("node");
                    XmlAttribute attribute = null;
                    // objId
                    attribute = xmldoc.CreateAttribute("objId");
                    attribute.Value = objId;
                    packageNode.Attributes.Append(attribute);
                    // version
                    attribute = xmldoc.CreateAttribute("version");
                    attribute.Value = version;
                    packageNode.Attributes.Append(attribute);
                    // installFile
                    attribute = xmldoc.CreateAttribute("installFile");
                    attribute.Value = installFile;
                    packageNode.Attributes.Append(attribute);
                    // fileSize
                    attribute = xmldoc.CreateAttribute("fileSize");
                    attribute.Value = fileSize;
                    packageNode.Attributes.Append(attribute);
                    // reboot
                    attribute = xmldoc.CreateAttribute("reboot");
                    attribute.Value = reboot;
                    packageNode.Attributes.Append(attribute);
                    // upgradeClass
                    attribute = xmldoc.CreateAttribute("upgradeClass");
                    attribute.Value = upgradeClass;
                    packageNode.Attributes.Append(attribute);
                    // displayName
                    attribute = xmldoc.CreateAttribute("displayName");
                    attribute.Value = displayName;
                    packageNode.Attributes.Append(attribute);
                    // executeCmd
                    attribute = xmldoc.CreateAttribute("executeCmd");
                    attribute.Value = executeCmd;
                    packageNode.Attributes.Append(attribute);
                    // publisher
                    attribute = xmldoc.CreateAttribute("publisher");
                    attribute.Value = publisher;
                    packageNode.Attributes.Append(attribute);
                    // desctiption
                    attribute = xmldoc.CreateAttribute("desctiption");
                    // The attribute name desctiption is spelled the same way in GetPackageStatus.
                    // Both spellings must change together, or stored descriptions stop loading.
                    attribute.Value = desctiption;
                    packageNode.Attributes.Append(attribute);
                    // guid
                    attribute = xmldoc.CreateAttribute("guid");
                    attribute.Value = guid;
                    packageNode.Attributes.Append(attribute);
                    // installType
                    attribute = xmldoc.CreateAttribute("installType");
                    attribute.Value = installType;
                    packageNode.Attributes.Append(attribute);
                    // fileId
                    attribute = xmldoc.CreateAttribute("fileId");
                    attribute.Value = fileId;
                    packageNode.Attributes.Append(attribute);
                    // ro
                    attribute = xmldoc.CreateAttribute("ro");
                    attribute.Value = ro;
                    packageNode.Attributes.Append(attribute);
                    // ra
                    attribute = xmldoc.CreateAttribute("ra");
                    attribute.Value = ra;
                    packageNode.Attributes.Append(attribute);
                    // r2
                    attribute = xmldoc.CreateAttribute("r2");
                    attribute.Value = r2;
                    packageNode.Attributes.Append(attribute);
                    // r3
                    attribute = xmldoc.CreateAttribute("r3");
                    attribute.Value = r3;
                    packageNode.Attributes.Append(attribute);
                    // r4
                    attribute = xmldoc.CreateAttribute("r4");
                    attribute.Value = r4;
                    packageNode.Attributes.Append(attribute);
                    // r5
                    attribute = xmldoc.CreateAttribute("r5");
                    attribute.Value = r5;
                    packageNode.Attributes.Append(attribute);
                    // r6
                    attribute = xmldoc.CreateAttribute("r6");
                    attribute.Value = r6;
                    packageNode.Attributes.Append(attribute);
                    // r7
                    attribute = xmldoc.CreateAttribute("r7");
                    attribute.Value = r7;
                    packageNode.Attributes.Append(attribute);
                    // r8
                    attribute = xmldoc.CreateAttribute("r8");
                    attribute.Value = r8;
                    packageNode.Attributes.Append(attribute);
                    // r9
                    attribute = xmldoc.CreateAttribute("r9");
                    attribute.Value = r9;
                    packageNode.Attributes.Append(attribute);

                    // installedTime
                    string timeStr = this.installedTime == DateTime.MinValue ? string.Empty : this.installedTime.ToString("o");
                    // An unknown time is written as an empty element. GetPackageStatus's
                    // DateTime.Parse rejects an empty string, so the value loads back as MinValue.
                    XmlNode installedTimeNode = xmldoc.CreateElement("installedTime");
                    XmlText textValue = xmldoc.CreateTextNode(timeStr);
                    installedTimeNode.AppendChild(textValue);
                    // isPresented
                    XmlNode isPresentedNode = xmldoc.CreateElement("isPresented");
                    XmlText text1Value = xmldoc.CreateTextNode(this.isPresented.ToString());
                    isPresentedNode.AppendChild(text1Value);
                    // isHidden
                    XmlNode isHiddenNode = xmldoc.CreateElement("isHidden");
                    XmlText text2Value = xmldoc.CreateTextNode(this.isHidden.ToString());
                    isHiddenNode.AppendChild(text2Value);
                    // CurrentIgnoreTimes
                    XmlNode currentIgnoreTimesNode = xmldoc.CreateElement("currentIgnoreTimes");
                    XmlText text3Value = xmldoc.CreateTextNode(this.currentIgnoreTimes.ToString());
                    currentIgnoreTimesNode.AppendChild(text3Value);
                    // fpStatus
                    XmlNode fpStatusNode = xmldoc.CreateElement("fpStauts");
                    // The element is spelled fpStauts in both writer branches and in
                    // GetPackageStatus. The "F" format writes the member name, such as GOOD,
                    // rather than its number.
                    XmlText text4Value = xmldoc.CreateTextNode(this.fpStatus.ToString("F"));
                    fpStatusNode.AppendChild(text4Value);
                    // The children are appended in a fixed order, but every reader looks them up
                    // by name.
                    packageNode.AppendChild(installedTimeNode);
                    packageNode.AppendChild(isPresentedNode);
                    packageNode.AppendChild(isHiddenNode);
                    packageNode.AppendChild(currentIgnoreTimesNode);
                    packageNode.AppendChild(fpStatusNode);
                    rootNode.AppendChild(packageNode);
                }
                else
                {
                    // An existing node only gets its five status elements refreshed, and its
                    // attributes keep the values first stored, even when this instance holds
                    // different descriptive values. If any of those elements is absent,
                    // SelectSingleNode returns null, the assignment throws, and the file is not
                    // saved.
                    string timeStr = this.installedTime == DateTime.MinValue ? string.Empty : this.installedTime.ToString("o");
                    packageNode.SelectSingleNode("installedTime").InnerText = timeStr;
                    packageNode.SelectSingleNode("isPresented").InnerText = this.isPresented.ToString();
                    packageNode.SelectSingleNode("isHidden").InnerText = this.isHidden.ToString();
                    packageNode.SelectSingleNode("currentIgnoreTimes").InnerText = this.currentIgnoreTimes.ToString();
                    packageNode.SelectSingleNode("fpStauts").InnerText = this.fpStatus.ToString("F");
                }
                // The whole document is saved back to the same path while the mutex is still held,
                // so two status writes cannot interleave their load and save.
                xmldoc.Save(UpdaterEnvironment.UpdaterMetaFilePath);
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.UpdateItem::SetPackageStatus()", ex);
            }
            UpdaterEnvironment.XmlMutex.ReleaseMutex();
        }

        /// <summary>
        /// Loads the persisted state for objId under the same mutex. The defaults are set before
        /// locking, so a missing file, package list or node leaves isPresented true, isHidden
        /// false, no install time, zero ignores and START.
        /// </summary>
        private void GetPackageStatus()
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::GetPackageStatus()");
            // Default value
            this.isPresented = true;
            this.isHidden = false;
            this.installedTime = DateTime.MinValue;
            this.currentIgnoreTimes = 0;
            this.fpStatus = FixpackStatus.START;

            UpdaterEnvironment.XmlMutex.WaitOne();
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(UpdaterEnvironment.UpdaterMetaFilePath);
                XmlNode rootNode = xmldoc.SelectSingleNode("/updater2/packages");
                XmlNode packageNode = rootNode.SelectSingleNode("//node[@objId='"
                    + objId + "']");
                if (packageNode != null)
                {
                    XmlAttribute attribute = null;
                    attribute = packageNode.Attributes["version"];
                    // Each descriptive field is filled from its stored attribute only when the
                    // constructor left it null or empty, so explicit arguments override stored
                    // values. An absent attribute does no harm when the field was already given.
                    // Otherwise reading its Value throws, and the outer catch then skips every
                    // remaining attribute and all five status values, which keep their defaults.
                    if ((this.version == null) || (this.version == string.Empty))
                    {
                        this.version = attribute.Value;
                    }
                    attribute = packageNode.Attributes["installFile"];
                    if ((this.installFile == null) || (this.installFile == string.Empty))
                    {
                        this.installFile = attribute.Value;
                    }
                    attribute = packageNode.Attributes["fileSize"];
                    if ((this.fileSize == null) || (this.fileSize == string.Empty))
                    {
                        this.fileSize = attribute.Value;
                    }
                    attribute = packageNode.Attributes["reboot"];
                    if ((this.reboot == null) || (this.reboot == string.Empty))
                    {
                        this.reboot = attribute.Value;
                    }
                    attribute = packageNode.Attributes["upgradeClass"];
                    if ((this.upgradeClass == null) || (this.upgradeClass == string.Empty))
                    {
                        this.upgradeClass = attribute.Value;
                    }
                    attribute = packageNode.Attributes["displayName"];
                    if ((this.displayName == null) || (this.displayName == string.Empty))
                    {
                        this.displayName = attribute.Value;
                    }
                    attribute = packageNode.Attributes["executeCmd"];
                    if ((this.executeCmd == null) || (this.executeCmd == string.Empty))
                    {
                        this.executeCmd = attribute.Value;
                    }
                    attribute = packageNode.Attributes["publisher"];
                    if ((this.publisher == null) || (this.publisher == string.Empty))
                    {
                        this.publisher = attribute.Value;
                    }
                    attribute = packageNode.Attributes["desctiption"];
                    if ((this.desctiption == null) || (this.desctiption == string.Empty))
                    {
                        this.desctiption = attribute.Value;
                    }
                    attribute = packageNode.Attributes["guid"];
                    if ((this.guid == null) || (this.guid == string.Empty))
                    {
                        this.guid = attribute.Value;
                    }
                    attribute = packageNode.Attributes["installType"];
                    if ((this.installType == null) || (this.installType == string.Empty))
                    {
                        this.installType = attribute.Value;
                    }
                    attribute = packageNode.Attributes["fileId"];
                    if ((this.fileId == null) || (this.fileId == string.Empty))
                    {
                        this.fileId = attribute.Value;
                    }
                    attribute = packageNode.Attributes["ro"];
                    if ((this.ro == null) || (this.ro == string.Empty))
                    {
                        this.ro = attribute.Value;
                    }
                    attribute = packageNode.Attributes["ra"];
                    if ((this.ra == null) || (this.ra == string.Empty))
                    {
                        this.ra = attribute.Value;
                    }
                    attribute = packageNode.Attributes["r2"];
                    if ((this.r2 == null) || (this.r2 == string.Empty))
                    {
                        this.r2 = attribute.Value;
                    }
                    attribute = packageNode.Attributes["r3"];
                    if ((this.r3 == null) || (this.r3 == string.Empty))
                    {
                        this.r3 = attribute.Value;
                    }
                    attribute = packageNode.Attributes["r4"];
                    if ((this.r4 == null) || (this.r4 == string.Empty))
                    {
                        r4 = attribute.Value;
                    }
                    attribute = packageNode.Attributes["r5"];
                    if ((this.r5 == null) || (this.r5 == string.Empty))
                    {
                        r5 = attribute.Value;
                    }
                    attribute = packageNode.Attributes["r6"];
                    if ((this.r6 == null) || (this.r6 == string.Empty))
                    {
                        r6 = attribute.Value;
                    }
                    attribute = packageNode.Attributes["r7"];
                    if ((this.r7 == null) || (this.r7 == string.Empty))
                    {
                        r7 = attribute.Value;
                    }
                    attribute = packageNode.Attributes["r8"];
                    if ((this.r8 == null) || (this.r8 == string.Empty))
                    {
                        r8 = attribute.Value;
                    }
                    attribute = packageNode.Attributes["r9"];
                    if ((this.r9 == null) || (this.r9 == string.Empty))
                    {
                        r9 = attribute.Value;
                    }

                    // Each status value is parsed in its own try block, so one bad element does
                    // not discard the others. An empty or absent installedTime leaves MinValue.
                    try
                    {
                        this.installedTime = DateTime.Parse(packageNode.SelectSingleNode("installedTime").InnerText);
                    }
                    catch
                    {
                    }
                    try
                    {
                        this.isPresented = bool.Parse(packageNode.SelectSingleNode("isPresented").InnerText);
                    }
                    catch
                    {
                        this.isPresented = true;
                    }
                    try
                    {
                        this.isHidden = bool.Parse(packageNode.SelectSingleNode("isHidden").InnerText);
                    }
                    catch
                    {
                        this.isHidden = false;
                    }
                    try
                    {
                        this.currentIgnoreTimes = int.Parse(packageNode.SelectSingleNode("currentIgnoreTimes").InnerText);
                    }
                    catch
                    {
                        this.currentIgnoreTimes = 0;
                    }
                    try
                    {
                        // Enum.TryParse does not throw on bad text; it sets fpStatus to the
                        // default member, START. It is case-sensitive, so "good" loads as START,
                        // while "GOOD" or the number "1" loads as GOOD. Only an absent element
                        // reaches the catch.
                        Enum.TryParse(packageNode.SelectSingleNode("fpStauts").InnerText, out fpStatus);
                    }
                    catch
                    {
                        this.fpStatus = FixpackStatus.START;
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.UpdateItem::GetPackageStatus()", ex);
            }
            UpdaterEnvironment.XmlMutex.ReleaseMutex();
        }

        /// <summary>
        /// Blocks the finalizer thread until every diagnose, install or post operation still in
        /// flight has Set its flag. Flags that were never created are skipped, and the download
        /// flag is not waited on.
        /// </summary>
        ~UpdateItem()
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::~UpdateItem()");
            // avoid DownLoadManager segmentation fault
            if (_diagnoseManualResetEvent != null)
            {
                _diagnoseManualResetEvent.Wait();
            }
            if (_installManualResetEvent != null)
            {
                _installManualResetEvent.Wait();
            }
            if (_postManualResetEvent != null)
            {
                _postManualResetEvent.Wait();
            }
        }

        // Properties

        public string ObjectId
        {
            // The string properties below follow one pattern. A null field is replaced by an empty
            // string in the field itself, and the trimmed value is returned. For example, " 1.2 "
            // reads as "1.2", while the stored field keeps its spaces.
            get
            {
                if (objId == null)
                {
                    objId = string.Empty;
                }
                return objId.Trim();
            }
        }

        public string FileId
        {
            get
            {
                if (this.fileId == null)
                {
                    this.fileId = string.Empty;
                }
                return fileId.Trim();
            }
        }

        public string RO
        {
            get
            {
                if (ro == null)
                {
                    ro = string.Empty;
                }
                return ro.Trim();
            }
        }

        public string RA
        {
            get
            {
                if (ra == null)
                {
                    ra = string.Empty;
                }
                return ra.Trim();
            }
        }

        public string R2
        {
            get
            {
                if (r2 == null)
                {
                    r2 = string.Empty;
                }
                return r2.Trim();
            }
        }

        public string R3
        {
            get
            {
                if (r3 == null)
                {
                    r3 = string.Empty;
                }
                return r3.Trim();
            }
        }

        public string R4
        {
            get
            {
                if (r4 == null)
                {
                    r4 = string.Empty;
                }
                return r4.Trim();
            }
        }

        public string R5
        {
            get
            {
                if (r5 == null)
                {
                    r5 = string.Empty;
                }
                return r5.Trim();
            }
        }

        public string R6
        {
            get
            {
                if (r6 == null)
                {
                    r6 = string.Empty;
                }
                return r6.Trim();
            }
        }

        public string R7
        {
            get
            {
                if (r7 == null)
                {
                    r7 = string.Empty;
                }
                return r7.Trim();
            }
        }

        public string R8
        {
            get
            {
                if (r8 == null)
                {
                    r8 = string.Empty;
                }
                return r8.Trim();
            }
        }

        /// <summary>
        /// Derived on every read from the trimmed r9 text, with exact string matching. For example,
        /// " 3 " gives TWOPHASEFORCE, while "03" gives UNSUPPORTED.
        /// </summary>
        public R9TypeEnum R9
        {
            get
            {
                R9TypeEnum _r9Type = R9TypeEnum.UNSUPPORTED;
                if (r9 == null)
                {
                    r9 = string.Empty;
                }
                switch (r9.Trim())
                {
                    case "2":
                        _r9Type = R9TypeEnum.TWOPHASENOTFORCE;
                        break;
                    case "3":
                        _r9Type = R9TypeEnum.TWOPHASEFORCE;
                        break;
                    default:
                        break;
                }
                return _r9Type;
            }
        }

        public string Version
        {
            get
            {
                if (version == null)
                {
                    version = string.Empty;
                }
                return version.Trim();
            }
        }

        public string InstallFile
        {
            get
            {
                if (installFile == null)
                {
                    installFile = string.Empty;
                }
                return installFile.Trim();
            }
        }

        /// <summary>
        /// Parsed on every read. An empty, negative, non-numeric or too-large value is logged and
        /// read as 0. For example, "1048576" gives 1048576, but "-5" or "5 MB" gives 0.
        /// </summary>
        public uint FileSize
        {
            get
            {
                uint _fileSize = 0;
                try
                {
                    if (fileSize == null)
                    {
                        fileSize = string.Empty;
                    }
                    _fileSize = uint.Parse(fileSize.Trim());
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.UpdateItem::FileSize()", ex);
                    _fileSize = 0;
                }
                return _fileSize;
            }
        }

        /// <summary>
        /// Each read loads Fixpack-D's fpex.xml through GetFPShutdown, and a true Config/Shutdown
        /// value overrides the reboot field. Otherwise only an exact "Y" after trimming means
        /// REBOOT, so "y" or "yes" mean NONEED. When the D folder has no readable fpex.xml,
        /// GetFPShutdown returns false and the reboot field decides.
        /// </summary>
        public RebootTypeEnum Reboot
        {
            get
            {
                if (reboot == null)
                {
                    reboot = string.Empty;
                }
                if (this.GetFPShutdown() == true)
                {
                    return RebootTypeEnum.SHUTDOWN;
                }
                else
                {
                    if (reboot.Trim()=="Y")
                    {
                        return RebootTypeEnum.REBOOT;
                    }
                    else
                    {
                        return RebootTypeEnum.NONEED;
                    }
                }
            }
        }

        public string UpgradeClass
        {
            get
            {
                if (upgradeClass == null)
                {
                    upgradeClass = string.Empty;
                }
                return upgradeClass.Trim();
            }
        }

        public string DisplayName
        {
            get
            {
                if (displayName == null)
                {
                    displayName = string.Empty;
                }
                return displayName.Trim();
            }
        }

        public string ExecuteCmd
        {
            get
            {
                if (executeCmd == null)
                {
                    executeCmd = string.Empty;
                }
                return executeCmd.Trim();
            }
        }

        public string Publisher
        {
            get
            {
                if (publisher == null)
                {
                    publisher = string.Empty;
                }
                return publisher.Trim();
            }
        }

        public string Desctiption
        {
            get
            {
                if (desctiption == null)
                {
                    desctiption = string.Empty;
                }
                return desctiption.Trim();
            }
        }

        /// <summary>
        /// Parsed on every read. An empty or malformed guid is logged and returns Guid.Empty, so
        /// report entries that call this property are still produced rather than throwing.
        /// </summary>
        public Guid Guid
        {
            get
            {
                Guid _guid = Guid.Empty;
                try
                {
                    
                    if (guid == null)
                    {
                        guid = string.Empty;
                    }
                    _guid = Guid.Parse(guid.Trim());
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.UpdateItem::Guid()", ex);
                    _guid = Guid.Empty;
                }
                return _guid;
            }
        }

        /// <summary>
        /// Only an exact "P" after trimming maps to FIXPACK; "p" or "PP" give UNKNOWN.
        /// </summary>
        public InstallTypeEnum InstallType
        {
            get
            {
                if (installType == null)
                {
                    installType = string.Empty;
                }
                InstallTypeEnum _installType = InstallTypeEnum.UNKNOWN;
                switch (installType.Trim())
                {
                    case "P":
                        _installType = InstallTypeEnum.FIXPACK;
                        break;
                    default:
                        _installType = InstallTypeEnum.UNKNOWN;
                        break;
                }
                return _installType;
            }
        }

        /// <summary>
        /// True only when Fixpack-D's fpex.xml loads and has a SelfUpgrade element under
        /// FixpackExtension. The element's content is ignored, and an absent or malformed file
        /// gives false.
        /// </summary>
        private bool IsSelfUpgrade()
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::IsSelfUpgrade()");
            bool isSelfUpgrdae = false;
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(FPDExLocalFilePath);
                object node = xmldoc.SelectSingleNode("/FixpackExtension/SelfUpgrade");
                if (node != null)
                {
                    isSelfUpgrdae = true;
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.UpdateItem::IsSelfUpgrade()", ex);
            }
            return isSelfUpgrdae;
        }

        /// <summary>
        /// Read from Fixpack-D's fpex.xml on every access; the value is not cached.
        /// </summary>
        public int MaximumIgnoreTimes
        {
            get
            {
                return this.GetMaximumIgnoreTimes();
            }
        }

        private int GetMaximumIgnoreTimes()
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::GetMaximumIgnoreTimes()");
            // 5 is returned whenever the file, the UserBehaviors/MaximumIgnoreTimes element or a
            // readable integer in it is absent. int.Parse accepts surrounding whitespace and a
            // sign, so " -1 " is returned as -1.
            int maxIgnoreTimes = 5;
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(FPDExLocalFilePath);
                maxIgnoreTimes = int.Parse(xmldoc.SelectSingleNode("/FixpackExtension/UserBehaviors/MaximumIgnoreTimes").InnerText);
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.UpdateItem::GetMaximumIgnoreTimes()", ex);
            }
            return maxIgnoreTimes;
        }

        /// <summary>
        /// Get the fpd file lists need to be validated to avoid them being through away
        /// </summary>
        /// <returns></returns>
        private string[] GetfpdFileList()
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::GetfpdFileList()");
            // Each File entry's text is joined to the D folder, so "bin\a.dll" becomes the D
            // folder plus bin\a.dll, and a rooted entry replaces the folder. An unreadable file
            // gives an empty array, and an error partway through keeps the entries already added.
            List<string> fileList = new List<string>();
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(FPDExLocalFilePath);
                XmlNodeList fNames = xmldoc.SelectNodes("/FixpackExtension/Validation/Files/File");
                foreach (XmlNode n in fNames)
                {
                    fileList.Add(Path.Combine(FPDLocalDirPath, n.InnerText));
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.UpdateItem::GetfpdFileList()", ex);
            }
            return fileList.ToArray();
        }

        private string GetfpdCypher()
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::GetfpdCypher()");
            // Returns the Validation/Pattern text, or an empty string when the file or element is
            // absent; Diagnostic passes it to Launch together with the file list.
            string cypher = string.Empty;
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(FPDExLocalFilePath);
                cypher = xmldoc.SelectSingleNode("/FixpackExtension/Validation/Pattern").InnerText;
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.UpdateItem::GetfpdCypher()", ex);
            }
            return cypher;
        }

        /// <summary>
        /// Get the fpb file lists need to be validated to avoid them being through away
        /// </summary>
        /// <returns></returns>
        private string[] GetfpbFileList()
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::GetfpbFileList()");
            // Same as GetfpdFileList, but it reads Fixpack-B's fpex.xml and joins each entry to
            // the B folder; Install and RunPostCommand both use the result.
            List<string> fileList = new List<string>();
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(FPBExLocalFilePath);
                XmlNodeList fNames = xmldoc.SelectNodes("/FixpackExtension/Validation/Files/File");
                foreach (XmlNode n in fNames)
                {
                    fileList.Add(Path.Combine(FPBLocalDirPath, n.InnerText));
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.UpdateItem::GetfpbFileList()", ex);
            }
            return fileList.ToArray();
        }

        public string GetFixpackID()
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::GetFixpackID()");
            // The literal fallback is returned whenever FixpackInfo.xml in the D folder, or its ID
            // element, cannot be read. Callers cannot tell it apart from a real ID.
            string fixpackId = "Fixpack2-999";
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(LocalFixpackInfoPath);
                fixpackId = xmldoc.SelectSingleNode("/FixpackInfo/ID").InnerText;
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.UpdateItem::GetFixpackID()", ex);
            }
            return fixpackId;
        }

        private string GetfpbCypher()
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::GetfpbCypher()");
            // Same as GetfpdCypher, read from Fixpack-B's fpex.xml; both install and post launches
            // use it.
            string cypher = string.Empty;
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(FPBExLocalFilePath);
                cypher = xmldoc.SelectSingleNode("/FixpackExtension/Validation/Pattern").InnerText;
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.UpdateItem::GetfpbCypher()", ex);
            }
            return cypher;
        }

        private bool GetFPShutdown()
        {
            LogDebug.Log.t("LiveUpdater.UpdateItem::GetFPShutdown()");
            // bool.Parse accepts true or false in any letter case, with surrounding whitespace.
            // Any other text, or an absent element, is logged and read as false.
            bool fpShutdown = false;
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(FPDExLocalFilePath);
                fpShutdown = bool.Parse(xmldoc.SelectSingleNode("/FixpackExtension/Config/Shutdown").InnerText);
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.UpdateItem::GetFPShutdown()", ex);
            }
            return fpShutdown;
        }

        public string FPDRemoteFilePath
        {
            get
            {
                try
                {
                    // Worked example: "Application\Fixpack\ABCDEFGHIJKLMNOPQR\setup.exe" is
                    // lowercased, and the 18 characters after the 20-character head give
                    // "abcdefghijklmnopqr". The head becomes "application/fixpack/", so the result
                    // is the remote base path plus
                    // "application/fixpack/abcdefghijklmnopqr/Fixpack-D.zip". Only the head's
                    // length is used; its text is not compared. A null installFile, or one shorter
                    // than 38 characters, is logged and returns an empty string.
                    string path = this.installFile;
                    // Lowercasing uses a fixed culture, so the result does not depend on the
                    // machine's current culture.
                    path = path.ToLower(new CultureInfo("en-US", false)); // ZH-CN, en-US
                    string headString = @"application\fixpack\";
                    string postString = path.Substring(headString.Length, 18); // 基准化年月日
                    path = path.Substring(0, headString.Length);
                    return UpdaterEnvironment.DowaloadRemoteBasePath + path.Replace('\\', '/') + postString + @"/Fixpack-D.zip";
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.UpdateItem::FPDRemoteFilePath", ex);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Uses the raw objId rather than the trimmed ObjectId. For objId "7" the result is
        /// LocalDownloadDirPath\7\D, the folder Diagnostic downloads into, whose fpex.xml feeds
        /// most of the XML lookups in this class.
        /// </summary>
        public string FPDLocalDirPath
        {
            get
            {
                return Path.Combine(UpdaterEnvironment.LocalDownloadDirPath,
                    this.objId, "D");
            }
        }

        public string FPDExLocalFilePath
        {
            get
            {
                return Path.Combine(this.FPDLocalDirPath, @"fpex.xml");
            }
        }

        public string FPBRemoteFilePath
        {
            get
            {
                try
                {
                    // Built exactly like FPDRemoteFilePath except for the archive name, so both
                    // share the 38-character minimum and the empty-string result on failure. Any
                    // change to the parsing must be made in both properties.
                    string path = this.installFile;
                    path = path.ToLower(new CultureInfo("en-US", false)); // ZH-CN, en-US
                    string headString = @"application\fixpack\";
                    string postString = path.Substring(headString.Length, 18); // 基准化年月日
                    path = path.Substring(0, headString.Length);
                    return UpdaterEnvironment.DowaloadRemoteBasePath + path.Replace('\\', '/') + postString + @"/Fixpack-B.zip";
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.UpdateItem::FPBRemoteFilePath", ex);
                    return string.Empty;
                }
            }
        }

        public string FPBLocalDirPath
        {
            get
            {
                // The sibling of the D folder under the same objId folder; Download writes here,
                // and the install and post commands run from here.
                return Path.Combine(UpdaterEnvironment.LocalDownloadDirPath,
                    this.objId, "B");
            }
        }

        public string FPBExLocalFilePath
        {
            get
            {
                return Path.Combine(this.FPBLocalDirPath, @"fpex.xml");
            }
        }

        public string LocalFixpackInfoPath
        {
            get
            {
                // Lives in the D folder, so GetFixpackID can only succeed after a diagnosis
                // download.
                return Path.Combine(this.FPDLocalDirPath, @"FixpackInfo.xml");
            }
        }

        public string LocalExecuteCmdD
        {
            get
            {
                // The check script always has this fixed name in the D folder.
                return Path.Combine(this.FPDLocalDirPath, @"FpCheck.bat");
            }
        }

        public string LocalExecuteCmd
        {
            get
            {
                // Uses the raw, untrimmed executeCmd. Path.Combine returns executeCmd unchanged
                // when it is rooted, and Install tests the result with IsPathInsideDir before
                // launching it.
                return Path.Combine(this.FPBLocalDirPath, this.executeCmd);
            }
        }

        public string LocalExecuteCmdPost
        {
            get
            {
                return Path.Combine(this.FPBLocalDirPath, @"FpPost.bat");
            }
        }

        public string LocalFolderPath
        {
            get
            {
                return Path.Combine(UpdaterEnvironment.LocalDownloadDirPath, this.objId);
            }
        }

        public DateTime InstalledTime
        {
            get
            {
                // MinValue when no install time has been recorded or loaded.
                return this.installedTime;
            }
        }

        public FixpackStatus FPStatus
        {
            get
            {
                // Read-only from outside. Inside this class it changes in the launch callbacks and
                // in GetPackageStatus.
                return this.fpStatus;
            }
        }

        /// <summary>
        /// Get and set the update item is present or not
        /// </summary>
        public bool IsPresented
        {
            get
            {
                return this.isPresented;
            }
            // Every assignment rewrites the metadata file at once through SetPackageStatus, even
            // when the value is unchanged. Internal code sets the field directly and persists it
            // with its own SetPackageStatus calls.
            set
            {
                this.isPresented = value;
                this.SetPackageStatus();
            }
        }

        /// <summary>
        /// Update item is hidden from user or not
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return this.isHidden;
            }
            // Persisted immediately, like IsPresented. Nothing else in this class reads isHidden;
            // it is only stored and loaded.
            set
            {
                this.isHidden = value;
                this.SetPackageStatus();
            }
        }

        /// <summary>
        /// Determine the local FPB directory exists or not
        /// </summary>
        public bool DoesFPBFileExist
        {
            get
            {
                // Checks only that the folder exists, not any file inside it, so an empty or
                // partly filled B folder still reads true.
                return Directory.Exists(this.FPBLocalDirPath);
            }
        }

        /// <summary>
        /// Determine the local FPD directory exists or not;
        /// when fpbfilename == 00
        /// </summary>
        public bool DoesFPDFileExist
        {
            get
            {
                // Like DoesFPBFileExist, this checks only for the D folder itself.
                return Directory.Exists(this.FPDLocalDirPath);
            }
        }

        public int CurrentIgnoreTimes
        {
            get
            {
                return this.currentIgnoreTimes;
            }
            // The value is not checked against MaximumIgnoreTimes; whatever is assigned, negative
            // values included, is stored and persisted.
            set
            {
                this.currentIgnoreTimes = value;
                this.SetPackageStatus();
            }
        }
    }
}

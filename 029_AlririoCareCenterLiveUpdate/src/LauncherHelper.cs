/*
 * Checks a downloaded package against a DSA signature and, if it passes, hands its executable to a
 * worker thread that launches it through a named-pipe service, with results reported through the
 * LaunchCompleted event. Launch runs three checks, points a file watcher at the executable's
 * folder and queues Worker. Worker takes a static mutex, so launches from every Launcher instance
 * run one at a time, and sets resetEvent once it holds that mutex. Results arrive by two paths:
 * Worker raises EXITFAILED if the launch call throws, and OnRenamed raises EXITSUCCEEDED when
 * ReturnCodeInfo.ini is renamed with all three return values filled in.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Threading;
using System.Collections;
using LogDebug;
using Alririo.CareCenter.ACCUtilities;
namespace Alririo.CareCenter.LiveUpdate
{
    public delegate void LaunchCompletedHandler(LaunchCompletedEventArgs e);

    /// <summary>
    /// Result of a launch attempt, read through getter methods. The message carries exception text
    /// for EXITFAILED and is empty for EXITSUCCEEDED.
    /// </summary>
    public class LaunchCompletedEventArgs:EventArgs
    {
        /// <summary>
        /// The INVOKESUCCEEDED initializer is always replaced by the constructor's argument.
        /// </summary>
        private LaunchErrorCode _enErrorCode = LaunchErrorCode.INVOKESUCCEEDED;
        private String _strProcessPath;
        private Int32 _iExitCode;
        private DateTime _exitTime;
        private String _strMsg;
        public LaunchCompletedEventArgs(LaunchErrorCode errorCode, String processPath, Int32 exitCode, DateTime exitTime, String msg)
        {
            this._enErrorCode = errorCode;
            this._strProcessPath = processPath;
            this._iExitCode = exitCode;
            this._exitTime = exitTime;
            this._strMsg = msg;
        }

        public LaunchErrorCode GetErrorCode()
        {
            return _enErrorCode;
        }
        public Int32 GetExitCode()
        {
            return _iExitCode;
        }
        public String GetProcessPath()
        {
            return _strProcessPath;
        }
        public DateTime GetExitTime()
        {
            return _exitTime;
        }
        public String GetMessage()
        {
            return _strMsg;
        }
        /// <summary>
        /// Values skip 1. INVOKE codes are returned directly by Launch, while EXIT codes arrive
        /// only through the LaunchCompleted event.
        /// </summary>
        public enum LaunchErrorCode
        {
            INVOKESUCCEEDED = 0,
            INVOKEFAILED = 2,
            EXITSUCCEEDED = 3,
            EXITFAILED = 4,
        }
    }

    public class Launcher
    {
        /// <summary>
        /// The private backing field lets OnRenamed and Worker raise the event directly. It is null
        /// while nobody has subscribed, which is why each raise checks it first.
        /// </summary>
        private event LaunchCompletedHandler launchCompleted;
        public event LaunchCompletedHandler LaunchCompleted
        {
            add { this.launchCompleted += value; }
            remove { this.launchCompleted -= value; }
        }
        private System.Diagnostics.Process p = null;
        /// <summary>
        /// Static, so Worker calls across all Launcher instances in the process are serialized.
        /// WaitOne and ReleaseMutex run on the same worker thread, as a Mutex requires.
        /// </summary>
        private static Mutex jobMutex = new Mutex();
        /// <summary>
        /// Created lazily by Launch and reset on each later call. Worker sets it once it owns
        /// jobMutex, and that is what waitToFork waits for.
        /// </summary>
        private ManualResetEventSlim resetEvent;
        /// <summary>
        /// One watcher per Launcher, pointed at the executable's folder again on each Launch.
        /// </summary>
        FileSystemWatcher watcher = new FileSystemWatcher();
        ReadWriteIni _pReadWriteIni = new ReadWriteIni();
        public Launcher()
        {
            
        }

        /// <summary>
        /// Returns true only if the signature in cypher matches the files, leaving out any named
        /// fpex.xml. Any exception, such as a missing file or bad Base64, is logged and yields
        /// false. Each file gets a RIPEMD-160 hash, the hashes are joined in sorted path order, and
        /// the result is hashed with SHA-1. For example, three files give 3 × 20 = 60 bytes,
        /// reduced to one 20-byte SHA-1 value.
        /// </summary>
        public bool VerifyFolderDSA(String[] includedFiles, String cypher)
        {
            String[] sorted;
            LogDebug.Log.t("LiveUpdater.Launcher::VerifyFolderDSA()");
            try
            {
                //First sort filenames according to ACII order
                sorted = includedFiles;
                // Array.Sort on strings uses the current culture's comparer, so switching to en-US
                // gives the same file order, and so the same digest, on every machine. sorted is
                // the caller's own array, so includedFiles is left sorted.
                var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                Array.Sort(sorted);
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                //Hash all files using RIPEMD160
                RIPEMD160 ripemd160 = RIPEMD160Managed.Create();
                ArrayList hashList = new ArrayList();
                for (int i = 0; i < sorted.Length; ++i)
                {
                    // Matched by file name alone, exact case, in any folder.
                    if (Path.GetFileName(sorted[i]).Equals("fpex.xml"))
                    {
                        continue;
                    }
                    FileStream fs = new FileStream(sorted[i], FileMode.Open, FileAccess.Read);
                    fs.Position = 0;
                    byte[] tmpHash = ripemd160.ComputeHash(fs);
                    for (long j = 0; j < tmpHash.LongLength; ++j)
                    {
                        hashList.Add(tmpHash[j]);
                    }
                    fs.Close();
                }
                // ArrayList boxes each byte, and ToArray(typeof(byte)) unboxes them back into one
                // contiguous buffer.
                byte[] toVerify = (byte[])hashList.ToArray(typeof(byte));

                SHA1 sha1 = SHA1Managed.Create();

                byte[] toVerifyHash = sha1.ComputeHash(toVerify);
                int keysize = 1024;
                DSACryptoServiceProvider dsa = new DSACryptoServiceProvider(keysize);
                DSASignatureFormatter DSAFormatter = new DSASignatureFormatter(dsa);
                DSAFormatter.SetHashAlgorithm("SHA1");
                // The public key is read as ASCII XML from the configured path and imported with
                // FromXmlString, replacing the 1024-bit key the provider was built with.
                StreamReader sr = new StreamReader(new FileStream(UpdaterEnvironment.PublickeyLocalPath, FileMode.Open), Encoding.ASCII);
                String publickey = sr.ReadToEnd();
                sr.Close();
                dsa.FromXmlString(publickey);
                String signature = cypher;
                byte[] signature_binary = System.Convert.FromBase64String(signature);
                // VerifySignature receives the decoded bytes in reverse order, so cypher must hold
                // the signature with its bytes reversed relative to the form VerifySignature
                // checks.
                Array.Reverse(signature_binary);
                return dsa.VerifySignature(toVerifyHash, signature_binary);
            }
            catch (System.Exception e)
            {
                LogDebug.Log.d("LiveUpdater.Launcher::VerifyFolderDSA()", e);
            }
            return false;
        }

        /// <summary>
        /// Fork a thread to launch file in executablePath.
        /// </summary>
        /// <param name="executablePath">Executable file</param>
        /// <param name="includedFiles">All files to be verified</param>
        /// <param name="cypher">The signature can been used to verify includedFiles</param>
        /// <returns></returns>
        public LaunchCompletedEventArgs.LaunchErrorCode Launch(String executablePath, String[] includedFiles, String cypher, bool waitToFork = false)
        {
            LogDebug.Log.t("LiveUpdater.Launcher::Launch()");
            try
            {
                // INVOKESUCCEEDED only means the worker was queued, and the outcome comes later
                // through LaunchCompleted. The event is reset here so that waitToFork waits for
                // this call's Worker, not for a signal left by an earlier one.
                if (this.resetEvent == null)
                {
                    this.resetEvent = new ManualResetEventSlim(false);
                }
                else
                {
                    this.resetEvent.Reset();
                }

                // Each of the three checks below deletes the executable's whole folder recursively
                // before returning INVOKEFAILED. A failed delete is only logged.
                if (File.Exists(executablePath) == false)
                {
                    // Cleaning task - Remove all download fixpack
                    try
                    {
                        Directory.Delete(Path.GetDirectoryName(executablePath), true);
                    }
                    catch (System.Exception e)
                    {
                        LogDebug.Log.d("LiveUpdater.Launcher::Launch()", e);
                    }
                    LogDebug.Log.d("LiveUpdater.Launcher::Launch(): " + executablePath + " doesn't exist.");
                    return LaunchCompletedEventArgs.LaunchErrorCode.INVOKEFAILED;
                }
                // Contains compares strings exactly, so executablePath must appear in
                // includedFiles with identical spelling and case.
                if (includedFiles.Contains(executablePath) == false)
                {
                    // Cleaning task - Remove all download fixpack
                    try
                    {
                        Directory.Delete(Path.GetDirectoryName(executablePath), true);
                    }
                    catch (System.Exception e)
                    {
                        LogDebug.Log.d("LiveUpdater.Launcher::Launch()", e);
                    }
                    LogDebug.Log.d("LiveUpdater.Launcher::Launch(): " + executablePath + " is not contained in includedFiles.");
                    return LaunchCompletedEventArgs.LaunchErrorCode.INVOKEFAILED;
                }
                // VerifyFolderDSA sorts includedFiles in place, after the Contains check has
                // already used it.
                if (VerifyFolderDSA(includedFiles, cypher) == false)
                {
                    // Cleaning task - Remove all download fixpack
                    try
                    {
                        Directory.Delete(Path.GetDirectoryName(executablePath), true);
                    }
                    catch (System.Exception e)
                    {
                        LogDebug.Log.d("LiveUpdater.Launcher::Launch()", e);
                    }
                    LogDebug.Log.d("LiveUpdater.Launcher::Launch(): Verify failed");
                    return LaunchCompletedEventArgs.LaunchErrorCode.INVOKEFAILED;
                }
                // The arguments are always empty and the window hidden. These settings go as they
                // are to the named-pipe launcher in Worker.
                string commandArguments = string.Empty;
                ProcessStartInfo processStartInfo
                    = new ProcessStartInfo(executablePath);
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processStartInfo.WorkingDirectory = Path.GetDirectoryName(executablePath);
                processStartInfo.Arguments = commandArguments;
                processStartInfo.UseShellExecute = false;
                processStartInfo.CreateNoWindow = true;
                // Set up before Worker is queued, so the folder is already watched when the
                // launched process can first write its return file.
                watcher.Path = Path.GetDirectoryName(executablePath);
                watcher.Filter = "ReturnCodeInfo.ini";
                watcher.Renamed += new RenamedEventHandler(OnRenamed);
                watcher.EnableRaisingEvents = true;
                // Call thread pool in order to prevent Unmanaged Exception crash in our ACC agent program
                try
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(Worker), (object)processStartInfo);
                }
                catch (NotSupportedException e)
                {
                    LogDebug.Log.d("LiveUpdater.Launcher::Launch()", e);
                    // Maybe it's a STAThread, try to fork a new thread
                    try
                    {
                        new Thread(new ParameterizedThreadStart(Worker)).Start(processStartInfo);
                    }
                    catch (System.Exception e2)
                    {
                        LogDebug.Log.d("LiveUpdater.Launcher::Launch()", e2);
                        return LaunchCompletedEventArgs.LaunchErrorCode.INVOKEFAILED;
                    }
                }
                // wait until mutex was successfully to catch
                if (waitToFork)
                {
                    // If another launch still holds jobMutex, this also waits for that launch to
                    // finish.
                    this.resetEvent.Wait();
                }
            }
            catch (System.Exception e)
            {
                LogDebug.Log.d("LiveUpdater.Launcher::Launch()", e);
                return LaunchCompletedEventArgs.LaunchErrorCode.INVOKEFAILED;
            }
            return LaunchCompletedEventArgs.LaunchErrorCode.INVOKESUCCEEDED;
        }

        /// <summary>
        /// Reads Name, ExitCode and ExitTime from the ReturnInfo section of the return file in the
        /// renamed file's folder. It raises the event only when all three are non-empty, and
        /// otherwise raises nothing. ExitCode must parse as an Int32 and ExitTime as a date in the
        /// current culture; for example, ExitCode=0 gives exit code 0.
        /// </summary>
        private void OnRenamed(object source, FileSystemEventArgs e)
        {
            String str_fileName = _pReadWriteIni.GetIni_ForUpdate(Path.GetDirectoryName(e.FullPath), "ReturnInfo", "Name");
            String str_exitCode = _pReadWriteIni.GetIni_ForUpdate(Path.GetDirectoryName(e.FullPath), "ReturnInfo", "ExitCode");
            String str_procExitTime = _pReadWriteIni.GetIni_ForUpdate(Path.GetDirectoryName(e.FullPath), "ReturnInfo", "ExitTime");
            LogDebug.Log.d("str_fileName:" + str_fileName + " str_exitCode:" + str_exitCode + " str_procExitTime:" + str_procExitTime);
            if (str_fileName != String.Empty && str_exitCode != String.Empty && str_procExitTime != String.Empty)
            {
                Int32 exitCode = Int32.Parse(str_exitCode);
                DateTime exitTime = System.Convert.ToDateTime(str_procExitTime);
                LogDebug.Log.d("all of it is not empty");
                if (launchCompleted != null)
                {
                    // EXITSUCCEEDED is used whatever the exit code is, so subscribers judge
                    // success by GetExitCode. The process path reported is the Name value from the
                    // file.
                    launchCompleted(new LaunchCompletedEventArgs(LaunchCompletedEventArgs.LaunchErrorCode.EXITSUCCEEDED, 
                                                                        str_fileName, 
                                                                        exitCode, 
                                                                        exitTime,
                                                                        ""));
                }
                else
                {
                    LogDebug.Log.t("launchCompleted == null");
                }
            }
        }

        /// <summary>
        /// Runs on a pool or dedicated thread with the ProcessStartInfo built by Launch. It holds
        /// jobMutex for the whole launch call, so a second Worker blocks at WaitOne until this one
        /// releases it.
        /// </summary>
        private void Worker(Object obj)
        {
            LogDebug.Log.t("LiveUpdater.Launcher::Worker()");
            jobMutex.WaitOne();
            if (this.resetEvent != null)
            {
                // resetEvent is set only after the mutex is owned, which lets Launch's waitToFork
                // return once this launch has its turn.
                this.resetEvent.Set();
            }
            ProcessStartInfo pInfo = (ProcessStartInfo)obj;
            LogDebug.Log.d("LiveUpdater.Launcher::Worker(): Process started.(" + pInfo.FileName + ")");
            try
            {
                // We call namedpipe to launch exe, since SYSTEM can't launch exe to session 1.
                NamePipeManagement.Instance.LaunchProc(pInfo, false, true);
            }
            catch (Exception e)
            {
                //don't start running
                LogDebug.Log.d("LiveUpdater.Launcher::Worker()", e);
                // On failure the event carries EXITFAILED, exit code -1, an empty path and the
                // exception text as its message. On success Worker raises nothing, and the result
                // comes from OnRenamed.
                if (this.launchCompleted != null)
                {
                    this.launchCompleted(  new LaunchCompletedEventArgs(LaunchCompletedEventArgs.LaunchErrorCode.EXITFAILED,
                                                                        String.Empty,
                                                                        -1,
                                                                        DateTime.Now,
                                                                        e.ToString()));
                }
            }
            LogDebug.Log.d("LiveUpdater.Launcher::Worker(): Process finished.(" + pInfo.FileName + ")");
            // Reached on both paths, because the catch swallows the launch exception.
            jobMutex.ReleaseMutex();
        }
    }
}

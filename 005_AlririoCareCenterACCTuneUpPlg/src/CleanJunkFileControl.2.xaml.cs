/*
 * Drives a WPF page that shows how many bytes of recycle-bin, temp-file and browser-cache junk
 * exist, lets the user tick which categories count, and cleans the ticked ones. Sizes come
 * straight from CleanJunkFileManager when Get_IS_S_Mode_Result is true. Otherwise they are read
 * from ReadWriteIni after NamePipeManagement is asked to recompute them. Either way they are
 * pushed into four CleanJunkFileData objects bound to the view. A five-second timer, the checkbox
 * handlers and a monitor status callback run their work on thread-pool threads, which record
 * themselves in shared Thread fields so Update, ExistsCheckingThread and Release can tell what is
 * still running. Every enable or disable of the button, checkboxes and status images goes through
 * ApplyCleaningStyle, which marshals onto the dispatcher.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using LogDebug;

using Monitor_daNetLib4;
using Alririo.CareCenter.ACCUIElements.Dialog;
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCUtilities;

using ACCPipes;




namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// Interaction logic for CleanJunkFileControl.xaml
    /// </summary>
    public partial class CleanJunkFileControl : PageControl
    {
        /// <summary>
        /// Prefix put in front of log messages and passed to StopThread to identify this control.
        /// </summary>
        private static string NAME = "[CleanJunkFileConrtol] ";

        /// <summary>
        /// The first object holds the bound total shown in tb_SizeNum and the other three hold the
        /// per-category values bound to their panels; the total object is also the lock the three
        /// checkbox worker threads share.
        /// </summary>
        private CleanJunkFileData _pCleanJunkFileData, _pCleanJunkFileBrowserCacheData, _pCleanJunkFileTempFilesData, _pCleanJunkFileRecycleBinData;
        /// <summary>
        /// Last byte count per category; after a check or a recalculation of a ticked category it
        /// holds the value rebuilt from that category's size and unit, which is exactly the amount
        /// the Unchecked handlers later subtract from the total.
        /// </summary>
        private long _longSizeRecycle, _longSizeTemp, _longSizeBrowser;

        /// <summary>
        /// Workers are pool threads that store Thread.CurrentThread here on entry and clear the
        /// field on exit, so a non-null field means Update, ExistsCheckingThread and Release treat
        /// that job as running.
        /// </summary>
        private Thread m_threadCleaning = null;
        public Thread m_thdCleanJunkFileInitial = null;
        private Thread _pThreadBrowserChecking = null, _pThreadTempFileChecking = null, _pThreadRecycleChecking = null;
        /// <summary>
        /// Raised from tb_SizeNum_TargetUpdated whenever the bound total changes.
        /// </summary>
        public JunkFileSizeEventHandler m_pJunkFileSizeEvent;
        /// <summary>
        /// Raised with true when Clean starts and with false when ThreadCleaning finishes.
        /// </summary>
        public TuneUpProgressEventHandler m_pTuneUpProgressEvent;

        private ReadWriteIni writeIni = new ReadWriteIni();
        /// <summary>
        /// Modes for ApplyCleaningStyle: the All variants change the button, the status images and
        /// the three checkboxes, while the ButtonOnly variants change only the button and the
        /// status images.
        /// </summary>
        enum CleaningStatus
        {
            EnableAll = 0,
            DisableAll = 1,
            EnableButtonOnly = 2,
            DisableButtonOnly = 3,
        };
        readonly TimeSpan MaxWorkerThreadTimeout = TimeSpan.FromMilliseconds(1000);

        /// <summary>
        /// Created only outside S mode; its messages re-enable the controls after a clean done on
        /// the background side.
        /// </summary>
        PipeServer _pipeServer;

        /// <summary>
        /// Fires Update immediately and then every 5000 ms until Release disposes it.
        /// </summary>
        System.Threading.Timer _timeForDriveChange = null;



        /// <summary>
        /// When set, the Loaded handler clicks the Clean button once and btn_Clean_Click skips the
        /// confirmation dialog.
        /// </summary>
        private bool _bLaunchByCortana = false;

        /// <summary>
        /// Total captured by Clean so ThreadCleaning can work out how much was removed.
        /// </summary>
        private long _longSizeBeforeDeleteJunkFiles = 0;

        private bool AlreadyInitialize;

        /// <summary>
        /// The data objects are created and bound before the worker, timer and pipe are started,
        /// since Update, ThreadInitializeData and the checkbox handlers all dereference them.
        /// </summary>
        public CleanJunkFileControl(bool bLaunchByCortana = false) : base()
        {
            InitializeComponent();

            _pCleanJunkFileData = new CleanJunkFileData(0);
            _pCleanJunkFileTempFilesData = new CleanJunkFileData(0);
            _pCleanJunkFileRecycleBinData = new CleanJunkFileData(0);
            _pCleanJunkFileBrowserCacheData = new CleanJunkFileData(0);

            tb_SizeNum.DataContext = _pCleanJunkFileData;
            sp_BrowserCache.DataContext = _pCleanJunkFileBrowserCacheData;
            sp_RecycleBins.DataContext = _pCleanJunkFileRecycleBinData;
            sp_TempFiles.DataContext = _pCleanJunkFileTempFilesData;

            // Initialisation runs on a pool thread; ApplyCleaningStyle uses Dispatcher.Invoke, so
            // it can touch the controls from there.
            System.Threading.ThreadPool.QueueUserWorkItem(ThreadInitializeData);

            try
            {
                // Registers RunningStatus for changes of the DiagnoseGlobalEnable monitor object;
                // if registration throws, the exception is dropped and the page runs without those
                // updates.
                MonitorToUICallBackTable.Instance.AddRunningStatusChangeEvent(MonitorEnums.MonitorObjectNames.DiagnoseGlobalEnable.ToString(), new MonitorToUIEvent.RunningChangeTriggerHandler(RunningStatus));
            }
            catch (Exception e)
            {
            }


            System.Threading.TimerCallback timerDeleSearch = new System.Threading.TimerCallback(Update);

            _timeForDriveChange = new System.Threading.Timer(timerDeleSearch);
            // A due time of 0 makes the first size refresh happen right away rather than after
            // five seconds.
            _timeForDriveChange.Change(0, 5000);
            // Outside S mode the sizes and the cleaning are handled on the other side of the named
            // pipe, so a listener is opened on the junk-file pipe name.
            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                _pipeServer = new PipeServer();
                _pipeServer.Listen(ACCPipes.PipeDef._ACCPipeName_JunKFileControl);
                _pipeServer.PipeMessage_BG_To_UI += _pipeServer_PipeMessage;
            }
            if (bLaunchByCortana == true)
            {
                _bLaunchByCortana = bLaunchByCortana;
            }

            Loaded += CleanJunkFileControl_Loaded;
        }


        /// <summary>
        /// Pipe callback. Outside S mode ThreadCleaning does not re-enable the controls itself, so
        /// this message, or a later Update tick, is what brings them back.
        /// </summary>
        void _pipeServer_PipeMessage(ACCPipes.RunningStatusData args)
        {
            if (! EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                Log.i("[CleanJunkFileControl] [_pipeServer_PipeMessage]");
                ApplyCleaningStyle(CleaningStatus.EnableAll, false);
            }
        }


        void CleanJunkFileControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_bLaunchByCortana == true)
            {
                // BeginInvoke queues the click to run after Loaded returns. The flag is cleared
                // only after the click has run Clean, so later manual clicks show the confirmation
                // dialog again.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    btn_Clean.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    _bLaunchByCortana = false;
                }));
            }
        }

        /// <summary>
        /// Timer callback on a pool thread. Outside S mode it first asks NamePipeManagement to
        /// recompute directory sizes, then reloads all sizes. It re-enables the controls only when
        /// no cleaning or checking thread field is set, so a tick does not unlock the page in the
        /// middle of a job.
        /// </summary>
        void Update(object state)
        {
            if (! EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                NamePipeManagement.Instance.CalDirectorySize();
            }
            CalJunkFileSize();

            if (m_threadCleaning == null && _pThreadBrowserChecking == null && _pThreadTempFileChecking == null && _pThreadRecycleChecking == null)
                ApplyCleaningStyle(CleaningStatus.EnableAll, false);
        }

        /// <summary>
        /// While the monitored object reports Running, only the button is disabled and the running
        /// image is shown. On any other status the button is re-enabled if the total is above zero,
        /// and the data is re-initialised on a pool thread.
        /// </summary>
        void RunningStatus(ACCPipes.RunningStatusData data)
        {
            if (data.Status == MonitorEnums.MonitorRunningStatus.Running)
            {
                ApplyCleaningStyle(CleaningStatus.DisableButtonOnly, false);
            }
            else
            {
                ApplyCleaningStyle(CleaningStatus.EnableButtonOnly, true, false);
                System.Threading.ThreadPool.QueueUserWorkItem(ThreadInitializeData);
            }
        }

        /// <summary>
        /// Stops each worker that is still alive through TuneupUtility.StopThread and clears its
        /// field, then disposes the timer. An exception is logged as a warning, and any steps after
        /// the failing one are skipped.
        /// </summary>
        public void Release()
        {
            try
            {
                if (m_threadCleaning != null && m_threadCleaning.IsAlive == true)
                {
                    TuneupUtility.Instance.StopThread(m_threadCleaning, NAME);
                    m_threadCleaning = null;
                }

                if (m_thdCleanJunkFileInitial != null && m_thdCleanJunkFileInitial.IsAlive == true)
                {
                    TuneupUtility.Instance.StopThread(m_thdCleanJunkFileInitial, NAME);
                    m_thdCleanJunkFileInitial = null;
                }

                if (_pThreadBrowserChecking != null && _pThreadBrowserChecking.IsAlive == true)
                {
                    TuneupUtility.Instance.StopThread(_pThreadBrowserChecking, NAME);
                    _pThreadBrowserChecking = null;
                }

                if (_pThreadRecycleChecking != null && _pThreadRecycleChecking.IsAlive == true)
                {
                    TuneupUtility.Instance.StopThread(_pThreadRecycleChecking, NAME);
                    _pThreadRecycleChecking = null;
                }


                if (_pThreadTempFileChecking != null && _pThreadTempFileChecking.IsAlive == true)
                {
                    TuneupUtility.Instance.StopThread(_pThreadTempFileChecking, NAME);
                    _pThreadTempFileChecking = null;
                }


                _timeForDriveChange.Dispose();

            }
            catch (Exception e)
            {
                Log.w(NAME + "[Release] can't release completely.", e);
            }
        }

        /// <summary>
        /// Locks the controls, makes the three category panels visible, then unlocks them; the
        /// sizes themselves are loaded by the timer's Update. The field is cleared on both the
        /// normal and the exception path, so Release does not try to stop a finished thread.
        /// </summary>
        private void ThreadInitializeData(object obj)
        {
            try
            {
                m_thdCleanJunkFileInitial = Thread.CurrentThread;
                ApplyCleaningStyle(CleaningStatus.DisableAll, false);


                Dispatcher.Invoke(new Action(() =>
                {
                    // All three panels are shown together as soon as any one of them is hidden.
                    if ((sp_BrowserCache.Visibility == System.Windows.Visibility.Hidden) || (sp_TempFiles.Visibility == System.Windows.Visibility.Hidden) || (sp_RecycleBins.Visibility == System.Windows.Visibility.Hidden))
                    {
                        sp_TempFiles.Visibility = System.Windows.Visibility.Visible;
                        sp_BrowserCache.Visibility = System.Windows.Visibility.Visible;
                        sp_RecycleBins.Visibility = System.Windows.Visibility.Visible;
                    }
                })
                );

                // EnableAll turns the button on only when the total is above zero, so an empty
                // total leaves it disabled.
                ApplyCleaningStyle(CleaningStatus.EnableAll, false);
                m_thdCleanJunkFileInitial = null;
            }
            catch (Exception e)
            {
                ApplyCleaningStyle(CleaningStatus.EnableAll, false);
                Log.e(NAME + "Exception on thread of Cal JunkFileSize.", e);
                m_thdCleanJunkFileInitial = null;
            }
        }

        /// <summary>
        /// Reloads the three category sizes and rebuilds the displayed total. In S mode they are
        /// read directly from CleanJunkFileManager; otherwise they are read from ReadWriteIni
        /// columns, which hold the results of NamePipeManagement's last calculation.
        /// </summary>
        private void CalJunkFileSize()
        {
            if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                _longSizeRecycle = CleanJunkFileManager.Instance.GetRecycleBinSize();
                _longSizeTemp = CleanJunkFileManager.Instance.GetTempFileSize();
                _longSizeBrowser = CleanJunkFileManager.Instance.GetBrowserCacheSize();
            }
            else
            {
                writeIni.GetDriveInfo_JunkFile(
                    ref _longSizeRecycle, (int)ReadWriteIni.csvRowNumForJunkFile.ColumnRecyle);
                writeIni.GetDriveInfo_JunkFile(
                    ref _longSizeTemp, (int)ReadWriteIni.csvRowNumForJunkFile.ColumnTemp);
                writeIni.GetDriveInfo_JunkFile(
                    ref _longSizeBrowser, (int)ReadWriteIni.csvRowNumForJunkFile.ColumnBrowser);
            }

            // The total is reset to 0 and rebuilt from the ticked categories only. For each ticked
            // one, the stored byte count is replaced by ConvertSizeToByte of that category's
            // JunkFileSize and JunkFileUnit, so the total and the amounts later subtracted on
            // uncheck use the same figures. Unticked categories keep their raw byte count in the
            // field.
            Dispatcher.Invoke(new Action(
                () =>
                {
                    _pCleanJunkFileData.PureJunkFileSize = 0;
                    _pCleanJunkFileTempFilesData.PureJunkFileSize = _longSizeTemp;
                    _pCleanJunkFileRecycleBinData.PureJunkFileSize = _longSizeRecycle;
                    _pCleanJunkFileBrowserCacheData.PureJunkFileSize = _longSizeBrowser;

                    if (chkbox_BrowserCache.IsChecked == true)
                        _longSizeBrowser = ConvertSizeToByte(_pCleanJunkFileBrowserCacheData.JunkFileSize, _pCleanJunkFileBrowserCacheData.JunkFileUnit);
                    if (chkbox_RecycleBins.IsChecked == true)
                        _longSizeRecycle = ConvertSizeToByte(_pCleanJunkFileRecycleBinData.JunkFileSize, _pCleanJunkFileRecycleBinData.JunkFileUnit);
                    if (chkbox_TempFiles.IsChecked == true)
                        _longSizeTemp = ConvertSizeToByte(_pCleanJunkFileTempFilesData.JunkFileSize, _pCleanJunkFileTempFilesData.JunkFileUnit);

                    if (chkbox_BrowserCache.IsChecked == true)
                        _pCleanJunkFileData.PureJunkFileSize += _longSizeBrowser;
                    if (chkbox_RecycleBins.IsChecked == true)
                        _pCleanJunkFileData.PureJunkFileSize += _longSizeRecycle;
                    if (chkbox_TempFiles.IsChecked == true)
                        _pCleanJunkFileData.PureJunkFileSize += _longSizeTemp;

                }
                )
                );
        }

        /// <summary>
        /// Turns a size plus a unit label into bytes using powers of 1024, and treats any label
        /// other than TB, GB, MB or KB as bytes. Example: 1.5 with "MB" gives 1.5 × 1,048,576 =
        /// 1,572,864. Convert.ToInt64 rounds the product to a whole byte.
        /// </summary>
        private long ConvertSizeToByte(double Filesize, string FileUnit)
        {
            long size = 0;

            if (FileUnit == "TB")
            {
                size = Convert.ToInt64(Filesize * 1024d * 1024d * 1024d * 1024d);
            }
            else if (FileUnit == "GB")
            {
                size = Convert.ToInt64(Filesize * 1024d * 1024d * 1024d);
            }
            else if (FileUnit == "MB")
            {
                size = Convert.ToInt64(Filesize * 1024d * 1024d);
            }
            else if (FileUnit == "KB")
            {
                size = Convert.ToInt64(Filesize * 1024d);
            }
            else
            {
                size = Convert.ToInt64(Filesize);
            }

            return size;
        }

        /// <summary>
        /// Runs on the UI thread. It records the current total, locks all controls, reads the
        /// checkboxes, signals that progress has started and hands the work to ThreadCleaning on a
        /// pool thread.
        /// </summary>
        public void Clean()
        {
            // Read before any cleaning so the post-clean total can be subtracted from it.
            _longSizeBeforeDeleteJunkFiles = _pCleanJunkFileData.PureJunkFileSize;
            Log.i("[CleanJunkFileControl][Clean] Size of junk files (before): " + _longSizeBeforeDeleteJunkFiles);
            img_CleanStatusFinish.Visibility = System.Windows.Visibility.Hidden;
            ApplyCleaningStyle(CleaningStatus.DisableAll, false);

            bool isCleaningTask_1 = false, isCleaningTask_2 = false, isCleaningTask_3 = false;
            // Label sent with SendGA. Each later item is prefixed with ", ", so the text starts
            // with a comma when the recycle bin is not ticked, for example ", browser cache".
            String str_UploadTask = "";

            if (chkbox_RecycleBins.IsChecked == true)
            {
                str_UploadTask += "recycle bin";
                isCleaningTask_1 = true;
            }
            if (chkbox_TempFiles.IsChecked == true)
            {
                str_UploadTask += ", temprary files";
                isCleaningTask_2 = true;
            }

            if (chkbox_BrowserCache.IsChecked == true)
            {
                str_UploadTask += ", browser cache";
                isCleaningTask_3 = true;
            }

            if (m_pTuneUpProgressEvent != null)
            {
                m_pTuneUpProgressEvent(this, new TuneUpProgressEventArgs(true, TuneUpFunction.JunkFile));
            }

            // Arguments are passed in browser, temp, recycle order, the reverse of the checks
            // above.
            CheckBoxCheckStructure data = new CheckBoxCheckStructure(isCleaningTask_3, isCleaningTask_2, isCleaningTask_1);

            ThreadPool.QueueUserWorkItem(ThreadCleaning, data);

            SendGAManager.Instance.SendGA(GADefine.ActionName.BUT_VQA_Clean, GADefine.ActionValue.BUT_VQA_Clean_Junk, str_UploadTask);
        }

        /// <summary>
        /// In S mode each ticked category is cleaned directly; otherwise
        /// NamePipeManagement.CleanJunkFile is asked to clean them. The sizes are then reloaded,
        /// and the difference from the pre-clean total is shown in a result dialog.
        /// </summary>
        private void ThreadCleaning(Object data)
        {
            m_threadCleaning = Thread.CurrentThread;
            CheckBoxCheckStructure cleantask = data as CheckBoxCheckStructure;

            if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                if (cleantask.ChkRecycle == true)
                {
                    CleanJunkFileManager.Instance.CleanRecycleBin();
                }

                if (cleantask.ChkTempFiles == true)
                {
                    CleanJunkFileManager.Instance.CleanTempFolder();
                }

                if (cleantask.ChkBrowserCache == true)
                {
                    CleanJunkFileManager.Instance.ClearBrowserCache();
                }
            }
            else 
            {
                NamePipeManagement.Instance.CleanJunkFile(cleantask.ChkRecycle, cleantask.ChkTempFiles, cleantask.ChkBrowserCache);
            }

            // Refreshes the bound total so the subtraction below compares against the post-clean
            // figure.
            CalJunkFileSize();

            double SaveLittle = 0;

            string strSizeOfDeleteJunkFiles = string.Empty;
            string str0KBComapre = string.Empty;

            try
            {
                // The freed amount uses the largest unit it exceeds, rounded to two decimals.
                // Example: 3,221,225,472 before and 0 after is above 1,073,741,824, so it becomes
                // 3 and "3GB". A difference of 2,048 gives "2KB", and 500 stays "500Bytes". Zero
                // or a negative value selects the zero-size message.
                SaveLittle = _longSizeBeforeDeleteJunkFiles - Convert.ToDouble(_pCleanJunkFileData.PureJunkFileSize);

                if (SaveLittle > (1024L * 1024L * 1024L))
                {
                    SaveLittle = Math.Round((SaveLittle / (double)(1024 * 1024 * 1024)), 2);
                    strSizeOfDeleteJunkFiles = Application.Current.FindResource("MUI_FileCannotDeleteReason").ToString().Replace("%junk files size%", SaveLittle.ToString() + "GB");
                }
                else if (SaveLittle > (1024 * 1024))
                {
                    SaveLittle = Math.Round((SaveLittle / (double)(1024 * 1024)), 2);                    
                    strSizeOfDeleteJunkFiles = Application.Current.FindResource("MUI_FileCannotDeleteReason").ToString().Replace("%junk files size%", SaveLittle.ToString() + "MB");
                }
                else if (SaveLittle > 1024)
                {
                    SaveLittle = Math.Round((SaveLittle / 1024), 2);
                    strSizeOfDeleteJunkFiles = Application.Current.FindResource("MUI_FileCannotDeleteReason").ToString().Replace("%junk files size%", SaveLittle.ToString() + "KB");
                }
                else if (SaveLittle > 0)
                {
                    strSizeOfDeleteJunkFiles = Application.Current.FindResource("MUI_FileCannotDeleteReason").ToString().Replace("%junk files size%", SaveLittle.ToString() + "Bytes");
                }
                else
                {
                    strSizeOfDeleteJunkFiles = ((string)Application.Current.FindResource("MUI_Delete_0KB_Junk_File"));
                    str0KBComapre = strSizeOfDeleteJunkFiles;
                }
            }
            catch (Exception exc)
            {
                Log.e("[CleanJunkFileControl][ThreadCleaning] Calulate size of deleted junk files exception: " + exc.Message);
            }

            // A title is added only when the message differs from str0KBComapre. In the zero case
            // the two match and there is no title. After an exception both strings are still
            // empty, so they also match.
            Dispatcher.Invoke(new Action(
                () =>
                {
                        string MessageTitle = string.Empty;

                        if (!strSizeOfDeleteJunkFiles.Equals(str0KBComapre, StringComparison.CurrentCultureIgnoreCase))
                        {
                            MessageTitle = (string)Application.Current.FindResource("MUI_FileCannotDelete");
                        }

                        DialogType_B_oneBtn.arg dialogArg = new DialogType_B_oneBtn.arg(MessageTitle, strSizeOfDeleteJunkFiles, DialogType_B.img.delete, (string)Application.Current.FindResource("MUI_OK"));
                        Dialog.Box._Show(Dialog.Type.TypeB_oneBtn, dialogArg);
                }
                )
                );

            // Only S mode re-enables the controls here; outside it they stay locked until the pipe
            // message arrives or Update runs after m_threadCleaning is cleared.
            if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                ApplyCleaningStyle(CleaningStatus.EnableAll, true);

            if (m_pTuneUpProgressEvent != null)
            {
                m_pTuneUpProgressEvent(this, new TuneUpProgressEventArgs(false, TuneUpFunction.JunkFile));
            }

            // Cleared last, so Update keeps the controls locked until every step above has
            // returned.
            m_threadCleaning = null;
        }

        /// <summary>
        /// When the launch flag is set the confirmation dialog is skipped; otherwise Clean runs
        /// only if the dialog returns 1.
        /// </summary>
        private void btn_Clean_Click(object sender, RoutedEventArgs e)
        {
            img_CleanStatusFinish.Visibility = System.Windows.Visibility.Hidden;
            if (_bLaunchByCortana == true)
            {
                     this.Clean(); 
                     return;
            }

            DialogType_B.arg data = new DialogType_B.arg((string)Application.Current.FindResource("MUI_DeleteJunkFiles"), (string)Application.Current.FindResource("MUI_CleanRemind"), DialogType_B.img.delete, (string)Application.Current.FindResource("MUI_OK"), (string)Application.Current.FindResource("MUI_Cancel"));
            int ret = Dialog.Box._Show(Dialog.Type.TypeB, data);

            if (ret == 1) 
            {
                this.Clean();
            }
        }

        /// <summary>
        /// Ticking a category recomputes its size on a pool thread. The null check covers events
        /// that arrive before the constructor has created the data objects. The button stays
        /// disabled and this checkbox stays greyed out until the worker finishes.
        /// </summary>
        private void chkbox_BrowserCache_Checked(object sender, RoutedEventArgs e)
        {
            if (_pCleanJunkFileData == null) return;

            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                NamePipeManagement.Instance.CalDirectorySize();
            }

            ApplyCleaningStyle(CleaningStatus.DisableButtonOnly, false);

            chkbox_BrowserCache.IsEnabled = false;
            System.Threading.ThreadPool.QueueUserWorkItem(ThreadBrowserChecking);
        }

        /// <summary>
        /// Holds the lock on the total object, so the three checking threads update the total one
        /// at a time. The fresh byte count goes to the category object first; it is then rebuilt
        /// from that object's size and unit and added to the total. The rebuilt value stays in
        /// _longSizeBrowser for the Unchecked handler to subtract.
        /// </summary>
        private void ThreadBrowserChecking(Object data)
        {
            _pThreadBrowserChecking = Thread.CurrentThread;
            lock (_pCleanJunkFileData)
            {
                if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    _longSizeBrowser = CleanJunkFileManager.Instance.GetBrowserCacheSize();
                }
                else
                {
                    writeIni.GetDriveInfo_JunkFile(
                    ref _longSizeBrowser, (int)ReadWriteIni.csvRowNumForJunkFile.ColumnBrowser);
                }

                _pCleanJunkFileBrowserCacheData.PureJunkFileSize = _longSizeBrowser;

                _longSizeBrowser = ConvertSizeToByte(_pCleanJunkFileBrowserCacheData.JunkFileSize, _pCleanJunkFileBrowserCacheData.JunkFileUnit);
                _pCleanJunkFileData.PureJunkFileSize += _longSizeBrowser;

                // Called while this thread's own field is still set, so it counts itself among the
                // running checks.
                ExistsCheckingThread();

                Dispatcher.Invoke(new Action(
                    () =>
                    {
                        chkbox_BrowserCache.IsEnabled = true;
                    }
                    )
                    );

            }

            _pThreadBrowserChecking = null;
        }

        /// <summary>
        /// Same flow as the browser-cache handler, applied to temp files.
        /// </summary>
        private void chkbox_TempFiles_Checked(object sender, RoutedEventArgs e)
        {
            if (_pCleanJunkFileData == null) return;

            if (! EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                NamePipeManagement.Instance.CalDirectorySize();
            }

            ApplyCleaningStyle(CleaningStatus.DisableButtonOnly, false);
            chkbox_TempFiles.IsEnabled = false;
            System.Threading.ThreadPool.QueueUserWorkItem(ThreadTempFileChecking);
        }

        /// <summary>
        /// Same steps as ThreadBrowserChecking for temp files; the rebuilt value kept in
        /// _longSizeTemp is what chkbox_TempFiles_Unchecked subtracts.
        /// </summary>
        private void ThreadTempFileChecking(Object state)
        {
            _pThreadTempFileChecking = Thread.CurrentThread;
            lock (_pCleanJunkFileData)
            {
                if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    _longSizeTemp = CleanJunkFileManager.Instance.GetTempFileSize();
                }
                else 
                {
                    writeIni.GetDriveInfo_JunkFile(
                    ref _longSizeTemp, (int)ReadWriteIni.csvRowNumForJunkFile.ColumnTemp);
                }
                
                _pCleanJunkFileTempFilesData.PureJunkFileSize = _longSizeTemp;
               
                _longSizeTemp = ConvertSizeToByte(_pCleanJunkFileTempFilesData.JunkFileSize, _pCleanJunkFileTempFilesData.JunkFileUnit);
                _pCleanJunkFileData.PureJunkFileSize += _longSizeTemp;

                ExistsCheckingThread();

                Dispatcher.Invoke(new Action(
                    () =>
                    {
                        chkbox_TempFiles.IsEnabled = true;
                    }
                    )
                    );
            }


            _pThreadTempFileChecking = null;
        }


        /// <summary>
        /// Same flow as the browser-cache handler, applied to the recycle bin.
        /// </summary>
        private void chkbox_RecycleBins_Checked(object sender, RoutedEventArgs e)
        {
            if (_pCleanJunkFileData == null) return;

            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                NamePipeManagement.Instance.CalDirectorySize();
            }

            ApplyCleaningStyle(CleaningStatus.DisableButtonOnly, false);
            chkbox_RecycleBins.IsEnabled = false;

            System.Threading.ThreadPool.QueueUserWorkItem(ThreadRecycleChecking);
        }

        /// <summary>
        /// Same steps for the recycle bin, under the same lock on the total object.
        /// </summary>
        private void ThreadRecycleChecking(Object state)
        {
            _pThreadRecycleChecking = Thread.CurrentThread;
            lock (_pCleanJunkFileData)
            {
                if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    _longSizeRecycle = CleanJunkFileManager.Instance.GetRecycleBinSize();
                }
                else 
                {
                    writeIni.GetDriveInfo_JunkFile(
                    ref _longSizeRecycle, (int)ReadWriteIni.csvRowNumForJunkFile.ColumnRecyle);
                }


                _pCleanJunkFileRecycleBinData.PureJunkFileSize = _longSizeRecycle;

                _longSizeRecycle = ConvertSizeToByte(_pCleanJunkFileRecycleBinData.JunkFileSize, _pCleanJunkFileRecycleBinData.JunkFileUnit);
                _pCleanJunkFileData.PureJunkFileSize += _longSizeRecycle;

                ExistsCheckingThread();

                Dispatcher.Invoke(new Action(
                    () =>
                    {
                        chkbox_RecycleBins.IsEnabled = true;
                    }
                    )
                    );
            }


            _pThreadRecycleChecking = null;
        }



        /// <summary>
        /// Counts checking threads whose fields are set and still alive. The caller counts itself,
        /// so a count of 0 or 1 means no other check is pending, and the button is re-enabled if
        /// the total is above zero. If reading the threads throws, the button is re-enabled and
        /// false is returned.
        /// </summary>
        private bool ExistsCheckingThread()
        {
            int ongoing = 0;

            try
            {
                if (_pThreadBrowserChecking != null && _pThreadBrowserChecking.IsAlive == true)
                {
                    ongoing++;
                }

                if (_pThreadRecycleChecking != null && _pThreadRecycleChecking.IsAlive == true)
                {
                    ongoing++;
                }

                if (_pThreadTempFileChecking != null && _pThreadTempFileChecking.IsAlive == true)
                {
                    ongoing++;
                }
            }
            catch(Exception e)
            {
                Log.e(NAME + "[ExistsCheckingThread] check if exist checkingthread fail." , e);
                ApplyCleaningStyle(CleaningStatus.EnableButtonOnly, false);
                return false;
            }

            if (ongoing <= 1) //Checking Thread is end.
            {
                ApplyCleaningStyle(CleaningStatus.EnableButtonOnly, false);
            }


            return true;
        }



        /// <summary>
        /// Subtracts the amount added when the box was ticked or last recalculated.
        /// CheckChkBoxStatus disables the button once no box is left ticked.
        /// </summary>
        private void chkbox_BrowserCache_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_pCleanJunkFileData == null) return;

            CheckChkBoxStatus();
            _pCleanJunkFileData.PureJunkFileSize -= _longSizeBrowser;
        }

        private void chkbox_TempFiles_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_pCleanJunkFileData == null) return;


            CheckChkBoxStatus();
            _pCleanJunkFileData.PureJunkFileSize -= _longSizeTemp;
        }

        private void chkbox_RecycleBins_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_pCleanJunkFileData == null) return;

            CheckChkBoxStatus();
            _pCleanJunkFileData.PureJunkFileSize -= _longSizeRecycle;
        }

        /// <summary>
        /// When all three boxes are clear, the button is disabled without showing the running
        /// image, since no work is in progress.
        /// </summary>
        private void CheckChkBoxStatus()
        {
            if (chkbox_BrowserCache.IsChecked == false &&
                chkbox_RecycleBins.IsChecked == false &&
                chkbox_TempFiles.IsChecked == false)
            {
                ApplyCleaningStyle(CleaningStatus.DisableButtonOnly, false, false);
            }
        }

        /// <summary>
        /// Builds the help text with bold category headings between plain paragraphs and shows it
        /// in a TypeE dialog. The recycle-bin text falls back to an empty string when null, and an
        /// empty link string is passed to the window.
        /// </summary>
        private void btn_HowItWorkJunk_Click(object sender, RoutedEventArgs e)
        {
            SendGAManager.Instance.SendGA(GADefine.ActionName.BUT_VQA_Clean, GADefine.ActionValue.HowWork, null);
            string outline = MUIStringCleanJunkFileData.Instance.HowItWorkOutline + "\n\n";
            string contentBrowser = MUIStringCleanJunkFileData.Instance.HowItWorkContentBrowser + "\n\n";
            string titleTemopFile = MUIStringCleanJunkFileData.Instance.HowItWorkTitleTempFile;
            string contentTempFile = MUIStringCleanJunkFileData.Instance.HowItWorkContentTempFile + "\n\n";
            string titleRecycleBin = MUIStringCleanJunkFileData.Instance.HowItWorkTitleRecycleBin;

            string contentRecycleBin = MUIStringCleanJunkFileData.Instance.HowItWorkContentRecycleBin ?? "";

            TextBlock textblock = new TextBlock { Inlines = 
                    { 
                        outline, 
                        new Run(MUIStringCleanJunkFileData.Instance.HowItWorkTitleBrowser) { FontWeight = FontWeights.Bold }, contentBrowser,
                        new Run(titleTemopFile) { FontWeight = FontWeights.Bold }, contentTempFile,
                        new Run(titleRecycleBin) { FontWeight = FontWeights.Bold }, contentRecycleBin,
                    } };

            string strLink = "";

            HowItWorkWindowUserControl Howitworkwindow = new HowItWorkWindowUserControl(
                        textblock, strLink);

           DialogType_E.arg data = new DialogType_E.arg((string)Application.Current.FindResource("MUI_DeleteJunkFiles"), Howitworkwindow, null, (string)Application.Current.FindResource("MUI_OK"));
           Dialog.Box._Show(Dialog.Type.TypeE, data);
        }


        /// <summary>
        /// Fires whenever the binding writes a new value into tb_SizeNum. It forwards the total's
        /// JunkFileSize, JunkFileUnit and Smaller to listeners, and in S mode disables the button
        /// when the total is zero.
        /// </summary>
        private void tb_SizeNum_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            if (m_pJunkFileSizeEvent != null)
            {
                m_pJunkFileSizeEvent(this, new JunkFileSizeEventArgs(
                    new SizePresent(_pCleanJunkFileData.JunkFileSize, _pCleanJunkFileData.JunkFileUnit, _pCleanJunkFileData.Smaller)));
                
            }

            if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result() && _pCleanJunkFileData.PureJunkFileSize == 0)
            {
                btn_Clean.IsEnabled = false;
            }
        }

        /// <summary>
        /// The one place that changes the button, checkboxes and status images. Each branch runs
        /// through Dispatcher.Invoke, so it may be called from pool threads but blocks until the UI
        /// thread has applied the change. The enabling branches turn the button on only when the
        /// total is above zero and never turn it off.
        /// </summary>
        private void ApplyCleaningStyle(CleaningStatus status, bool isShowFinishMark = false, bool isShowRunningMark = true)
        {
            if (status == CleaningStatus.DisableAll)
            {
                Dispatcher.Invoke(new Action(
                    () =>
                    {
                        btn_Clean.IsHitTestVisible = false;
                        btn_Clean.IsEnabled = false;
                        img_CleanStatusRunning.Visibility = System.Windows.Visibility.Visible;
                        img_CleanStatusFinish.Visibility = System.Windows.Visibility.Hidden;


                        chkbox_RecycleBins.IsEnabled = false;
                        chkbox_TempFiles.IsEnabled = false;
                        chkbox_BrowserCache.IsEnabled = false;
                    }
                    )
                );
            }
            else if (status == CleaningStatus.EnableAll)
            {
                Dispatcher.Invoke(new Action(
                    () =>
                    {
                        if (_pCleanJunkFileData.PureJunkFileSize > 0)
                        {
                            btn_Clean.IsHitTestVisible = true;
                            btn_Clean.IsEnabled = true;
                        }

                        img_CleanStatusRunning.Visibility = System.Windows.Visibility.Hidden;

                        if (isShowFinishMark)
                            img_CleanStatusFinish.Visibility = System.Windows.Visibility.Hidden;
                        chkbox_RecycleBins.IsEnabled = true;
                        chkbox_TempFiles.IsEnabled = true;
                        chkbox_BrowserCache.IsEnabled = true;
                    }
                    )
                );
            }
            else if (status == CleaningStatus.EnableButtonOnly)
            {
                Dispatcher.Invoke(new Action(
                    () =>
                    {
                        img_CleanStatusRunning.Visibility = System.Windows.Visibility.Hidden;
                        img_CleanStatusFinish.Visibility = System.Windows.Visibility.Hidden;
                        if (_pCleanJunkFileData.PureJunkFileSize > 0)
                        {
                            btn_Clean.IsHitTestVisible = true;
                            btn_Clean.IsEnabled = true;
                        }
                    }
                    )
                );
            }
            else if (status == CleaningStatus.DisableButtonOnly)
            {
                // isShowRunningMark chooses whether the running image shows while the button is
                // off; CheckChkBoxStatus passes false because nothing is ticked and no work is
                // running.
                Dispatcher.Invoke(new Action(
                    () =>
                    {

                        btn_Clean.IsHitTestVisible = false;
                        btn_Clean.IsEnabled = false;
                        img_CleanStatusFinish.Visibility = System.Windows.Visibility.Hidden;
                        if (isShowRunningMark)
                            img_CleanStatusRunning.Visibility = System.Windows.Visibility.Visible;
                        else
                            img_CleanStatusRunning.Visibility = System.Windows.Visibility.Hidden;
                    }
                    )
                );
            }
        }
        
        /// <summary>
        /// If the diagnose monitor reports Running, the controls are locked; otherwise the data is
        /// re-initialised on a pool thread. An exception from the status lookup is ignored.
        /// </summary>
        private void PageControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MonitorToUICallBackTable.Instance.GetMonitorRunningStatus(MonitorEnums.MonitorObjectNames.DiagnoseGlobalEnable.ToString()) == MonitorEnums.MonitorRunningStatus.Running)
                    ApplyCleaningStyle(CleaningStatus.DisableAll, false);
                else
                    System.Threading.ThreadPool.QueueUserWorkItem(ThreadInitializeData);
            }
            catch (Exception ex)
            {
            }

        }


    }
}

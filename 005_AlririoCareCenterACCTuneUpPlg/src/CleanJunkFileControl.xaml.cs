/*
 * Shows how much space three kinds of junk take up (recycle bin, temporary files and browser
 * cache), adds up the checked kinds, and cleans them on a thread-pool thread. Every size read and
 * every clean takes one of two paths, picked by Get_IS_S_Mode_Result. When it is true, the code
 * calls CleanJunkFileManager directly. Otherwise it sends requests through NamePipeManagement,
 * reads the sizes back through ReadWriteIni, and listens on a PipeServer. The four
 * CleanJunkFileData objects are the state the bindings show. The thread-reference fields act as
 * busy flags that the 5-second timer checks before it refreshes. ApplyCleaningStyle sends every
 * enable or disable change to the dispatcher, so any thread may call it.
 */
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCUtilities;
using Monitor_daNetLib4;
using System;
using System.Drawing;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using ACCPipes;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public partial class CleanJunkFileControl : PageControl
    {
        /// <summary>
        /// Total size of the checked categories, bound to tb_SizeNum. The three size-checking
        /// threads also use this object as their Monitor lock, so they add to the total one at a
        /// time.
        /// </summary>
        private CleanJunkFileData _pCleanJunkFileData;
        /// <summary>
        /// Per-category data objects; the constructor binds each one to its panel so the panel
        /// shows its size.
        /// </summary>
        private CleanJunkFileData _pCleanJunkFileBrowserCacheData;
        private CleanJunkFileData _pCleanJunkFileTempFilesData;
        private CleanJunkFileData _pCleanJunkFileRecycleBinData; 

        /// <summary>
        /// Prefix for the log messages written by this class.
        /// </summary>
        private const string NAME = "[CleanJunkFileConrtol] ";
        /// <summary>
        /// Reads the stored category sizes; the calls below use index 0 for recycle bin, 1 for
        /// temporary files and 2 for browser cache.
        /// </summary>
        private ReadWriteIni writeIni = new ReadWriteIni();

        /// <summary>
        /// A checked category's field ends up holding bytes rebuilt from the shown size and unit.
        /// The unchecked handlers subtract these fields from the total, so each must equal what was
        /// last added for that category.
        /// </summary>
        private long _longSizeRecycle = 0, _longSizeTemp = 0, _longSizeBrowser = 0;
        /// <summary>
        /// Set by ThreadCleaning to its pool thread and cleared when cleaning ends; while it is
        /// non-null, Update skips its refresh.
        /// </summary>
        private Thread m_threadCleaning = null;
        /// <summary>
        /// Set by ThreadInitializeData while it runs and cleared on both its success and its
        /// exception path; Release stops that thread if it is still alive.
        /// </summary>
        public Thread m_thdCleanJunkFileInitial = null;

        /// <summary>
        /// Non-null while a size recheck for that category runs; Update skips its refresh, and
        /// ExistsCheckingThread counts the live ones.
        /// </summary>
        private Thread _pThreadBrowserChecking, _pThreadTempFileChecking, _pThreadRecycleChecking;

        /// <summary>
        /// Raised from tb_SizeNum_TargetUpdated with the total's displayed size and unit.
        /// </summary>
        public JunkFileSizeEventHandler m_pJunkFileSizeEvent = null;
        /// <summary>
        /// Raised with true when a clean starts and with false when ThreadCleaning finishes.
        /// </summary>
        public TuneUpProgressEventHandler m_pTuneUpProgressEvent = null;
        TimeSpan MaxWorkerThreadTimeout = TimeSpan.FromMilliseconds(1000);
        /// <summary>
        /// Created only when Get_IS_S_Mode_Result is false; otherwise it stays null.
        /// </summary>
        PipeServer _pipeServer = null;
        private bool AlreadyInitialize = false;

        /// <summary>
        /// Modes for ApplyCleaningStyle. DisableAll and EnableAll change the button, the status
        /// marks and all three checkboxes; the two ButtonOnly modes leave the checkboxes alone.
        /// </summary>
        private enum CleaningStatus
        {
            EnableAll = 0,
            DisableAll = 1,
            EnableButtonOnly = 2,
            DisableButtonOnly = 3
        }
        /// <summary>
        /// Drives the periodic Update calls; Release disposes it.
        /// </summary>
        System.Threading.Timer _timeForDriveChange = null;
        /// <param name="bLaunchByCortana">Uset at the command allowed by voice at cortana </param>
        public CleanJunkFileControl(bool bLaunchByCortana = false)
        {
            // Must run before the DataContext assignments, because the named elements are created
            // here.
            InitializeComponent();

            // All four data objects start at size 0 until the first size read.
            _pCleanJunkFileData = new CleanJunkFileData(0);
            _pCleanJunkFileTempFilesData = new CleanJunkFileData(0);
            _pCleanJunkFileRecycleBinData = new CleanJunkFileData(0);
            _pCleanJunkFileBrowserCacheData = new CleanJunkFileData(0);

            tb_SizeNum.DataContext = _pCleanJunkFileData;
            sp_BrowserCache.DataContext = _pCleanJunkFileBrowserCacheData;
            sp_RecycleBins.DataContext = _pCleanJunkFileRecycleBinData;
            sp_TempFiles.DataContext = _pCleanJunkFileTempFilesData;

            // ThreadInitializeData runs on a pool thread and reaches the UI through the
            // dispatcher, so the constructor does not wait for it.
            ThreadPool.QueueUserWorkItem(ThreadInitializeData);
            // Add run and stop event to product 
            try
            {
                // Registers RunningStatus for status changes of DeleteJunkFiles; any exception is
                // swallowed, so the control is still built.
                MonitorToUICallBackTable.Instance.AddRunningStatusChangeEvent(MonitorEnums.MonitorObjectNames.DeleteJunkFiles.ToString(), RunningStatus);
            }
            catch(Exception ex)
            {

            }
            // Update runs on a thread-pool thread immediately and then every 5000 ms. It refreshes
            // sizes and re-enables all controls each time no cleaning or size check is running.
            TimerCallback TimerDelegate = new TimerCallback(Update);
            // Created with no due time, so the callback does not fire until Change sets the
            // schedule.
            _timeForDriveChange = new System.Threading.Timer(TimerDelegate);
            _timeForDriveChange.Change(0, 5000);
            // Only the pipe path needs a listener for messages sent back from the other side.
            if(!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                _pipeServer = new PipeServer();
                _pipeServer.Listen(PipeDef._ACCPipeName_JunKFileControl);
                // Each message that arrives re-enables the controls through
                // _pipeServer_PipeMessage.
                _pipeServer.PipeMessage_BG_To_UI += _pipeServer_PipeMessage;
            }

            if (bLaunchByCortana)
            {
                // Read once in CleanJunkFileControl_Loaded and by btn_Clean_Click.
                _bLaunchByCortana = bLaunchByCortana;
            }
            this.Loaded += CleanJunkFileControl_Loaded;
        }

        /// <summary>
        /// Ignores the contents of args; each message re-checks the mode and then enables the
        /// button, when the total is above zero, plus the checkboxes.
        /// </summary>
        void _pipeServer_PipeMessage(RunningStatusData args)
        {
            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                LogDebug.Log.i("[CleanJunkFileControl] [_pipeServer_PipeMessage]");
                ApplyCleaningStyle(CleaningStatus.EnableAll);
            }
        }
        

        bool _bLaunchByCortana = false;
        /// <summary>
        /// RaiseEvent runs btn_Clean_Click synchronously while the flag is still true, so Clean
        /// starts without the confirmation dialog. The flag is cleared afterwards, so only the
        /// first load does this. BeginInvoke queues the click to run after the Loaded handler
        /// returns.
        /// </summary>
        private void CleanJunkFileControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Start clean process launched by Cortana voice
            if (_bLaunchByCortana)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                    {
                        btn_Clean.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                        // Remove flag.
                        _bLaunchByCortana = false;
                    }));

            }
        }

        /// <summary>
        /// Runs on a timer thread. It returns at once while cleaning or any size recheck is in
        /// progress, so it never overwrites sizes those threads are changing. Otherwise it rereads
        /// all sizes and enables every control.
        /// </summary>
        void Update(object state)
        {
            if (m_threadCleaning != null || _pThreadBrowserChecking != null || _pThreadTempFileChecking != null || _pThreadRecycleChecking != null)
            {
                return;
            }
            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                // On the pipe path, asks the other side to recompute sizes before CalJunkFileSize
                // reads them.
                NamePipeManagement.Instance.CalDirectorySize();
            }
            CalJunkFileSize();
            ApplyCleaningStyle(CleaningStatus.EnableAll);
        }

        /// <summary>
        /// Executing disables only the button and shows the running mark. Any other status
        /// re-enables the button when the total is above zero and queues ThreadInitializeData
        /// again.
        /// </summary>
        void RunningStatus(RunningStatusData data)
        {
            if (data.Status == MonitorEnums.MonitorRunningStatus.Executing)
            {
                ApplyCleaningStyle(CleaningStatus.DisableButtonOnly);
                return;
            }
            ApplyCleaningStyle(CleaningStatus.EnableButtonOnly, true);
            ThreadPool.QueueUserWorkItem(ThreadInitializeData);
            
            
        }

        /// <summary>
        /// Stops each live worker through TuneupUtility.StopThread with 1000 and clears its
        /// reference, then disposes the timer. An exception logs a warning and skips the steps
        /// after the one that failed, including disposing the timer.
        /// </summary>
        public void Release()
        {
            try
            {
                if (m_threadCleaning != null && m_threadCleaning.IsAlive)
                {
                    TuneupUtility.Instance.StopThread(m_threadCleaning, NAME, 1000);
                    m_threadCleaning = null;
                }

                if (m_thdCleanJunkFileInitial != null && m_thdCleanJunkFileInitial.IsAlive)
                {
                    TuneupUtility.Instance.StopThread(m_thdCleanJunkFileInitial, NAME, 1000);
                    m_thdCleanJunkFileInitial = null;
                }
                if (_pThreadBrowserChecking != null && _pThreadBrowserChecking.IsAlive)
                {
                    TuneupUtility.Instance.StopThread(_pThreadBrowserChecking, NAME, 1000);
                    _pThreadBrowserChecking = null;
                }
                if (_pThreadRecycleChecking != null && _pThreadRecycleChecking.IsAlive)
                {
                    TuneupUtility.Instance.StopThread(_pThreadRecycleChecking, NAME, 1000);
                    _pThreadRecycleChecking = null;
                }
                if (_pThreadTempFileChecking != null && _pThreadTempFileChecking.IsAlive)
                {
                    TuneupUtility.Instance.StopThread(_pThreadTempFileChecking, NAME, 1000);
                    _pThreadTempFileChecking = null;
                }

                // Dispose timer request.
                _timeForDriveChange.Dispose();
            }
            catch (System.Exception ex)
            {
                LogDebug.Log.w(NAME + "[Release] can't release completely.", ex);
            }
        }

        /// <summary>
        /// Does not read any sizes itself; it locks the controls, makes any hidden category panel
        /// visible, and then unlocks them. The sizes come from Update.
        /// </summary>
        private void ThreadInitializeData(object obj)
        {
            try
            {
                // set the flag to check if the initial process is complete
                m_thdCleanJunkFileInitial = Thread.CurrentThread;
                // Disables the button and checkboxes and shows the running mark while the panels
                // are adjusted.
                ApplyCleaningStyle(CleaningStatus.DisableAll);

                Dispatcher.Invoke(new Action(() =>
                {
                    // When even one panel is hidden, all three are set visible together.
                    if (sp_BrowserCache.Visibility == Visibility.Hidden || sp_TempFiles.Visibility == Visibility.Hidden || sp_RecycleBins.Visibility == Visibility.Hidden)
                    {
                        sp_TempFiles.Visibility = Visibility.Visible;
                        sp_BrowserCache.Visibility = Visibility.Visible;
                        sp_RecycleBins.Visibility = Visibility.Visible;
                    }
                }));

                // Re-enables the checkboxes; the button is enabled only when the total is already
                // above zero.
                ApplyCleaningStyle(CleaningStatus.EnableAll);
                // no need to stop the thread, release the flag directly
                m_thdCleanJunkFileInitial = null;
               
            }
            catch (Exception ex)
            {
                ApplyCleaningStyle(CleaningStatus.EnableAll);

                LogDebug.Log.e(NAME + "Exception on thread of Cal JunkFileSize.", ex);

                // no need to stop the thread, release the flag directly
                m_thdCleanJunkFileInitial = null;
            }
        }

        /// <summary>
        /// Reads the three sizes, then rebuilds the total on the UI thread from the checked
        /// categories only.
        /// </summary>
        private void CalJunkFileSize()
        {
            if(EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                _longSizeRecycle = CleanJunkFileManager.Instance.GetRecycleBinSize();
                _longSizeTemp = CleanJunkFileManager.Instance.GetTempFileSize();
                _longSizeBrowser = CleanJunkFileManager.Instance.GetBrowserCacheSize();
            }
            else
            {
                // The second argument picks the category: 0 recycle bin, 1 temporary files, 2
                // browser cache.
                writeIni.GetDriveInfo_JunkFile(ref _longSizeRecycle, 0);
                writeIni.GetDriveInfo_JunkFile(ref _longSizeTemp, 1);
                writeIni.GetDriveInfo_JunkFile(ref _longSizeBrowser, 2);
            }


            // The checkboxes and bound data are read and set on the UI thread. Invoke blocks the
            // calling worker until this delegate has run.
            Dispatcher.Invoke(new Action(() =>
            {
                // The total is reset first so the additions below do not count anything twice.
                _pCleanJunkFileData.PureJunkFileSize = 0;
                _pCleanJunkFileTempFilesData.PureJunkFileSize = _longSizeTemp;
                _pCleanJunkFileRecycleBinData.PureJunkFileSize = _longSizeRecycle;
                _pCleanJunkFileBrowserCacheData.PureJunkFileSize = _longSizeBrowser;

                // For each checked category, the field is replaced by bytes rebuilt from that
                // category's JunkFileSize and JunkFileUnit. Unchecked categories keep the raw
                // value that was read.
                if (chkbox_BrowserCache.IsChecked == true)
                {
                    _longSizeBrowser = ConvertSizeToByte(_pCleanJunkFileBrowserCacheData.JunkFileSize, _pCleanJunkFileBrowserCacheData.JunkFileUnit);
                }
                if (chkbox_RecycleBins.IsChecked == true)
                {
                    _longSizeRecycle = ConvertSizeToByte(_pCleanJunkFileRecycleBinData.JunkFileSize, _pCleanJunkFileRecycleBinData.JunkFileUnit);
                }
                if (chkbox_TempFiles.IsChecked == true)
                {
                    _longSizeTemp = ConvertSizeToByte(_pCleanJunkFileTempFilesData.JunkFileSize, _pCleanJunkFileTempFilesData.JunkFileUnit);
                }
                if (chkbox_BrowserCache.IsChecked == true)
                {
                    _pCleanJunkFileData.PureJunkFileSize = _pCleanJunkFileData.PureJunkFileSize + _longSizeBrowser;
                }
                if (chkbox_RecycleBins.IsChecked == true)
                {
                    _pCleanJunkFileData.PureJunkFileSize = _pCleanJunkFileData.PureJunkFileSize + _longSizeRecycle;
                }
                if (chkbox_TempFiles.IsChecked == true)
                {
                    _pCleanJunkFileData.PureJunkFileSize = _pCleanJunkFileData.PureJunkFileSize + _longSizeTemp;
                }
            }));
        }
        /// <summary>
        /// Multiplies by 1024 once per unit step, and any unit not listed counts as bytes. Example:
        /// 1.5 and "MB" give 1.5 × 1024 × 1024 = 1572864. Convert.ToInt64 rounds to the nearest
        /// whole number and throws OverflowException when the result is out of long range.
        /// </summary>
        private long ConvertSizeToByte(double Filesize, string FileUnit)
        {
            long datafiledata = 0;
            if (FileUnit == "TB")
            {
                datafiledata = Convert.ToInt64(Filesize * 1024 * 1024 * 1024 * 1024);
            }
            else if (FileUnit == "GB")
            {
                datafiledata = Convert.ToInt64(Filesize * 1024 * 1024 * 1024);
            }
            else if (FileUnit == "MB")
            {
                datafiledata = Convert.ToInt64(Filesize * 1024 * 1024);
            }
            else if (FileUnit == "KB")
            {
                datafiledata = Convert.ToInt64(Filesize * 1024);
            }
            else
            {
                datafiledata = Convert.ToInt64(Filesize);
            }
            return datafiledata;
        }
        /// <summary>
        /// Total recorded by Clean just before cleaning; ThreadCleaning subtracts the new total
        /// from it to get the freed amount.
        /// </summary>
        long _longSizeBeforeDeleteJunkFiles = 0;

        /// <summary>
        /// Runs on the UI thread because it reads the checkboxes. It locks the controls, records
        /// the checked categories and queues ThreadCleaning, then returns without waiting for the
        /// clean to finish.
        /// </summary>
        public void Clean()
        {
            // Get size before clean so we can calculate cleaned junkfile size later.
            _longSizeBeforeDeleteJunkFiles = _pCleanJunkFileData.PureJunkFileSize;
            LogDebug.Log.i("[CleanJunkFileControl][Clean] Size of junk files (before): " + _longSizeBeforeDeleteJunkFiles);

            img_CleanStatusFinish.Visibility = Visibility.Hidden;
            ApplyCleaningStyle(CleaningStatus.DisableAll);

            bool chkRecycle = false;
            bool chkTempFiles = false;
            bool chkBrowserCache = false;
            string strFuncData = "";
            #region Get command and turn the "cmd" to disable
            // Each checked category adds its label. Every label after the recycle bin starts with
            // a comma, so checking only temporary files and browser cache gives ", temprary files,
            // browser cache".
            if (chkbox_RecycleBins.IsChecked == true)
            {
                strFuncData += "recycle bin";
                chkRecycle = true;
            }
            if (chkbox_TempFiles.IsChecked == true)
            {
                strFuncData += ", temprary files";
                chkTempFiles = true;
            }
            if (chkbox_BrowserCache.IsChecked == true)
            {
                strFuncData += ", browser cache";
                chkBrowserCache = true;
            }
            // Reports that cleaning has started before the work is queued.
            if (m_pTuneUpProgressEvent != null)
            {
                m_pTuneUpProgressEvent(this, new TuneUpProgressEventArgs(true, TuneUpFunction.JunkFile));
            }
            #endregion
            #region Create Process
            // The constructor takes the flags in the order browser cache, temporary files, recycle
            // bin.
            CheckBoxCheckStructure _pCheckBoxSelect = new CheckBoxCheckStructure(chkBrowserCache, chkTempFiles, chkRecycle);
            ThreadPool.QueueUserWorkItem(ThreadCleaning, _pCheckBoxSelect);
            #endregion


            #region Send GA
            // Sends the label string built above with the JUNK_FILE_LOCATION action value.
            SendGAManager.Instance.SendGA(GADefine.ActionName.JUNK_FILE,
                GADefine.ActionValue.JUNK_FILE_LOCATION, strFuncData);
            #endregion
        }

        /// <summary>
        /// Cleans the selected categories and rereads the sizes, then shows a dialog with the freed
        /// amount. Only the Get_IS_S_Mode_Result path re-enables the controls here; on the pipe
        /// path, the next Update tick or a pipe message re-enables them.
        /// </summary>
        void ThreadCleaning(object data)
        {
            m_threadCleaning = Thread.CurrentThread;
            CheckBoxCheckStructure _pCheckBoxSelect = data as CheckBoxCheckStructure;
            if(EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                if(_pCheckBoxSelect.ChkRecycle)
                {
                    CleanJunkFileManager.Instance.CleanRecycleBin();
                }
                if(_pCheckBoxSelect.ChkTempFiles)
                {
                    CleanJunkFileManager.Instance.CleanTempFolder();
                }
                if(_pCheckBoxSelect.ChkBrowserCache)
                {
                    CleanJunkFileManager.Instance.ClearBrowserCache();
                }
            }
            else
            {
                // One pipe request carries all three flags.
                NamePipeManagement.Instance.CleanJunkFile(_pCheckBoxSelect.ChkRecycle, _pCheckBoxSelect.ChkTempFiles, _pCheckBoxSelect.ChkBrowserCache);
            }

            // Rereads the sizes after cleaning, so the new total reflects what is left.
            CalJunkFileSize();

            double _size                             = 0;
            string strSizeOfDeleteJunkFiles          = string.Empty;
            string str0KBComapre                     = string.Empty;
            // Try to calculate the size of cleaned junkfile.
            try
            {
                // Example: 3221225472 bytes before and 1073741824 after leave 2147483648. That is
                // above 1024³, so it becomes 2 and the message shows "2GB".
                _size = _longSizeBeforeDeleteJunkFiles - Convert.ToDouble(_pCleanJunkFileData.PureJunkFileSize);
                if (_size > 1024 * 1024 * 1024)
                {
                    _size = Math.Round(_size / (1024 * 1024 * 1024), 2);
                    strSizeOfDeleteJunkFiles = System.Windows.Application.Current.FindResource("MUI_FileCannotDeleteReason").ToString().Replace("%junk files size%", _size.ToString() + "GB");
                }
                else if (_size > 1024 * 1024)
                {
                    _size = Math.Round(_size / (1024 * 1024), 2);
                    strSizeOfDeleteJunkFiles = System.Windows.Application.Current.FindResource("MUI_FileCannotDeleteReason").ToString().Replace("%junk files size%", _size.ToString() + "MB");
                }
                else if (_size > 1024)
                {
                    _size = Math.Round(_size / 1024, 2);
                    strSizeOfDeleteJunkFiles = System.Windows.Application.Current.FindResource("MUI_FileCannotDeleteReason").ToString().Replace("%junk files size%", _size.ToString() + "KB");
                }
                else if (_size > 0)
                {
                    strSizeOfDeleteJunkFiles = System.Windows.Application.Current.FindResource("MUI_FileCannotDeleteReason").ToString().Replace("%junk files size%", _size.ToString() + "Bytes");
                }
                else
                {
                    // A zero or negative difference uses the 0 KB message. str0KBComapre gets the
                    // same string so the dialog leaves out the extra description.
                    strSizeOfDeleteJunkFiles = (string)System.Windows.Application.Current.FindResource("MUI_Delete_0KB_Junk_File");
                    str0KBComapre = strSizeOfDeleteJunkFiles;
                }
            }
            catch (Exception ex)
            {
                // On an exception both strings stay empty, so they compare equal and the dialog
                // also leaves out the extra description.
                LogDebug.Log.e("[CleanJunkFileControl][ThreadCleaning] Calulate size of deleted junk files exception: " + ex.Message);
            }

            // Invoke blocks this worker until the dialog call on the UI thread returns.
            Dispatcher.Invoke(new Action(() =>
            {
                string strSubDescription = string.Empty;
                // The extra description is added only when something was freed, that is, when the
                // message differs from the 0 KB text.
                if (!strSizeOfDeleteJunkFiles.Equals(str0KBComapre, StringComparison.CurrentCultureIgnoreCase))
                {
                    strSubDescription = (string)System.Windows.Application.Current.FindResource("MUI_FileCannotDelete");
                }
                DialogType_B_oneBtn.arg _arg = new DialogType_B_oneBtn.arg(strSubDescription, strSizeOfDeleteJunkFiles, DialogType_B.img.delete, (string)System.Windows.Application.Current.FindResource("MUI_OK"));
                Dialog.Box._Show(Dialog.Type.B_1Btn, _arg);
            }));
            if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                ApplyCleaningStyle(CleaningStatus.EnableAll, true);
            }
            // Reports that cleaning has finished.
            if (m_pTuneUpProgressEvent != null)
            {
                m_pTuneUpProgressEvent(this, new TuneUpProgressEventArgs(false, TuneUpFunction.JunkFile));
            }
            // Clearing the reference lets Update resume its refreshes.
            m_threadCleaning = null;
        }

        /// <summary>
        /// Normally asks for confirmation first; a dialog result of 1 starts Clean, and any other
        /// value leaves everything unchanged.
        /// </summary>
        private void btn_Clean_Click(object sender, RoutedEventArgs e)
        {
            img_CleanStatusFinish.Visibility = Visibility.Hidden;
            // No question in dialog. To clean the junkfile directly.
            if (_bLaunchByCortana)
            {
                Clean();
                return;
            }
            DialogType_B.arg _arg = new DialogType_B.arg((String)System.Windows.Application.Current.FindResource("MUI_DeleteJunkFiles"),
                (String)System.Windows.Application.Current.FindResource("MUI_CleanRemind"),
                DialogType_B.img.delete, (String)System.Windows.Application.Current.FindResource("MUI_OK"), (String)System.Windows.Application.Current.FindResource("MUI_Cancel"));
            int _r = Dialog.Box._Show(Dialog.Type.B, _arg);
            switch (_r)
            {
                case 1:
                    Clean();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The null check covers the event firing before the constructor has created the data
        /// objects, as it can during InitializeComponent.
        /// </summary>
        private void chkbox_BrowserCache_Checked(object sender, RoutedEventArgs e)
        {
            if (_pCleanJunkFileData == null)
            {
                return;
            }
            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                NamePipeManagement.Instance.CalDirectorySize();
            }
            // The button and this checkbox stay disabled until ThreadBrowserChecking has added the
            // category's size to the total.
            ApplyCleaningStyle(CleaningStatus.DisableButtonOnly);
            chkbox_BrowserCache.IsEnabled = false;
            ThreadPool.QueueUserWorkItem(ThreadBrowserChecking);
        }
        /// <summary>
        /// Rereads the browser cache size under the lock on the total, then adds the rebuilt byte
        /// value to the total. The byte value stays in _longSizeBrowser so the unchecked handler
        /// can subtract it.
        /// </summary>
        private void ThreadBrowserChecking(object data)
        {
            _pThreadBrowserChecking = Thread.CurrentThread;
            bool _lockTaken = false;
            try
            {
                Monitor.Enter(_pCleanJunkFileData, ref _lockTaken);
                if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    _longSizeBrowser = CleanJunkFileManager.Instance.GetBrowserCacheSize();
                }
                else
                {
                    writeIni.GetDriveInfo_JunkFile(ref _longSizeBrowser, 2);
                }
                _pCleanJunkFileBrowserCacheData.PureJunkFileSize = _longSizeBrowser;

                _longSizeBrowser = ConvertSizeToByte(_pCleanJunkFileBrowserCacheData.JunkFileSize, _pCleanJunkFileBrowserCacheData.JunkFileUnit);
                _pCleanJunkFileData.PureJunkFileSize = _pCleanJunkFileData.PureJunkFileSize + _longSizeBrowser;

                // Runs while this thread's own reference is still set, so a count of 1 means no
                // other recheck is running and the button can be enabled.
                ExistsCheckingThread();

                Dispatcher.Invoke(new Action(() =>
                    {
                        chkbox_BrowserCache.IsEnabled = true;
                    }));
            }
            finally
            {
                if (_lockTaken)
                {
                    Monitor.Exit(_pCleanJunkFileData);
                }
            }
            // Cleared only after the lock is released; until then, Update keeps skipping.
            _pThreadBrowserChecking = null;
        }
        /// <summary>
        /// Same flow as chkbox_BrowserCache_Checked, for temporary files.
        /// </summary>
        private void chkbox_TempFiles_Checked(object sender, RoutedEventArgs e)
        {
            if (_pCleanJunkFileData == null)
            {
                return;
            }
            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                NamePipeManagement.Instance.CalDirectorySize();
            }
            ApplyCleaningStyle(CleaningStatus.DisableButtonOnly);
            chkbox_TempFiles.IsEnabled = false;
            ThreadPool.QueueUserWorkItem(ThreadTempFileChecking);
        }
        /// <summary>
        /// Same steps as ThreadBrowserChecking, for temporary files, with ReadWriteIni index 1.
        /// </summary>
        private void ThreadTempFileChecking(object state)
        {
            _pThreadTempFileChecking = Thread.CurrentThread;
            bool _lockTaken = false;
            try
            {
                Monitor.Enter(_pCleanJunkFileData, ref _lockTaken);
                if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    _longSizeTemp = CleanJunkFileManager.Instance.GetTempFileSize();
                }
                else
                {
                    writeIni.GetDriveInfo_JunkFile(ref _longSizeTemp, 1);
                }
                _pCleanJunkFileTempFilesData.PureJunkFileSize = _longSizeTemp;

                _longSizeTemp = ConvertSizeToByte(_pCleanJunkFileTempFilesData.JunkFileSize, _pCleanJunkFileTempFilesData.JunkFileUnit);
                _pCleanJunkFileData.PureJunkFileSize = _pCleanJunkFileData.PureJunkFileSize + _longSizeTemp;

                ExistsCheckingThread();

                Dispatcher.Invoke(new Action(() =>
                    {
                        chkbox_TempFiles.IsEnabled = true;
                    }));
            }
            finally
            {
                if (_lockTaken)
                {
                    Monitor.Exit(_pCleanJunkFileData);
                }
            }
            _pThreadTempFileChecking = null;
        }
        /// <summary>
        /// Same flow as chkbox_BrowserCache_Checked, for the recycle bin.
        /// </summary>
        private void chkbox_RecycleBins_Checked(object sender, RoutedEventArgs e)
        {
            if (_pCleanJunkFileData == null)
            {
                return;
            }
            if (!EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                NamePipeManagement.Instance.CalDirectorySize();
            }
            ApplyCleaningStyle(CleaningStatus.DisableButtonOnly);
            chkbox_RecycleBins.IsEnabled = false;
            ThreadPool.QueueUserWorkItem(ThreadRecycleChecking);
        }
        /// <summary>
        /// Same steps as ThreadBrowserChecking, for the recycle bin, with ReadWriteIni index 0.
        /// </summary>
        private void ThreadRecycleChecking(object state)
        {
            _pThreadRecycleChecking = Thread.CurrentThread;
            bool _lockTaken = false;
            try
            {
                Monitor.Enter(_pCleanJunkFileData, ref _lockTaken);
                if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
                {
                    _longSizeRecycle = CleanJunkFileManager.Instance.GetRecycleBinSize();
                }
                else
                {
                    writeIni.GetDriveInfo_JunkFile(ref _longSizeRecycle, 0);
                }
                _pCleanJunkFileRecycleBinData.PureJunkFileSize = _longSizeRecycle;

                _longSizeRecycle = ConvertSizeToByte(_pCleanJunkFileRecycleBinData.JunkFileSize, _pCleanJunkFileRecycleBinData.JunkFileUnit);
                _pCleanJunkFileData.PureJunkFileSize = _pCleanJunkFileData.PureJunkFileSize + _longSizeRecycle;

                ExistsCheckingThread();

                Dispatcher.Invoke(new Action(() =>
                    {
                        chkbox_RecycleBins.IsEnabled = true;
                    }));
            }
            finally
            {
                if (_lockTaken)
                {
                    Monitor.Exit(_pCleanJunkFileData);
                }
            }
            _pThreadRecycleChecking = null;
        }
        /// <summary>
        /// Counts the live checking threads and enables the button when at most one remains, which
        /// is the caller itself. It returns false only when counting throws; in that case it also
        /// enables the button.
        /// </summary>
        private bool ExistsCheckingThread()
        {
            int existThreadCount = 0;
            try
            {
                if (_pThreadBrowserChecking != null && _pThreadBrowserChecking.IsAlive)
                {
                    existThreadCount += 1;
                }
                if (_pThreadRecycleChecking != null && _pThreadRecycleChecking.IsAlive)
                {
                    existThreadCount += 1;
                }
                if (_pThreadTempFileChecking != null && _pThreadTempFileChecking.IsAlive)
                {
                    existThreadCount += 1;
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e(NAME + "[ExistsCheckingThread] check if exist checkingthread fail.", ex);
                ApplyCleaningStyle(CleaningStatus.EnableButtonOnly);
                return false;
            }
            if (existThreadCount <= 1)
            {
                ApplyCleaningStyle(CleaningStatus.EnableButtonOnly);
            }
            return true;
        }
        /// <summary>
        /// Subtracts the browser cache bytes that the last size read or recheck stored. If every
        /// box is now unchecked, CheckChkBoxStatus first disables the button.
        /// </summary>
        private void chkbox_BrowserCache_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_pCleanJunkFileData == null)
            {
                return;
            }
            CheckChkBoxStatus();
            _pCleanJunkFileData.PureJunkFileSize = _pCleanJunkFileData.PureJunkFileSize - _longSizeBrowser;
        }
        /// <summary>
        /// Same as the browser cache handler, using _longSizeTemp.
        /// </summary>
        private void chkbox_TempFiles_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_pCleanJunkFileData == null)
            {
                return;
            }
            CheckChkBoxStatus();
            _pCleanJunkFileData.PureJunkFileSize = _pCleanJunkFileData.PureJunkFileSize - _longSizeTemp;
        }
        /// <summary>
        /// Same as the browser cache handler, using _longSizeRecycle.
        /// </summary>
        private void chkbox_RecycleBins_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_pCleanJunkFileData == null)
            {
                return;
            }
            CheckChkBoxStatus();
            _pCleanJunkFileData.PureJunkFileSize = _pCleanJunkFileData.PureJunkFileSize - _longSizeRecycle;
        }
        /// <summary>
        /// With nothing checked there is nothing to clean, so the button is disabled and the
        /// running mark is hidden.
        /// </summary>
        private void CheckChkBoxStatus()
        {
            if (chkbox_BrowserCache.IsChecked == false && chkbox_RecycleBins.IsChecked == false && chkbox_TempFiles.IsChecked == false)
            {
                ApplyCleaningStyle(CleaningStatus.DisableButtonOnly, false, false);
            }
        }
        /// <summary>
        /// Builds a TextBlock in which each category title is a bold Run followed by its
        /// description, and shows it in a one-button dialog.
        /// </summary>
        private void btn_HowItWorkJunk_Click(object sender, RoutedEventArgs e)
        {
            #region Send GA
            SendGAManager.Instance.SendGA(GADefine.ActionName.JUNK_FILE,
                GADefine.ActionValue.JUNK_FILE_HOW_IT_WORKS, null);
            #endregion
            String sDescription = MUIStringCleanJunkFileData.Instance.HowItWorkOutline + "\n\n";
            String sDescription_Browser = MUIStringCleanJunkFileData.Instance.HowItWorkContentBrowser + "\n\n";
            String sDescription_TempFile = MUIStringCleanJunkFileData.Instance.HowItWorkContentTempFile + "\n\n";
            // The recycle bin text falls back to an empty string when it is null; unlike the
            // others, it gets no trailing blank lines.
            String sDescription_RecycleBin = MUIStringCleanJunkFileData.Instance.HowItWorkContentRecycleBin ?? "";
            TextBlock _tDes = new TextBlock();
            _tDes.Inlines.Add(sDescription);
            _tDes.Inlines.Add(new Run(MUIStringCleanJunkFileData.Instance.HowItWorkTitleBrowser) { FontWeight = System.Windows.FontWeights.Bold });
            _tDes.Inlines.Add(sDescription_Browser);
            _tDes.Inlines.Add(new Run(MUIStringCleanJunkFileData.Instance.HowItWorkTitleTempFile) { FontWeight = System.Windows.FontWeights.Bold });
            _tDes.Inlines.Add(sDescription_TempFile);
            _tDes.Inlines.Add(new Run(MUIStringCleanJunkFileData.Instance.HowItWorkTitleRecycleBin) { FontWeight = System.Windows.FontWeights.Bold });
            _tDes.Inlines.Add(sDescription_RecycleBin);
            HowItWorkWindowUserControl _uc = new HowItWorkWindowUserControl(_tDes, string.Empty);
            DialogType_E.arg _arg = new DialogType_E.arg((string)System.Windows.Application.Current.FindResource("MUI_DeleteJunkFiles"), _uc, null, (string)System.Windows.Application.Current.FindResource("MUI_OK"));
            Dialog.Box._Show(Dialog.Type.E, _arg);
        }

        /// <summary>
        /// Runs each time the binding updates the total's text. It passes the shown size, unit and
        /// Smaller value to m_pJunkFileSizeEvent.
        /// </summary>
        private void tb_SizeNum_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            if (m_pJunkFileSizeEvent != null)
            {
                m_pJunkFileSizeEvent(this, new JunkFileSizeEventArgs(
                    new SizePresent(_pCleanJunkFileData.JunkFileSize,
                    _pCleanJunkFileData.JunkFileUnit, _pCleanJunkFileData.Smaller)));
            }
            // On the Get_IS_S_Mode_Result path a zero total disables the button; the enable
            // branches of ApplyCleaningStyle only ever turn the button on.
            if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result() && _pCleanJunkFileData.PureJunkFileSize == 0)
            {
                btn_Clean.IsEnabled = false;
            }
        }

        #region Cleaning Status Style
        /// <summary>
        /// Each branch runs through Dispatcher.Invoke, so any thread can call this method and it
        /// returns only after the UI has changed. isShowFinishMark applies only to EnableAll, and
        /// isShowRunningMark only to DisableButtonOnly.
        /// </summary>
        private void ApplyCleaningStyle(CleaningStatus status, bool isShowFinishMark = false, bool isShowRunningMark=true)
        {
            if (status == CleaningStatus.DisableAll)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    // Turning off hit testing as well as IsEnabled keeps the button from taking
                    // clicks even if something else enables it again.
                    btn_Clean.IsHitTestVisible = false;
                    btn_Clean.IsEnabled = false;
                    img_CleanStatusRunning.Visibility = Visibility.Visible;
                    img_CleanStatusFinish.Visibility = Visibility.Hidden;

                    chkbox_RecycleBins.IsEnabled = false;
                    chkbox_TempFiles.IsEnabled = false;
                    chkbox_BrowserCache.IsEnabled = false;

                }));
            }
            else if (status == CleaningStatus.EnableAll)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    // The button is enabled only when there is something to clean; a zero total
                    // leaves the button as it was.
                    if (_pCleanJunkFileData.PureJunkFileSize > 0)
                    {
                        btn_Clean.IsHitTestVisible = true;
                        btn_Clean.IsEnabled = true;
                    }
                    img_CleanStatusRunning.Visibility = Visibility.Hidden;
                    if (isShowFinishMark)
                    {
                        img_CleanStatusFinish.Visibility = Visibility.Visible;
                    }

                    chkbox_RecycleBins.IsEnabled = true;
                    chkbox_TempFiles.IsEnabled = true;
                    chkbox_BrowserCache.IsEnabled = true;
                }));
            }
            else if (status == CleaningStatus.EnableButtonOnly)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    img_CleanStatusRunning.Visibility = Visibility.Hidden;
                    img_CleanStatusFinish.Visibility = Visibility.Hidden;
                    if (_pCleanJunkFileData.PureJunkFileSize > 0)
                    {
                        btn_Clean.IsHitTestVisible = true;
                        btn_Clean.IsEnabled = true;
                    }
                }));
            }
            else if (status == CleaningStatus.DisableButtonOnly)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    btn_Clean.IsHitTestVisible = false;
                    btn_Clean.IsEnabled = false;
                    img_CleanStatusFinish.Visibility = Visibility.Hidden;
                    if (isShowRunningMark)
                    {
                        img_CleanStatusRunning.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        img_CleanStatusRunning.Visibility = Visibility.Hidden;
                    }
                }));
            }
            
        }
        #endregion
        /// <summary>
        /// If DeleteJunkFiles is reported as Executing, it locks every control and skips
        /// initialization. Otherwise it queues ThreadInitializeData. Exceptions are swallowed.
        /// </summary>
        private void PageControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if(MonitorToUICallBackTable.Instance.GetMonitorRunningStatus(MonitorEnums.MonitorObjectNames.DeleteJunkFiles.ToString()) == MonitorEnums.MonitorRunningStatus.Executing)
                {
                    ApplyCleaningStyle(CleaningStatus.DisableAll);
                    return;
                }
                ThreadPool.QueueUserWorkItem(ThreadInitializeData);
            }
            catch(Exception ex)
            {

            }
        }
    }
}

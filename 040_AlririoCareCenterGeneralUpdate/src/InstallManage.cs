/*
 * Installs one downloaded update package. StartInstall unzips the package into a folder beside it,
 * searches that folder tree for .enc batch files, decrypts each one into ModuleInfo XML, and runs
 * the listed Process entries in document order. After each program runs, a software item must
 * return 0 or 3010; a driver item is checked by comparing the package version with the versions of
 * matching installed devices. Any failure deletes the zip and the extracted folder, raises
 * Event_Installed_Error with the stage that failed, and stops; success also deletes them and then
 * raises either the completion event or the reboot event. The helpers share the update item, the
 * two paths and the reboot flag through instance fields that StartInstall fills first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using LogDebug;
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.GeneralUpdate
{
    /// <summary>
    /// Holds the state of one install at a time. A second StartInstall on the same instance
    /// overwrites the item, the paths and the error context that the helpers read.
    /// </summary>
    public class InstallManage
    {
        /// <summary>
        /// Set at the start of StartInstall and copied into every install and error event. If
        /// SoruceDecompress or ReadENCfile is called before any StartInstall, its error events
        /// carry a null item.
        /// </summary>
        private GeneralUpdateItem _UpdateItem;

        // 升级状态
        public enum INSTALL_STATUS
        {
            /// <summary>
            /// Stage values carried by ErrorInstallEventArgs so handlers can tell where an install
            /// stopped. This class raises errors with DECOMPRESS, FINDENC, READENC and INSTALLING.
            /// </summary>
            UNKNOWN = 0,
            DECOMPRESS, // 解压缩
            FINDENC, // 尋找enc檔案
            READENC, // 讀取Enc檔案
            INSTALLING, // 正在讀取批次檔案
            INSTALLED, // 讀取批次檔案完成
            INSTALLED_REBOOT, // 讀取批次檔案完成, 需要重開機
        };

        /// <summary>
        /// Result of the driver check that StartInstall runs after installing. It starts at None,
        /// and of these values only OldVersion makes the install fail.
        /// </summary>
        public enum HWDRIVER_STATUS
        {
            LatestVersion = 0,      // Package version matched or newer
                OldVersion,             // Package version is old
                InboxDriver,            // Driver does not came from any 3nd vendors
                NoInstall,              // Driver does not install
                Unkown,                 // Driver version not returned
                None,                   // Default, awaiting RASM process
        }

        // 升级管理存储资料
        private struct SOURCEDATA
        {
            public string strSourcePath; // 下载软件存储路径
            public string strDestinationPath; // 升级所在资料夹路径
        };
        /// <summary>
        /// strSourcePath is the downloaded zip and strDestinationPath is the folder it is extracted
        /// into. DelectSourceFile deletes both, so both must be set before any cleanup runs.
        /// </summary>
        private SOURCEDATA _SourceData;

        // 目前更新是否要重開機
        private bool _bReboot;

        #region ==== Event ====   

        // 通知正在安裝[使用者參考用]
        public event EventHandler<ErrorEventArgs.InstallEventArgs> Event_Installing;
        // 下载软件安装成功
        public event EventHandler<ErrorEventArgs.InstallEventArgs> Event_Installed_Complete;
        // 下载软件安装成功, 需要重開機
        public event EventHandler<ErrorEventArgs.InstallEventArgs> Event_Installed_Complete_Reboot;

        // 安裝程序失敗
        public event EventHandler<ErrorEventArgs.ErrorInstallEventArgs> Event_Installed_Error;
        #endregion

        #region ==== Public Method ====

        /// <summary>
        /// 開始安裝程序
        /// </summary>
        /// <param name="UpdateItem">要安裝的更新項目</param>
        /// <param name="strSourcePath">升級加密包的路徑</param>
        public void StartInstall(GeneralUpdateItem UpdateItem, string strSourcePath)
        {
            // Every event is invoked without a null check, so callers must subscribe to all four
            // events before calling StartInstall, or the first raise throws
            // NullReferenceException.
            _UpdateItem = UpdateItem;
            _SourceData.strSourcePath = strSourcePath;
            Event_Installing(this, new ErrorEventArgs.InstallEventArgs(_UpdateItem, _SourceData.strSourcePath)); // 使用者自訂參考用

            // 解压縮完後放置的直接路徑 --> 與下載後的zip 檔案 同一個目錄裡面
            _SourceData.strDestinationPath = Path.Combine(Path.GetDirectoryName(_SourceData.strSourcePath), Path.GetFileNameWithoutExtension(_SourceData.strSourcePath));

            // The destination computed above is the zip's folder plus the zip's name without its
            // extension, e.g. C:\Temp\pkg.zip extracts into C:\Temp\pkg.
            LogDebug.Log.i("[GeneralUpdateController.InstallManage][StartInstall] SoruceDecompress. " + _SourceData.strSourcePath + " => " + _SourceData.strDestinationPath);

            // On failure the partial folder and the zip are removed before the error event is
            // raised, so the zip is gone for any retry.
            if (SoruceDecompress(_SourceData.strSourcePath, _SourceData.strDestinationPath) == false)
            {
                String planId = String.Empty;
                HardwareDeviceManager.GetModelName(ref planId);

                // 刪除下載的zip檔案還有解壓縮目錄 (_SourceData.strSourcePath 與 _SourceData.strDestinationPath)
                DelectSourceFile();

                LogDebug.Log.e(UpdateItem.strDescription + "_" + UpdateItem.strProvider + "_" + UpdateItem.strVersion +  "= Decompress fail");

                ErrorEventArgs.ErrorInstallEventArgs evInstallError =
                    new ErrorEventArgs.ErrorInstallEventArgs(_UpdateItem, _SourceData.strSourcePath, "Soruce Decompress fail", INSTALL_STATUS.DECOMPRESS);
                Event_Installed_Error(this, evInstallError);
                return;
            }

            String strModuleInfoXmlContent = String.Empty; // 批次檔案內容
            String planName = String.Empty; // Get PlanId

            HardwareDeviceManager.GetModelName(ref planName);

            string[] arrEncFiles;

            // 尋找enc批次檔 
            try
            {
                LogDebug.Log.i("[GeneralUpdateController.InstallManage][StartInstall] Get Enc file. => " + _SourceData.strDestinationPath);

                // Searches every subfolder, so a package may hold several .enc files. A
                // three-letter pattern like *.enc also matches longer extensions such as .encx,
                // which ReadENCfile then rejects as unsupported.
                arrEncFiles = Directory.GetFiles(_SourceData.strDestinationPath, "*.enc", SearchOption.AllDirectories);

                // A package with no .enc file at all is treated as a failure, not as an empty
                // success.
                if (arrEncFiles.Count() == 0)
                {
                    string strErrorMessage = "[GeneralUpdateController.InstallManage][StartInstall]Find enc file fail.";
                    LogDebug.Log.e(strErrorMessage);

                    // 刪除下載的zip檔案還有解壓縮目錄 (_SourceData.strSourcePath 與 _SourceData.strDestinationPath)
                    DelectSourceFile();

                    // 執行失敗
                    ErrorEventArgs.ErrorInstallEventArgs evInstallError =
                        new ErrorEventArgs.ErrorInstallEventArgs(_UpdateItem, _SourceData.strSourcePath, strErrorMessage, INSTALL_STATUS.FINDENC);
                    Event_Installed_Error(this, evInstallError);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Reached when the search itself throws, for example when the extracted folder is
                // missing or a subfolder cannot be read. The exception is attached to the FINDENC
                // event.
                String strErrorMessage = "[GeneralUpdateController.InstallManage][StartInstall]Find enc file fail.";
                LogDebug.Log.e(strErrorMessage, ex);

                String planId = String.Empty;
                HardwareDeviceManager.GetModelName(ref planId);

                DelectSourceFile();

                ErrorEventArgs.ErrorInstallEventArgs evInstallError =
                    new ErrorEventArgs.ErrorInstallEventArgs(_UpdateItem, _SourceData.strSourcePath, strErrorMessage, INSTALL_STATUS.FINDENC, ex);
                Event_Installed_Error(this, evInstallError);
                return;
            }

            // 取得enc批次檔 
            LogDebug.Log.i("[GeneralUpdateController.InstallManage][StartInstall] Enc file count: " + arrEncFiles.Count());

            // Each .enc file is handled completely, with all its processes run, before the next
            // one starts. A failure in any file stops the whole install, and programs already run
            // for earlier files are not undone.
            foreach (String strEncPath in arrEncFiles)
            {
                string strSendLogKey = String.Empty;
                HardwareDeviceManager.GetModelName(ref strSendLogKey);

                string strWorkingDirectory = Path.GetDirectoryName(strEncPath); // 取得工作目錄

                // 設置工作路径
                Environment.CurrentDirectory = strWorkingDirectory; // 之後發送log要放的位置

                List<EncProcessAttributes> arrEncProcessAttribute = new List<EncProcessAttributes>();

                // 解析enc批次檔 
                string strErrorMessage = String.Empty;
                // ReadENCfile has already raised the READENC error event, so only cleanup is
                // needed before returning.
                if (ReadENCfile(strEncPath, out strModuleInfoXmlContent, out strErrorMessage) == false)
                {
                    // 讀取失敗 (錯誤事件已於ReadENCfile中發送)
                    DelectSourceFile();
                    return;
                }

                // 解析enc批次XML內容
                arrEncProcessAttribute = ParserEncContent(strModuleInfoXmlContent);

                int iFailedExecCmdCount = 0;
                // 依序執行，並在成功執行後等待指定時間
                foreach (EncProcessAttributes enpaProcessAttributes in arrEncProcessAttribute)
                {
                    string strExeName = enpaProcessAttributes.Exec;

                    // The .cmd file is looked up by its file name in the .enc file's folder,
                    // whatever directory Exec names. It is rewritten on disk before it runs, so
                    // its shutdown and pause occurrences are commented out.
                    if (string.Equals(Path.GetExtension(enpaProcessAttributes.Exec), ".cmd", StringComparison.OrdinalIgnoreCase))
                    {
                        string strSource_cmd = Path.Combine(strWorkingDirectory, Path.GetFileName(enpaProcessAttributes.Exec));
                        // 將cmd中shutdown 解除
                        if (RemCommand(strSource_cmd))
                            LogDebug.Log.i("[GeneralUpdateController.InstallManage][StartInstall]Has been rem showdown command line.");
                        else
                            LogDebug.Log.i("[GeneralUpdateController.InstallManage][StartInstall]Not Rem showdown command line.");
                    }

                    LogDebug.Log.i("\tThe process can be executed.");
                    LogDebug.Log.i("\tExecution file: " + enpaProcessAttributes.Exec);
                    LogDebug.Log.i("\tParameters: " + enpaProcessAttributes.Params);
                    LogDebug.Log.i("\tWorking path: " + strWorkingDirectory);

                    // 進行批次檔邏輯安裝
                    try
                    {
                        string strModelName = String.Empty;
                        HardwareDeviceManager.GetModelName(ref strModelName);

                        LogDebug.Log.i("[GeneralUpdateController.InstallManage][StartInstall] " + UpdateItem.strDescription
                                                                                   + "*" + UpdateItem.strProvider
                                                                                   + "*" + UpdateItem.strVersion
                                                                                   + "*" + UpdateItem.Type.ToString()
                                                                                   + "*" + UpdateItem.strCategory
                                                                                   + "*" + strExeName + " Start Install");
                        // Runs the program from the .enc file's folder with the Params string. The
                        // exit code is judged only for software items; driver items are judged by
                        // the device check below.
                        int returnCode = CommUtils.RunProcess(enpaProcessAttributes.Exec, enpaProcessAttributes.Params, true, false, strWorkingDirectory, null);
                        LogDebug.Log.i("[GeneralUpdateController.InstallManage][FinishInstall]");

                        // Any other exit code throws, so the shared catch below reports an
                        // INSTALLING error; e.g. an exit code of 1603 fails, while 3010 passes.
                        if (UpdateItem.Type == GeneralUpdateItem.SOURCE_TYPE.Software)
                        {
                            //return Code是0，3010時候才是安裝成功
                            switch (returnCode)
                            {
                                case 0:
                                case 3010:
                                    break;
                                default:
                                    throw new Exception("Software install fail");
                            }
                        }
                        else
                        {
                            // Driver items are verified by listing the local hardware after the
                            // program has run and comparing the driver versions of matching
                            // devices with the package version.
                            HWInformation hwinfo = new HWInformation();
                            LogDebug.Log.i("[GeneralUpdateController.InstallManage][BuildLocalHWInfo]");
                            List<HWInformation.HardWareInfo> lLocalHW = hwinfo.BuildLocalHWInfo();
                            HWDRIVER_STATUS eVersionCheck = HWDRIVER_STATUS.None;
                            string strCategory = UpdateItem.strCategory;

                            // With no hardware IDs listed, the check is skipped and the driver
                            // item counts as installed whatever the exit code.
                            if (UpdateItem.lHWID != null)
                            {
                                LogDebug.Log.i("[GeneralUpdateController.InstallManage][UpdateItem.lHWID.Count] " + UpdateItem.lHWID.Count);

                                foreach (string strHWID in UpdateItem.lHWID)
                                {
                                    // A device matches when its HWID contains the trimmed listed
                                    // ID as a case-insensitive substring, so a short ID matches
                                    // every device whose HWID includes it.
                                    List<HWInformation.HardWareInfo> lFindItems = lLocalHW.FindAll(info => info.HWID.IndexOf(strHWID.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
                                    LogDebug.Log.i("[GeneralUpdateController.InstallManage][strHWID] " + strHWID);
                                    // For a category containing Chipset, an ID with matching
                                    // devices skips the check, and an ID with none enters with an
                                    // empty list, so chipset items never change eVersionCheck.
                                    // Other categories check every ID.
                                    if (strCategory.IndexOf("Chipset", StringComparison.OrdinalIgnoreCase) < 0 || lFindItems.Count == 0)
                                    {
                                        LogDebug.Log.i("[GeneralUpdateController.InstallManage][lFindItems.Count] " + lFindItems.Count);
                                        // Each matching device overwrites eVersionCheck, so with
                                        // several matches the last one decides; e.g. an inbox
                                        // device listed after an older third-party one leaves
                                        // InboxDriver.
                                        foreach (HWInformation.HardWareInfo findHWInfo in lFindItems)
                                        {
                                            LogDebug.Log.i("[GeneralUpdateController.InstallManage][findHWInfo.Provider.Trim()] " + findHWInfo.Provider.Trim());

                                            // Inbox driver
                                            if (findHWInfo.Provider.Equals(String.Empty) || findHWInfo.Provider.Trim().Equals("Microsoft", StringComparison.OrdinalIgnoreCase))
                                            {
                                                eVersionCheck = HWDRIVER_STATUS.InboxDriver;
                                            }
                                            // Find HW, comparing version
                                            else if (!findHWInfo.Version.Equals(String.Empty, StringComparison.OrdinalIgnoreCase))
                                            {
                                                // Only reached when the device reports a version. A
                                                // device with an empty version leaves the status as
                                                // it was.
                                                LogDebug.Log.i("[GeneralUpdateController.InstallManage][VersionComparing] " + UpdateItem.strVersion + " " + findHWInfo.Version);
                                                // VersionComparing returns true when the package
                                                // version is newer than the installed one, meaning
                                                // the device still runs an older driver. Package
                                                // 10.1.2 against installed 10.1.1 gives OldVersion;
                                                // 10.1.2 against 10.1.2 or 10.2.0 gives
                                                // LatestVersion.
                                                if (VersionComparing(UpdateItem.strVersion, findHWInfo.Version))
                                                    eVersionCheck = HWDRIVER_STATUS.OldVersion;
                                                else
                                                    eVersionCheck = HWDRIVER_STATUS.LatestVersion;
                                            }
                                        }
                                        LogDebug.Log.i("[GeneralUpdateController.InstallManage][CheckVersion]" + eVersionCheck.ToString());
                                        // The first ID that ends with a real version result stops
                                        // the loop. An ID ending with None or InboxDriver lets the
                                        // next ID run, and that ID's devices may replace the
                                        // status.
                                        if (eVersionCheck.Equals(HWDRIVER_STATUS.OldVersion) || eVersionCheck.Equals(HWDRIVER_STATUS.LatestVersion))
                                            break;
                                    }
                                }
                                // Only OldVersion fails. LatestVersion, InboxDriver and None (e.g.
                                // when no device matched any ID) all count as success.
                                if (eVersionCheck == HWDRIVER_STATUS.OldVersion)
                                    throw new Exception("Detect did not update sucessfully by version comparison.");
                            }
                        }
                    }
                    catch (Exception excep)
                    {
                        // Catches both the thrown result checks and errors from RunProcess itself.
                        // Cleanup runs and the INSTALLING event is raised, so processes after this
                        // one never run.
                        string errMsg = "[GeneralUpdateController.InstallManage][StartInstall]Failed executing '" + enpaProcessAttributes.Exec + "'.";

                        LogDebug.Log.e(errMsg, excep);

                        iFailedExecCmdCount++;

                        String planId = String.Empty;
                        HardwareDeviceManager.GetModelName(ref planId);

                        DelectSourceFile();
                        ErrorEventArgs.ErrorInstallEventArgs evInstallError =
                            new ErrorEventArgs.ErrorInstallEventArgs(_UpdateItem, _SourceData.strSourcePath, errMsg, InstallManage.INSTALL_STATUS.INSTALLING, excep);
                        Event_Installed_Error(this, evInstallError);
                        return;
                    }
                    // 執行成功後等待設定時間
                    if (Convert.ToInt32(enpaProcessAttributes.Timeout) > 0)
                    {
                        // Delay for time
                        Thread.Sleep(Convert.ToInt32(enpaProcessAttributes.Timeout) * 1000);
                    }
                }// foreach (EncProcessAttributes strExecArg in arrEncProcessAttribute)
                if (iFailedExecCmdCount > 0)
                {
                    // 安裝完成，有失敗不再卡住安裝
                    LogDebug.Log.e("[GeneralUpdateController.InstallManage][StartInstall]Failed running action, " + iFailedExecCmdCount + " process failed.");
                }
            }// foreach (string strEncPath in arrEncFiles))

            // 刪除下載的zip檔案還有解壓縮目錄 (_SourceData.strSourcePath 與 _SourceData.strDestinationPath)
            try
            {
                // DelectSourceFile catches its own errors and returns false, so the install is
                // still reported as complete when cleanup fails.
                DelectSourceFile();
                String planId = string.Empty;
                HardwareDeviceManager.GetModelName(ref planId);
            }
            catch (Exception)
            {
                LogDebug.Log.e("[GeneralUpdateController.InstallManage]Delete tmp file fail.");
            }
            // 安裝完成
            ErrorEventArgs.InstallEventArgs evinstalledSucess = new ErrorEventArgs.InstallEventArgs(_UpdateItem, _SourceData.strSourcePath);

            // ParserEncContent sets _bReboot when any .enc file asks for a reboot, and nothing in
            // this class clears it, so on a reused instance a true value carries over to later
            // installs.
            if (_bReboot == true)
                Event_Installed_Complete_Reboot(this, evinstalledSucess);
            else
                Event_Installed_Complete(this, evinstalledSucess);

        }// public bool StartInstall(string strSourcePath)

        /// <summary>
        /// Returns true only when strSourceVersion is strictly greater than strLocalVersion. Equal,
        /// lower or unparsable versions return false.
        /// </summary>
        private static bool VersionComparing(string strSourceVersion, string strLocalVersion)
        {
            try
            {
                // System.Version needs two to four dot-separated numeric parts, so values such as
                // 5 or 1.2-beta throw and fall to the catch.
                System.Version version1 = new System.Version(strSourceVersion);
                System.Version version2 = new System.Version(strLocalVersion);

                int version = version1.CompareTo(version2);
                if (version > 0)
                    return true;
                else
                    return false;
            }
            catch (System.Exception)
            {
                // Because an unreadable version counts as not newer, StartInstall records
                // LatestVersion for that device instead of failing.
                return false;
            }
        }

        #endregion

        #region ==== Private Method ====

        private bool DelectSourceFile()
        {
            try
            {
                LogDebug.Log.i("[GeneralUpdateController.InstallManage]Delete tmp file.");
                // Moves the process out of the extracted folder first. Windows will not delete a
                // directory that is a process's current directory, so leaving it there would make
                // the recursive delete below fail.
                Environment.CurrentDirectory = Environment.SystemDirectory;

                //刪除壓縮資料夾和安裝檔案
                if (File.Exists(_SourceData.strSourcePath))
                    File.Delete(_SourceData.strSourcePath);

                // The delete is recursive, so everything extracted is removed, including files the
                // installers wrote there. A locked file makes it throw, and the method returns
                // false with the zip already deleted.
                if (Directory.Exists(_SourceData.strDestinationPath))
                    Directory.Delete(_SourceData.strDestinationPath, true); // 刪除下载的压缩包

                return true;
            }
            catch (Exception)
            {
                LogDebug.Log.e("[GeneralUpdateController.InstallManage]Delete tmp file fail.");
                return false;
            }
        }

        /// <summary>
        /// Creates the destination folder when it is missing and extracts the zip into it. Returns
        /// true on success; on an IOException it raises a DECOMPRESS error event and returns false.
        /// </summary>
        public bool SoruceDecompress(string strSourcePath, string strDestinationPath)
        {
            try
            {
                LogDebug.Log.e("[GeneralUpdateController.InstallManage][SoruceDecompress] Decompressing.");

                // 建立輸入路徑
                if (Directory.Exists(@strDestinationPath) == false)// 檔案要被解壓縮目錄是否存在
                {
                    Directory.CreateDirectory(@strDestinationPath);
                }
                UnZipper.UnZipTo(strSourcePath, strDestinationPath);

                return true;
            }
            catch (System.IO.IOException ex)
            {
                // Only IOException is handled here. Any other exception, such as ArgumentException
                // or UnauthorizedAccessException, propagates out of this method and out of
                // StartInstall.
                string strException = "[UpdatePlugin.InstallManage][SoruceDecompress] Decompress wrong! :";
                LogDebug.Log.e(strException + ex.Message);
                ErrorEventArgs.ErrorInstallEventArgs evInstallError =
                   new ErrorEventArgs.ErrorInstallEventArgs(_UpdateItem, strSourcePath, strException, INSTALL_STATUS.DECOMPRESS, ex);
                // StartInstall raises its own DECOMPRESS event after this returns false, so
                // handlers receive one event from each.
                Event_Installed_Error(this, evInstallError);

                return false;
            }
        }

        /// <summary>
        /// On success, returns true with the file's XML text in strReturnContent. On failure, it
        /// raises a READENC error event itself and returns false, with strErrorMessage set and
        /// strReturnContent empty.
        /// </summary>
        public bool ReadENCfile(string strFilePath, out string strReturnContent, out string strErrorMessage)
        {
            bool bResult = false;
            strReturnContent = String.Empty; // 傳出檔案內容
            strErrorMessage = String.Empty; // 執行錯誤解釋
            string strExtension = System.IO.Path.GetExtension(strFilePath); // 取得檔案副檔名
            // The extension test ignores case, so file.ENC and file.Xml are both accepted.
            if (String.Compare(strExtension, ".enc", true) == 0)
            {
                // enc批次檔 
                string strtmp = null;
                // CryptData.DecryptFile fills strtmp with the decrypted text. Only
                // CryptResult.Success is accepted, and an open failure gets its own message,
                // separate from all other results.
                CryptResult cr = CryptData.DecryptFile(strFilePath, ref strtmp, "DECRYPT_KEY_PLACEHOLDER");
                if (cr == CryptResult.Success)
                {
                    // 成功
                    strReturnContent = strtmp;
                    bResult = true;
                }
                else if (cr == CryptResult.CryptOpenFail)
                {
                    LogDebug.Log.e("Failed opening '" + strFilePath + "'.");
                    strErrorMessage = "Failed opening '" + strFilePath + "'.";

                    // 執行失敗
                    ErrorEventArgs.ErrorInstallEventArgs evInstallError =
                        new ErrorEventArgs.ErrorInstallEventArgs(_UpdateItem, _SourceData.strSourcePath, strErrorMessage, INSTALL_STATUS.READENC);
                    Event_Installed_Error(this, evInstallError);
                }
                else
                {
                    LogDebug.Log.e("Failed decrypting '" + strFilePath + "'.");
                    strErrorMessage = "Failed decrypting '" + strFilePath + "'.";

                    // 執行失敗
                    ErrorEventArgs.ErrorInstallEventArgs evInstallError =
                        new ErrorEventArgs.ErrorInstallEventArgs(_UpdateItem, _SourceData.strSourcePath, strErrorMessage, INSTALL_STATUS.READENC);
                    Event_Installed_Error(this, evInstallError);
                }
            }
            else if (String.Compare(strExtension, ".xml", true) == 0)
            {
                try
                {
                    // xml批次檔
                    strReturnContent = System.IO.File.ReadAllText(strFilePath);
                    bResult = true;
                }
                catch (System.Exception ex)
                {
                    LogDebug.Log.e("Failed opening '" + strFilePath + "'.\r\n" + ex.Message);
                    strErrorMessage = "Failed opening '" + strFilePath + "'.\r\n" + ex.Message;

                    // 執行失敗
                    ErrorEventArgs.ErrorInstallEventArgs evInstallError =
                        new ErrorEventArgs.ErrorInstallEventArgs(_UpdateItem, _SourceData.strSourcePath, strErrorMessage, INSTALL_STATUS.READENC, ex);
                    Event_Installed_Error(this, evInstallError);
                }
            }
            else// 檔案格式不支援 目前只支援 enc,xml 檔案讀取
            {
                // Any extension other than .enc or .xml, including no extension, ends up here.
                LogDebug.Log.e("Only support *.enc & *.xml file format.");
                strErrorMessage = "Only support *.enc & *.xml file format.";

                // 執行失敗
                ErrorEventArgs.ErrorInstallEventArgs evInstallError =
                    new ErrorEventArgs.ErrorInstallEventArgs(_UpdateItem, _SourceData.strSourcePath, strErrorMessage, INSTALL_STATUS.READENC);
                Event_Installed_Error(this, evInstallError);
            }

            return bResult;
        }

        /// <summary>
        /// Turns the ModuleInfo XML into one EncProcessAttributes per
        /// ModuleInfo/ProcessList/Process element and sets _bReboot as a side effect. StartInstall
        /// calls it outside its try blocks, so XML or attribute errors leave StartInstall as
        /// exceptions, with no error event and no cleanup.
        /// </summary>
        private List<EncProcessAttributes> ParserEncContent(string strInput)
        {
            List<EncProcessAttributes> arrEncProcessAttribute = new List<EncProcessAttributes>();
            arrEncProcessAttribute.Clear();

            EncProcessAttributes enpaEncProcessAttribute;

            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the document are not
            // fetched.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(strInput);

            // Get Reboot Data
            foreach (XmlNode Reboot in xmlDocument.SelectNodes("ModuleInfo/Reboot"))
            {
                // Any Reboot element whose text is true, in any case, sets the flag. Text such as
                // yes, 1 or an empty element makes Convert.ToBoolean throw FormatException.
                if (Convert.ToBoolean(Reboot.InnerText))
                {
                    _bReboot = true;
                    break;
                }
            }

            // Get exec
            XmlNodeList list = xmlDocument.SelectNodes("ModuleInfo/ProcessList/Process");
            // Entries are kept in document order. Order and Period are stored as text, and nothing
            // here sorts or filters by them.
            foreach (XmlNode node in list)
            {
                enpaEncProcessAttribute = new EncProcessAttributes();
                // Each of the ten attributes must be present. A missing one makes the indexer
                // return null, and .Value then throws NullReferenceException.
                enpaEncProcessAttribute.Period = node.Attributes["Period"].Value;
                enpaEncProcessAttribute.Order = node.Attributes["Order"].Value;
                enpaEncProcessAttribute.Exec = node.Attributes["Exec"].Value;

                // ex. msiexec.exe /qn /norestart ACTLogUploadToolV2_T3_Only.msi /L* 
                enpaEncProcessAttribute.Params = node.Attributes["Params"].Value;
                enpaEncProcessAttribute.RetCode = node.Attributes["RetCode"].Value;
                enpaEncProcessAttribute.Timeout = node.Attributes["Timeout"].Value;
                enpaEncProcessAttribute.Check = node.Attributes["Check"].Value;
                enpaEncProcessAttribute.OSSKU = node.Attributes["OS-Sku"].Value;
                enpaEncProcessAttribute.OSLanguage = node.Attributes["OS-Language"].Value;
                enpaEncProcessAttribute.Country = node.Attributes["Country"].Value;

                arrEncProcessAttribute.Add(enpaEncProcessAttribute);
            }

            return arrEncProcessAttribute;
        }

        /// <summary>
        /// Rewrites the .cmd file in place, commenting out every shutdown and pause occurrence, and
        /// returns true when either word was found. A missing file or any I/O error returns false,
        /// which StartInstall only logs before running the file anyway.
        /// </summary>
        private bool RemCommand(string strfilePath)
        {
            try
            {
                bool bRemflag = false;
                FileInfo InputFileInfo = new FileInfo(strfilePath);
                if (!InputFileInfo.Exists)
                    return false;
                // Runs before the rewrite, so it reads the original file when creating folders for
                // rooted -log paths.
                CreateLogFolder(InputFileInfo);

                //取檔案內容
                using (StreamReader sr = InputFileInfo.OpenText())
                {
                    // The reader is closed explicitly before the writer opens the same path,
                    // because OpenText keeps the file open and opening the writer would otherwise
                    // fail.
                    string strbuffer = sr.ReadToEnd(); //取檔案內容
                    //指定檔案內容另一變數
                    sr.Close();//關閉streamReader
                    //更改檔案內容
                    using (StreamWriter sw = new StreamWriter(strfilePath, false))
                    {
                        string strReplace = strbuffer;

                        // The match is a plain substring anywhere in the text, not a whole
                        // command. So shutdown /r /t 0 becomes REM shutdown /r /t 0, while echo
                        // pause done becomes echo REM pause done and still prints, and an existing
                        // REM shutdown becomes REM REM shutdown.
                        if (strReplace.IndexOf("shutdown", StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            // cmd檔中有shutdown指令 完全忽略大小寫取代為REM shutdown
                            strReplace = Regex.Replace(strReplace, "shutdown", "REM shutdown", RegexOptions.IgnoreCase);
                            bRemflag = true;
                        }
                        if (strReplace.IndexOf("pause", StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            // cmd裡面有pause 完全忽略大小寫取代為REM pause
                            strReplace = Regex.Replace(strReplace, "pause", "REM pause", RegexOptions.IgnoreCase);
                            bRemflag = true;
                        }
                        sw.Write(strReplace);//寫入檔
                        sw.Close(); //關閉streamwriter
                    }
                }
                return bRemflag;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Scans the .cmd file line by line for a " -log " argument. For the token after any token
        /// containing -log, it creates the parent folder of a rooted log path, so the installer can
        /// write its log there.
        /// </summary>
        private void CreateLogFolder(FileInfo InputFileInfo)
        {
            String line;
            // 讀取檔案 取檔案內容
            using (StreamReader sr = InputFileInfo.OpenText())
            {
                // 檢查檔案內是否有 log 指令
                while ((line = sr.ReadLine()) != null)
                {
                    //檢查是否有 -log 指令
                    if (line.IndexOf(" -log ", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        // Splitting on single spaces cuts a quoted path at its first space; e.g.
                        // -log "C:\My Logs\a.txt" yields the token "C:\My, which keeps its quote
                        // and is skipped as not rooted.
                        String[] strParameter = line.Split(' ');
                        int iIndex = 0;
                        foreach (String strtmpParams in strParameter)
                        {
                            //是否有 -log 指令, 取下一個參數作為log路徑
                            if (strtmpParams.IndexOf("-log", StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                try
                                {
                                    // When -log is the last token, or is followed by a double
                                    // space, this index is out of range or the token is empty. The
                                    // empty catch below then skips that token.
                                    string strLogPath = strParameter[iIndex + 1];
                                    // Strips one pair of surrounding quotes, e.g. "C:\Logs\a.txt"
                                    // becomes C:\Logs\a.txt.
                                    if (Equals(strLogPath[0], '"') && Equals(strLogPath[strLogPath.Length - 1], '"'))
                                    {
                                        strLogPath = strLogPath.Remove(0, 1);
                                        strLogPath = strLogPath.Remove(strLogPath.Length - 1, 1);
                                    }
                                    // Relative paths are left alone. For C:\Logs\a.txt, the folder
                                    // C:\Logs is created when it is missing.
                                    if (Path.IsPathRooted(strLogPath) && !Directory.Exists(Path.GetDirectoryName(strLogPath)))
                                    {
                                        Directory.CreateDirectory(Path.GetDirectoryName(strLogPath));
                                    }

                                }
                                catch (Exception)
                                {
                                }
                            }
                            // iIndex tracks the foreach position, so strParameter[iIndex + 1] is
                            // the token after the current one.
                            iIndex++;
                        }
                    }
                }
                sr.Close();
            }
        }

        #endregion
    }// public class InstallManage

    /// <summary>
    /// One Process entry from the ModuleInfo XML, with every attribute kept as its raw string.
    /// Conversions happen where StartInstall uses a value.
    /// </summary>
    internal class EncProcessAttributes
    {
        public string Period { get; set; }

        public string Order { get; set; }

        /// <summary>
        /// Program to run. A .cmd extension, in any case, triggers the shutdown and pause rewrite
        /// before it runs.
        /// </summary>
        public string Exec { get; set; }

        /// <summary>
        /// Argument string passed unchanged to CommUtils.RunProcess.
        /// </summary>
        public string Params { get; set; }

        public string RetCode { get; set; }

        /// <summary>
        /// Seconds to wait after the program succeeds; e.g. 5 sleeps 5000 ms on the installing
        /// thread. Zero or a negative value means no wait, and text that is not an integer makes
        /// Convert.ToInt32 throw out of StartInstall.
        /// </summary>
        public string Timeout { get; set; }

        public string Check { get; set; }

        public string OSSKU { get; set; }

        public string OSLanguage { get; set; }

        public string Country { get; set; }

        public bool reboot { get; set; }
    }
}

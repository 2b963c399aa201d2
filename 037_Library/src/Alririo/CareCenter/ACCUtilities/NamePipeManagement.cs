using System;
using System.Collections.Generic;
using System.Diagnostics;
using ACCPipes;
using LogDebug;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// Client for the requests that only the program in the user's session can carry out. Each
    /// request is one TransferData sent to PipeDef._ACCPipeName_NamePipeManagment, with PlugName
    /// "NamePipeManagement", MonitorName the request name (showNotify, CalDirectorySize,
    /// CleanJunkFile, LaunchProc) the arguments in argList;
    /// LaunchProc also carries Commands.StartProcess.
    /// </summary>
    public class NamePipeManagement
    {
        public const string PLUG_NAME = "NamePipeManagement";
        private const string NAME = "[NamePipeManagement] ";
        private static NamePipeManagement _instance = null;
        private static object _pInstanceLock = new object();
        private PipeClient _pipeClient = new PipeClient();

        public static NamePipeManagement Instance
        {
            get
            {
                lock (_pInstanceLock)
                {
                    if (_instance == null)
                        _instance = new NamePipeManagement();
                }
                return _instance;
            }
        }

        public bool showNotify(string title, string content)
        {
            return Send("showNotify", null, title, content);
        }

        /// <summary>
        /// Asks for the junk file sizes to be measured; the result is written to JunkFileSize.csv
        /// (read with ReadWriteIni.GetDriveInfo_JunkFile).
        /// </summary>
        public bool CalDirectorySize()
        {
            return Send("CalDirectorySize", null);
        }

        public bool CleanJunkFile(bool bRecycleBin, bool bTempFiles, bool bBrowserCache)
        {
            return Send("CleanJunkFile", null, bRecycleBin, bTempFiles, bBrowserCache);
        }

        /// <summary>
        /// ProcessStartInfo does not serialize, so its file name, arguments and working folder are
        /// sent.
        /// </summary>
        public bool LaunchProc(ProcessStartInfo startInfo, bool bWaitForExit, bool bHideWindow)
        {
            return Send("LaunchProc", Commands.StartProcess, startInfo.FileName, startInfo.Arguments, startInfo.WorkingDirectory, bWaitForExit, bHideWindow);
        }

        private bool Send(string request, Commands? command, params object[] args)
        {
            TransferData data = new TransferData(PLUG_NAME, request);
            if (command.HasValue)
                data.Command = command.Value;
            data.argList = new List<object>(args);
            bool bRet = _pipeClient.SendMsg(PipeDef._ACCPipeName_NamePipeManagment, data);
            if (!bRet)
            {
                Log.e(NAME + request + ": send failed");
            }
            return bRet;
        }
    }
}

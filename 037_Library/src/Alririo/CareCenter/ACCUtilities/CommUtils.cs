/*
 * Starts an external program with a shown or hidden window, an optional working directory and
 * optional line-by-line capture of standard output, then either returns at once or waits for the
 * exit code; every exception is logged and turned into -1.
 */
using System;
using System.Diagnostics;
using LogDebug;

namespace Alririo.CareCenter.ACCUtilities
{
    public class CommUtils
    {
        /// <summary>
        /// Starts the program and, with bWaitForExit, returns its exit code; returns 0 when not
        /// waiting and -1 when it cannot be started.
        /// </summary>
        public static int RunProcess(string strFileName, string strArguments, bool bWaitForExit, bool bShowWindow, string strWorkingDirectory, DataReceivedEventHandler outputHandler)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(strFileName, strArguments ?? string.Empty);
                // Shell execute is off, which both output redirection and CreateNoWindow require.
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = !bShowWindow;
                startInfo.WindowStyle = bShowWindow ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden;
                if (!string.IsNullOrEmpty(strWorkingDirectory))
                    startInfo.WorkingDirectory = strWorkingDirectory;
                startInfo.RedirectStandardOutput = outputHandler != null;
                using (Process process = new Process())
                {
                    process.StartInfo = startInfo;
                    if (outputHandler != null)
                        process.OutputDataReceived += outputHandler;
                    process.Start();
                    if (outputHandler != null)
                        process.BeginOutputReadLine();
                    if (!bWaitForExit)
                        return 0;
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                Log.e("[CommUtils] RunProcess " + strFileName, ex);
                // A program that itself exits with -1 or 0 cannot be told apart from a failed
                // start or a run that was not waited for.
                return -1;
            }
        }
    }
}

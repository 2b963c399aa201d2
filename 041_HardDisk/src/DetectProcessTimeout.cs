/*
 * Guards an external process with a one-shot System.Timers.Timer. StartTimeoutTimer records the
 * process and arms the timer for ConstantSmartmonTool.DefaultCommandTimeout milliseconds. If
 * StopTimer is not called first, OnProcessTimeoutEvent runs on a thread-pool thread, sets
 * m_bProcessTimeout, may kill the process and raises m_TimeoutEvent. Callers start the timer, wait
 * on the process, call StopTimer, then read m_bProcessTimeout.
 */
using System;
using System.Timers;
using System.Diagnostics;
using LogDebug;
using ADCommonType;
using DiagnosticPlugin;

namespace HardDisk
{
    /// <summary>
    /// Carries the process that ran out of time to m_TimeoutEvent handlers.
    /// </summary>
    public class ProcessTimeoutEventArgs : EventArgs
    {
        public ProcessTimeoutEventArgs(Process process)
        {
            m_pJobProcess = process;
        }

        // Job Process
        public Process m_pJobProcess;
    }

    public class DetectProcessTimeout
    {
        /// <summary>
        /// Invoked from the timer thread after the kill attempt; null means nobody is notified.
        /// </summary>
        public ProcessTimeoutEventHandler m_TimeoutEvent;
        public bool m_bKillProcess = true;
        public bool m_bProcessTimeout;
        public Timer m_TimerProcessTimeout;
        public Process m_pJobProcess;

        /// <summary>
        /// Start Timer
        /// </summary>
        /// <param name="pJobProcess"></param>
        /// <param name="bShowDebugLog"></param>
        public void StartTimeoutTimer(Process pJobProcess, bool bKillProcess = true, bool bShowDebugLog = true)
        {
            if (pJobProcess == null)
            {
                Log.i("[DetectProcessTimeout] StartTimeoutTimer(): process is null, nothing to do.");
                return;
            }

            if (bShowDebugLog)
            {
                Log.i("[DetectProcessTimeout] StartTimeoutTimer(): start timer");
            }

            m_pJobProcess = pJobProcess;
            m_bKillProcess = bKillProcess;
            // Cleared so a flag left from an earlier timeout on the same instance is not read as a
            // new one.
            m_bProcessTimeout = false;
            // A timer is built only when none exists; because StopTimer nulls the field, each
            // start after a stop gets a fresh timer.
            if (null == m_TimerProcessTimeout)
            {
                m_TimerProcessTimeout = new Timer((double)ConstantSmartmonTool.DefaultCommandTimeout);
                // Fires once per start, so a process left running is not reported again and again.
                m_TimerProcessTimeout.AutoReset = false;
                m_TimerProcessTimeout.Elapsed -= OnProcessTimeoutEvent;
                m_TimerProcessTimeout.Elapsed += OnProcessTimeoutEvent;
            }

            m_TimerProcessTimeout.Enabled = true;
            m_TimerProcessTimeout.Start();
        }

        /// <summary>
        /// Stop Timer
        /// </summary>
        public void StopTimer()
        {
            if (m_TimerProcessTimeout != null)
            {
                m_TimerProcessTimeout.Stop();
                m_TimerProcessTimeout.Enabled = false;
                m_TimerProcessTimeout.Elapsed -= OnProcessTimeoutEvent;
                m_TimerProcessTimeout = null;
            }
        }

        // This is the method to run when the timer is raised
        private void OnProcessTimeoutEvent(object source, ElapsedEventArgs e)
        {
            // Set before any other check so the caller sees the timeout even if the kill or the
            // callback fails.
            m_bProcessTimeout = true;
            if (m_pJobProcess == null)
            {
                Log.i("[DetectProcessTimeout] OnProcessTimeoutEvent(): process is null, nothing to do.");
                return;
            }

            // Kill throws if the process has exited or never started; the catch only logs, so
            // m_bProcessTimeout stays true.
            try
            {
                Log.i("[DetectProcessTimeout] OnProcessTimeoutEvent(): we want to kill the process.");

                if (m_bKillProcess == true)
                {
                    m_pJobProcess.Kill();
                }

                if (m_TimeoutEvent != null)
                {
                    m_TimeoutEvent(this, new ProcessTimeoutEventArgs(m_pJobProcess));
                }

                Log.i("[DetectProcessTimeout] OnProcessTimeoutEvent(): we have killed the process.");
            }
            catch (Exception ex)
            {
                Log.i("[DetectProcessTimeout] OnProcessTimeoutEvent(): Exception => " + ex.ToString());
            }

        }
    }
}

using System;
using System.Diagnostics;
using LogDebug;

namespace Alririo.CareCenter.LiveUpdateChecker
{
    /// <summary>
    /// Greets the log when the checker starts: process id and version.
    /// </summary>
    public class ACCHOLA
    {
        public ACCHOLA()
        {
            Process current = Process.GetCurrentProcess();
            Log.i("LiveUpdateChecker.ACCHOLA", "Hola: pid " + current.Id + ", version " + typeof(ACCHOLA).Assembly.GetName().Version);
        }
    }
}

/*
 * Fixed values for the tune-up plug-in: the bounds used to rate application impact, the registry
 * Run and RunOnce key paths (native and Wow6432Node), the relative Startup folder and working
 * folder paths, the unit divisors, and the names of two ETL log files.
 */
using System.Windows;
using System.Windows.Controls;

using LogDebug;
using System.Security.Cryptography;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public static class Constants
    {
        // use for caculate application impect level
        public const double CPUUpperBound = 1000;
        public const double CPULowerBound = 300;
        public const double DiskUpperBound = 3;
        public const double DiskLowerBound = 0.3;

        // Reg run path, startup manager may change these ptah
        public const string str_RegRun = @"Software\Microsoft\Windows\CurrentVersion\Run";
        public const string str_RegRunOnce = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";
        public const string str_RegWow6432Run = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run";
        public const string str_RegWow6432RunOnce = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\RunOnce";
        // startup shortcut path
        public const string str_StartupFolder = @"Microsoft\Windows\Start Menu\Programs\Startup";

        /// <summary>
        /// Same relative path as TuneupUtility.str_WorkingFolder; the two must change together to
        /// stay in step.
        /// </summary>
        public const string str_WorkingFolder = @"CareCenter\TuneUp";

        //UnitCPUTime
        public const double timeThousand = 1000;

        /// <summary>
        /// 1024 × 1024 = 1,048,576 bytes, the divisor for turning a byte count into megabytes.
        /// </summary>
        public const double bytesMega = 1024 * 1024;

        public const string str_BootCKCL = "BootCKCL.etl";
        public const string str_SecondaryLogonCKCL = "SecondaryLogonCKCL.etl";
    }

   
}

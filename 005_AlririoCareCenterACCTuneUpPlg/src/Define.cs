/*
 * Declares shared types that hold no state and run no code: delegate signatures for tune-up
 * progress, junk file size, speed-pin animation, scan progress, item deletion and confirmation
 * events; enums naming startup sources, boot modes, startup actions, impact levels, font styles,
 * tune-up functions and clean-disk columns; and string and numeric constants.
 */
using System;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    #region Delegate

    public delegate void TuneUpProgressEventHandler(object sender, TuneUpProgressEventArgs e);
    public delegate void JunkFileSizeEventHandler(object sender, JunkFileSizeEventArgs e);
    public delegate void TuneupSpeedPinAnimationEventHandler(object sender, TuneupSpeedPinAnimationEventArgs e);
    public delegate void ScanProgressEventHandler(object sender, ScanProgressEventArgs e);
    public delegate void DeleteItemEventHandler(object sender, DeleteItemEventArgs e);

    public delegate void ConfirmEventHandler(object sender, ConfirmEventArgs e);
    #endregion

    #region Enum
    /// <summary>
    /// Each member is a single distinct bit, so values can be combined with bitwise OR. The names
    /// and values match the SHERB_ flags of the Windows SHEmptyRecycleBin function, which takes an
    /// unsigned flags argument.
    /// </summary>
    internal enum RecycleFlags : uint
    {
        SHERB_NOCONFIRMATION = 0x00000001,
        SHERB_NOPROGRESSUI = 0x00000002,
        SHERB_NOSOUND = 0x00000004
    }

    /// <summary>
    /// Values run 0 to 9 in declaration order, so inserting a member shifts every later number. The
    /// registry sources (current user, machine, then the Wow6432Node view) come before the two
    /// folder sources.
    /// </summary>
    public enum StartupType : int
    {
        Reg_HKCURun,
        Reg_HKCURunOnce,
        Reg_HKLMRun,
        Reg_HKLMRunOnce,
        Reg_HKLMWow6432Run,
        Reg_HKLMWow6432RunOnce,
        FolderAppdata,
        FolderCommonAppdata,
        removed,
        other
    }

    public enum BootType : int
    {
        LegacyBoot = 0,
        HybridBoot = 1,
        Other = 2
    }

    public enum OperationTypes : int
    {
        Enable = 0,
        Delay,
        Disable
    }

    /// <summary>
    /// Lower numbers mean heavier impact, from VeryHigh = 0 down to None = 4, so an ascending sort
    /// puts the heaviest items first; NotMeasured = 5 sorts after every measured level.
    /// </summary>
    public enum ApplicationImactLevel : int
    {
        VeryHigh = 0,
        High = 1,
        Medium = 2,
        Low = 3,
        None = 4,
        NotMeasured = 5
    }

    public enum FontStyleApply
    {
        Bold = 0,
        Italic = 1
    }

    public enum TuneUpFunction
    {
        CleanDisk = 0,
        StartupPerf = 1,
        JunkFile = 2,
        None
    }

    public enum CleanDiskColumnIndex : int
    {
        Name = 0,
        Size = 1,
        Path = 2,
        LastAccess = 3
    }
    #endregion


    public static class Constants
    {
        public const double CPUUpperBound = 1000d;
        public const double CPULowerBound = 300d;

        public const double DiskUpperBound = 3;
        public const double DiskLowerBound = 0.3;

        /// <summary>
        /// These are subkey paths with no hive, so the same string serves under either HKCU or
        /// HKLM. The Wow6432Node forms address the 32-bit registry view on 64-bit Windows.
        /// </summary>
        public const string str_RegRun = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        public const string str_RegRunOnce = "Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce";
        public const string str_RegWow6432Run = "Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Run";
        public const string str_RegWow6432RunOnce = "Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\RunOnce";

        public const string str_StartupFolder = @"Microsoft\Windows\Start Menu\Programs\Startup";

        public const string str_WorkingFolder = "CareCenter\\TuneUp";

        public const double timeThousand = 1000d;

        /// <summary>
        /// 1024 × 1024, the divisor from bytes to megabytes.
        /// </summary>
        public const double bytesMega = 1048576d;

        public const string str_BootCKCL = "BootCKCL.etl";

        public const string str_SecondaryLogonCKCL = "SecondaryLogonCKCL.etl";
    }

    /// <summary>
    /// Key names for configuration entries; the text of each constant equals its own identifier.
    /// </summary>
    public static class ConfigSectionName
    {
        // <Entry><分頁Tag名><Program Name><Alias Name><Key in Registry/filepath><ValueByte/CommandData/Action><Start Type><Start Order> IsReboot
        public const string AliasName = "AliasName";
        public const string RegValueType = "RegValueType";
        public const string FilePath = "FilePath";
        public const string CommandData = "CommandData";
        public const string StartupType = "StartupType";
        public const string Action = "Action";
        public const string DelayTime = "DelayTime";
    }
}

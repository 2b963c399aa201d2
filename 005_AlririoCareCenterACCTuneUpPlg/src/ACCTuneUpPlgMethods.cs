/*
 * Shared enums and constant keys for the tune-up plug-in: font styles for text runs, boot kinds,
 * where a startup entry comes from, the Enable/Delay/Disable actions, impact levels, bit flags
 * that can be OR-ed together for recycle-bin calls, and the key names used for configuration
 * values.
 */
using System;
using System.Management;

using LogDebug;


namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// Bold is 0 and Italic 1; MUIStringCommon.AddFontStyle treats any other value as plain text.
    /// </summary>
    public enum FontStyleApply { Bold = 0, Italic };

    public enum BootType
    {
        LegacyBoot = 0,
        HybridBoot = 1,
        /// <summary>
        /// Takes the next value after HybridBoot, so it is 2.
        /// </summary>
        Other,
    }

    public enum StartupType { Reg_HKCURun, Reg_HKCURunOnce, Reg_HKLMRun, Reg_HKLMRunOnce, 
        Reg_HKLMWow6432Run, Reg_HKLMWow6432RunOnce, FolderAppdata, FolderCommonAppdata, removed, other }

    public enum OperationTypes { Enable = 0, Delay, Disable }
    //Application's Impact Level
    public enum ApplicationImactLevel { VeryHigh = 0, High, Medium, Low, None, NotMeasured };


    enum RecycleFlags : uint
    {
        SHERB_NOCONFIRMATION = 0x00000001,
        SHERB_NOPROGRESSUI = 0x00000002,
        SHERB_NOSOUND = 0x00000004
    }
    /// <summary>
    /// Each key string equals the name of its own constant, so the two can be swapped without
    /// changing the stored key text.
    /// </summary>
    public static class ConfigSectionName
    {
        public const string AliasName = "AliasName";
        public const string RegValueType = "RegValueType";
        public const string FilePath = "FilePath";
        public const string CommandData = "CommandData";
        public const string StartupType = "StartupType";
        public const string Action = "Action";
        public const string DelayTime = "DelayTime";
    }
}

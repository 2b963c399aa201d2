/*
 * Script kinds; the three SOAK lengths occupy 2–4, between QuickScan and Customize.
 */
namespace ADCommonType
{
    public enum ScriptType
    {
        None = 0x00,
        QuickScan = 0x01,
        SOAK_Short = 0x02,
        SOAK_Normal = 0x03,
        SOAK_Extended = 0x04,
        Customize = 0x05
    }
}

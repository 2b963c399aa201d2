namespace ADCommonType
{
    /// <summary>
    /// SMART Self Test 的 Type：Short、Long、Conveyance
    /// </summary>
    public enum SMART_Self_Test_Type
    {
        /// <summary>
        /// Numbering starts at 1, so a default value of 0 is none of these members.
        /// </summary>
        Short = 0x01,

        Long = 0x02,

        Conveyance = 0x03,
        
        Unknown = 0x04
    }
}

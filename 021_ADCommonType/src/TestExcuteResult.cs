namespace ADCommonType
{
    /// <summary>
    /// Pass, Warning and PassAndWarning are separate values, so a check for success must test all
    /// that apply.
    /// </summary>
    public enum TestExcuteResult
    {
        /// <summary>
        /// 未執行
        /// </summary>
        None = 0x00,

        /// <summary>
        /// 正在執行
        /// </summary>
        Testing = 0x01,

        /// <summary>
        /// 通過
        /// </summary>
        Pass = 0x02,

        /// <summary>
        /// 失敗
        /// </summary>
        Failed = 0x03,

        /// <summary>
        /// 逾時無回應
        /// </summary>
        Timeout = 0x04,

        /// <summary>
        /// 使用者中斷
        /// </summary>
        Cancelled = 0x05,

        /// <summary>
        /// 警告
        /// </summary>
        Warning = 0x06,

        /// <summary>
        /// 此項不支援
        /// </summary>
        NotSupported = 0x07,

        /// <summary>
        /// 指定的測試工具沒有設備
        /// </summary>
        NoDevice = 0x08,

        /// <summary>
        /// 指定的測試工具沒有回應
        /// </summary>
        NoResponse = 0x09,
        
        /// <summary>
        /// 通過與警告
        /// </summary>
        PassAndWarning = 0x0A
    }
}

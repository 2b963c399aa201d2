namespace ADCommonType
{
    /// <summary>
    /// Result codes for log sends and case operations; Unknown (0) is also what an unset field
    /// holds.
    /// </summary>
    public enum LogStatus
    {
        /// <summary>
        /// 未知的狀態
        /// </summary>
        Unknown = 0x00,

        /// <summary>
        /// Log 發送成功
        /// </summary>
        Complete = 0x01,

        /// <summary>
        /// Case ID 不存在或沒有EditPermission
        /// </summary>
        CaseIDNotFound = 0x02,

        /// <summary>
        /// 搜尋不到資料
        /// </summary>
        RecordNotFound = 0x03,

        /// <summary>
        /// 搜尋不到指定的 Test Script
        /// </summary>
        ScriptNotFound = 0x04,

        /// <summary>
        /// 無法連線到伺服器
        /// </summary>
        FailToConnServer = 0x05,

        /// <summary>
        ///  版本不符合
        /// </summary>
        NotSupportedVersion = 0x06,

        /// <summary>
        ///  新增Case失敗
        /// </summary>
        ASPCreateCaseFail = 0x07,

        /// <summary>
        ///  資料庫沒有狀態設定
        /// </summary>
        SettingNotFound = 0x08,

        /// <summary>
        /// Set Active 失敗
        /// </summary>
        SetActiveFail = 0x09,
    }
}

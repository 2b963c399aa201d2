namespace ADCommonType
{
    /// <summary>
    /// Each value names one kind of log record or request; the numbers run without gaps from 0x00
    /// to 0x17, so new kinds should take the next free number rather than reuse one.
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown = 0x00,

        /// <summary>
        ///  紀錄基本資料
        /// </summary>
        Information = 0x01,

        /// <summary>
        /// 紀錄Record Test Result And Usage Log的資料
        /// </summary>
        Record = 0x02,

        /// <summary>
        /// 紀錄Test Result And Usage Log的資料
        /// </summary>
        Report = 0x03,

        /// <summary>
        /// 紀錄Information of pre-testing, during test and post-testing的資料
        /// </summary>
        PushCaseInformation = 0x04,

        /// <summary>
        /// 傳送Information of pre-testing, during test and post-testing的資料
        /// </summary>
        SendInformation = 0x05,

        /// <summary>
        /// 紀錄Test Result And Usage Log 的結果
        /// </summary>
        SendTestResult = 0x06,

        /// <summary>
        /// 紀錄Unexpected Event Log: Temperature – Critical Fault 的資料
        /// </summary>
        SendTemperatureInformation = 0x07,

        /// <summary>
        /// 紀錄Unexpected Event Log: Plugged Key – Critical Fault 的資料
        /// </summary>
        SendBSODInformation = 0x08,

        /// <summary>
        /// 紀錄Unexpected Event Log: Plugged Key – Critical Fault
        /// </summary>
        SendSMARTInformation = 0x09,

        /// <summary>
        /// 紀錄Unexpected Event Log: Plugged Key – Critical Fault
        /// </summary>
        SendBatteryInformation = 0x0A,

        /// <summary>
        /// 紀錄目前Soak Testing的時間
        /// </summary>
        SendSOAKUpdate = 0x0B,

        /// <summary>
        /// 取得Case的資料
        /// </summary>
        GetCaseInformation = 0x0C,

        /// <summary>
        /// 取得Case的摘要資料
        /// </summary>
        GetCaseSummaryInformation = 0x0D,

        /// <summary>
        /// 取得單一Test Result的資料
        /// </summary>
        GetTestResult = 0x0E,

        /// <summary>
        /// 取得完整的Test Result的資料
        /// </summary>
        GetCompleteTestResult = 0x0F,

        /// <summary>
        /// 取得Test Script清單
        /// </summary>
        GetAllScriptList = 0x10,

        /// <summary>
        /// 取得指定Test Script的資料
        /// </summary>
        GetScript = 0x11,

        /// <summary>
        /// 取得整個Test Script的資料
        /// </summary>
        GetScripts = 0x12,

        /// <summary>
        /// 取得所有會用到測試相關的檔案
        /// </summary>
        GetAllTestItems = 0x13,

        /// <summary>
        /// 取得所有Alert的資料
        /// </summary>
        GetAlert = 0x14,

        /// <summary>
        /// 取得Final Test的資料
        /// </summary>
        GetDefaultFinalTest = 0x15,

        /// <summary>
        /// No summary is given; the name sits between GetDefaultFinalTest and ResetCase in
        /// sequence.
        /// </summary>
        SetTestIsActive = 0x16,
        
        /// <summary>
        /// 重置測試
        /// </summary>
        ResetCase = 0x17
    }
}

/*
 * Outcome codes for a SMART query: zero means success and every failure code is negative.
 */
namespace ADCommonType
{
    public enum QuerySMARTInfoResult
    {
        /// <summary>
        /// 成功
        /// </summary>
        ERROR_SUCCESS = 0,
        FAIL = -1,
        NotSupport = -2,
        Timeout = -3,
        UnknownError = -40
    }
}

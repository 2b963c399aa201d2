/*
 * Test-session states. Values 0–7 line up numerically with ReportType, but they diverge after
 * that: QA_TESTING is 8 here and 12 there.
 */
namespace ADCommonType
{
    public enum StateType
    {
        None = 0x00,
        INITIAL = 0x01,
        QUICK_SCANNING = 0x02,
        QUICK_SCAN_COMPLETE = 0x03,
        IND_TESTING = 0x04,
        IND_TEST_COMPLETE = 0x05,
        SOAK_TESTING = 0x06,
        SOAK_TEST_COMPLETE = 0x07,
        QA_TESTING = 0x08,
        QA_MODE = 0x09,
        IND_DIAGNOSING = 0x0A,
        IND_DIAGNOSE_COMPLETE = 0x0B
    }
}

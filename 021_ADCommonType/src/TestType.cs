/*
 * Test kinds. Values 0–4 share ScriptType's numbering, but Customize is 6 here and 5 there.
 */
namespace ADCommonType
{
    public enum TestType
    {
        None = 0x00,

        QuickScan = 0x01,

        FinalTest_Short = 0x02,

        FinalTest_Normal = 0x03,

        FinalTest_Extended = 0x04,

        Individual = 0x05,

        Customize = 0x06,

        QAMode = 0x07
    }
}

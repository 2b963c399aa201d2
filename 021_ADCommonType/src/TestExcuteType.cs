/*
 * Records how a test run was chosen: by script, by UI selection, or None.
 */
namespace ADCommonType
{
    public enum TestExcuteType
    {
        None = 0x00,
        ByScript = 0x01,
        ByUISelect = 0x02
    }
}

/*
 * Kind of sensor reading, either temperature or load, with Unknown as the zero default.
 */
namespace ADCommonType
{
    public enum MonitorSensorType
    {
        Unknown = 0x00,
        Temperature = 0x01,
        Load = 0x02
    }
}

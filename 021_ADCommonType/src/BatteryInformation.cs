/*
 * Holds one battery reading as its key, a display name and the value as text.
 */
namespace ADCommonType
{
    /// <summary>
    /// One value read from a battery, shown under its name.
    /// </summary>
    public class BatteryInformation
    {
        public enum Key
        {
            DeviceName,
            ManufactureName,
            SerialNumber,
            Chemistry,
            IsSupport,
            PowerSource,
            PowerState,
            Percentage,
            Voltage,
            DesignedVoltage,
            DesiredChargingVoltage,
            Current,
            Rate,
            AverageWatt,
            Temperature,
            CycleCount,
            DesignCapacity,
            MAXCapacity,
            RemainingCapacity,
            DesignedCapacityRemaining,
            EstimatedTime
        }

        /// <summary>
        /// The constructor overwrites the empty-string defaults, so a null argument leaves the
        /// field null.
        /// </summary>
        public Key m_Key;
        public string m_Name = string.Empty;
        /// <summary>
        /// The value stays text, so a number keeps whatever format the caller gave it.
        /// </summary>
        public string m_Value = string.Empty;

        public BatteryInformation(Key key, string name, string value)
        {
            m_Key = key;
            m_Name = name;
            m_Value = value;
        }
    }
}

namespace ADCommonType
{
    /// <summary>
    /// How SMART data is read: DEFAULT chooses by drive type, the others force one way
    /// (ATA command, smartctl, NVMe health log).
    /// </summary>
    public enum METHOD_GETSMARTINFO
    {
        DEFAULT = 0,
        ATACOM = 1,
        SMARTMONTOOL = 2,
        NVMECOM = 3
    }
}

namespace Library
{
    /// <summary>
    /// Options of the firmware health-monitor interface (legacy methods); the value is the
    /// option number passed to the firmware.
    /// </summary>
    public enum BIOSOption
    {
        OEMMasterHSM = 0,
        OEMSysFANLED,
        OEMCPUFanLED,
        OEMSysTemFanLED,
        OEMCPUTemFanLED,
        OEMMemLED,
        OEMMultiHDStatus,
        NVMEStatus
    }

    /// <summary>
    /// Functions of the firmware generic method (interface version 2.81 and later on notebooks,
    /// 6.00 and later on desktops).
    /// </summary>
    public enum BIOSOption_AlririoGenericMethod
    {
        HSM_OnOff = 0,
        SysFANLED,
        CpuFANLED,
        SysTempLED,
        CPUTempLED,
        MEMLED,
        HDDLED,
        NVME_Status,
        EMMC_Status
    }
}

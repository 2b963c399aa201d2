namespace ADCommonType
{
    /// <summary>
    /// 系統資料擷取類型
    /// </summary>
    public enum SystemInfoKey
    {
        /// <summary>
        /// Later members take implicit sequential numbers from 1, so inserting a member shifts
        /// every value after it.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// 廠牌與機型
        /// </summary>
        ProductName,

        /// <summary>
        /// 機器的 Serial No. (SN)
        /// </summary>
        SerialNumber,

        /// <summary>
        /// 主機板的 Serial No. (SN)
        /// </summary>
        MainboardSerialNumber,

        /// <summary>
        /// 主機板的製造商/品牌
        /// </summary>
        BIOSManufacturer,

        /// <summary>
        /// 主機板的版本
        /// </summary>
        BIOSVersion,

        /// <summary>
        /// 主機板的發佈日期
        /// </summary>
        BIOSReleaseDate,

        /// <summary>
        /// 料號 
        /// </summary>
        PartNumber,

        /// <summary>
        /// No summary is given; the name stands as written.
        /// </summary>
        SNID,

        /// <summary>
        /// 作業系統版本
        /// </summary>
        OSVersion,

        /// <summary>
        /// No summary is given; the name stands as written.
        /// </summary>
        FUB,

        /// <summary>
        /// (0)Non-ODP\Normal;(1)Non-ODP\Force(2)ODP\Normal;(3)ODP\Force
        /// </summary>
        PlatformType,

        /// <summary>
        /// 機種類型 (OEM metadata "type")
        /// </summary>
        SmBiosType
    }
}

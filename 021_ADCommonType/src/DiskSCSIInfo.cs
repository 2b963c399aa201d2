namespace ADCommonType
{
    /// <summary>
    /// SMART feature state of a drive as smartctl reports it ("SMART support is: ...").
    /// </summary>
    public class DiskSCSIInfo
    {
        public bool bSMART_FeatureSet_Enabled = false;
        public SMART_FEATURE_SET_STATE mSMART_FeatureSet_State = SMART_FEATURE_SET_STATE.Unknown;
    }
}

namespace Alririo.CareCenter.Diagnostic
{
    /// <summary>
    /// ChangedStart is the first value at 0, with ChangedEnd following it.
    /// </summary>
    public enum ChangedStatus
    {
        ChangedStart = 0,
        ChangedEnd //update the state into UI after complete get all device information

    };
    //use to update device infomation into UI
    public delegate void DeviceInfoUpdateEventArgsHandler(object source, DeviceInfoUpdateEventArgs e);
}

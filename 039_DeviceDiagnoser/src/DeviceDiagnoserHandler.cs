namespace DeviceDiagnoser
{
    /// <summary>
    /// The engine for every plug-in in the Plugin folder (RAM and HardDisk). It runs exactly as
    /// DeviceDiagnoserHandler_Memory, which loads only Plugin\RAM.dll; SelectTest routes HardDisk
    /// selections to the HardDisk worker and RAM selections to the RAM worker.
    /// </summary>
    public class DeviceDiagnoserHandler : DeviceDiagnoserHandler_Memory
    {
        protected override string PluginSearchPattern
        {
            get { return "*.dll"; }
        }
    }
}

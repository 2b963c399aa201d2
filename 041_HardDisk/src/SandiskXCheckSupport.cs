/*
 * Decides whether wear-level testing applies to a disk. It must have an SSD drive type, and its
 * SMART information must hold attribute 232 with data. Any exception counts as unsupported.
 */
using ADCommonType;
using LogDebug;

namespace HardDisk
{
    /// <summary>
    /// The wearlevel Check support via sandisk X110/X100: an SSD whose SMART information holds
    /// attribute 232, the attribute SandiskXTest reads.
    /// </summary>
    public class SandiskXCheckSupport : WearLevelSupport
    {
        public bool CheckSupport(DiskDriveDetail _detail)
        {
            Log.i("[SandiskXCheckSupport]CheckSupport(): now check if the device support wear level testing");
            try
            {
                // RAID0Component_SSD is accepted alongside SSD and SSDSCSI; USB SSD types are not.
                if (_detail.driveType != HDDDriveType.SSD &&
                    _detail.driveType != HDDDriveType.SSDSCSI &&
                    _detail.driveType != HDDDriveType.RAID0Component_SSD)
                {
                    Log.i("[SandiskXCheckSupport]CheckSupport(): the drive type is not SSD, so NotSupport." + _detail.driveType.ToString());
                    return false;
                }
                Data temp;
                // Each step of this condition short-circuits, so a missing smartInfo, or an entry
                // stored as null, returns false without throwing.
                if (_detail.smartInfo != null && _detail.smartInfo.Attributes.TryGetValue(232, out temp) && temp != null && temp.HasData)
                {
                    Log.i("[SandiskXCheckSupport]CheckSupport(): found smart attribute for wear level test on Sandisk X110/X100: " + temp.m_Attribute);
                    return true;
                }
                Log.i("[SandiskXCheckSupport]CheckSupport(): does not found smart attribute for wear level test. ");
                return false;
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged at info level and reported as not supported.
                Log.i("[SandiskXCheckSupport]CheckSupport():  Exception => " + ex.ToString());
                return false;
            }
        }
    }
}

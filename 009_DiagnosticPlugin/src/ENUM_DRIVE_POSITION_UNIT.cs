/// <summary>
/// Units of a drive position for DrivePositionConverter: sectors (512 bytes) or 1024-based byte units.
/// </summary>
public enum ENUM_DRIVE_POSITION_UNIT
{
    LBA,
    KB,
    MB,
    GB
}

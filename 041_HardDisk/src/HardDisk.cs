/*
 * Defines the shared enumerations, a result struct and two event delegate types for the disk
 * diagnostics. The scan return codes are compared numerically against values reported by the
 * native scan library and then translated into scan result states.
 */
namespace HardDisk
{
    internal enum ENUM_DskPartMountStage
    {
        UNKNOWN = 0,
        GETVOLS = 1,
        ASSIGN = 2,
        REMOVE = 3,
    }

    internal enum ENUM_FUNC_RETURN
    {
        OK = 0,
        ERROR = 1,
    }

    public enum ENUM_HDD_POSITION_UNIT
    {
        LBA = 1,
        GB = 2,
        MB = 3,
        KB = 4,
        UNKNOWN = 0,
    }

    /// <summary>
    /// SurfaceScan compares these codes against the float status from the native GetResult, for
    /// example -4 becomes a bad block result. The values -6 to -9 line up with the matching entries
    /// of ENUM_SCANRESULTSTATE.
    /// </summary>
    public enum ENUM_SCANFUNCRETURN
    {
        FUNRETURNCODE_OK = 0,
        FUNRETURNCODE_FAIL = -1,
        FUNRETURNCODE_ERRPARAM = -2,
        FUNRETURNCODE_CANCEL = -3,
        FUNFUNRETURNCODE_BADBLOCK = -4,
        FUNRETURNCODE_BADBLOCK_NOTREACHETHRESHOLD = -10,
        FUNRETURNCODE_TRYAGAIN = 1,
        FUNRETURNCODE_NOTSTART = -6,
        FUNRETURNCODE_GETADDR = -7,
        FUNRETURNCODE_GETDISKHANDLE = -8,
        FUNRETURNCODE_NOTENOUGHMEM = -9,
        FUNRETURNCODE_CMDNOTSUPPORT = -11,
        FUNRETURNCODE_ERRREGSET = -12,
    }

    /// <summary>
    /// RUNNING (0) is set when a scan starts. Any native code that SurfaceScan does not map
    /// explicitly ends as PASS.
    /// </summary>
    public enum ENUM_SCANRESULTSTATE
    {
        SCANRESULT_PASS = 1,
        SCANRESULT_CANCELLED = 2,
        SCANRESULT_BADBLOCK = 3,
        SCANRESULT_BADBLOCK_NOTREACHETHRESHOLD = 5,
        SCANRESULT_FUNFAIL = 4,
        SCANRESULT_RUNNING = 0,
        SCANRESULT_NOTSTART = -6,
        SCANRESULT_GETADDR = -7,
        SCANRESULT_GETDISKHANDLE = -8,
        SCANRESULT_NOTENOUGHMEM = -9,
        SCANRESULT_TIMEOUT = 6,
        SCANRESULT_UNKNOWN = 256,
    }

    /// <summary>
    /// SurfaceScan casts this value to uint and passes it to the native SurfaceCheck as the scan
    /// type, so the numbers must stay as they are.
    /// </summary>
    public enum ENUM_TYPE_SCAN
    {
        BAD_SECTOR_SCAN = 1,
        LINEAR_SEEK = 2,
        RANDOM_SEEK = 3,
    }

    public enum TYPE_TEST
    {
        QUICKSCAN = 1,
        INDIVIDUALTEST = 2,
        SOAK_SHORT = 3,
        SOAK_NORMAL = 4,
        SOAK_EXTENDED = 5,
        UNKNOWN = 0,
    }

    public struct ReadLogResult
    {
        public int support_ssd_statistics;
        public int endurance_indicator;
        public int CommandSuccessful;
        public int ErrorCode;
    }

    public delegate void ProcessTimeoutEventHandler(object source, ProcessTimeoutEventArgs e);

    public delegate void WearLevelTestResultEventHandler(object source, WearLevelTestResultEvent e);
}

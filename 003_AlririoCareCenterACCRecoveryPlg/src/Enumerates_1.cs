/*
 * Defines named integer codes for crypto operation results, install periods, validation methods
 * and preload stages, with no behavior attached.
 */
namespace Alririo.CareCenter.ACCRecoveryPlg
{
    public enum CRYPTRESULT
    {
        /// <summary>
        /// CRYPT_SUCCESS is 0 and each failure kind has its own nonzero code.
        /// </summary>
        CRYPT_SUCCESS=0,
        CRYPT_ENCRYPT_FAIL=1,
        CRYPT_DECRYPT_FAIL=2,
        CRYPT_SAVE_FAIL=3,
        CRYPT_OPEN_FAIL=4,
        CRYPT_ACQUIRECONTEXT_FAIL=5,
        CRYPT_CREATEHASH_FAIL=6,
        CRYPT_HASHDATA_FAIL=7,
        CRYPT_DERIVEKEY_FAIL=8,
        CRYPT_STRINGNULL=9
    }

    public enum INSTALLPERIOD
    {
        /// <summary>
        /// Members without explicit values count up from 0 in order, so SCD_WINPE is 2 and
        /// LPCD_POSTOOBE is 7. Inserting a member shifts every later implicit value.
        /// </summary>
        NO,
        WINPE,
        /// <summary>
        /// For Single Card Disk - WinPE
        /// </summary>
        SCD_WINPE,
        AUDITALAUNCH,
        USERALAUNCH,
        BEFOREOOBE,
        FIRSTBOOT,
        /// <summary>
        /// LPCD Post-OOBE
        /// </summary>
        LPCD_POSTOOBE,
        /// <summary>
        /// ALL, MULTIPLE and UNDEFINED sit at 99, 999 and 9999, apart from the stage values 0 to 7.
        /// </summary>
        ALL=99,
        MULTIPLE=999,
        UNDEFINED=9999
    }

    public enum VALIDATIONMETHOD
    {
        METHOD_NONE,
        METHOD_REGISTRY,
        METHOD_WMI,
        METHOD_DRIVER,
        METHOD_UNDEFINE=9999
    }

    public enum PRELOADSTATUS
    {
        MANAGERX_DONE,
        PRELOADRCDX_PHASE1_DONE,
        PRELOADRCDX_PHASE2_DONE,
        ALAUNCHX_DONE,
        UNDEFINED=9999
    }
}

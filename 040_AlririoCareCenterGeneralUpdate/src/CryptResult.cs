/*
 * Result codes for encryption steps: CryptSuccess is zero and the failure codes follow it in
 * order.
 */
namespace Alririo.CareCenter.GeneralUpdate
{
	public enum CryptResult { CryptSuccess = 0, CryptEncryptFail, CryptDecryptFail, CryptSaveFail, CryptOpenFail, CryptAcquirecontextFail, CryptCreatehashFail, CryptHashdataFail, CryptDerivekeyFail, CryptInvalidParameter };
}

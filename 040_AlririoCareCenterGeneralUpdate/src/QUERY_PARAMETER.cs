using System.Security.Cryptography;
namespace Alririo.CareCenter.GeneralUpdate
{
	//結構體，用來接收掃描軟體傳過來的查詢參數結構體
	public struct QUERY_PARAMETER
	{
		//品牌
		public string strBrand;
		
		//Serial Number
		public string strSerialNumber;

		//機型
		public string strMachineModel;

		//SitID，獨一無二
		public string strSitID;

		//OS語言
		public string strLanguage;

		//OSID
		public string strOSID;
		
	}
}

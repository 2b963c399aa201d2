/*
 * Names shared by the registration code: an app-data folder name, file names for redirection,
 * registration output, session key and timestamp data, sign-in labels, default values for
 * submitted data, and web-service and forgotten-password addresses in a UAT set and a production
 * set. All members are compile-time constants, so callers get the values baked in at build time
 * and a change here needs every using assembly rebuilt.
 */
namespace ACCSupportMonitor
{
public static class ARDefine
    {
        #region Const value

        public const string APPDATA_DIRECTORY = "Alririo Registration";
        public const string URLRedirectionFile = "URLRedirection.dat";
        public const string URLRedirectionXMLFile = "URLRedirection.xml";
        public const string URLKEY_WEBSERVICE = "URL1";
        public const string URLKEY_WEBREGISTRATION = "URL2";
        public const string REGISTRATIONDATA_OUTPUTFILE = "RegistrationData.xml";
        public const string SESSIONKEYBLOB_FILENAME = "SessionKey.blob";
        public const string TIMESTAMP_FILENAME = "timestamp.blob";
        public const string SIGN_IN = "Sign In";
        public const string SIGN_UP = "Sign Up";
        /// <summary>
        /// 1033 is the Windows LCID for English (United States), used when no culture is supplied.
        /// </summary>
        public const int DATA_DEFAULT_CULTURELCID = 1033;
        public const string DATA_INVALIDSN = "Invalid SN";
        public const string DATA_SURVEYVERSION = "1.0";
        public const string DATA_NONE = "None";
        /// <summary>
        /// 16777215 equals 0xFFFFFF, every 8-bit colour channel at its maximum, kept as a decimal
        /// string.
        /// </summary>
        public const string COLOR_WHITE = "16777215";

        //URLRedirectonXml
        public const string WEBSERVICE_UAT_URL = "http://go.vendor.example/?id=73737";
        public const string WEBSERVICE_UAT_ResultSite = "https://beta.vendor.example/myaccount/page1n.do";
        public const string WEBSERVICE_EMAILTYPE = "EmailAddress";
        public const string WEBSERVICE_PHONETYPE = "Phone";
        public const string WEBSERVICE_POSTALTYPE = "PostalAddress";

        //ForgetPasswordURL
        public const string FORGOTTENPASSWORD_DATA_FILENAME = "GREG_ForgettenPasswordURL.xml";
        public const string FORGOTTENPASSWORD_GOURL_UAT_ALRIRIO = "http://go.vendor.example/?id=16259";
        public const string FORGOTTENPASSWORD_GOURL_UAT_TELMETIX = "http://go.brandb.example/?id=16262";
        public const string FORGOTTENPASSWORD_GOURL_UAT_QUADELIO = "http://go.brandc.example/?id=16260";
        public const string FORGOTTENPASSWORD_GOURL_UAT_GATEWAY = "http://go.brandd.example/?id=16261";

        /// <summary>
        /// These production entries hold the same values as the UAT entries above, so picking
        /// either set gives the same target.
        /// </summary>
        public const string FORGOTTENPASSWORD_GOURL_ALRIRIO = "http://go.vendor.example/?id=16259";
        public const string FORGOTTENPASSWORD_GOURL_TELMETIX = "http://go.brandb.example/?id=16262";
        public const string FORGOTTENPASSWORD_GOURL_QUADELIO = "http://go.brandc.example/?id=16260";
        public const string FORGOTTENPASSWORD_GOURL_GATEWAY = "http://go.brandd.example/?id=16261";

        public const string FORGOTTENPASSWORD_UAT_URL = "https://beta.vendor.example/myaccount/forgot_test.html";
        public const string FORGOTTENPASSWORD_URL = "http://registration.vendor.example";

        #endregion
    }
}

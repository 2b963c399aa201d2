/*
 * Creates one shared instance lazily on the first access to Inst. Its private constructor asks a
 * GAFactory for two clients, one for the diagnostic key and one for the common key, and exposes
 * them as public fields.
 */
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    public class GA
    {
        public static GA Inst
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GA();
                }
                return _instance;
            }
        }

        private static GA _instance;

        private GAFactory gaFactory = new GAFactory();
        public GAFactory.IGA ga_name = null;
        public GAFactory.IGA ga_name2 = null;

        static GA()
        {
        }

        private GA()
        {
            ga_name = gaFactory.CreateGAClient(GADefine.KeyName.DIAGNOSTIC);
            ga_name2 = gaFactory.CreateGAClient(GADefine.KeyName.common);
        }
    }
}

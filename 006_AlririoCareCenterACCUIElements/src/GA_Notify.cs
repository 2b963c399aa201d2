/*
 * Lazily creates one shared GA_Notify on the first read of Inst. Its private constructor asks a
 * GAFactory for a client keyed by GADefine.KeyName.Notification and exposes that client through
 * ga_name.
 */
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.ACCUIElements
{
    public class GA_Notify
    {
        #region Singleton Mothod
        private static GA_Notify _instance = null;

        public static GA_Notify Inst
        {
            get
            {
                // The first read builds the instance. Later reads return the same object, so
                // ga_name is created only once.
                if (_instance == null)
                {
                    _instance = new GA_Notify();
                }

                return _instance;
            }
        }
        #endregion

        private GAFactory gaFactory = new GAFactory();
        public GAFactory.IGA ga_name;

        private GA_Notify()
        {
            ga_name = gaFactory.CreateGAClient(GADefine.KeyName.Notification);
        }
    }
}

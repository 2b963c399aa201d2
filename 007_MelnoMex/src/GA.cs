using Alririo.CareCenter.ACCUtilities;

namespace MelnoMex
{
    public class GA
    {
        /// <summary>
        /// Client created for the Health_Monitor key; ga_name2 uses the Checkup key. Both are set
        /// once, in the private constructor.
        /// </summary>
        public GAFactory.IGA ga_name;
        public GAFactory.IGA ga_name2;
        #region Singleton
        static GA _instance;
        /// <summary>
        /// Lazily creates the single instance on first access. The null check has no lock, so
        /// concurrent first calls could each construct one.
        /// </summary>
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
        #endregion

        GAFactory gaFactory = new GAFactory();

        private GA()
        {
            ga_name = gaFactory.CreateGAClient(GADefine.KeyName.Health_Monitor);
            ga_name2 = gaFactory.CreateGAClient(GADefine.KeyName.Checkup);
        }
    }
}

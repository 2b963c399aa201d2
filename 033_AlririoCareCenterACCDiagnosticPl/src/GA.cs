/*
 * Holds one lazily created instance carrying two GAFactory.IGA clients, one for the Checkup key
 * and one for the MainUI key, reached through Inst.
 */
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    public class GA
    {
        #region Var.
        static GA _instance = null;
        private GAFactory gaFactory = new GAFactory();
        public static GA Inst
        {
            get
            {
                if (_instance == null)
                    _instance = new GA();

                return _instance;
            }
        }

        public GAFactory.IGA ga_name = null;
        public GAFactory.IGA ga_name2 = null;
        #endregion Var.
        #region Basic
        /// <summary>
        /// Private, so Inst is the only way in; both clients are created on the first access to
        /// Inst.
        /// </summary>
        GA()
        {
            ga_name = gaFactory.CreateGAClient(ACCUtilities.GADefine.KeyName.Checkup);
            ga_name2 = gaFactory.CreateGAClient(ACCUtilities.GADefine.KeyName.MainUI);
        }
        #endregion Basic


    }
}

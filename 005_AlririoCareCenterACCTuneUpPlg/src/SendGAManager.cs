/*
 * Sends analytics events for the tune-up feature through one shared instance. The private
 * constructor creates two clients from separate GAFactory objects, one under the Tune_up key and
 * one under the Setting key. SendGA uses the first client and SendSettingGA the second, and both
 * pass details along only when it is not null.
 */
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public class SendGAManager
    {
        private static SendGAManager _instance;
        #region Constructor and Destructor

        Alririo.CareCenter.ACCUtilities.GAFactory _gaFactory =
            new Alririo.CareCenter.ACCUtilities.GAFactory();
        Alririo.CareCenter.ACCUtilities.GAFactory.IGA _tuneUpGA;
        Alririo.CareCenter.ACCUtilities.GAFactory _gaSettingFactory =
            new Alririo.CareCenter.ACCUtilities.GAFactory();
        Alririo.CareCenter.ACCUtilities.GAFactory.IGA _tuneUpSettingGA;


        #region Create the instance of SendGAManager

        /// <summary>
        /// Gets the instance
        /// </summary>
        public static SendGAManager Instance
        {
            // Creates the instance, and with it both analytics clients, on first access; later
            // calls return that same object.
            get
            {
                if (_instance == null)
                {
                    _instance = new SendGAManager();
                }

                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SendGAManager"/> class.
        /// </summary>
        private SendGAManager()
        {
            _tuneUpGA = _gaFactory.CreateGAClient(Alririo.CareCenter.ACCUtilities.GADefine.KeyName.Tune_up);
            _tuneUpSettingGA = _gaSettingFactory.CreateGAClient(Alririo.CareCenter.ACCUtilities.GADefine.KeyName.Setting);
        }
        #endregion


        public void SendGA(Alririo.CareCenter.ACCUtilities.GADefine.ActionName actionName, Alririo.CareCenter.ACCUtilities.GADefine.ActionValue clickAction, string details = null)
        {
            // Null selects the two-argument SendData; an empty string is still passed on as
            // details.
            if (details == null)
            {
                _tuneUpGA.SendData(actionName,
                            clickAction);
            }
            else
            {
                _tuneUpGA.SendData(actionName,
                            clickAction, details);
            }
        }

        /// <summary>
        /// Same as SendGA, but reports through the Setting client.
        /// </summary>
        public void SendSettingGA(Alririo.CareCenter.ACCUtilities.GADefine.ActionName actionName, Alririo.CareCenter.ACCUtilities.GADefine.ActionValue clickAction, string details = null)
        {
            if (details == null)
            {
                _tuneUpSettingGA.SendData(actionName,
                            clickAction);
            }
            else
            {
                _tuneUpSettingGA.SendData(actionName,
                            clickAction, details);
            }
        }

        #region Singleton Constructor

        /// <summary>
        /// Initializes static members of the <see cref="SendGAManager"/> class.
        /// </summary>
        static SendGAManager()
        {
        }

        #endregion


    }
}

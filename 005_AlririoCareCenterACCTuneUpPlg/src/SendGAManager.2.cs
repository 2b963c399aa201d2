/*
 * Forwards tune-up usage events to one of two clients from GAFactory: SendGA uses the client made
 * for ACC_TUNEUP and SendSettingGA the one made for ACC_TUNEUP_SETTING. Both clients are created
 * once, when the single instance is built on the first read of Instance.
 */
using Alririo.CareCenter.ACCUtilities;
using System.Windows;
using System.Windows.Controls;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public class SendGAManager
    {
        private static SendGAManager _instance = null;
        private GAFactory _gaFactory;
        private GAFactory.IGA _tuneUpGA;
        private GAFactory _gaSettingFactory;
        private GAFactory.IGA _tuneUpSettingGA;

        public static SendGAManager Instance
        {
            get
            {
                // The constructor is private, so this property is the only way to obtain the
                // manager.
                if (_instance == null) { _instance = new SendGAManager(); }
                return _instance;
            }
        }

        private SendGAManager()
        {
            _gaFactory = new GAFactory();
            _tuneUpGA = _gaFactory.CreateGAClient(GADefine.KeyName.ACC_TUNEUP);
            _gaSettingFactory = new GAFactory();
            _tuneUpSettingGA = _gaSettingFactory.CreateGAClient(GADefine.KeyName.ACC_TUNEUP_SETTING);
        }

        public void SendGA(GADefine.ActionName actionName, GADefine.ActionValue clickAction, string details = null)
        {
            // Both branches pass the same values, so a null details reaches SendData as null.
            if (details != null) { _tuneUpGA.SendData(actionName, clickAction, details); }
            else { _tuneUpGA.SendData(actionName, clickAction, null); }
        }

        public void SendSettingGA(GADefine.ActionName actionName, GADefine.ActionValue clickAction, string details = null)
        {
            if (details != null) { _tuneUpSettingGA.SendData(actionName, clickAction, details); }
            else { _tuneUpSettingGA.SendData(actionName, clickAction, null); }
        }
    }
}

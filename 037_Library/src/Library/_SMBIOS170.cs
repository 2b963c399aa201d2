/*
 * Groups hotkey data into five integer support properties and five nested handle classes, one per
 * category: communication, application, media, display and other. Each category has a public field
 * holding a handle object created by its initializer, so a new instance can have handles set
 * without null checks. Every support value and handle is an int that defaults to zero, and the
 * class does not tie the support properties to their handle groups.
 */
namespace Library
{
    public class _SMBIOS170
    {
        /// <summary>
        /// These support values are independent of the handle objects below; setting one does not
        /// change the other.
        /// </summary>
        public int CommunicationHotkeySupport { get; set; }
        public int ApplicationHotkeySupport { get; set; }
        public int MediaHotkeySupport { get; set; }
        public int DisplayHotkeySupport { get; set; }
        public int OtherHotkeySupport { get; set; }

        /// <summary>
        /// The field is public and writable, so a caller can still replace it or set it to null
        /// after construction.
        /// </summary>
        public _CommunicationHotkeyHandle CommunicationHotkeyHandle = new _CommunicationHotkeyHandle();

        /// <summary>
        /// Handles for radio and wireless related keys, one int per device type.
        /// </summary>
        public class _CommunicationHotkeyHandle
        {
            public int WiFiHandle { get; set; }
            /// <summary>
            /// The leading underscore is needed because a C# identifier cannot start with a digit.
            /// </summary>
            public int _3GHandle { get; set; }
            public int WiMaxHandle { get; set; }
            public int LTEHandle { get; set; }
            public int BTHandle { get; set; }
            public int NFCHandle { get; set; }
            public int RFButtonHandle { get; set; }
        }

        /// <summary>
        /// Created with the object, like the other handle group fields.
        /// </summary>
        public _ApplicationHotkeyHandle ApplicationHotkeyHandle = new _ApplicationHotkeyHandle();

        public class _ApplicationHotkeyHandle
        {
            public int BackupHandle { get; set; }
            public int AracadeHandle { get; set; }
            public int PKeyHandle { get; set; }
            public int SocailnNetworkHandle { get; set; }
            public int HelpHandle { get; set; }
            public int InstantviewHandle { get; set; }
            public int QuickHandle { get; set; }
            public int EmailHandle { get; set; }
        }


        public _MediaHotkeyHandle MediaHotkeyHandle = new _MediaHotkeyHandle();

        /// <summary>
        /// Media key handles: volume, mute, playback control and microphone mute.
        /// </summary>
        public class _MediaHotkeyHandle
        {
            public int VolumeUpHandle { get; set; }
            public int VolumeDownHandle { get; set; }
            public int MuteHandle { get; set; }
            public int Play_PauseHandle { get; set; }
            public int StopHandle { get; set; }
            public int PreviousHandle { get; set; }
            public int NextHandle { get; set; }
            public int MicrophoneMuteHandle { get; set; }
        }


        public _DisplayHotkeyHandle DisplayHotkeyHandle = new _DisplayHotkeyHandle();

        /// <summary>
        /// Several display keys come in pairs with a second handle, such as BrightnessUp2Handle
        /// beside BrightnessUpHandle.
        /// </summary>
        public class _DisplayHotkeyHandle
        {
            public int BrightnessUpHandle { get; set; }
            public int BrightnessDownHandle { get; set; }
            public int BacklightOnOffHandle { get; set; }
            public int DisplaySwitchHandle { get; set; }
            public int BacklightOnOff2Handle { get; set; }
            public int DisplaySignalOnOffHandle { get; set; }
            public int DisplaySignalOnOff2Handle { get; set; }
            public int BrightnessUp2Handle { get; set; }
            public int BrightnessDown2Handle { get; set; }
        }

        public _OtherHotkeyHandle OtherHotkeyHandle = new _OtherHotkeyHandle();

        /// <summary>
        /// Other hotkey handles that fit none of the four groups above, from optical drive to touch
        /// panel.
        /// </summary>
        public class _OtherHotkeyHandle
        {
            public int ODDHandle { get; set; }
            public int TouchpadHandle { get; set; }
            public int SleepHandle { get; set; }
            public int KBBacklightHandle { get; set; }
            public int PowerSmartHandle { get; set; }
            public int TPDualModeHandle { get; set; }
            public int KeyboardHandle { get; set; }
            public int USBChargeHandle { get; set; }
            public int RotationHandle { get; set; }
            public int LCDRotationHandle { get; set; }
            public int AdaptiveKBBKLightHandle { get; set; }
            public int TouchPanelHandle { get; set; }
        }
    }
}

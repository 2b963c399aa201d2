/*
 * Carries one progress snapshot of a device test to TestProgressEventHandler subscribers. The
 * snapshot holds device and function identifiers, progress figures, display text, a TestStatus
 * outcome and a cancellation flag. Every value comes through the single constructor. After
 * construction, only the percentage and function type can be changed through setters.
 */
using System;

namespace Alririo.CareCenter.ACCEvents
{    
    public delegate void TestProgressEventHandler(object source, TestProgressEventArgs e);
    public class TestProgressEventArgs : EventArgs
    {
        /// <summary>
        /// None is pinned to 0, so a default TestStatus value reads as None; the other members
        /// follow in declaration order.
        /// </summary>
        public enum TestStatus
        {
            None = 0,
            Testing,
            Pass,
            Failed,
            Cancelled,
            Timeout,
            Warning,
            NotSupported

        }
        /// <summary>
        /// isCancelledByUser defaults to true, so a caller that omits it reports true even for
        /// statuses other than Cancelled.
        /// </summary>
        public TestProgressEventArgs(string deviceType, string deviceTypeForMultiDevice, string deviceCaptionForUI, string functionType, float percentage, int remaining, string title, string log, TestStatus testStatus, bool isCancelledByUser = true)
        {
            _iRemainingSec = remaining;
            _fPercentage = percentage;
            _strTitle = title;
            _strLog = log;
            _strFucntionType = functionType;
            _strDeviceType = deviceType;
            _enTestStatus = testStatus;
            _strDeviceTypeForMultiDevice = deviceTypeForMultiDevice;
            _strDeviceCaptionForUI = deviceCaptionForUI;
            _bIsCancelledByUser = isCancelledByUser;
        }

        private int _iRemainingSec;
        private float _fPercentage;
        private TestStatus _enTestStatus;
        /// <summary>
        /// These empty-string initializers hold only until the constructor runs and assigns every
        /// field, so a null argument leaves the matching property null.
        /// </summary>
        private string _strDeviceTypeForMultiDevice = string.Empty;

        private string _strDeviceCaptionForUI = string.Empty;


        private string _strTitle = string.Empty;
        private string _strLog = string.Empty;
        /// <summary>
        /// Backs m_strFunctionType and is written both by the constructor and by that property's
        /// setter.
        /// </summary>
        private string _strFucntionType = string.Empty;
        private string _strDeviceType = string.Empty;

        private bool _bIsCancelledByUser = true;
        public int m_iRemainingSec
        {
            get
            {
                return _iRemainingSec;
            }
        }
        /// <summary>
        /// Writable after construction, unlike most properties here, so a change is visible to any
        /// code holding the same instance.
        /// </summary>
        public float m_fPercentage
        {
            get
            {
                return _fPercentage;
            }
            set
            {
                _fPercentage = value;
            }
        }
        public string m_strTitle
        {
            get
            {
                return _strTitle;
            }
        }
        public string m_strLog
        {
            get
            {
                return _strLog;
            }
        }
        public string m_strFunctionType
        {
            get { return _strFucntionType; }
            set { _strFucntionType = value; }
        }
        public string m_strDeviceType
        {
            get { return _strDeviceType; }
        }

        public string m_strDeviceTypeForMultiDevice
        {
            get { return _strDeviceTypeForMultiDevice; }
        }
        public TestStatus m_enTestStatus
        {
            get { return _enTestStatus; }
        }

        public string m_strDeviceCaptionForUI
        {
            get { return _strDeviceCaptionForUI; }
        }

        public bool m_bIsCancelledByUser
        {
            get { return _bIsCancelledByUser; }
        }


    }
}

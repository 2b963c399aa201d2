/*
 * Event data for a device info change: device type, multi-device type, a list of DiagDeviceInfo
 * and a start-or-end status. It is built either from separate values or by converting the plugin's
 * InformationUpdateEventArgs.
 */
using System;
using System.Collections.Generic;
using DiagnosticPlugin;
using Alririo.CareCenter.Diagnostic;

namespace Alririo.CareCenter.Diagnostic
{
    #region EventArgs
    public class DeviceInfoUpdateEventArgs : EventArgs
    {
        private string _deviceType = string.Empty;
        private string _deviceTypeForMultiDevice = string.Empty;
        private List<DiagDeviceInfo> _deviceInfoList = null;
        /// <summary>
        /// Defaults to ChangedEnd, so the first constructor always produces ChangedEnd unless the
        /// setter is used later.
        /// </summary>
        private ChangedStatus _changedStatus = ChangedStatus.ChangedEnd;

        public DeviceInfoUpdateEventArgs(string deviceType, string deviceTypeForMultiDevice, List<DiagDeviceInfo> deviceInfoList)
        {
            _deviceType = deviceType;
            _deviceTypeForMultiDevice = deviceTypeForMultiDevice;
            // A null list leaves the field null. A non-null list is stored as the same reference,
            // not copied.
            if (deviceInfoList != null)
            {
                _deviceInfoList = deviceInfoList;
            }
        }

        //For ADS_PLG Mode
        public DeviceInfoUpdateEventArgs(DiagnosticEvent.InformationUpdateEventArgs input)
        {
            _deviceType = input.m_DeviceType;
            _deviceTypeForMultiDevice = input.m_DeviceTypeForMultiDevice;
            // A null plugin list leaves m_DeviceInfoList null rather than empty. Otherwise each
            // ADCommonType.DeviceInfo is wrapped in a new DiagDeviceInfo, in the same order.
            if (input.m_DeviceInfoList != null)
            {
                List<DiagDeviceInfo> tDiagDeviceInfoList = new List<DiagDeviceInfo>();
                foreach (ADCommonType.DeviceInfo tADCommonTypeDevInfo in input.m_DeviceInfoList)
                {
                    tDiagDeviceInfoList.Add(new DiagDeviceInfo(tADCommonTypeDevInfo));
                }
                _deviceInfoList = tDiagDeviceInfoList;
            }

            // Maps the plugin's status to this namespace's enum. Any value other than ChangedStart
            // becomes ChangedEnd.
            switch (input.m_ChangedStatus)
            {
                case DiagnosticEvent.ChangedStatus.ChangedStart:
                    _changedStatus = ChangedStatus.ChangedStart;
                    break;
                case DiagnosticEvent.ChangedStatus.ChangedEnd:
                    _changedStatus = ChangedStatus.ChangedEnd;
                    break;
                default:
                    _changedStatus = ChangedStatus.ChangedEnd;
                    break;
            }
        }

        /// <summary>
        /// The device type can be changed after construction, while the multi-device type and the
        /// info list are read-only.
        /// </summary>
        public string m_DeviceType
        {
            get
            {
                return _deviceType;
            }
            set
            {
                _deviceType = value;
            }
        }

        public string m_DeviceTypeForMultiDevice
        {
            get
            {
                return _deviceTypeForMultiDevice;
            }
        }

        public List<DiagDeviceInfo> m_DeviceInfoList
        {
            get
            {
                return _deviceInfoList;
            }
        }

        public ChangedStatus m_ChangedStatus
        {
            get
            {
                return _changedStatus;
            }
            set
            {
                _changedStatus = value;
            }
        }

    }
    #endregion
}

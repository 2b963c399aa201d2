/*
 * Registers the application's main WPF window for Windows device-interface notifications and
 * raises DevicesChangeEvent whenever a matching device arrives or is removed. The constructor does
 * the registration at once. It builds a DEV_BROADCAST_DEVICEINTERFACE filter, attaches
 * ParserWinProcMessageWPF as a hook on the main window's HwndSource and keeps the handle returned
 * by RegisterDeviceNotification in deviceEventHandle until Release unregisters it. Arrival and
 * removal produce the same event with empty EventArgs, so subscribers learn only that something
 * changed, not which device or which direction.
 */
using System;
using System.Windows;
using System.Windows.Interop;

using DiagnosticPlugin;
using LogDebug;

namespace Alririo.CareCenter.ACCUtilities
{
    public class DeviceChangeDetector
    {
        #region Resources

        // Non-shared members
        private IntPtr deviceEventHandle; // Handle to the device event
        #endregion Resources

        #region Events
        // Event fired when device changes occur
        public event DeviceChangeEventHandler DevicesChangeEvent;
        #endregion Events

        /// <summary>
        /// When true, the hook raises DevicesChangeEvent on a newly started thread so handlers run
        /// off the window's message thread. When false, handlers run synchronously inside the
        /// window procedure.
        /// </summary>
        bool _bFlag_AppUIThreadRegister = true;
        #region Constructors

        /// <summary>
        /// Initialize a new instance of DeviceChangeDetector
        /// </summary>
        /// <param name="Target_DeviceGuid"></param>
        public DeviceChangeDetector(Guid Target_DeviceGuid)
        {
           // The success flag from registration is discarded; a failure is only visible in the
           // log, and the instance then never raises events.
           RegisterForDeviceChange(Target_DeviceGuid);
        }

        #endregion Constructors

        #region Methods
        /// <summary>
        /// Once UnRegisterDeviceChange has cleared the handle, further calls skip the native
        /// unregister because it only acts on a non-zero handle.
        /// </summary>
        public void Release()
        {
            UnRegisterDeviceChange();
        }

        /// <summary>
        /// RegisterForDeviceChange
        /// </summary>
        /// <param name="_DevClassGuid"></param>
        /// <returns></returns>
        private bool RegisterForDeviceChange(Guid _DevClassGuid)
        {
            LogDebug.Log.e("[DeviceChangeDetector] RegisterForDeviceChange(): To register device notification => DeviceGuid = " + _DevClassGuid.ToString());
            bool bRet = true;

            try
            {
                // Register for device events
                // Initialize the buffer for the notification filter

                Win32Wrapper.DEV_BROADCAST_DEVICEINTERFACE devBcastInt = new Win32Wrapper.DEV_BROADCAST_DEVICEINTERFACE();

                // Marshal.SizeOf gives the unmanaged size of the filter struct. That size must be
                // written into dbcc_size so the OS reads the filter with the right layout.
                int iSize = System.Runtime.InteropServices.Marshal.SizeOf(devBcastInt);

                devBcastInt.dbcc_size = iSize;
                devBcastInt.dbcc_devicetype = (int)Win32Wrapper.DBTDEVTYP.DBT_DEVTYP_DEVICEINTERFACE;
                devBcastInt.dbcc_classguid = _DevClassGuid;

                IntPtr pDevBcast = IntPtr.Zero;

                pDevBcast = System.Runtime.InteropServices.Marshal.AllocHGlobal(iSize);

                // Copies the filter into the unmanaged buffer because RegisterDeviceNotification
                // takes a pointer, not a managed struct.
                System.Runtime.InteropServices.Marshal.StructureToPtr(devBcastInt, pDevBcast, true);

                // A specific class GUID limits notifications to that interface class. Guid.Empty
                // instead adds DEVICE_NOTIFY_ALL_INTERFACE_CLASSES, so the OS ignores
                // dbcc_classguid and reports every interface class.
                if (_DevClassGuid != Guid.Empty)
                {
                    // The main window must already have a native window. If FromVisual yields no
                    // HwndSource, AddHook throws, and the catch below logs it and returns false.
                    System.Windows.Interop.HwndSource source = System.Windows.PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow) as System.Windows.Interop.HwndSource;
                    source.AddHook(new System.Windows.Interop.HwndSourceHook(ParserWinProcMessageWPF));
                    deviceEventHandle = Win32Wrapper.RegisterDeviceNotification(source.Handle, pDevBcast, Win32Wrapper.DEVICE_NOTIFY_WINDOW_HANDLE);
                }
                else
                {
                    System.Windows.Interop.HwndSource source = System.Windows.PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow) as System.Windows.Interop.HwndSource;
                    source.AddHook(new System.Windows.Interop.HwndSourceHook(ParserWinProcMessageWPF));
                    deviceEventHandle = Win32Wrapper.RegisterDeviceNotification(source.Handle, pDevBcast, Win32Wrapper.DEVICE_NOTIFY_ALL_INTERFACE_CLASSES | Win32Wrapper.DEVICE_NOTIFY_WINDOW_HANDLE);
                }

                // A zero handle is the only failure signal RegisterDeviceNotification gives, so
                // any non-zero handle counts as success.
                bRet = (deviceEventHandle != IntPtr.Zero);

                if (!bRet)
                {
                    long lLastErrorCode = 0;

                    // The error code is logged in hex, e.g. 87 is written as 0x57.
                    lLastErrorCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();

                    LogDebug.Log.e("[DeviceChangeDetector] RegisterForDeviceChange(): Failed to register device notification => ErrorCode = 0x" + lLastErrorCode.ToString("X"));
                }

                // The filter buffer is freed after the registration call returns; the stored
                // handle, not the buffer, identifies the registration afterwards.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(pDevBcast);
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing main window or HwndSource, is logged and
                // reported as a failed registration.
                LogDebug.Log.e("[DeviceChangeDetector] RegisterForDeviceChange(): Exception => " + ex.ToString());
                bRet = false;
            }

            return bRet;
        }

        
        /// <summary>
        /// Calls the native unregister only for a live handle. It then clears the handle even if
        /// unregistering failed, so a later call does not try the same handle again.
        /// </summary>
        private void UnRegisterDeviceChange()
        {
            try
            {
                bool bRet = true;

                if (deviceEventHandle != IntPtr.Zero)
                {
                    // Dispose of the RegisterDeviceNotification handle
                    bRet = Win32Wrapper.UnregisterDeviceNotification(deviceEventHandle);

                    if (!bRet)
                    {
                        long lLastErrorCode = 0;

                        lLastErrorCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();

                        LogDebug.Log.e("[DeviceChangeDetector] UnRegisterDeviceChange(): Failed to UnRegister => ErrorCode = 0x" + lLastErrorCode.ToString("X"));
                    }
                }

                deviceEventHandle = IntPtr.Zero;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[DeviceChangeDetector] UnRegisterDeviceChange(): Exception => " + ex.ToString());
            }
        }

        /// <summary>
        /// ParserWinProcMessageWPF
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        public IntPtr ParserWinProcMessageWPF(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Leaving handled false lets WPF go on processing every message this hook sees,
            // including WM_DEVICECHANGE itself.
            handled = false;

            if (msg == Win32Wrapper.WM_DEVICECHANGE)
            {
                LogDebug.Log.i("[ACCUtilities] {ParserWinProcMessageWPF WM_DEVICECHANGE} entering");

                // wParam carries the device event type; only arrival and remove-complete are acted
                // on, and every other WM_DEVICECHANGE subtype falls through unhandled.
                switch (wParam.ToInt32())
                {
                    case Win32Wrapper.DBT_DEVICEARRIVAL:
                        // Get event-specific information
                        Win32Wrapper.DBTDEVTYP devType = (Win32Wrapper.DBTDEVTYP)(System.Runtime.InteropServices.Marshal.ReadInt32(lParam, 4));

                        // Broadcasts for other device types, such as volumes or ports, are
                        // ignored; only device-interface broadcasts raise the event.
                        if (devType == Win32Wrapper.DBTDEVTYP.DBT_DEVTYP_DEVICEINTERFACE)
                        {
                            if (_bFlag_AppUIThreadRegister == true)
                            {
                                // A new foreground thread is started per notification, so several
                                // quick changes can run handlers in parallel, and the process
                                // stays alive until each handler returns.
                                System.Threading.Thread _tThread_DeviceChangeEvents = new System.Threading.Thread(Thread_TriggerDeviceChangeEvent);
                                _tThread_DeviceChangeEvents.Start();
                            }
                            else
                                Thread_TriggerDeviceChangeEvent();
                        }
                        break;

                    case Win32Wrapper.DBT_DEVICEREMOVECOMPLETE:
                        // Get event-specific information
                        Win32Wrapper.DBTDEVTYP devType2 = (Win32Wrapper.DBTDEVTYP)(System.Runtime.InteropServices.Marshal.ReadInt32(lParam, 4));

                        if (devType2 == Win32Wrapper.DBTDEVTYP.DBT_DEVTYP_DEVICEINTERFACE)
                        {
                            if (_bFlag_AppUIThreadRegister == true)
                            {
                                System.Threading.Thread _tThread_DeviceChangeEvents = new System.Threading.Thread(Thread_TriggerDeviceChangeEvent);
                                _tThread_DeviceChangeEvents.Start();
                            }
                            else
                                Thread_TriggerDeviceChangeEvent();
                        }
                        break;
                }
            }

            // The return value is ignored by WPF because handled stays false.
            return IntPtr.Zero;
        }

        #endregion Methods


        #region Event Triggers

        #region DevicesChanged Event Trigger

        /// <summary>
        /// Invokes the event with this detector as sender. Handlers may run on a worker thread, so
        /// any UI work inside them has to be marshalled to the dispatcher.
        /// </summary>
        private void Thread_TriggerDeviceChangeEvent()
        {
            if (this.DevicesChangeEvent != null)
            {
                LogDebug.Log.i("[ACCUtilities] {Thread_TriggerDeviceChangeEvent} is triggered");
                this.DevicesChangeEvent(this, new EventArgs());
            }
        }
        #endregion DevicesChanged Event Trigger
        #endregion Event Triggers
    }
}

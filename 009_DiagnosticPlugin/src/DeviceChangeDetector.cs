/*
 * Turns Windows WM_DEVICECHANGE notifications into one DevicesChangeEvent that fires when a device
 * interface arrives or is removed. Notifications cover a single interface class, or every class
 * when the Guid is empty. The constructor registers a window handle with
 * RegisterDeviceNotification. That handle is either the caller's form or a private MonitorForm
 * whose registration is moved onto the thread of the application's first open form. Messages reach
 * ParserWinProcMessage from MonitorForm.WndProc, or from whatever window procedure a
 * caller-supplied form forwards. The registration handle lives in deviceEventHandle, and the
 * finalizer releases it through UnRegisterDeviceChange.
 */
using System;
using LogDebug;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace DiagnosticPlugin
{
    /// <summary>
    /// Automatic Devices Change Detection for any needed device types.
    /// </summary>
    public class DeviceChangeDetector
    {
        /// <summary>
        /// Set only when registration went through the application's UI thread. In that case
        /// ParserWinProcMessage raises the event on a new thread instead of inside the window
        /// procedure.
        /// </summary>
        private bool _bFlag_AppUIThreadRegister = false;
        /// <summary>
        /// Hidden window created only when no form is passed in; its WndProc hands every message to
        /// ParserWinProcMessage.
        /// </summary>
        private MonitorForm _MonitorWinProc = null;
        /// <summary>
        /// Handle returned by RegisterDeviceNotification. IntPtr.Zero means not registered or
        /// already released, and UnRegisterDeviceChange relies on that to skip the unregister call.
        /// </summary>
        private IntPtr deviceEventHandle = IntPtr.Zero;
        /// <summary>
        /// Windows architecture announce devices change event.
        /// </summary>
        public event DeviceChangeEventHandler DevicesChangeEvent;

        /// <summary>
        /// Automatic Devices Change Detection for Target DeviceGuid
        /// </summary>
        /// <param name="Target_DeviceGuid"></param>
        /// <param name="_WinForm"></param>
        public DeviceChangeDetector(Guid Target_DeviceGuid, Form _WinForm)
        {
            // A null form selects the self-contained path, where MonitorForm both owns the
            // registered handle and feeds messages back to this object.
            if (null == _WinForm)
            {
                _MonitorWinProc = new MonitorForm(this);
                AppThreadRegister(_MonitorWinProc, Target_DeviceGuid);
            }
            else
            {
                // This class does not hook the given form's window procedure. That form must pass
                // its messages to ParserWinProcMessage, or DevicesChangeEvent is never raised.
                RegisterForDeviceChange(_WinForm, Target_DeviceGuid);
            }
        }

        /// <summary>
        /// Destroy Unregister device change.
        /// </summary>
        ~DeviceChangeDetector()
        {
            // The only place in this class where the notification is unregistered, so the
            // registration stays active until the object is finalized.
            UnRegisterDeviceChange();
        }

        /// <summary>
        /// Register-1: AppThread registering
        /// </summary>
        /// <param name="_WinForm"></param>
        /// <param name="_DevClassGuid"></param>
        private void AppThreadRegister(System.Windows.Forms.Form _WinForm, Guid _DevClassGuid)
        {
            // Borrows the thread of the first open form. With no form open, nothing is registered
            // and only an error is logged, so the event never fires.
            if (0 < Application.OpenForms.Count)
            {
                if (Application.OpenForms[0].InvokeRequired)
                {
                    // Invoke blocks until the nested call finishes on the form's thread. That call
                    // then takes the else branch, so registration and the MonitorForm handle are
                    // set up on that thread's message loop.
                    Application.OpenForms[0].Invoke((MethodInvoker)delegate()
                    {
                        AppThreadRegister(_WinForm, _DevClassGuid);
                    });
                }
                else
                {
                    // Set before registering so that later notifications are dispatched to a
                    // separate thread.
                    _bFlag_AppUIThreadRegister = true;
                    RegisterForDeviceChange(_WinForm, _DevClassGuid);
                }
            }
            else
            {
                Log.e("[DeviceChangeDetector] AppThreadRegister(): No Main Form can provide UI thread to register device notification!");
            }
        }

        /// <summary>
        /// Register-2: Think that target app must be an UI APP.
        /// </summary>
        /// <param name="_WinForm"></param>
        /// <returns></returns>
        private bool RegisterForDeviceChange(Form _WinForm, Guid _DevClassGuid)
        {
            Log.e("[DeviceChangeDetector] RegisterForDeviceChange(): To register device notification => DeviceGuid = " + _DevClassGuid.ToString());
            bool bSuccess = true;
            try
            {
                Win32Wrapper.DEV_BROADCAST_DEVICEINTERFACE DevBroadcastDeviceInterface = new Win32Wrapper.DEV_BROADCAST_DEVICEINTERFACE();
                // The marshalled size is written into dbcc_size because the API reads the
                // structure's own length from it.
                int size = Marshal.SizeOf(DevBroadcastDeviceInterface);

                DevBroadcastDeviceInterface.dbcc_size = size;
                DevBroadcastDeviceInterface.dbcc_devicetype =
                    (int)Win32Wrapper.DBTDEVTYP.DBT_DEVTYP_DEVICEINTERFACE;
                DevBroadcastDeviceInterface.dbcc_classguid = _DevClassGuid;
                IntPtr DeviceInterface = IntPtr.Zero;
                // Copied to unmanaged memory because RegisterDeviceNotification takes a pointer;
                // the block is freed once the call has returned.
                DeviceInterface = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(DevBroadcastDeviceInterface, DeviceInterface, true);
                // An empty Guid names no class, so the all-classes flag is passed instead of a
                // class filter. For example, Guid.Empty subscribes to arrivals and removals of
                // every device interface.
                if (_DevClassGuid != Guid.Empty)
                {
                    deviceEventHandle = Win32Wrapper.RegisterDeviceNotification(_WinForm.Handle, /* WinForm handle */
                                                                                DeviceInterface, /* Pointer to DEV_BROADCAST_DEVICEINTERFACE */
                                                                                0 /*DEVICE_NOTIFY_WINDOW_HANDLE*/);
                }
                else
                {
                    //DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4
                    deviceEventHandle = Win32Wrapper.RegisterDeviceNotification(_WinForm.Handle, /* WinForm handle */
                                                                                DeviceInterface, /* Pointer to DEV_BROADCAST_DEVICEINTERFACE */
                                                                                4 /*DEVICE_NOTIFY_ALL_INTERFACE_CLASSES*/);
                }
                // Success is judged only by a non-zero handle. On failure the last Win32 error is
                // logged in hex, so a code of 5 is written as 0x5.
                bSuccess = (IntPtr.Zero != deviceEventHandle);
                if (!bSuccess)
                {
                    Int64 ErrorCode = 0;
                    ErrorCode = Marshal.GetLastWin32Error();
                    Log.e("[DeviceChangeDetector] RegisterForDeviceChange(): Failed to register device notification => ErrorCode = 0x" + ErrorCode.ToString("X"));
                }
                Marshal.FreeHGlobal(DeviceInterface);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into a false result instead of being propagated
                // to the constructor.
                Log.e("[DeviceChangeDetector] RegisterForDeviceChange(): Exception => " + ex.ToString());
                bSuccess = false;
            }
            return bSuccess;
        }

        /// <summary>
        /// UnRegister device change.
        /// </summary>
        private void UnRegisterDeviceChange()
        {
            try
            {
                bool bSuccess = true;
                if (IntPtr.Zero != deviceEventHandle)
                {
                    bSuccess = Win32Wrapper.UnregisterDeviceNotification(deviceEventHandle);
                    if (!bSuccess)
                    {
                        Int64 ErrorCode = 0;
                        ErrorCode = Marshal.GetLastWin32Error();
                        Log.e("[DeviceChangeDetector] UnRegisterDeviceChange(): Failed to UnRegister => ErrorCode = 0x" + ErrorCode.ToString("X"));
                    }
                }
                // Cleared even when unregistering fails, so a second call never retries the same
                // handle.
                deviceEventHandle = IntPtr.Zero;
            }
            catch (Exception ex)
            {
                Log.e("[DeviceChangeDetector] UnRegisterDeviceChange(): Exception => " + ex.ToString());
            }
        } //End of UnRegisterDeviceChange

        /// <summary>
        /// Override WinProc function to parser devices change event.
        /// </summary>
        /// <param name="m"></param>
        public void ParserWinProcMessage(ref Message m)
        {
            // Messages other than WM_DEVICECHANGE are left untouched; MonitorForm still passes
            // every message to base.WndProc afterwards.
            if (m.Msg == Win32Wrapper.WM_DEVICECHANGE)
            {
                // WParam carries the event code. Only DBT_DEVICEARRIVAL and
                // DBT_DEVICEREMOVECOMPLETE do anything; all other codes fall through with no
                // effect.
                switch (m.WParam.ToInt32())
                {
                    case Win32Wrapper.DBT_CONFIGCHANGECANCELED:
                        break;
                    case Win32Wrapper.DBT_CONFIGCHANGED:
                        break;
                    case Win32Wrapper.DBT_CUSTOMEVENT:
                        break;
                    case Win32Wrapper.DBT_DEVICEARRIVAL:
                        // LParam points to a broadcast header with the size at offset 0 and the
                        // device type at offset 4. Only device-interface notifications raise the
                        // event, so other device types are ignored.
                        Win32Wrapper.DBTDEVTYP DevTypeArrival = (Win32Wrapper.DBTDEVTYP)((UInt32)Marshal.ReadInt32(m.LParam, 4));
                        if (Win32Wrapper.DBTDEVTYP.DBT_DEVTYP_DEVICEINTERFACE == DevTypeArrival)
                        {
                            // On the registering UI thread, the event is raised on a new thread so
                            // handlers do not run inside the window procedure. Otherwise handlers
                            // run synchronously, before the message reaches base.WndProc.
                            if (_bFlag_AppUIThreadRegister)
                            {
                                //Because this APP utilizes main UI thread to register device change event handler, thus to trigger AppDeviceChangeEvent() in other thread for non UI thread to show up correctly.
                                Thread TriggerAppDeviceChangeEvent = new Thread(new ThreadStart(Thread_TriggerDeviceChangeEvent));
                                TriggerAppDeviceChangeEvent.Start();
                            }
                            else
                            {
                                Thread_TriggerDeviceChangeEvent();
                            }
                        }
                        break;
                    case Win32Wrapper.DBT_DEVICEQUERYREMOVE:
                        break;
                    case Win32Wrapper.DBT_DEVICEQUERYREMOVEFAILED:
                        break;
                    case Win32Wrapper.DBT_DEVICEREMOVECOMPLETE:
                        // Removal raises the same parameterless event as arrival, so subscribers
                        // cannot tell the two apart from the event alone.
                        Win32Wrapper.DBTDEVTYP DevTypeRemoveComplete = (Win32Wrapper.DBTDEVTYP)((UInt32)Marshal.ReadInt32(m.LParam, 4));
                        if (Win32Wrapper.DBTDEVTYP.DBT_DEVTYP_DEVICEINTERFACE == DevTypeRemoveComplete)
                        {
                            if (_bFlag_AppUIThreadRegister)
                            {
                                //Because this APP utilizes main UI thread to register device change event handler, thus to trigger AppDeviceChangeEvent() in other thread for non UI thread to show up correctly.
                                Thread TriggerAppDeviceChangeEvent = new Thread(new ThreadStart(Thread_TriggerDeviceChangeEvent));
                                TriggerAppDeviceChangeEvent.Start();
                            }
                            else
                            {
                                Thread_TriggerDeviceChangeEvent();
                            }
                        }
                        break;
                    case Win32Wrapper.DBT_DEVICEREMOVEPENDING:
                        break;
                    case Win32Wrapper.DBT_DEVICETYPESPECIFIC:
                        break;
                    case Win32Wrapper.DBT_DEVNODES_CHANGED:
                        break;
                    default:
                        break;
                }
            }
        } //End of ParserWinProcMessage

        /// <summary>
        /// Invoke devices change event in non UI thread to avoid showing error while utilizing application main thread.
        /// </summary>
        private void Thread_TriggerDeviceChangeEvent()
        {
            // Skips raising when there are no subscribers. The arguments are always
            // EventArgs.Empty, so handlers must query the devices again to learn what changed.
            if (null != DevicesChangeEvent)
            {
                DevicesChangeEvent(this, System.EventArgs.Empty);
            }
        }
    } //End of class DeviceChangeDetector
}

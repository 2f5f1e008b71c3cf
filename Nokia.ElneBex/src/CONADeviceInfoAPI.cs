/*
 * Wraps a native device-information handle for one device serial: it opens the handle, reads
 * battery, network, platform, operator and device data, and relays battery notifications as a .NET
 * event. Opening the handle and registering or unregistering callbacks are forced onto the thread
 * of the Dispatcher given at open time, through Dispatcher.Invoke when called from another thread.
 * The Try methods return an InvokeRetType holding either a value or a caught exception, so the
 * caller's thread can rethrow it. Initialize must succeed before Open, and Close (also reached
 * through Dispose or the finalizer) cancels the notify interface before closing the handle.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Threading;

using Nokia.ElneBex.ConnAPI.Interface_3_3.DeviceInfoAPI;


namespace Nokia.ElneBex
{
    public class CONADeviceInfoAPI : IDisposable
    {
        /// <summary>
        /// Passed to DIAPI_Initialize as the requested interface version; CheckApiVersion compares
        /// the reported version against its own lower bound of 10 instead.
        /// </summary>
        private const uint DIAPI_VERSION = 11;
        /// <summary>
        /// Zero is the only result ThrowCONAError accepts; the three failure codes below are
        /// compared directly by the callers that tolerate them.
        /// </summary>
        private const uint StatusSucceeded = 0x00000000;
        private const uint StatusDeviceDeadAfterReset = 0x80100023;
        private const uint StatusDevicePoweredOff = 0x80200006;
        private const uint StatusDeadDevice = 0x80200002;
        /// <summary>
        /// Masks passed to DIAPI_RegisterNotifyIF: NotifyMaskUpdate when registering the notify
        /// interface, NotifyMaskCancel when withdrawing it.
        /// </summary>
        private const uint NotifyMaskUpdate = 16;
        private const uint NotifyMaskCancel = 32;


        /// <summary>
        /// Protected so that instances come only from TryOpen, which fills in the handle; the
        /// dispatcher is kept for the later callback registration and unregistration.
        /// </summary>
        protected CONADeviceInfoAPI(Dispatcher dispHandleThread)
        {
            this.dispHandleThread = dispHandleThread;
        }


        /// <summary>
        /// Dispose(false) still calls Close, so an undisposed instance releases its native handle
        /// and callback memory when collected, and any exception is only logged.
        /// </summary>
        ~CONADeviceInfoAPI()
        {
            Dispose(false);
        }

        /// <summary>
        /// The synchronized accessors lock on the instance while combining delegates;
        /// OnBatteryLevelChanged reads the field into a local before invoking it.
        /// </summary>
        public event EventHandler<DIAPIBatteryInfoEventArgs> BatteryInfoChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { batteryInfoChangedHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { batteryInfoChangedHandlers -= value; }
        }

        /// <summary>
        /// Throws ApplicationException if the native library rejects version DIAPI_VERSION.
        /// </summary>
        public static unsafe void Initialize()
        {
            uint hRes = DeviceInfoAPI.DIAPI_Initialize(DIAPI_VERSION, null);
            ThrowCONAError(hRes);
        }


        /// <summary>
        /// The status returned by DIAPI_Terminate is ignored, so a native failure here never
        /// throws.
        /// </summary>
        public static unsafe void Terminate()
        {
            DeviceInfoAPI.DIAPI_Terminate(null);
        }

      
        public static int GetApiVersion()
        {
            uint retValue = 0;
            uint hRes = DeviceInfoAPI.DIAPI_GetAPIVersion(out retValue);
            ThrowCONAError(hRes);
            // Convert.ToInt32 throws OverflowException for a reported version above int.MaxValue.
            return Convert.ToInt32(retValue);
        }


        /// <summary>
        /// True when the native version is at least 10: a reported 11 gives true, 9 gives false. An
        /// error from GetApiVersion propagates as an exception rather than false.
        /// </summary>
        public static bool CheckApiVersion()
        {
            const int CONA_RDA_SUPPORTED_VERSION = 10;
            return (CONA_RDA_SUPPORTED_VERSION <= GetApiVersion());
        }

       
        /// <summary>
        /// Returns null, without throwing, when TryOpen hit StatusDeviceDeadAfterReset, because
        /// that InvokeRetType holds neither a value nor an exception. Off the dispatcher thread the
        /// call blocks in Invoke until TryOpen finishes there, and exceptions caught inside TryOpen
        /// are rethrown here on the calling thread.
        /// </summary>
        public static CONADeviceInfoAPI Open(string serial, Dispatcher dispHandleThread)
        {
            if (!dispHandleThread.CheckAccess())
            {
                InvokeRetType<CONADeviceInfoAPI> retValue =
                    (InvokeRetType<CONADeviceInfoAPI>)
                    dispHandleThread.Invoke(DispatcherPriority.Normal,
                    new DelegateOpen(TryOpen), serial, dispHandleThread);

                if (retValue.Exception != null)
                    throw retValue.Exception;

                return retValue.Value;
            }
            else
            {
                InvokeRetType<CONADeviceInfoAPI> retValue = TryOpen(serial, dispHandleThread);

                if (retValue.Exception != null)
                    throw retValue.Exception;

                return retValue.Value;
            }
        }


        /// <summary>
        /// The connection timeout passed by ref is 1. A failure in RegisterCallback after
        /// DIAPI_OpenHandle succeeds is also caught and returned as an exception result.
        /// </summary>
        public static InvokeRetType<CONADeviceInfoAPI> TryOpen(string serial, Dispatcher dispHandleThread)
        {
            try
            {
                // Create one CONADeviceInfoAPI object for target 'serial'
                CONADeviceInfoAPI api = new CONADeviceInfoAPI(dispHandleThread);
                uint connectionTimeout = 1;
                uint hRes = DeviceInfoAPI.DIAPI_OpenHandle(
                    serial, ref connectionTimeout, 0, out api.hDIAPIHANDLE);
                // handle error codes explicitely which are interesting for our application
                if (hRes == StatusDeviceDeadAfterReset)
                {
                    // Empty result, which Open turns into a null return.
                    return new InvokeRetType<CONADeviceInfoAPI>();
                }
                else
                {
                    ThrowCONAError(hRes);
                }

                api.RegisterCallback();

                return new InvokeRetType<CONADeviceInfoAPI>(api);
            }
            catch (Exception e)
            {
                return new InvokeRetType<CONADeviceInfoAPI>(e);
            }
        }


        protected delegate InvokeRetType<CONADeviceInfoAPI> DelegateOpen(string serial,
            Dispatcher dispHandleThread);

      
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Returns null when the device reports StatusDeviceDeadAfterReset; any other failure
        /// throws.
        /// </summary>
        public DIAPIBatteryInfo GetBatteryInfo()
        {
            // query battery level of unit in units of 1%
            int retBatteryLevel = 0;
            int retPowerStatus = 0;
            uint hRes = DeviceInfoAPI.DIAPI_GetBatteryInfo(this.hDIAPIHANDLE, 0, out retBatteryLevel,
                out retPowerStatus);

            // handle error codes explicitely which are interesting for our application
            if (hRes == StatusDeviceDeadAfterReset)
            {
                return null;
            }
            else
            {
                ThrowCONAError(hRes);
            }

            return DIAPIBatteryInfo.Create(retBatteryLevel, retPowerStatus);
        }


        public double GetNetworkLevel()
        {
            // query network level of unit in units of 1%
            int retNetworkLevel = 0;
            uint hRes = DeviceInfoAPI.DIAPI_GetNetworkLevel(this.hDIAPIHANDLE, 0, out retNetworkLevel);
            ThrowCONAError(hRes);

            // The integer percent becomes a fraction: 75 gives 0.75.
            return Convert.ToDouble(retNetworkLevel)/100;
        }


        public DIAPIPlatformInfo GetPlatformInfo()
        {
            DIAPIDefinitions.DIAPI_PLATFORM_INFO platformInfo = new DIAPIDefinitions.DIAPI_PLATFORM_INFO();
            // dwSize carries the marshalled size of the struct into the native call; the operator
            // and device info calls set it the same way.
            platformInfo.dwSize = Marshal.SizeOf(typeof(DIAPIDefinitions.DIAPI_PLATFORM_INFO));

            uint hRes = DeviceInfoAPI.DIAPI_GetPlatformInfo(this.hDIAPIHANDLE, 0, ref platformInfo);
            ThrowCONAError(hRes);

            return DIAPIPlatformInfo.Create(platformInfo);
        }


        /// <summary>
        /// The native struct lives on the stack and is filled through a pointer. On success
        /// DIAPIOperatorInfo.Create copies its contents before DIAPI_FreeOperatorInfo releases the
        /// data it refers to, so the copy must come first. If freeing fails, the copied info is
        /// discarded and an exception is thrown.
        /// </summary>
        public unsafe DIAPIOperatorInfo GetOperatorInfo(DIAPIOperatorType operatorType)
        {
            DIAPIOperatorInfo operatorInfo = null;
            DIAPIDefinitions.DIAPI_OPERATOR_INFO operatorInfoNative = new DIAPIDefinitions.DIAPI_OPERATOR_INFO();
            operatorInfoNative.dwSize = Marshal.SizeOf(typeof(DIAPIDefinitions.DIAPI_OPERATOR_INFO));

            uint hRes = DeviceInfoAPI.DIAPI_GetOperatorInfo(this.hDIAPIHANDLE, (int)operatorType,
                &operatorInfoNative);

            if (hRes == StatusSucceeded)
            {
                operatorInfo = DIAPIOperatorInfo.Create(operatorInfoNative);

                // free data refererd within the estrutura, does not free the structure itself
                hRes = DeviceInfoAPI.DIAPI_FreeOperatorInfo(&operatorInfoNative);
                ThrowCONAError(hRes);
            }
            else
            {
                ThrowCONAError(hRes);
            }

            return operatorInfo;
        }


        /// <summary>
        /// Follows the same create-then-free order as GetOperatorInfo: DIAPIDeviceInfo.Create must
        /// read infoInternal before DIAPI_FreeDeviceInfo releases what it refers to, and a failing
        /// free throws and loses the created info.
        /// </summary>
        public unsafe DIAPIDeviceInfo GetDeviceInfo()
        {
            DIAPIDeviceInfo info = null;
            DIAPIDefinitions.DIAPI_DEVICE_INFO infoInternal = new DIAPIDefinitions.DIAPI_DEVICE_INFO();
            infoInternal.dwSize = Marshal.SizeOf(typeof(DIAPIDefinitions.DIAPI_DEVICE_INFO));

            uint hRes = DeviceInfoAPI.DIAPI_GetDeviceInfo(this.hDIAPIHANDLE, 0,
                &infoInternal);

            if (hRes == StatusSucceeded)
            {
                info = DIAPIDeviceInfo.Create(infoInternal);

                // free data refererd within the estrutura, does not free the structure itself
                hRes = DeviceInfoAPI.DIAPI_FreeDeviceInfo(&infoInternal);
                ThrowCONAError(hRes);
            }
            else
            {
                ThrowCONAError(hRes);
            }

            return info;
        }


        /// <summary>
        /// Once the handle is zero, further calls do nothing. The notify interface is cancelled
        /// while the handle is still valid because the cancel call takes the handle; if
        /// UnregisterCallback throws, the handle stays open and nonzero.
        /// </summary>
        public void Close()
        {
            if (hDIAPIHANDLE != IntPtr.Zero)
            {
                UnregisterCallback();
                DeviceInfoAPI.DIAPI_CloseHandle(hDIAPIHANDLE);
                hDIAPIHANDLE = IntPtr.Zero;
            }
        }


        /// <summary>
        /// The flag is set only after TryRegisterCallback returns no exception, so a failed
        /// registration leaves callbacksRegistered false.
        /// </summary>
        protected void RegisterCallback()
        {
            if (!dispHandleThread.CheckAccess())
            {
                InvokeRetType<object> retValue =
                    (InvokeRetType<object>) dispHandleThread.Invoke(DispatcherPriority.Normal,
                    new DelegateVoidVoid(TryRegisterCallback));

                if (retValue.Exception != null)
                    throw retValue.Exception;

                this.callbacksRegistered = true;
            }
            else
            {
                InvokeRetType<object> retValue = TryRegisterCallback();

                if (retValue.Exception != null)
                    throw retValue.Exception;

                this.callbacksRegistered = true;
            }
        }


        /// <summary>
        /// Builds a minimal native interface object. The vtable struct of four delegates is
        /// marshalled into CoTaskMem, then an object struct whose _vptr points at that memory is
        /// marshalled into a second block, and that block's address goes to DIAPI_RegisterNotifyIF.
        /// Both managed structs stay in fields, keeping the delegates referenced while native code
        /// may call through them. Both blocks are freed only in TryUnregisterCallback.
        /// </summary>
        protected unsafe InvokeRetType<object> TryRegisterCallback()
        {
            try
            {
                notifyVtbl = new DIAPIDefinitions.IDIAPINotify_vtbl();
                notifyVtbl.OnDIAPINotifyBatteryCallback = DIAPINotifyBattery;
                notifyVtbl.OnDIAPINotifyNetworkCallback = DIAPINotifyNetwork;
                notifyVtbl.OnDIAPINotifyOperatorCallback = DIAPINotifyOperator;
                notifyVtbl.OnDIAPIConnectionLostCallback = DIAPIConnectionLost;
                ptrNotifyVtbl = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(DIAPIDefinitions.IDIAPINotify_vtbl)));
                Marshal.StructureToPtr(notifyVtbl, ptrNotifyVtbl, false);

                notifyImpl = new DIAPIDefinitions.IDIAPINotify();
                notifyImpl._vptr = ptrNotifyVtbl;
                ptrNotifyImpl = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(DIAPIDefinitions.IDIAPINotify)));
                Marshal.StructureToPtr(notifyImpl, ptrNotifyImpl, false);

                uint hRes = DeviceInfoAPI.DIAPI_RegisterNotifyIF(this.hDIAPIHANDLE,
                    NotifyMaskUpdate, 1, ptrNotifyImpl);
                ThrowCONAError(hRes);

                return new InvokeRetType<object>();
            }
            catch (Exception e)
            {
                return new InvokeRetType<object>(e);
            }
        }


        /// <summary>
        /// Runs TryUnregisterCallback on the dispatcher thread when needed and rethrows any
        /// exception it returned.
        /// </summary>
        protected void UnregisterCallback()
        {
            if (!dispHandleThread.CheckAccess())
            {
                InvokeRetType<object> retValue =
                    (InvokeRetType<object>)dispHandleThread.Invoke(DispatcherPriority.Normal,
                    new DelegateVoidVoid(TryUnregisterCallback));

                if (retValue != null && retValue.Exception != null)
                    throw retValue.Exception;
            }
            else
            {
                InvokeRetType<object> retValue = TryUnregisterCallback();

                if (retValue != null && retValue.Exception != null)
                    throw retValue.Exception;

                this.callbacksRegistered = false;
            }
        }


        /// <summary>
        /// Cancellation is sent only when registration succeeded, but the finally frees both
        /// unmanaged blocks in every case, including after a failed registration or a throwing
        /// cancel. Zeroing the pointers makes a repeated call skip the frees.
        /// </summary>
        protected InvokeRetType<object> TryUnregisterCallback()
        {
            try
            {
                try
                {
                    if (callbacksRegistered)
                    {
                        // PSW-DEV-AUTH-NEW service which is used to probe notification from CMT side
                        // will not stop the probing when the unregister notification is being deliverred
                        // which is unexpected from LUS's persepective. Such a notification timing will
                        // make LUS crash with access violation. Workaround here is to ignore the error
                        // happened after DIAPI_RegisterNotifyIF is called. But this won't have any Influence
                        // from feaure function point view.
                        uint hRes = DeviceInfoAPI.DIAPI_RegisterNotifyIF(this.hDIAPIHANDLE,
                            NotifyMaskCancel, 1, ptrNotifyImpl);
                        // handle power off gracefully
                        if (hRes != StatusDevicePoweredOff &&
                            hRes != StatusDeadDevice)
                        {
                            // Any other failure still throws, though only after the finally below
                            // has freed the memory.
                            ThrowCONAError(hRes);
                        }
                    }
                }
                finally
                {
                    if (ptrNotifyImpl != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(ptrNotifyImpl);
                        ptrNotifyImpl = IntPtr.Zero;
                    }
                    if (ptrNotifyVtbl != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(ptrNotifyVtbl);
                        ptrNotifyVtbl = IntPtr.Zero;
                    }
                }

                return new InvokeRetType<object>();
            }
            catch (Exception e)
            {
                return new InvokeRetType<object>(e);
            }
        }


        protected delegate InvokeRetType<object> DelegateVoidVoid();


        /// <summary>
        /// The local copy means a handler removed on another thread between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        protected void OnBatteryLevelChanged(DIAPIBatteryInfoEventArgs args)
        {
            EventHandler<DIAPIBatteryInfoEventArgs> batteryInfoChanged = batteryInfoChangedHandlers;
            if (!ReferenceEquals(batteryInfoChanged, null))
            {
                batteryInfoChanged(this, args);
            }
        }

        /// <summary>
        /// Close runs on both the explicit and the finalizer path; its exceptions are logged and
        /// never rethrown, so neither path throws from Close.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                Close();
            }
            catch (Exception e) 
            {
                ExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
            }

        }

        /// <summary>
        /// Any nonzero code throws an ApplicationException whose message is the text from
        /// CONAError2String.
        /// </summary>
        private static void ThrowCONAError(uint hRes)
        {
            if (hRes != StatusSucceeded)
            {
                string errorString = ConnAPI.Interface_3_1.PCCSErrors.CONAError2String(hRes);
                throw new ApplicationException(errorString);
            }
        }

        /// <summary>
        /// Called by native code through the vtable. Exceptions from event handlers are logged, and
        /// the callback always reports success back to its caller.
        /// </summary>
        private uint DIAPINotifyBattery(uint dwParam, uint dwBatteryLevel, uint dwPowerStatus)
        {
            try
            {
                OnBatteryLevelChanged(new DIAPIBatteryInfoEventArgs((int)dwBatteryLevel, (int)dwPowerStatus));
            }
            catch (Exception e)
            {
                ExceptionHelper.ProcessUnhandledExceptionLogOnly(e);
            }
           
            return StatusSucceeded;
        }

        /// <summary>
        /// Network, connection-lost and operator notifications are acknowledged with success and
        /// otherwise ignored.
        /// </summary>
        private uint DIAPINotifyNetwork(uint dwParam, uint dwNetworkLevel)
        {
            return StatusSucceeded;
        }

        private uint DIAPIConnectionLost()
        {
            return StatusSucceeded;
        }

        private unsafe uint DIAPINotifyOperator(uint dwParam, DIAPIDefinitions.DIAPI_OPERATOR_INFO* pOperatorInfo)
        {
            return StatusSucceeded;
        }


        /// <summary>
        /// Carries a result across Dispatcher.Invoke. It holds a value, an exception, or neither
        /// (default value and null exception), and Open reports the last case as null.
        /// </summary>
        public class InvokeRetType<T>
        {
            private Exception exception = null;
            private T value = default(T);

            public InvokeRetType()
            { }

            public InvokeRetType(T retValue)
            {
                this.value = retValue;
            }

            public InvokeRetType(Exception exception)
            {
                this.exception = exception;
            }

            public T Value
            {
                get { return this.value; }
            }

            public Exception Exception
            {
                get
                {
                    return this.exception;
                }
            }
        }


        private Dispatcher dispHandleThread;
        /// <summary>
        /// IntPtr.Zero means no open handle; Close checks this value and resets the handle to it.
        /// </summary>
        private IntPtr hDIAPIHANDLE = IntPtr.Zero;
        /// <summary>
        /// Gates the cancel call in TryUnregisterCallback.
        /// </summary>
        private bool callbacksRegistered;

        DIAPIDefinitions.IDIAPINotify notifyImpl;
        DIAPIDefinitions.IDIAPINotify_vtbl notifyVtbl;
        /// <summary>
        /// Unmanaged copies of notifyImpl and notifyVtbl, nonzero only between a registration
        /// attempt and TryUnregisterCallback.
        /// </summary>
        IntPtr ptrNotifyImpl = IntPtr.Zero;
        IntPtr ptrNotifyVtbl = IntPtr.Zero;

        private EventHandler<DIAPIBatteryInfoEventArgs> batteryInfoChangedHandlers;
    }

}

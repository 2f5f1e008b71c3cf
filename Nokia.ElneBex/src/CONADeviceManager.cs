/*
 * Wraps the native device management API: it opens a device manager handle, registers a
 * notification callback, and converts native device structures into managed info objects. Every
 * query first calls Initialize when the instance is not yet initialized, so the handle and
 * callback exist before any native call; the constructor also runs Initialize. Device structures
 * are read from unmanaged memory, marshalled, passed to CreateDeviceInfo, then released through
 * the native free function before any managed buffer is freed. Native notifications arrive in
 * OnDeviceNotify and are raised as one of four events, and Dispose or the finalizer tears
 * everything down through Clear.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Nokia.ElneBex.ConnAPI.Interface_3_1;
using Nokia.ElneBex.ConnAPI.Interface_3_1.DeviceManagementAPI;
using DMAPIDefinitions = Nokia.ElneBex.ConnAPI.Interface_3_1.DeviceManagementAPI.DMAPIDefinitions;
using DMAPIDefinitions_3_2 = Nokia.ElneBex.ConnAPI.Interface_3_2.DeviceManagementAPI.DMAPIDefinitions;

namespace Nokia.ElneBex
{
	public class CONADeviceManager : IDisposable
	{
		public delegate void DeviceListUpdatedHandler(string serial);

		public delegate void DeviceAddedHandler(string serial, CONADeviceEventArgs args);

		public delegate void DeviceRemovedHandler(string serial, CONADeviceEventArgs args);

		public delegate void DeviceUpdatedHandler(string serial, CONADeviceEventArgs args);

		public event DeviceListUpdatedHandler DeviceListUpdated;

		public event DeviceAddedHandler DeviceAdded;

		public event DeviceRemovedHandler DeviceRemoved;

		public event DeviceUpdatedHandler DeviceUpdated;

		/// <summary>
		/// Native device manager handle written by CONAOpenDM in Initialize; Clear closes it and
		/// resets it to IntPtr.Zero.
		/// </summary>
		private IntPtr deviceManagerHandle;

		private bool isInitialized;

		/// <summary>
		/// When true, CreateDeviceInfo makes three extra native queries per device with a non-empty
		/// serial number.
		/// </summary>
		private bool getAdditionalDeviceInfo;

		/// <summary>
		/// Set only after registration succeeds, so UnregisterCallback never unregisters a callback
		/// that was not registered.
		/// </summary>
		private bool isCallbackRegistered;

		/// <summary>
		/// Holds the delegate handed to native code in a field, which keeps it reachable from this
		/// object for as long as the registration uses it.
		/// </summary>
		private DMAPIDefinitions.CONADeviceNotifyCallBack deviceNotifyCallback;

		public bool IsInitialized { get { return isInitialized; } }

		/// <summary>
		/// Initialize runs before the flag is assigned, so it is still false while Initialize runs;
		/// any initialization exception propagates out of the constructor.
		/// </summary>
		public CONADeviceManager(bool getAdditionalDeviceInfo)
		{
			Initialize();

			this.getAdditionalDeviceInfo = getAdditionalDeviceInfo;
		}

		/// <summary>
		/// Runs only when Dispose was not called, because Dispose suppresses finalization.
		/// </summary>
		~CONADeviceManager()
		{
			Dispose(false);
		}

		/// <summary>
		/// Gets API version that's currently used. DMAPI_GetAPIVersion().
		/// </summary>
		public static int GetApiVersion()
		{
			uint version = CONADeviceManagement.DMAPI_GetAPIVersion();
			// Convert.ToInt32 throws OverflowException if the unsigned version exceeds
			// int.MaxValue.
			return Convert.ToInt32(version);
		}

		/// <summary>
		/// Checks if currently used API supports subscription to get more information of connected device, DMAPI_GetAPIVersion().
		/// </summary>
		public static bool CheckApiVersion()
		{
			// Uses the same threshold of 32 that Initialize passes to DMAPI_Initialize.
			return (GetApiVersion() >= 32);
		}

		public unsafe int GetDeviceCount()
		{
			if (!IsInitialized)
			{
				Initialize();
			}

			uint deviceCount = 0;
			// The native call writes the count into the local through its address; any non-zero
			// status becomes an exception carrying the error text.
			uint status = CONADeviceManagement.CONAGetDeviceCount(deviceManagerHandle, &deviceCount);

			if (status != 0)
			{
				throw new ApplicationException(PCCSErrors.CONAError2String(status));
			}

			return Convert.ToInt32(deviceCount);
		}

        /// <summary>
        /// Gets device by serial number if it is connected, CONAGetDevice().
        /// </summary>
        public CONADeviceInfo GetDevice(string serial)
        {
            if (!IsInitialized)
            {
                Initialize();
            }

            CONADeviceInfo deviceInfo = null;
            uint status;
            // The buffer holds exactly one structure, matching the count of 1 passed to
            // CONAFreeDeviceStructure below.
            IntPtr ptrCb = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DMAPIDefinitions.CONAPI_DEVICE)));
            try
            {
                status = CONADeviceManagement.CONAGetDevice(deviceManagerHandle, serial, ptrCb);
                if (status == 0)
                {
                    // The inner finally releases native-owned contents of the structure even if
                    // CreateDeviceInfo throws; the outer finally then frees the buffer itself.
                    try
                    {
                        DMAPIDefinitions.CONAPI_DEVICE devDec = (DMAPIDefinitions.CONAPI_DEVICE)Marshal.PtrToStructure(
                            ptrCb,
                            typeof(DMAPIDefinitions.CONAPI_DEVICE));

                        deviceInfo = CreateDeviceInfo(devDec);
                    }
                    finally
                    {
                        status = CONADeviceManagement.CONAFreeDeviceStructure(1, ptrCb);
                    }
                }
                else
                {
                    // Any non-zero status, including a serial that is not connected, throws
                    // instead of returning null.
                    throw new ApplicationException(PCCSErrors.CONAError2String(status));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptrCb);
            }

            return deviceInfo;
        }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public unsafe CONADeviceInfo[] GetDevices()
		{
			if (!IsInitialized)
			{
				Initialize();
			}

			List<CONADeviceInfo> deviceList = new List<CONADeviceInfo>();

			uint status;
			IntPtr ptrCb = IntPtr.Zero;
			// A count of zero skips allocation entirely, and the method returns an empty array.
			int countCompare = GetDeviceCount();
			try
			{
				if (countCompare > 0)
				{
					// Example: three devices and a structure size S give a buffer of 3 * S bytes.
					ptrCb = Marshal.AllocHGlobal(countCompare * Marshal.SizeOf(typeof(DMAPIDefinitions.CONAPI_DEVICE)));
					// The count is passed by address, so the native call may overwrite it; the
					// loop and the free call both use the value it leaves.
					status = CONADeviceManagement.CONAGetDevices(deviceManagerHandle, (uint*)&countCompare, ptrCb);
					if (status == 0)
					{
						try
						{
						    IntPtr iteratorBuffer = ptrCb;

                            for (int i = 0; i < countCompare; i++)
                            {
                               DMAPIDefinitions.CONAPI_DEVICE device = (DMAPIDefinitions.CONAPI_DEVICE)Marshal.PtrToStructure(
                                    iteratorBuffer ,
                                    typeof(DMAPIDefinitions.CONAPI_DEVICE));

								CONADeviceInfo deviceInfo = CreateDeviceInfo(device);
                                // Only non-null results are collected, so the array can be shorter
                                // than the reported count.
                                if (deviceInfo != null)
                                {
                                    deviceList.Add(deviceInfo);
                                }

								// Advances by one structure size per device; with size S the reads
								// start at offsets 0, S, 2S.
								iteratorBuffer = new IntPtr(iteratorBuffer.ToInt32() + Marshal.SizeOf(typeof(DMAPIDefinitions.CONAPI_DEVICE)));
                            }
						}
						finally
						{
							// Releases native contents of every entry before the finally below
							// frees the buffer.
							status = CONADeviceManagement.CONAFreeDeviceStructure((uint)countCompare, ptrCb);
						}
					}
					else
					{
						throw new ApplicationException(PCCSErrors.CONAError2String(status));
					}
				}
			}
			finally
			{
				if (ptrCb != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(ptrCb);
				}
			}

			return deviceList.ToArray();
		}

		/// <summary>
		/// Requests re-detection of all devices known to be connected to PC, CONARefreshDeviceList().
		/// </summary>
		public void RefreshDeviceList()
		{
			if (!IsInitialized)
			{
				Initialize();
			}

			// Passes 0 as the option value; a non-zero status throws.
			uint status = CONADeviceManagement.CONARefreshDeviceList(deviceManagerHandle, 0);
			if (status != 0)
			{
				throw new ApplicationException(PCCSErrors.CONAError2String(status));
			}
		}

		protected void SetInitialized(bool initialized)
		{
			isInitialized = initialized;
		}

		protected unsafe void Initialize()
		{
			// The guard makes repeated calls no-ops once initialization has completed.
			if (IsInitialized)
			{
				return;
			}

			// The delegate is stored before registration so the field, not a temporary, is what
			// native code receives.
			deviceNotifyCallback = OnDeviceNotify;
			uint status = CONADeviceManagement.DMAPI_Initialize(32, null);
			if (status == 0)
			{
				// Pins the field so the native call can write the new handle directly into it.
				fixed (IntPtr *deviceManager = &deviceManagerHandle)
				{
					status = CONADeviceManagement.CONAOpenDM(deviceManager);
				}
			}

			// Covers a failure of either DMAPI_Initialize or CONAOpenDM; the readable error text
			// is attached under the ErrorCode data key.
			if (status != 0)
			{
				ApplicationException ex = new ApplicationException("PC Connectivity API initialization failed. Please, remove \"PC Connectivity Solution\" from the Windows Control Panel, and re-install Nokia Ovi Suite.");
				ex.Data.Add("ErrorCode", PCCSErrors.CONAError2String(status));
				throw ex;
			}

			// Restricts the device list to a single manufacturer before notifications are
			// registered.
			status = CONADeviceManagement.CONASetDeviceListOption(deviceManagerHandle, DMAPIDefinitions.DMAPI_OPTION_SET_MANUFACTURER, "Nokia");
			// If registration throws, SetInitialized is skipped and the next query will try to
			// initialize again.
			RegisterCallback();
			SetInitialized(true);
		}

		protected unsafe void Clear()
		{
			// Unregistering first matters because it still needs the open handle.
			UnregisterCallback();

			if (deviceManagerHandle != IntPtr.Zero)
			{
				CONADeviceManagement.CONACloseDM(deviceManagerHandle);
				deviceManagerHandle = IntPtr.Zero;
			}

			// Terminate runs even when no handle was open.
			CONADeviceManagement.DMAPI_Terminate(null);
		}

		/// <summary>
		/// Swallows any exception, logs it, and returns null so CreateDeviceInfo can substitute an
		/// empty object.
		/// </summary>
		protected CONADeviceProductInfo TryGetDeviceProductInfo(string serial)
		{
			try
			{
				return GetDeviceProductInfo(serial);
			}
			catch (Exception ex)
			{
				ExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
			}

			return null;
		}

		protected unsafe CONADeviceProductInfo GetDeviceProductInfo(string serial)
		{
			if (!IsInitialized)
			{
			    Initialize();
			}

		    uint status;
			IntPtr ptrCb;
			CONADeviceProductInfo productInfo = null;

            // On success the native call stores a pointer to a structure it allocated; a non-zero
            // status yields null rather than an exception.
            status = CONADeviceManagement.CONAGetDeviceInfo(deviceManagerHandle, serial, DMAPIDefinitions.CONAPI_DEVICE_PRODUCT_INFO, &ptrCb);
            if (status == 0)
            {
                try
                {
                    DMAPIDefinitions.CONAPI_DEVICE_INFO_PRODUCT devProductInfo = (DMAPIDefinitions.CONAPI_DEVICE_INFO_PRODUCT)Marshal.PtrToStructure(
                        ptrCb,
                        typeof(DMAPIDefinitions.CONAPI_DEVICE_INFO_PRODUCT));

                    productInfo = CONADeviceProductInfo.Create(devProductInfo);
                }
                finally
                {
                    // The free call must receive the same info type constant used for the query.
                    status = CONADeviceManagement.CONAFreeDeviceInfoStructure(DMAPIDefinitions.CONAPI_DEVICE_PRODUCT_INFO, ptrCb);
                }
            }

			return productInfo;
		}

		/// <summary>
		/// Same pattern as TryGetDeviceProductInfo: any failure is logged and null is returned.
		/// </summary>
		protected CONADeviceGeneralInfo TryGetDeviceGeneralInfo(string serial)
		{
			try
			{
				return GetDeviceGeneralInfo(serial);
			}
			catch (Exception ex)
			{
				ExceptionHelper.ProcessUnhandledExceptionLogOnly(ex);
			}

			return null;
		}

		protected unsafe CONADeviceGeneralInfo GetDeviceGeneralInfo(string serial)
		{
			if (!IsInitialized)
			{
				Initialize();
			}

			uint status;
			IntPtr ptrCb;
			CONADeviceGeneralInfo generalInfo = null;

            status = CONADeviceManagement.CONAGetDeviceInfo(deviceManagerHandle,
                                                            serial,
                                                            DMAPIDefinitions.CONAPI_DEVICE_GENERAL_INFO,
                                                            &ptrCb);
            if (status == 0)
            {
                try
                {
                    DMAPIDefinitions.CONAPI_DEVICE_GEN_INFO genInfo = (DMAPIDefinitions.CONAPI_DEVICE_GEN_INFO)Marshal.PtrToStructure(
                        ptrCb,
                        typeof(DMAPIDefinitions.CONAPI_DEVICE_GEN_INFO));

                    generalInfo = CONADeviceGeneralInfo.Create(genInfo);
                }
                finally
                {
                    status = CONADeviceManagement.CONAFreeDeviceInfoStructure(
                        DMAPIDefinitions.CONAPI_DEVICE_GENERAL_INFO,
                        ptrCb);
                }
            }

			return generalInfo;
		}

		/// <summary>
		/// Unlike the other Try helpers, failures are only traced as warnings.
		/// </summary>
		protected CONAIconInfo TryGetDeviceIconInfo(string serial)
		{
			try
			{
				return GetDeviceIconInfo(serial);
			}
			catch (Exception ex)
			{
				ExceptionHelper.TraceWarningNoConf(ex);
			}

			return null;
		}

		protected unsafe CONAIconInfo GetDeviceIconInfo(string serial)
		{
			if (!IsInitialized)
			{
				Initialize();
			}

            uint status;
			// Starts with an empty object, so the one tolerated status below returns it instead of
			// null.
			CONAIconInfo iconInfo = new CONAIconInfo();

            DMAPIDefinitions_3_2.CONAPI_DEVICE_INFO_ICON infoIcon = new DMAPIDefinitions_3_2.CONAPI_DEVICE_INFO_ICON();
            // The request structure carries its own marshalled size and a target string; with no
            // data buffer, its length is zero.
            infoIcon.dwSize = Marshal.SizeOf(infoIcon);
            infoIcon.dwParam = 0;
            infoIcon.pstrTarget = "DEV";
            infoIcon.dwDataLength = 0;
            infoIcon.pData = IntPtr.Zero;
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(infoIcon));
            try
            {
                // Copies the prepared request into unmanaged memory, and the pointer's address is
                // then passed to the query.
                Marshal.StructureToPtr(infoIcon, ptr, false);
                status = CONADeviceManagement.CONAGetDeviceInfo(deviceManagerHandle, serial, DMAPIDefinitions_3_2.CONAPI_DEVICE_ICON_INFO,  &ptr);
                if (status == 0)
                {
                    DMAPIDefinitions_3_2.CONAPI_DEVICE_INFO_ICON iconInfoStruct = (DMAPIDefinitions_3_2.CONAPI_DEVICE_INFO_ICON)Marshal.PtrToStructure(
                        ptr,
                        typeof(DMAPIDefinitions_3_2.CONAPI_DEVICE_INFO_ICON));

                    iconInfo = CONAIconInfo.Create(iconInfoStruct);
                    status = CONADeviceManagement.CONAFreeDeviceInfoStructure(DMAPIDefinitions_3_2.CONAPI_DEVICE_ICON_INFO, ptr);
                }
                else if (status != 0x80100023u)
                {
                    throw new ApplicationException(PCCSErrors.CONAError2String(status));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

			return iconInfo;
		}

		/// <summary>
		/// Throws on a non-zero status, so isCallbackRegistered stays false when registration
		/// fails.
		/// </summary>
		protected void RegisterCallback()
		{
			uint status = CONADeviceManagement.CONARegisterNotifyCallback(deviceManagerHandle, PCCSTypeDefinitions.API_REGISTER, deviceNotifyCallback);
			if (status != 0)
			{
				throw new ApplicationException(PCCSErrors.CONAError2String(status));
			}
			isCallbackRegistered = true;
		}

		protected void UnregisterCallback()
		{
			if (isCallbackRegistered)
			{
				// The unregister status is ignored, and the flag is cleared either way.
				CONADeviceManagement.CONARegisterNotifyCallback(deviceManagerHandle, PCCSTypeDefinitions.API_UNREGISTER, deviceNotifyCallback);
				isCallbackRegistered = false;
			}
		}

		/// <summary>
		/// The disposing flag is not examined, so both Dispose and the finalizer run Clear.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			Clear();
		}

		private CONADeviceInfo CreateDeviceInfo(DMAPIDefinitions.CONAPI_DEVICE device)
		{
			CONADeviceInfo deviceInfo = null;
			// Extra queries need a serial number, so devices without one fall through to the basic
			// Create.
			if (this.getAdditionalDeviceInfo &&
					!string.IsNullOrEmpty(device.strSerialNumber))
			{
				CONADeviceProductInfo productInfo = TryGetDeviceProductInfo(device.strSerialNumber);
				CONADeviceGeneralInfo generalInfo = TryGetDeviceGeneralInfo(device.strSerialNumber);
				CONAIconInfo iconInfo = TryGetDeviceIconInfo(device.strSerialNumber);

				// Each failed lookup is replaced by a default object, so Create always receives
				// three non-null parts.
				if (productInfo == null)
				{
					productInfo = new CONADeviceProductInfo();
				}

				if (generalInfo == null)
				{
					generalInfo = new CONADeviceGeneralInfo();
				}

				if (iconInfo == null)
				{
					iconInfo = new CONAIconInfo();
				}

				deviceInfo = CONADeviceInfo.Create(device, generalInfo, productInfo, iconInfo);
			}
			else
			{
				deviceInfo = CONADeviceInfo.Create(device);
			}

			return deviceInfo;
		}

		private uint OnDeviceNotify(uint dwStatus, string serialNumber)
		{
            // The packed status word is split into an event code, event info, and media data by
            // the definitions' helpers.
            uint notifyCode = DMAPIDefinitions.GET_CONAPI_CB_STATUS(dwStatus);
            uint notifyInfo = DMAPIDefinitions.GET_CONAPI_CB_INFO(dwStatus);
			uint notifyData = DMAPIDefinitions.GET_CONAPI_CB_INFO_DATA(dwStatus);

            switch (notifyCode)
            {
                case DMAPIDefinitions.CONAPI_DEVICE_LIST_UPDATED:
                    {
                        // Copying the event to a local means a handler removed after the null
                        // check is still invoked safely instead of throwing.
                        DeviceListUpdatedHandler handler = this.DeviceListUpdated;
                        if (handler != null)
                        {
                            handler(serialNumber);
                        }
						break;
                    }
                case DMAPIDefinitions.CONAPI_DEVICE_ADDED:
                    {
                        DeviceAddedHandler handler = this.DeviceAdded;
                        if (handler != null)
                        {
                            // Info and data are cast to DeviceEventInfo and MediaType for the
                            // handler; the remove and update cases build their arguments the same
                            // way.
                            handler(serialNumber, new CONADeviceEventArgs((DeviceEventInfo)notifyInfo, (MediaType)notifyData));
                        }
						break;
                    }
                case DMAPIDefinitions.CONAPI_DEVICE_REMOVED:
                    {
                        DeviceRemovedHandler handler = this.DeviceRemoved;
                        if (handler != null)
                        {
                            handler(serialNumber, new CONADeviceEventArgs((DeviceEventInfo)notifyInfo, (MediaType)notifyData));
                        }
						break;
                    }
                case DMAPIDefinitions.CONAPI_DEVICE_UPDATED:
                    {
                        DeviceUpdatedHandler handler = this.DeviceUpdated;
                        if (handler != null)
                        {
                            handler(serialNumber, new CONADeviceEventArgs((DeviceEventInfo)notifyInfo, (MediaType)notifyData));
                        }
						break;
                    }
				// Unrecognised codes are ignored.
				default:
						break;
            }

            // Returns 0 for every notification, whether or not it was handled.
            return 0;
		}
	}
}

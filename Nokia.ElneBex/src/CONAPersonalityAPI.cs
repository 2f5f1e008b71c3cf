/*
 * Wraps a native USB personality library in a disposable .NET object. The static Initialize must
 * be called before anything else, and Terminate is called at the end; Open creates an instance
 * that owns one native handle. Each descriptor query follows the same steps: allocate an unmanaged
 * buffer, zero it, set dwSize, call the native function, convert the result through the matching
 * TryCreate, then free the native contents and finally the buffer. Every native result code passes
 * through ThrowCONAError. Dispose and the finalizer both end in Close, which clears the handle so
 * that later closes do nothing.
 */
namespace Nokia.ElneBex
{
    using System;
    using System.Runtime.InteropServices;
    using Nokia.ElneBex.ConnAPI.Interface_3_3.PersonalityAPI;
    using Nokia.ElneBex.ConnAPI.Interface_3_1;
    using System.Collections.Generic;

    /// <summary>
    /// Provides basic .NET support for the Connectivity API personality API.
    /// </summary>
    public class CONAPersonalityAPI : IDisposable
    {
        /// <summary>
        /// Handle of the personality API bundle.
        /// </summary>
        private IntPtr _hPersonality = IntPtr.Zero;

        /// <summary>
        /// Creates default instance.
        /// </summary>
        protected CONAPersonalityAPI()
        {            
        }

        /// <summary>
        /// Initializes the personality API bundle. Must be called before any other methods.
        /// </summary>
        public static void Initialize()
        {
            // Passes the version constant and a null pointer; any result other than the two
            // accepted codes becomes an exception.
            uint tmpResult = USBPersonalityAPI.UPAPI_Initialize(USBPersonalityAPI.UPAPI_VERSION_10, IntPtr.Zero);
            ThrowCONAError(tmpResult);
        }

        /// <summary>
        /// Shall be called i the end of process.
        /// </summary>
        public static void Terminate()
        {
            // Failures are thrown the same way as in Initialize.
            uint tmpResult = USBPersonalityAPI.UPAPI_Terminate(IntPtr.Zero);
            ThrowCONAError(tmpResult);
        }

        /// <summary>
        /// Gets API version.
        /// </summary>
        /// <returns></returns>
        public static long GetAPIVersion()
        {
            // Returns the native value unchanged, with no error check.
            return USBPersonalityAPI.UPAPI_GetAPIVersion();
        }

        /// <summary>
        /// Creates handle to usb personality API.
        /// </summary>
        /// <returns></returns>
        public static CONAPersonalityAPI Open()
        {
            // Delegates to the overload with vendor id 0.
            return Open(0);
        }

        /// <summary>
        /// Creates handle to usb personality API
        /// </summary>
        /// <param name="vendorId"></param>
        /// <returns></returns>
        public static CONAPersonalityAPI Open(int vendorId)
        {
            // The object is created first so the out parameter writes straight into its handle
            // field. If the open fails and throws, the object is dropped, and its finalizer later
            // runs Close on whatever handle was written.
            CONAPersonalityAPI tmpObj = new CONAPersonalityAPI();
            uint tmpResult = USBPersonalityAPI.UPAPI_OpenUSBPersonality(vendorId, out tmpObj._hPersonality);
            ThrowCONAError(tmpResult);
            return tmpObj;
        }
        /// <summary>
        /// Closes currently associated personality handle.
        /// </summary>
        public void Close()
        {
            // The guard lets Close run more than once. The handle is cleared before the result is
            // checked, so a failing close is not repeated by Dispose or the finalizer.
            if(_hPersonality != IntPtr.Zero)
            {
                uint tmpResult = USBPersonalityAPI.UPAPI_CloseUSBPersonality(_hPersonality);
                _hPersonality = IntPtr.Zero;
                ThrowCONAError(tmpResult);
            }
        }

        /// <summary>
        /// Queries device count.
        /// </summary>
        /// <returns></returns>
        public int QueryDeviceCount()
        {
            Int32 tmpDeviceCount = 0;
            // The handle is passed as stored; on a closed instance it is IntPtr.Zero, and the
            // native result decides whether this throws.
            uint tmpResult = USBPersonalityAPI.UPAPI_QueryDeviceCount(_hPersonality, out tmpDeviceCount);
            ThrowCONAError(tmpResult);
            return tmpDeviceCount;
        }

        /// <summary>
        /// Queries descriptors of all devices.
        /// </summary>
        /// <returns></returns>
        public unsafe CONADeviceDescriptor[] QueryDevices()
        {
            List<CONADeviceDescriptor> tmpList = new List<CONADeviceDescriptor>();
            // The count is fetched first to size the buffer; a count of zero or less skips the
            // native query and returns an empty array.
            int tmpDeviceCount = this.QueryDeviceCount();
            if(tmpDeviceCount > 0)
            {
                int tmpStructSize = Marshal.SizeOf(typeof(UPAPIDefinitions.UP_DEVICE_DESCRIPTOR));                
                // The buffer holds count consecutive descriptors; for example, a 40-byte struct
                // and 3 devices give 120 bytes.
                IntPtr tmpMemoryPtr = Marshal.AllocHGlobal(tmpStructSize * tmpDeviceCount);
                try
                {
                    ZeroMemory(tmpMemoryPtr, tmpStructSize * tmpDeviceCount);
                    UPAPIDefinitions.UP_DEVICE_DESCRIPTOR* tmpStruct = (UPAPIDefinitions.UP_DEVICE_DESCRIPTOR*)tmpMemoryPtr.ToPointer();
                    // Only the first element's dwSize is set; the other elements stay zeroed.
                    tmpStruct->dwSize = tmpStructSize;
                    // The count is passed by ref, so the loop and the free call below use whatever
                    // value the native call leaves in it.
                    uint tmpResult = USBPersonalityAPI.UPAPI_QueryDevices(_hPersonality, ref tmpDeviceCount, tmpMemoryPtr.ToPointer());
                    ThrowCONAError(tmpResult);
                    try
                    {
                        UPAPIDefinitions.UP_DEVICE_DESCRIPTOR* tmpStructArray = (UPAPIDefinitions.UP_DEVICE_DESCRIPTOR*)tmpMemoryPtr.ToPointer();
                        for(int i = 0; i < tmpDeviceCount; i++)
                        {
                            UPAPIDefinitions.UP_DEVICE_DESCRIPTOR* tmpCurDesPtr = &tmpStructArray[i];
                            // TryCreate may return null; such entries are skipped, so the array
                            // can be shorter than the device count.
                            CONADeviceDescriptor tmpDes = CONADeviceDescriptor.TryCreate(tmpCurDesPtr);
                            if(!object.ReferenceEquals(tmpDes, null))
                            {
                                tmpList.Add(tmpDes);
                            }
                        }
                    }
                    finally
                    {
                        // The native free runs even if building a descriptor throws. Its result is
                        // not passed to ThrowCONAError, so a failing free never throws.
                        tmpResult = USBPersonalityAPI.UPAPI_FreeDeviceDescriptor(tmpDeviceCount, tmpMemoryPtr.ToPointer());
                    }
                }
                finally
                {
                    // Runs after the inner native free, so the native contents are released before
                    // the buffer that points to them.
                    Marshal.FreeHGlobal(tmpMemoryPtr);
                }
            }
            return tmpList.ToArray();
        }

        /// <summary>
        /// Gets the configuration descriptor for a device.
        /// </summary>
        /// <param name="deviceId">(Unique) id of device, UsbDeviceID.</param>
        /// <returns></returns>
        public unsafe CONAConfigurationDescriptor GetConfigurationDescriptor(string deviceId)
        {
            CONAConfigurationDescriptor tmpDescriptor = null;
            int tmpStructSize = Marshal.SizeOf(typeof(UPAPIDefinitions.UP_CONFIGURATION_DESCRIPTOR));
            IntPtr tmpMemoryPtr = Marshal.AllocHGlobal(tmpStructSize);
            try
            {
                ZeroMemory(tmpMemoryPtr, tmpStructSize);
                UPAPIDefinitions.UP_CONFIGURATION_DESCRIPTOR* tmpStruct = (UPAPIDefinitions.UP_CONFIGURATION_DESCRIPTOR*)tmpMemoryPtr.ToPointer();
                tmpStruct->dwSize = tmpStructSize;
                uint tmpResult = USBPersonalityAPI.UPAPI_GetConfigurationDescriptor(_hPersonality, deviceId, tmpMemoryPtr.ToPointer());
                // Unlike the other queries, conversion happens before the error check, so a failed
                // call builds a descriptor that is then lost when the exception is thrown. No
                // native free function is called in this method.
                tmpDescriptor = CONAConfigurationDescriptor.TryCreate(tmpStruct);
                ThrowCONAError(tmpResult);
            }
            finally
            {
                Marshal.FreeHGlobal(tmpMemoryPtr);
            }
            return tmpDescriptor;
        }

        /// <summary>
        /// Gets the personality descriptors for a device.
        /// </summary>
        /// <param name="deviceId">(Unique) id of device, UsbDeviceID.</param>
        /// <returns></returns>
        public unsafe CONAPersonalityDescriptors GetPersonalityDescriptors(string deviceId)
        {
            CONAPersonalityDescriptors tmpDescriptors = null;
            int tmpStructSize = Marshal.SizeOf(typeof(UPAPIDefinitions.UP_PERSONALITY_DESCRIPTORS));
            IntPtr tmpMemoryPtr = Marshal.AllocHGlobal(tmpStructSize);
            try
            {
                ZeroMemory(tmpMemoryPtr, tmpStructSize);
                UPAPIDefinitions.UP_PERSONALITY_DESCRIPTORS* tmpStruct = (UPAPIDefinitions.UP_PERSONALITY_DESCRIPTORS*)tmpMemoryPtr.ToPointer();
                tmpStruct->dwSize = tmpStructSize;
                uint tmpResult = USBPersonalityAPI.UPAPI_GetPersonalityDescriptors(_hPersonality, deviceId, tmpMemoryPtr.ToPointer());
                // If this throws, the inner try is never entered, so FreePersonalityDescriptors is
                // not called; only the buffer is freed.
                ThrowCONAError(tmpResult);
                try
                {
                    List<CONAPersonality> tmpPersonalityList = new List<CONAPersonality>();
                    // bNumOfPersonalities bounds the reads from the pPersonalities array.
                    for(int k = 0; k < tmpStruct->bNumOfPersonalities; k++)
                    {
                        CONAPersonality tmpPersonality = new CONAPersonality();
                        tmpPersonality.Personality = (CONAPersonalityCode)tmpStruct->pPersonalities[k].bPersonalityCode;
                        // Each personality makes a separate GetStringDescriptor call with its own
                        // index. An exception there, or a null descriptor, escapes after both
                        // finally blocks have freed memory.
                        tmpPersonality.Name = this.GetStringDescriptor(deviceId, tmpStruct->pPersonalities[k].bPersonalityIndex).Description;
                        tmpPersonalityList.Add(tmpPersonality);
                    }
                    tmpDescriptors = CONAPersonalityDescriptors.TryCreate(tmpStruct, tmpPersonalityList);                    
                }
                finally
                {
                    // Frees the native contents referenced by the struct; the outer finally then
                    // frees the struct's own buffer.
                    USBPersonalityAPI.UPAPI_FreePersonalityDescriptors(tmpMemoryPtr.ToPointer());                    
                }
            }
            finally
            {
                Marshal.FreeHGlobal(tmpMemoryPtr);
            }
            return tmpDescriptors;
        }

        /// <summary>
        /// Gets string descriptors.
        /// </summary>
        /// <param name="deviceId">(Unique) id of device, UsbDeviceID.</param>
        /// <param name="index"></param>
        /// <returns></returns>
        public unsafe CONAStringDescriptor GetStringDescriptor(string deviceId, int index)
        {
            CONAStringDescriptor tmpDescriptor = null;
            int tmpStructSize = Marshal.SizeOf(typeof(UPAPIDefinitions.UP_STRING_DESCRIPTOR));
            IntPtr tmpMemoryPtr = Marshal.AllocHGlobal(tmpStructSize);
            try
            {
                ZeroMemory(tmpMemoryPtr, tmpStructSize);
                UPAPIDefinitions.UP_STRING_DESCRIPTOR* tmpStruct = (UPAPIDefinitions.UP_STRING_DESCRIPTOR*)tmpMemoryPtr.ToPointer();
                tmpStruct->dwSize = tmpStructSize;
                // The fourth argument is always passed as 0.
                uint tmpResult = USBPersonalityAPI.UPAPI_GetStringDescriptor(_hPersonality, deviceId, index, 0, tmpMemoryPtr.ToPointer());
                ThrowCONAError(tmpResult);
                try
                {
                    // TryCreate may return null, and that null is returned to the caller;
                    // GetPersonalityDescriptors dereferences it without a check.
                    tmpDescriptor = CONAStringDescriptor.TryCreate(tmpStruct);
                }
                finally
                {
                    USBPersonalityAPI.UPAPI_FreeStringDescriptor(tmpMemoryPtr.ToPointer());
                }
            }
            finally
            {
                Marshal.FreeHGlobal(tmpMemoryPtr);
            }
            return tmpDescriptor;
        }

        /// <summary>
        /// Sets device personality.
        /// </summary>
        /// <param name="deviceId">(Unique) id of device, UsbDeviceID.</param>
        /// <param name="personality"></param>
        public void SetPersonality(string deviceId, CONAPersonalityCode personality)
        {
            // The enum is passed as its underlying int value.
            uint tmpResult = USBPersonalityAPI.UPAPI_SetPersonality(_hPersonality, deviceId, (int)personality);
            ThrowCONAError(tmpResult);
        }

        /// <summary>
        /// Throws an exception if hRes contains error.
        /// </summary>
        /// <param name="hRes"></param>
        private static void ThrowCONAError(uint hRes)
        {
            // Both 0 and 0x80100023 count as success. Any other code is turned into text by
            // PCCSErrors and thrown as a plain Exception, so callers cannot tell error kinds apart
            // by exception type.
            if(hRes != 0 && hRes != 0x80100023)
            {
                string tmpMsg = PCCSErrors.CONAError2String(hRes);
                throw new Exception(tmpMsg);
            }
        }

        /// <summary>
        /// Fills struct with zero bytes.
        /// </summary>
        /// <param name="memoryPtr"></param>
        /// <param name="size"></param>
        private static unsafe void ZeroMemory(IntPtr memoryPtr, int size)
        {
            // Clears the memory one byte at a time; a size of zero or less writes nothing.
            byte* tmpByte = (byte*)memoryPtr.ToPointer();
            for(int k = 0; k < size; k++)
            {
                *tmpByte = 0;
                tmpByte++;
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Closes Device handle.
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed only after Dispose(true) returns; if Close throws, the
            // finalizer still runs, but by then Close has already cleared the handle.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~CONAPersonalityAPI()
        {
            // Exceptions from Close are swallowed so that a failing native close cannot escape the
            // finalizer thread.
            try
            {
                Dispose(false);
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Closes current device handle.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposing flag is ignored; explicit disposal and finalization both run the same
            // Close.
            Close();
        }
        #endregion
    }
}

using System;
using Nokia.ElneBex.ConnAPI.Interface_3_3.PersonalityAPI;

namespace Nokia.ElneBex
{
    /// <summary>
    /// Descriptor of a device found by the USB personality API.
    /// </summary>
    public class CONADeviceDescriptor
    {
        int _size;

        protected CONADeviceDescriptor() { }

        /// <summary>
        /// Size of the native descriptor.
        /// </summary>
        public int Size
        {
            get { return _size; }
        }

        /// <summary>
        /// Returns null instead of throwing when the native descriptor cannot be read.
        /// </summary>
        internal static unsafe CONADeviceDescriptor TryCreate(UPAPIDefinitions.UP_DEVICE_DESCRIPTOR* pDescriptor)
        {
            try
            {
                CONADeviceDescriptor descriptor = new CONADeviceDescriptor();
                descriptor._size = pDescriptor->dwSize;
                return descriptor;
            }
            catch (Exception exception)
            {
                ExceptionHelper.ProcessUnhandledExceptionLogOnly(exception);
            }
            return null;
        }
    }
}

/*
 * Copies a native string descriptor into a managed object holding its description text and type.
 * TryCreate calls Create and logs any failure, returning null. The copy happens once, so later
 * changes to the native memory do not reach the managed object.
 */
using System;
using UPAPI = Nokia.ElneBex.ConnAPI.Interface_3_3.PersonalityAPI.UPAPIDefinitions;

namespace Nokia.ElneBex
{
    /// <summary>
    /// Descriptor for particular item on device
    /// </summary>
    public class CONAStringDescriptor
    {
        string _description;
        int _descriptorType;

        /// <summary>
        /// With a protected constructor, instances come only from Create or from subclasses, which
        /// can also use the protected setters.
        /// </summary>
        protected CONAStringDescriptor() { }

        public string Description
        {
            get { return _description; }
            protected set { _description = value; }
        }

        public int DescriptorType
        {
            get { return _descriptorType; }
            protected set { _descriptorType = value; }
        }

        /// <summary>
        /// If Create throws, the exception is logged and null is returned, so callers must handle a
        /// null descriptor.
        /// </summary>
        internal static unsafe CONAStringDescriptor TryCreate(UPAPI.UP_STRING_DESCRIPTOR* pDescriptor)
        {
            try
            {
                return Create(pDescriptor);
            }
            catch (Exception exception)
            {
                ExceptionHelper.ProcessUnhandledExceptionLogOnly(exception);
            }
            return null;
        }

        internal static unsafe CONAStringDescriptor Create(UPAPI.UP_STRING_DESCRIPTOR* pDescriptor)
        {
            CONAStringDescriptor descriptor = new CONAStringDescriptor();

            // The string constructor reads from the pointer up to its terminating null character
            // and copies the text into managed memory.
            descriptor.Description = new string(pDescriptor->pstrDescription);
            // The native type field is widened to int when it is stored.
            descriptor.DescriptorType = pDescriptor->bDescriptorType;

            return descriptor;
        }
    }
}

/*
 * Wraps a native configuration descriptor pointer in a managed object; TryCreate calls Create and
 * turns any exception into a logged null result.
 */
using System;
using UPAPI = Nokia.ElneBex.ConnAPI.Interface_3_3.PersonalityAPI.UPAPIDefinitions;

namespace Nokia.ElneBex
{
    /// <summary>
    /// Descriptor for particular item on device
    /// </summary>
    public class CONAConfigurationDescriptor
    {
        CONAConfigurationDescriptor() { }

        /// <summary>
        /// Callers get null instead of an exception, so they must check the result before using it.
        /// </summary>
        internal static unsafe CONAConfigurationDescriptor TryCreate(UPAPI.UP_CONFIGURATION_DESCRIPTOR* pDescriptor)
        {
            try
            {
                return Create(pDescriptor);
            }
            catch (Exception exception)
            {
                // The exception is only logged and not rethrown, so execution falls through to the
                // null return.
                ExceptionHelper.ProcessUnhandledExceptionLogOnly(exception);
            }
            return null;
        }

        internal static unsafe CONAConfigurationDescriptor Create(UPAPI.UP_CONFIGURATION_DESCRIPTOR* pDescriptor)
        {
            return new CONAConfigurationDescriptor();
        }
    }
}

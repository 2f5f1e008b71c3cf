/*
 * Declares a 4-byte opaque value type marked as a native C++ class, whose only method takes a
 * pointer to it.
 */
namespace WTL
{
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using Microsoft.VisualC;

    [DebugInfoInPDB, MiscellaneousBits(0x40), NativeCppClass, StructLayout(LayoutKind.Sequential, Size=4)]
    internal struct NativeRef
    {
        /// <summary>
        /// The body is empty, so a call changes nothing.
        /// </summary>
        [SpecialName] public static unsafe void Touch(NativeRef* value0) { }
    }
}

/*
 * Declares opaque value types that stand for native C++ classes in managed code. Each exposes only
 * static methods taking raw pointers; some have extern bodies and one has an empty body.
 */
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.VisualC;

/// <summary>
/// It declares no fields, and the explicit Size of 4 gives it storage so its address can be passed
/// to the methods below.
/// </summary>
[DebugInfoInPDB, MiscellaneousBits(0x40), NativeCppClass, StructLayout(LayoutKind.Sequential, Size=4)]
internal struct _bstr_t
{
    /// <summary>
    /// InternalCall means the runtime supplies the body, so there is no managed code to step into.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall), SpecialName] public static unsafe extern void CopyWithAddRef(_bstr_t* value0, _bstr_t* value1);

    [MethodImpl(MethodImplOptions.InternalCall), SpecialName] public static unsafe extern void ReleaseAndClear(_bstr_t* value0);
}

namespace ATL
{
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using Microsoft.VisualC;

    [MiscellaneousBits(0x40), NativeCppClass, DebugInfoInPDB, StructLayout(LayoutKind.Sequential, Size=4)]
    internal struct StringDataPtr
    {
        [MethodImpl(MethodImplOptions.InternalCall), SpecialName] public static unsafe extern void AssignDataPointer(StringDataPtr* value0, StringDataPtr* value1);
    }
}

namespace std
{
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using Microsoft.VisualC;

    [DebugInfoInPDB, MiscellaneousBits(0x40), NativeCppClass]
    internal struct OpaqueHandle
    {
        /// <summary>
        /// The body is empty, so calling it leaves both arguments unchanged.
        /// </summary>
        [SpecialName] public static unsafe void Reset(OpaqueHandle* value0, OpaqueHandle* value1) { }
    }
}

/*
 * COM callback interface with one OnEvent method that receives each event as an IDispatch object;
 * it derives from IUnknown and is marked Automation-compatible.
 */
namespace LBTimelineUILib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("BC942E80-9EA2-4556-BDAE-0EE286BC04BD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FNonExtensible)]
    public interface ILBEventListener
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnEvent([In, MarshalAs(UnmanagedType.IDispatch)] object piEvent);
    }
}

/*
 * Wraps a native COM class with one operation, SetOuterCallback, callable on the class or through
 * the IUnknown-style interface _IMInnerMTPCallback.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Nokia.MPlatform.MMTPTransfer {

	[ClassInterface((short)0)]
	[TypeLibType((short)2)]
	[Guid("F175B338-11F0-4016-99B8-38A91A18E38F")]
	[ComImport]
	public class _MInnerMTPCallbackClass: _IMInnerMTPCallback, _MInnerMTPCallback
	{
		/// <summary>
		/// The callback is a raw IntPtr, so the runtime neither marshals nor reference-counts it;
		/// the caller must keep the pointed-to object alive.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void SetOuterCallback([In] IntPtr pCallback);
	}

	[Guid("83F44B78-2F7F-45F6-B071-F1678A02B3F3")]
	[ComImport]
	[InterfaceType((short)1)]
	public interface _IMInnerMTPCallback
	{
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		void SetOuterCallback([In] IntPtr pCallback);
	}


}

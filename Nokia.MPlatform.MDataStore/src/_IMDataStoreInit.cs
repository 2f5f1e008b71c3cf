/*
 * Declares an imported COM interface through which a data store is handed over as a raw pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Nokia.MPlatform.MEvent;
using Nokia.MPlatform.MItems;

namespace Nokia.MPlatform.MDataStore {
	/// <summary>
	/// An IUnknown-based interface is called through its vtable in declaration order, so members
	/// must keep the native interface's order.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FNonExtensible)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("3720F4CC-8BD0-4B70-8FCA-B06EF88A30A6")]
	[ComImport]
	public interface _IMDataStoreInit {
		/// <summary>
		/// Because the pointer is an IntPtr, the runtime does no interface marshaling on it.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetDataStore([In] IntPtr pDataStore);
	}
}

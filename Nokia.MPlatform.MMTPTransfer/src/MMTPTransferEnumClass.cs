/*
 * Exposes a COM class as a managed type: each extern method is forwarded by the runtime to the
 * native object created from the class's Guid, and OnEvent is tied to the listener interface named
 * in ComSourceInterfaces. Callers ask for transfers matching a configuration item, optionally with
 * flags, and can also cancel or test a capability by number.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Nokia.MPlatform.MMTPTransfer {

	/// <summary>
	/// ClassInterface 0 means no class interface is generated, so callers go through the listed
	/// interfaces; TypeLibType 2 marks the class as creatable.
	/// </summary>
	[ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0")]
	[ClassInterface((short)0)]
	[Guid("9427EE3C-216D-4D2A-B52A-D9E46A02F375")]
	[TypeLibType((short)2)]
	[ComImport]
	public class MMTPTransferEnumClass: IMMTPTransferEnum, MMTPTransferEnum, IMEventListener_Event, Nokia.MPlatform.MTransfer.IMTransferEnum, Nokia.MPlatform.MTransfer.IMTransferEnum2
	{
		public virtual extern event IMEventListener_OnEventEventHandler OnEvent;
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Nokia.MPlatform.MItems.MEnum GetTransfers([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MItem piConf);
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern bool QueryCapability([In] int nCapability);
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern Nokia.MPlatform.MItems.MEnum GetTransfers2([In, MarshalAs(UnmanagedType.Interface)] Nokia.MPlatform.MItems.MItem piConf, [Optional, In, MarshalAs(UnmanagedType.Struct)] object nFlags);
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Cancel([Optional, In, MarshalAs(UnmanagedType.Struct)] object nFlags);

	}


}

/*
 * Exposes a COM transcoder class to .NET: creating an instance activates the registered COM object
 * with this GUID, and each extern method is forwarded by the runtime to that object under its
 * dispatch ID, so no managed state lives here. Events raised by the component reach managed code
 * through OnEvent.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Nokia.MPlatform.MItems;

namespace Nokia.MPlatform.MTranscoder
{
	[Guid("30007B70-76CC-4CAB-A2C6-B3B3A9B52086")]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ComImport]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces("Nokia.MPlatform.MEvent.IMEventListener, Nokia.MPlatform.MEvent, Version=2.4.200.0, Culture=neutral, PublicKeyToken=d59a78cea23b0d7e\0\0")]
	public class MTranscoderClass : IMTranscoder, MTranscoder, IMEventListener_Event
	{
		/// <summary>
		/// Adding a handler subscribes through the COM connection point for the source interface
		/// named above; removing it unsubscribes.
		/// </summary>
		public virtual extern event IMEventListener_OnEventEventHandler OnEvent;

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		public virtual extern void Init([In][MarshalAs(UnmanagedType.Interface)] MTranscodeItem piTCItem);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern MTranscodeItem GetItem();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		public virtual extern bool IsSupported();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		public virtual extern int Transcode([In][Optional][MarshalAs(UnmanagedType.Struct)] object varLowPriority);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		public virtual extern bool Pause();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		public virtual extern bool Continue();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		public virtual extern bool Abort();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(8)]
		public virtual extern int GetState();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(9)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern MItem GetInputFileInfo([In][MarshalAs(UnmanagedType.BStr)] string strFilePath);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(10)]
		[return: MarshalAs(UnmanagedType.Struct)]
		public virtual extern object GetOutputFormatInfo([In] int eOutputFormat, [In] int eFormatInfo);
	}
}

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VeltaDex
{


	/// <summary>
	/// Event sink interface the engine calls into; it is dispatch-only, so the DispId values, not
	/// the declaration order, decide which handler each callback reaches.
	/// </summary>
	[ComImport]
	[Guid("2971787F-4316-4BB0-BFA1-BD8843806BEC")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeLibType(4096)]
	public interface _ITalmedorGeneratorEvents
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(1)]
		void OnProgress([In] int iProgress, [In] int iTotal);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(2)]
		void OnComplete();

		/// <summary>
		/// The handler must assign pVal before returning, because the engine reads it back through
		/// the out parameter as the user's answer to the prompt.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(3)]
		void ShowMessageBox([In] [MarshalAs(UnmanagedType.BStr)] string strMessage, [In] int type, out int pVal);
	}

	
	/// <summary>
	/// Delegate types that match the sink methods one for one; changing a signature breaks the
	/// mapping to _ITalmedorGeneratorEvents.
	/// </summary>
	[ComVisible(false)]
	public delegate void _ITalmedorGeneratorEvents_OnCompleteEventHandler();

	[ComVisible(false)]
	public delegate void _ITalmedorGeneratorEvents_OnProgressEventHandler([In] int iProgress, [In] int iTotal);

	[ComVisible(false)]
	public delegate void _ITalmedorGeneratorEvents_ShowMessageBoxEventHandler([In] [MarshalAs(UnmanagedType.BStr)] string strMessage, [In] int type, out int pVal);


	/// <summary>
	/// The members take the values 0, 1 and 2 in declaration order, and those are the numbers
	/// passed to Preview, so reordering changes what the engine receives.
	/// </summary>
	public enum PreviewMode
	{
		PREVIEW_PLAY,
		PREVIEW_PAUSE,
		PREVIEW_STOP
	}

	/// <summary>
	/// The coclass lists its own source interface by name; the string must stay in step with the
	/// namespace and interface name, or event hookup cannot find the sink.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces("VeltaDex._ITalmedorGeneratorEvents\0\0")]
	[Guid("8192DE64-F867-44E5-A192-6FAD81B95856")]
	[TypeLibType(2)]
	[ComImport]
	public class TalmedorGeneratorClass : ITalmedorGenerator, TalmedorGenerator, _ITalmedorGeneratorEvents_Event
	{
		/// <summary>
		/// Every extern here is bound by DispId, so the numbers must match the engine's type
		/// library even where they skip values or run out of declaration order.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(1)]
		public virtual extern void Initialise([In] [MarshalAs(UnmanagedType.BStr)] string bstrTalmedorDllFolder, [In] int dwLangID, [In] [MarshalAs(UnmanagedType.BStr)] string bstrResourceDllPath);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(2)]
		public virtual extern void DeInitialise();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(3)]
		public virtual extern void AddMedia([In] [MarshalAs(UnmanagedType.BStr)] string bstrFileName);

		/// <summary>
		/// SaveTalmedor uses DispId 14 while SaveTalmedorEx uses 8; the values are not sequential and
		/// must not be renumbered.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(14)]
		public virtual extern void SaveTalmedor([In] ETalmedorFormat eFormat, [In] EAspectRatio EAspectRatio, [In] [MarshalAs(UnmanagedType.BStr)] string bstrFileName);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(8)]
		public virtual extern void SaveTalmedorEx([In] [MarshalAs(UnmanagedType.IUnknown)] object pSaveSettings);

		/// <summary>
		/// get_FileExtension and get_FileExtensionCount are property accessors marked SpecialName;
		/// nIndex is meant to run below the count returned for the same eFileType.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[SpecialName]
		[DispId(15)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string get_FileExtension([In] EMediaType eFileType, [In] int nIndex);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[SpecialName]
		[DispId(16)]
		public virtual extern int get_FileExtensionCount([In] EMediaType eFileType);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(17)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetFileExtension([In] ETalmedorFormat eFormat);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(18)]
		public virtual extern void PopulateDefaultSettings([In] ETalmedorFormat eFormat, [In] [MarshalAs(UnmanagedType.IUnknown)] object ppSaveSettings);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(20)]
		public virtual extern void ClearAll();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(21)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetStyleUpgradeURL();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(22)]
		public virtual extern int AllowMagicSpot();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(23)]
		public virtual extern int AllowBurnToDvd();

		/// <summary>
		/// The limit result comes back through pVal rather than as the return value.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(24)]
		public virtual extern void TestInputLimit(out int pVal, [In] int iPhotos, [In] int iVideos, [In] int iMusic);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(25)]
		public virtual extern void Cancel();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(28)]
		public virtual extern void BurnTalmedor([In] [MarshalAs(UnmanagedType.IUnknown)] object pSaveSettings);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(29)]
		public virtual extern void MakeTalmedor([In] [MarshalAs(UnmanagedType.IUnknown)] object pSaveSettings);

		/// <summary>
		/// This DispId is much larger than the rest and must be kept exactly as declared.
		/// </summary>
		[DispId(1610743842)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public virtual extern void LoadString([In] int iID, [MarshalAs(UnmanagedType.BStr)] out string pVal);

		/// <summary>
		/// Window handles are passed as int, so the handle values must fit in 32 bits.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(32)]
		public virtual extern void SetupPlayerWnd([In] int hwndPlayer, [In] [MarshalAs(UnmanagedType.Interface)] MVRet rcPlayer, [In] int hwndDrain);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(33)]
		public virtual extern void SetNotifyWindow([In] int owner, [In] int lMsg);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(34)]
		public virtual extern void SetupStylePreview();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(35)]
		public virtual extern void Preview([In] PreviewMode eMode);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(38)]
		public virtual extern void CleanupPreview();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(39)]
		public virtual extern int IsPreviewDone();
	}
}

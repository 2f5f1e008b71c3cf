/*
 * Backs a COM-visible generator class with a TalmedorEngine instance and fans the engine's
 * callbacks out to two event sets. Callers set style, title and credits objects, add media, then
 * call MakeTalmedor and SaveTalmedorEx; SaveTalmedor runs both in that order. The stored style,
 * title and credits are read only at save time. The engine's Progress, Complete and Ask callbacks
 * are wired once in the constructor and raise both the local _ITalmedorGeneratorEvents events and
 * the generation server's events. PhotoData is built lazily from the engine's media list and
 * cached until ClearAll.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace VeltaDex
{


	/// <summary>
	/// Outgoing sink reached through IDispatch, so clients bind by the DispIds 1 to 3 rather than
	/// by method order.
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
		/// The client's answer comes back through pVal.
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
	/// The numeric values 0, 1 and 2 are passed straight to the engine as ints; each alias shares
	/// its value with the upper-case member of the same mode.
	/// </summary>
	public enum PreviewMode
	{
		PREVIEW_PLAY,
		PREVIEW_PAUSE,
		PREVIEW_STOP,
		PreviewMode_Play = PREVIEW_PLAY,
		PreviewMode_Pause = PREVIEW_PAUSE,
		PreviewMode_Stop = PREVIEW_STOP
	}

	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces("VeltaDex._ITalmedorGeneratorEvents\0\0")]
	[Guid("8192DE64-F867-44E5-A192-6FAD81B95856")]
	[TypeLibType(2)]
	public class TalmedorGeneratorClass : ITalmedorGenerator, TalmedorGenerator, _ITalmedorGeneratorEvents_Event,
		MVPluginServerLib.ITalmedorGenerator, MVPluginServerLib._IMVGenerationServerEvents_Event
	{
		// The engine stand-in does the work; this class hands it the VeltaDex objects' values and
		// raises its progress, complete and message-box callbacks as both event sets (the local
		// generator's and the generation server's).
		readonly global::VeltaDexEngine.TalmedorEngine _engine = new global::VeltaDexEngine.TalmedorEngine();
		/// <summary>
		/// Set through CurrentStyle with an as cast, so an object of another type leaves this null
		/// and the save passes an empty style name.
		/// </summary>
		TalmedorStyle _style;
		TalmedorCutSceneSettingsClass _title;
		TalmedorCutSceneSettingsClass _credits;
		/// <summary>
		/// Cached enumeration; null means it is rebuilt on the next PhotoData read.
		/// </summary>
		LBEnumLib.LBNormalObjectEnum _photoData;

		public TalmedorGeneratorClass()
		{
			// Progress is raised on the local event first, then on the server event; either may
			// have no subscribers.
			_engine.Progress += (done, total) =>
			{
				OnProgress?.Invoke(done, total);
				_serverProgress?.Invoke(done, total);
			};
			_engine.Complete += () =>
			{
				OnComplete?.Invoke();
				_serverComplete?.Invoke();
			};
			// The local ShowMessageBox handlers take precedence: the server handlers are asked
			// only when no local handler is attached, and with neither the engine gets 0. With
			// several handlers on one event, each writes the same out variable, so the last one to
			// run decides the answer.
			_engine.Ask += (message, type) =>
			{
				int answer = 0;
				if (ShowMessageBox != null)
					ShowMessageBox(message, type, out answer);
				else if (_serverShowMessageBox != null)
					_serverShowMessageBox(message, type, out answer);
				return answer;
			};
		}

		public event _ITalmedorGeneratorEvents_OnProgressEventHandler OnProgress;
		public event _ITalmedorGeneratorEvents_OnCompleteEventHandler OnComplete;
		public event _ITalmedorGeneratorEvents_ShowMessageBoxEventHandler ShowMessageBox;

		/// <summary>
		/// Backing delegates for the explicitly implemented server events below, kept apart from
		/// the local events so both sets can be raised separately.
		/// </summary>
		MVPluginServerLib._IMVGenerationServerEvents_OnProgressEventHandler _serverProgress;
		MVPluginServerLib._IMVGenerationServerEvents_OnCompleteEventHandler _serverComplete;
		MVPluginServerLib._IMVGenerationServerEvents_ShowMessageBoxEventHandler _serverShowMessageBox;

		event MVPluginServerLib._IMVGenerationServerEvents_OnProgressEventHandler MVPluginServerLib._IMVGenerationServerEvents_Event.OnProgress
		{
			add { _serverProgress += value; }
			remove { _serverProgress -= value; }
		}

		event MVPluginServerLib._IMVGenerationServerEvents_OnCompleteEventHandler MVPluginServerLib._IMVGenerationServerEvents_Event.OnComplete
		{
			add { _serverComplete += value; }
			remove { _serverComplete -= value; }
		}

		event MVPluginServerLib._IMVGenerationServerEvents_ShowMessageBoxEventHandler MVPluginServerLib._IMVGenerationServerEvents_Event.ShowMessageBox
		{
			add { _serverShowMessageBox += value; }
			remove { _serverShowMessageBox -= value; }
		}

		public int StylesCount { get { return _engine.Styles.Count; } }

		public object get_Style(int index)
		{
			global::VeltaDexEngine.FolderEntry entry = _engine.Styles[index];
			// LocalName is filled with the same entry name as Name.
			return new TalmedorStyle { Name = entry.Name, LocalName = entry.Name, IconPath = entry.ImagePath };
		}

		/// <summary>
		/// The engine count is cast to uint without a range check.
		/// </summary>
		public uint PictureCount { get { return (uint)_engine.Count(global::VeltaDexEngine.MediaKind.Picture); } }
		public uint VideoCount { get { return (uint)_engine.Count(global::VeltaDexEngine.MediaKind.Video); } }
		public double MadeMoveeLength { get { return _engine.MovieLength; } }
		public int PreviewVolume { get { return _engine.PreviewVolume; } set { _engine.PreviewVolume = value; } }
		public double PreviewMediaPosition { get { return _engine.PreviewPosition; } set { _engine.PreviewPosition = value; } }

		public object CurrentStyle { set { _style = value as TalmedorStyle; } }
		public object TitleInfo { set { _title = value as TalmedorCutSceneSettingsClass; } }
		public object CreditsInfo { set { _credits = value as TalmedorCutSceneSettingsClass; } }
		public string LastError { get { return _engine.LastError; } }

		/// <summary>
		/// One MVPhotoData per picture or video, numbered in the order the media were added; the
		/// caller's changes are kept when it sets the enumeration back.
		/// </summary>
		public object PhotoData
		{
			get
			{
				// Only non-audio media are numbered, so MediaIdx counts pictures and videos alone;
				// for media a.jpg, b.mp3, c.mp4 the entries get 0 and 1. Media added after the
				// first read appear only once the cache is cleared by ClearAll or by setting null.
				if (_photoData == null)
				{
					_photoData = new LBEnumLib.LBNormalObjectEnumClass();
					int index = 0;
					foreach (string media in _engine.Media)
					{
						if (global::VeltaDexEngine.TalmedorEngine.KindOf(media) != global::VeltaDexEngine.MediaKind.Audio)
							_photoData.Add(new MVPhotoData { MediaIdx = index++ });
					}
				}
				return _photoData;
			}
			// A direct cast, so a value of another type throws InvalidCastException; null clears
			// the cache.
			set { _photoData = (LBEnumLib.LBNormalObjectEnum)value; }
		}

		public object Themes
		{
			get
			{
				// Built fresh on each read, so changes to a returned enumeration are not kept.
				LBEnumLib.LBNormalObjectEnum themes = new LBEnumLib.LBNormalObjectEnumClass();
				foreach (global::VeltaDexEngine.FolderEntry entry in _engine.Themes)
					themes.Add(new MVTheme { Name = entry.Name, LocalName = entry.Name, SampleImage = entry.ImagePath });
				return themes;
			}
		}

		/// <summary>No disc burner is known to the engine stand-in.</summary>
		public object Burners { get { return new LBEnumLib.LBNormalObjectEnumClass(); } }

		/// <summary>
		/// The server's format enum is cast by its numeric value, which holds only while both enums
		/// share numbering.
		/// </summary>
		void MVPluginServerLib.ITalmedorGenerator.PopulateDefaultSettings(MVPluginServerLib.ETalmedorFormat eFormat, object ppSaveSettings)
		{
			PopulateDefaultSettings((ETalmedorFormat)eFormat, ppSaveSettings);
		}

		[DispId(1)]
		public virtual void Initialise([In] [MarshalAs(UnmanagedType.BStr)] string bstrTalmedorDllFolder, [In] int dwLangID, [In] [MarshalAs(UnmanagedType.BStr)] string bstrResourceDllPath)
		{ _engine.Initialise(bstrTalmedorDllFolder, dwLangID, bstrResourceDllPath); }

		/// <summary>
		/// Unlike ClearAll, this leaves the cached PhotoData enumeration in place.
		/// </summary>
		[DispId(2)]
		public virtual void DeInitialise()
		{ _engine.ClearAll(); }

		[DispId(3)]
		public virtual void AddMedia([In] [MarshalAs(UnmanagedType.BStr)] string bstrFileName)
		{ _engine.AddMedia(bstrFileName); }

		/// <summary>
		/// SaveTalmedor uses DispId 14 while SaveTalmedorEx uses 8; the values are not sequential and
		/// must not be renumbered.
		/// </summary>
		[DispId(14)]
		public virtual void SaveTalmedor([In] ETalmedorFormat eFormat, [In] EAspectRatio EAspectRatio, [In] [MarshalAs(UnmanagedType.BStr)] string bstrFileName)
		{ TalmedorSaveSettingsClass s = new TalmedorSaveSettingsClass(); s.Format = eFormat; s.VideoAspectRatio = EAspectRatio; s.Filename = bstrFileName; MakeTalmedor(s); SaveTalmedorEx(s); }

		[DispId(8)]
		public virtual void SaveTalmedorEx([In] [MarshalAs(UnmanagedType.IUnknown)] object pSaveSettings)
		{ TalmedorSaveSettingsClass s = (TalmedorSaveSettingsClass)pSaveSettings; _engine.Save(s.Filename, _style == null ? "" : _style.LocalName, s.Format.ToString(), _title == null ? "" : _title.Text, _credits == null ? "" : _credits.Text); }

		[SpecialName]
		[DispId(15)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual string get_FileExtension([In] EMediaType eFileType, [In] int nIndex)
		{ return _engine.GetExtensions((int)eFileType)[nIndex]; }

		[SpecialName]
		[DispId(16)]
		public virtual int get_FileExtensionCount([In] EMediaType eFileType)
		{ return _engine.GetExtensions((int)eFileType).Length; }

		[DispId(17)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual string GetFileExtension([In] ETalmedorFormat eFormat)
		{ return eFormat <= ETalmedorFormat.ETalmedorFormat_Email ? "3gp" : eFormat <= ETalmedorFormat.ETalmedorFormat_PC ? "mp4" : "mpg"; }

		[DispId(18)]
		public virtual void PopulateDefaultSettings([In] ETalmedorFormat eFormat, [In] [MarshalAs(UnmanagedType.IUnknown)] object ppSaveSettings)
		{ ((TalmedorSaveSettingsClass)ppSaveSettings).Format = eFormat; }

		[DispId(20)]
		public virtual void ClearAll()
		{ _engine.ClearAll(); _photoData = null; }

		[DispId(21)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual string GetStyleUpgradeURL()
		{ return _engine.StyleUpgradeURL; }

		[DispId(22)]
		public virtual int AllowMagicSpot()
		{ return _engine.Upgraded ? 1 : 0; }

		[DispId(23)]
		public virtual int AllowBurnToDvd()
		{ return _engine.Upgraded ? 1 : 0; }

		[DispId(24)]
		public virtual void TestInputLimit(out int pVal, [In] int iPhotos, [In] int iVideos, [In] int iMusic)
		{ pVal = _engine.TestInputLimit(iPhotos, iVideos, iMusic); }

		[DispId(25)]
		public virtual void Cancel()
		{ _engine.Cancel(); }

		[DispId(28)]
		public virtual void BurnTalmedor([In] [MarshalAs(UnmanagedType.IUnknown)] object pSaveSettings)
		{ _engine.Burn(((TalmedorSaveSettingsClass)pSaveSettings).Burner); }

		[DispId(29)]
		public virtual void MakeTalmedor([In] [MarshalAs(UnmanagedType.IUnknown)] object pSaveSettings)
		{ TalmedorSaveSettingsClass s = (TalmedorSaveSettingsClass)pSaveSettings; _engine.Make(s.DurationType == EDurationType.EDurationUser ? s.UserTalmedorDuration : 0); }

		[DispId(1610743842)]
		public virtual void LoadString([In] int iID, [MarshalAs(UnmanagedType.BStr)] out string pVal)
		{ pVal = ""; }

		[DispId(32)]
		public virtual void SetupPlayerWnd([In] int hwndPlayer, [In] [MarshalAs(UnmanagedType.Interface)] MVRet rcPlayer, [In] int hwndDrain)
		{ }

		[DispId(33)]
		public virtual void SetNotifyWindow([In] int owner, [In] int lMsg)
		{ }

		[DispId(34)]
		public virtual void SetupStylePreview()
		{ }

		[DispId(35)]
		public virtual void Preview([In] PreviewMode eMode)
		{ _engine.Preview((int)eMode); }

		[DispId(38)]
		public virtual void CleanupPreview()
		{ _engine.Preview((int)PreviewMode.PREVIEW_STOP); }

		[DispId(39)]
		public virtual int IsPreviewDone()
		{ return _engine.IsPreviewDone ? 1 : 0; }
	}
}

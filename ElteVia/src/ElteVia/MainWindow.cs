/*
 * Builds a movie from a list of pictures and videos, an optional music file and a chosen style,
 * and previews, saves or burns it through a generator component. The constructor sets the thread
 * culture from the registry, shows a loading message and starts a one-shot timer whose LoadData
 * fills the picture list, then the styles, then the buttons, each through the dispatcher. A local
 * generator created in PopulateStyles supplies styles, file extensions and the preview. Save and
 * Burn each create a separate server generator (CreateServer), configure it (ConfigureTalmedor)
 * and run the slow work on the thread pool, with progress, completion and message boxes passed
 * back to the UI thread through Dispatcher.Invoke. The picture list, music path, selected style,
 * SaveSettings and the _burning and _promptForSaveOnExit flags are shared by the UI thread and
 * those workers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Timers;
using System.Runtime;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

using Microsoft.Win32;

using Nokia.PCFramework.UI.Windows;

using ElteVia.Utils;
using ElteVia.Dialogs;
using Nokia.NokiaPhotos.DataStoreLib;

namespace ElteVia
{
	public partial class MainWindow : NDialog
	{
		/// <summary>
		/// Namespace and property names that Datastore_OnEvent uses to read the event type and the
		/// affected item from a data store event item.
		/// </summary>
		const string M_DATASTORE_EVENT_NS = "http://www.nokia.com/Me2e/ns/datastore#event";
		const string M_EVENT_PROPERTY_EVENTTYPE ="DataStoreEventType";
		const string M_EVENT_PROPERTY_ITEM = "Item";

		/// <summary>
		/// Subkey under HKEY_LOCAL_MACHINE that GetCultureIdentifier opens; the value named by
		/// NP_REGVALUE_CULTURE_ID holds a culture name.
		/// </summary>
		public const string NP_HKEY_LOCAL_MACHINE =
			 @"Software\Nokia\NokiaPhotos";
		public const string NP_REGVALUE_CULTURE_ID = "Culture";

		/// <summary>
		/// Local generator, created only in PopulateStyles. It serves the style list, file
		/// extensions, the preview and the save, settings and upgrade dialogs. It is built on the
		/// UI thread and also used by CreatePreview on a pool thread.
		/// </summary>
		private VeltaDex.TalmedorGenerator m_spTalmedor = null;
		/// <summary>
		/// Server generator that CreateServer makes for each save or burn and FreeServer sets to
		/// null; OnClickCancel and HandleTalmedorException test it for null to know whether a save
		/// or burn owns it.
		/// </summary>
		private MVPluginServerLib.ITalmedorGenerator m_spTalmedorServer = null;
		/// <summary>
		/// Title and credits cut-scene settings. They stay null until the settings dialog returns
		/// them, and ConfigureTalmedor passes them to whichever generator it configures.
		/// </summary>
		private VeltaDex.TalmedorCutSceneSettingsClass _titleInfo = null;
		private VeltaDex.TalmedorCutSceneSettingsClass _creditsInfo = null;
		/// <summary>
		/// Backing field of the SaveSettings property, which fills it with defaults on first read.
		/// </summary>
		private VeltaDex.TalmedorSaveSettingsClass _saveSettings = null;
        /// <summary>
        /// Store opened by AddToPhotos; FileAllreadyInDataStore queries it, so it must be
        /// initialised before that call.
        /// </summary>
        private Nokia.MPlatform.MDataStore.MDataStore m_Datastore = null;
        /// <summary>
        /// GUID of the store item to open in the photo program. AddToPhotos sets it,
        /// Datastore_OnEvent compares event items against it, and LaunchPhotos clears it; empty
        /// means no launch is pending.
        /// </summary>
        string m_strLaunchGuid = "";

	 	/// <summary>
	 	/// Set in CreateObjects. The folder and the resource file path are passed to each
	 	/// generator's Initialise.
	 	/// </summary>
	 	string _strExeFilename = "";
		string _strExeFolder = "";
		string _strResFilename = "";

		/// <summary>
		/// Full path of the chosen music file, or empty when none; its Length &gt; 0 is the test
		/// for music throughout.
		/// </summary>
		string _strMusic = "";

		/// <summary>
		/// Whether closing asks to save. Edits, shuffles and style changes set it; a finished save
		/// or burn clears it.
		/// </summary>
		bool _promptForSaveOnExit = true;

		/// <summary>
		/// Popup preview window, non-null only while a generated preview is showing; the media
		/// controls then also drive its PreviewGenerator child.
		/// </summary>
		PreviewDialog _popPreview = null;
		/// <summary>
		/// Style items carry the generator's style object in Tag. The picture list is bound to
		/// listBoxPictures and is what AddMedia sends to the generator, in list order.
		/// </summary>
		ObservableCollection<ImageListItem> styleList = null;
		ObservableCollection<ImageListItem> pictureList = null;
		/// <summary>
		/// Lets a worker thread inside ShowMessageBox wait until the UI thread has shown the box
		/// and stored the answer.
		/// </summary>
		System.Threading.AutoResetEvent MessageShown = new
			System.Threading.AutoResetEvent(false);

		/// <summary>
		/// Two-second timer started on a style selection; its Tag holds the path of that style's
		/// Preview.wmv. SetMediaSource and ClearVideoSource stop it and set it to null.
		/// </summary>
		System.Windows.Threading.DispatcherTimer _dispatcherTimer;
		/// <summary>
		/// False until ShowFirstImage has run once. Until then a style selection shows the first
		/// picture instead of the style's preview.
		/// </summary>
		bool _isReady = false;
		Dispatcher _uiDispatcher = null;
		/// <summary>
		/// Tag of the selected style item, i.e. the generator's style object, handed to the
		/// generator by ConfigureTalmedor.
		/// </summary>
		object _currentStyle = null;

		/// <summary>
		/// Set when the close prompt is answered Yes; SaveComplete then calls OnClose again, which
		/// now closes because the save has cleared _promptForSaveOnExit.
		/// </summary>
		bool _closeAfterSave = false;
		/// <summary>
		/// True while a burn is prepared or runs; UpdateUI then disables the editing buttons. Pool
		/// threads write it and the UI thread reads it.
		/// </summary>
		bool _burning = false;
		/// <summary>
		/// progressTimer polls the playback position every 100 ms while media plays; startUpTimer
		/// fires once to start LoadData.
		/// </summary>
		System.Timers.Timer progressTimer = null;
		System.Timers.Timer startUpTimer = null;

		#region Private Methods
		/// <summary>
		/// Returns the culture name stored in the registry, or an empty string when the key or
		/// value is missing, or when anything throws, such as a value that is not a string failing
		/// the cast.
		/// </summary>
		public string GetCultureIdentifier()
		{
			string strLocale = "";

			try
			{
				RegistryKey hkSettings = Registry.LocalMachine.OpenSubKey(
					NP_HKEY_LOCAL_MACHINE);

				if (hkSettings != null)
				{
					strLocale = (string)hkSettings.GetValue(
						NP_REGVALUE_CULTURE_ID, "");
                }
			}
            catch(Exception )
			{
			}

			return strLocale;
		}

		/// <summary>
		/// InitializeComponent must come before CreateObjects, because CreateObjects sets handlers
		/// and text on controls that it creates.
		/// </summary>
		public MainWindow()
		{
			AnimationStoryBoard = new System.Windows.Media.Animation.Storyboard();

			using (PerformanceTimer timer = new
				PerformanceTimer("MainWindow.InitializeComponent()"))
			{
				InitializeComponent();
			}

			using (PerformanceTimer timer = new
				PerformanceTimer("MainWindow.CreateObjects()"))
			{
				CreateObjects();
			}

			// An empty name leaves the thread's cultures unchanged; otherwise both the formatting
			// culture and the UI culture of the current thread are set to it.
			string strLocaleID = GetCultureIdentifier();

			if ( strLocaleID.Length > 0 )
			{
                System.Globalization.CultureInfo newlocale = new
					System.Globalization.CultureInfo(strLocaleID);

				Thread.CurrentThread.CurrentCulture = newlocale;
				Thread.CurrentThread.CurrentUICulture = newlocale;
			}

			ShowMessage(LocalizedString.GetString("IDS_TALMEDOR_LOADING"), false);
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so after about 1 ms
            // LoadData runs off the UI thread, after the constructor has returned, and reaches the
            // controls only through Dispatcher.Invoke.
            this.startUpTimer = new System.Timers.Timer();
            this.startUpTimer.Interval = 1;
            // attach its elapsed event we have write the code
            this.startUpTimer.Elapsed += LoadData;
            // you should enable the timer
            this.startUpTimer.Enabled = true;
		}

        /// <summary>
        /// The timer is disabled and dropped first so that Elapsed fires only this once. Each
        /// Invoke is synchronous, so the three steps run on the UI thread strictly in order, and
        /// each performance timer includes the wait for the dispatcher.
        /// </summary>
        private void LoadData(object sender, ElapsedEventArgs e)
        {
            this.startUpTimer.Enabled = false;
            this.startUpTimer = null;
            using (PerformanceTimer timer = new
                PerformanceTimer("MainWindow.PopulatePictures()"))
            {
                // GetCommandLineArgs includes the program path as its first element; the whole
                // array goes to CGeneralUtils.GetMediaFiles inside PopulatePictures.
                Dispatcher.Invoke(DispatcherPriority.Normal,
                    new PopulatePicturesDelegate(PopulatePictures), // handler
                    Environment.GetCommandLineArgs()          // parameter 1
                );
            }

            using(PerformanceTimer timer = new
                PerformanceTimer("MainWindow.PopulateStyles()"))
            {
                // Styles are populated after pictures. When the style list fills,
                // OnSelectedStyleChanged runs while _isReady is still false, and that calls
                // ShowFirstImage, so the pictures need to be in place by the time it runs.
                Dispatcher.Invoke( DispatcherPriority.Normal,
                                   new PopulateStylesDelegate(PopulateStyles));
            }

            using (PerformanceTimer timer = new
                PerformanceTimer("MainWindow.UpdateUI()"))
            {
                // Runs last so that the buttons reflect the pictures just loaded.
                Dispatcher.Invoke(DispatcherPriority.Normal,
                    new UpdateUIDelegate(UpdateUI));
            }
        }

/// <summary>
/// Runs on the UI thread inside the constructor; it captures that thread's dispatcher, sets the
/// paths used to initialise every generator, and wires the timers and controls.
/// </summary>
private void CreateObjects()
{
	// Find Assembly path and resource path
	_uiDispatcher = Dispatcher.CurrentDispatcher;

    string exe = System.Reflection.Assembly.GetExecutingAssembly().Location;
	string dir = System.IO.Path.GetDirectoryName(exe);


	System.Reflection.Assembly executingAssembly =
		System.Reflection.Assembly.GetExecutingAssembly();

	_strExeFilename = executingAssembly.Location;
	_strExeFolder = System.IO.Path.GetDirectoryName(_strExeFilename);
	// Resource file expected beside the executing assembly, e.g. folder "app" gives
	// "app\resdll.dll".
	_strResFilename = System.IO.Path.Combine(_strExeFolder, "resdll.dll");

	// Initialise member objects
	styleList = new ObservableCollection<ImageListItem>();
	pictureList = new ObservableCollection<ImageListItem>();

	// Elapsed fires on a pool thread every 100 ms; progressTimer_Elapsed marshals UpdateSlider to
	// the UI thread. PlayMedia starts it and StopVideo stops it.
	progressTimer = new System.Timers.Timer();
	progressTimer.Interval = 100;
	progressTimer.Elapsed += this.progressTimer_Elapsed;

	// Add Handlers for Events
	progressBar.Minimum = 0;
	progressBar.Maximum = 1;

	playButton.Click += OnMediaPlay;

	// Initialise Localised Text
	labelMusic.Content = LocalizedString.GetString("IDS_SEL_MUSIC_DLGTITLE");
	labelPicturesTitle.Content = LocalizedString.GetString("IDS_SEL_VIDEO_PANETITLE");

	// Keeps the preview popup over PanelImage when the window moves.
	this.LocationChanged += MainWindow_LocationChanged;
}

		/// <summary>
		/// Created on first read with original duration, a user duration of 90, audio sync 0.5 and
		/// localized disc title and name. Assigning null makes the next read rebuild these
		/// defaults. The same object is shared with the settings and burn dialogs and with the save
		/// and burn workers, which overwrite its VideoAspectRatio and Filename.
		/// </summary>
		VeltaDex.TalmedorSaveSettingsClass SaveSettings
		{
			get
			{
				if ( null == _saveSettings )
				{
					_saveSettings = new VeltaDex.TalmedorSaveSettingsClass();

					_saveSettings.DurationType = VeltaDex.EDurationType.eDT_OriginalDuration;
					_saveSettings.UserTalmedorDuration = 90.0f;
					_saveSettings.AudioSyncLevel = 0.5f;

					_saveSettings.DiskTitle = LocalizedString.GetString("IDS_STATIC_DISC_TITLE");
					_saveSettings.DiskName = LocalizedString.GetString("IDS_SAVE_FILEDLG_TITLE");

				}
				return _saveSettings;
			}

			set
			{
				_saveSettings = value;
			}
		}
		#endregion Private Methods

		#region Event Handlers
		/// <summary>
		/// Previews the first picture, if there is one, and marks the window ready either way, so
		/// later style selections show style previews.
		/// </summary>
		private void ShowFirstImage()
		{
			if ( pictureList.Count > 0)
			{
				PreviewImageVideoOrMusic(pictureList[0].Path);
			}
			_isReady = true;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Only clears the field; the next save or burn builds a new server through CreateServer.
		/// </summary>
		private void FreeServer()
		{
			try
			{
	            m_spTalmedorServer = null;
			}
            catch (Exception )
			{
			}
		}

		/// <summary>
		/// Creates the generation server used by Save and Burn, initialised like the local
		/// generator, and connects its progress, complete and message-box events to this window.
		/// </summary>
		private void CreateServer()
		{
			VeltaDex.TalmedorGeneratorClass server = new VeltaDex.TalmedorGeneratorClass();
			server.Initialise(_strExeFolder, 1033/*Use default*/, _strResFilename);

			// The handlers given here marshal to the UI thread themselves, so the server may raise
			// them from the save or burn worker thread.
			MVPluginServerLib._IMVGenerationServerEvents_Event events = server;
			events.OnProgress += OnProgress;
			events.OnComplete += OnComplete;
			events.ShowMessageBox += ShowMessageBox;

			// Assigned only after initialisation and event wiring succeed; if Initialise throws,
			// the field keeps its earlier value.
			m_spTalmedorServer = server;
		}

		/// <summary>
		/// Runs on the save thread after the movie is written. A movie already in the photo
		/// program's data store is opened there at once; otherwise it is added, and the store's
		/// put or change event on it opens it (Datastore_OnEvent). Errors are swallowed, because
		/// CreateTalmedor would otherwise delete the saved movie.
		/// </summary>
		private void AddToPhotos()
		{
			try
			{
				string strFile = SaveSettings.Filename;
				// The photo program's store at its default place; nothing tells this program another.
				m_Datastore = new Nokia.MPlatform.MDataStore.MDataStoreClass();
				m_Datastore.Init("", Type.Missing, Type.Missing);

				// A null result, which FileAllreadyInDataStore returns on any error, is treated
				// like no match.
				Nokia.MPlatform.MItems.MEnum existing = FileAllreadyInDataStore(strFile);
				if (existing != null && existing.Count > 0)
				{
					// The first matching item is opened; no new item is added for this file.
					m_strLaunchGuid = ((Nokia.MPlatform.MItems.IMItem)existing[0]).GUID;
					LaunchPhotos();
					return;
				}

				Nokia.MPlatform.MItems.MItem item = new Nokia.MPlatform.MItems.MItemClass();
				// A new item whose URI property is the saved file's path, under a freshly
				// generated GUID.
				item.GUID = MDataStoreUtils.NewGUID();
				item.Properties[MDSConstants.M_ITEM_URI, MDSConstants.M_MDE_NS] = strFile;

				// The GUID and the handler are set before Add, so an event raised during Add
				// already finds m_strLaunchGuid in place.
				m_strLaunchGuid = item.GUID;
				m_Datastore.OnEvent += Datastore_OnEvent;
				m_Datastore.Add(item, 0);
			}
			catch (Exception )
			{
			}
		}

		/// <summary>
		/// Waits until the UI thread has run OnCompleteUIHander, which does nothing.
		/// </summary>
		private void OnComplete()
		{
			Dispatcher.Invoke(DispatcherPriority.Normal,
				new OnCompleteDelegate(OnCompleteUIHander) // handler
				);
		}

		/// <summary>
		/// Packs the counts into a ProgressInfo and blocks the calling thread until the UI thread
		/// has moved the progress bar.
		/// </summary>
		private void OnProgress(int iProgress, int iTotal)
		{
			Dispatcher.Invoke(DispatcherPriority.Normal,
				new OnProgressDelegate(OnProgressUIHander), // handler
				new ProgressInfo(iProgress, iTotal)
				);
		}

        /// <summary>
        /// Reset first so that a Set left over from an earlier box cannot let WaitOne return early.
        /// Invoke returns only after OnMessageBoxUIHander has run and called Set, whether it is
        /// called from a worker or from the UI thread, so WaitOne then returns at once and pVal
        /// holds the answer.
        /// </summary>
        private void ShowMessageBox(String strMessage, int type, out int pVal)
		{
		    MessageShown.Reset();

			MessageBoxInfo info = new MessageBoxInfo(strMessage, type);
			Dispatcher.Invoke(DispatcherPriority.Normal,
				new OnMessageBoxDelegate(OnMessageBoxUIHander), info);

            MessageShown.WaitOne();
			pVal = info.Return;
		}

        private void OnCompleteUIHander()
		{
		}

		private void OnProgressUIHander(ProgressInfo info)
		{
			progressBar.Value = (double)info.Progress/(double)info.Total;
		}

		/// <summary>
		/// Return starts at 1. Type 0 shows a Yes/No box and gives 0 for Yes. Types 1 and 2 show an
		/// OK box with an information or error icon and give 0. Any other type shows nothing and
		/// leaves 1, as does a box that throws.
		/// </summary>
		private void OnMessageBoxUIHander(MessageBoxInfo info)
		{
			try
			{
				info.Return = 1;

				switch ( info.Messagetype )
				{
				case 0: // Two button MessageBox
					NMessageBoxResult result = NMessageBox.Show(this,
						info.Message,
						LocalizedString.GetString("IDS_BASIC_APPTITLE"),
						NMessageBoxButtons.YesNo,
						NMessageBoxIcon.Information);

					if (result == NMessageBoxResult.Yes)
					{
						info.Return = 0;
					}
					break;

				case 1: // OK MessageBox
					result = NMessageBox.Show(this,
						info.Message,
						LocalizedString.GetString("IDS_BASIC_APPTITLE"),
						NMessageBoxButtons.OK,
						NMessageBoxIcon.Information);
				info.Return = 0;

					break;

				case 2: // OK MessageBox Error
					result = NMessageBox.Show(this,
						info.Message,
						LocalizedString.GetString("IDS_BASIC_APPTITLE"),
						NMessageBoxButtons.OK,
						NMessageBoxIcon.Error);

					info.Return = 0;

					break;

				default:
					break;

				}

			}
			catch (Exception )
			{
			}

			// Outside the try, so a waiting thread is released even when showing the box fails.
			MessageShown.Set();
		}
		#endregion Event Handlers

		#region Delegates for Dispatcher.Invoke

		/// <summary>
		/// Dispatcher.Invoke takes a Delegate, so each UI method called from another thread or
		/// timer is wrapped in one of these matching signatures.
		/// </summary>
		delegate void ShowVideoDelegate(string strFile);
		delegate void UpdateUIDelegate();
		delegate void SaveCompleteDelegate(string strFile);
		delegate void ShowExceptionDelegate(Exception e);
		delegate void ShowErrorMessageDelegate(string error);
		delegate void PopulatePicturesDelegate(string[] strArgs);
		delegate void PopulateStylesDelegate();
		delegate void PreviewTalmedorDelegate();
		delegate void ShowBurnDlgDelegate();
		delegate void ShowSelectedItemDelegate();
		delegate void ShowFirstImageDelegate();
		delegate void UpdateSliderDelegate();

		delegate void OnCompleteDelegate();
		delegate void OnMessageBoxDelegate(MessageBoxInfo info);
		delegate void OnProgressDelegate(ProgressInfo info);

		#endregion Delegates for Dispatcher.Invoke


		#region PopulateUI
		/// <summary>
		/// Each media file becomes an item with an empty name and no tag. The list is bound only
		/// after it is filled.
		/// </summary>
		private void PopulatePictures(string[] args)
		{
			foreach (string strFile in CGeneralUtils.GetMediaFiles(args))
			{
				pictureList.Add(new ImageListItem(strFile, "", null));
			}

			// Export List
			this.listBoxPictures.DataContext = this.pictureList;

			// Enables drag reordering of listBoxPictures; the manager object is not kept in a
			// field.
			new WPF.ObneTia.ServiceProviders.UI.ListViewDragDropManager<ImageListItem> (this.listBoxPictures);
		}

		/// <summary>
		/// The only place the local generator is created, so every method that uses m_spTalmedor
		/// relies on LoadData having run. Each style becomes an item with its icon path, localized
		/// name and the style object as Tag.
		/// </summary>
		void PopulateStyles()
		{
			m_spTalmedor = new VeltaDex.TalmedorGeneratorClass();

			m_spTalmedor.Initialise(_strExeFolder, 1033/*Use default*/, _strResFilename);

			long nCount = m_spTalmedor.StylesCount;

			for (int i = 0; i < nCount; ++i)
			{
				VeltaDex.TalmedorStyle style = (VeltaDex.TalmedorStyle)m_spTalmedor.get_Style(i);
				styleList.Add(new ImageListItem(style.IconPath, style.LocalName, style));
			}

			// Export List
			this.listBoxStyles.DataContext = this.styleList;
		}


		/// <summary>
		/// Also called with null arguments by OnPictureGotFocus. A null selection, e.g. after
		/// removals, changes nothing.
		/// </summary>
		private void OnSelectedPictureChanged(object sender, SelectionChangedEventArgs e)
		{
			ImageListItem selection = (ImageListItem)listBoxPictures.SelectedItem;
			if (selection != null)
			{
				PreviewImageVideoOrMusic(selection.Path);
			}
		}
		private void OnPictureGotFocus(Object sender, EventArgs e)
		{
			OnSelectedPictureChanged(null, null);
		}

		/// <summary>
		/// Tries the path as an image first. If ShowImage throws, an extension of ".mp3" in any
		/// case (e.g. "Song.MP3") plays it as music, and anything else is played as video. A null
		/// path does nothing at all.
		/// </summary>
		private void PreviewImageVideoOrMusic(string path)
		{
            try
            {
                if (path != null)
                {
                    ShowImage(path);
                }
            }
            catch (Exception )
            {
				try
				{
					if (System.IO.Path.GetExtension(path).ToLower() == ".mp3")
					{
						ShowMusic(path);
					}
					else if (path != null)
					{
						ShowVideo(path);
					}
				}
				catch (Exception )
				{

				}
            }
		}

		/// <summary>
		/// Also called with null arguments from OnStyleGotFocus and OnDeletePicture. Once ready, it
		/// shows the style's icon at once and, two seconds later, the Preview.wmv from the icon's
		/// folder; e.g. icon "styles\a\icon.png" gives "styles\a\Preview.wmv".
		/// </summary>
		private void OnSelectedStyleChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
			ImageListItem selection = (ImageListItem) listBoxStyles.SelectedItem;

			if (selection != null)
			{
	            string dir = System.IO.Path.GetDirectoryName(selection.Path);
				string file = System.IO.Path.GetFileName(selection.Path);
				string video = System.IO.Path.Combine(dir, "Preview.wmv");

				// The selected style is remembered even when no preview is shown, because
				// ConfigureTalmedor sends _currentStyle to the generator.
				_currentStyle = selection.Tag;
				if (_isReady)
				{
					ShowImage(selection.Path);
					// ShowImage has just run ClearVideoSource, which stopped any earlier timer
					// before this new one replaces it in the field.
					_dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
					_dispatcherTimer.Tag = video;
					_dispatcherTimer.Tick += ShowVideo;
					_dispatcherTimer.Interval = new TimeSpan(0,0,2);
					_dispatcherTimer.Start();
					_promptForSaveOnExit = true;
				}
				else
				{
					// The first selection during loading lands here; ShowFirstImage then sets
					// _isReady, so later selections take the preview branch.
					ShowFirstImage();
				}
			}
			}
			catch(Exception )
			{
			}
		}

		/// <summary>
		/// Keeps ImageListItem.IsSelected in step with its container: the state is copied when the
		/// item loads, and later changes come through the Selected and Unselected handlers attached
		/// here.
		/// </summary>
		private void OnStylesLBILoaded(object sender, RoutedEventArgs e)
		{
			ListBoxItem lbi = sender as ListBoxItem;
			if(lbi.IsSelected)
				(lbi.DataContext as ImageListItem).IsSelected = true;

			lbi.Selected += new RoutedEventHandler(lbi_Selected);
			lbi.Unselected += new RoutedEventHandler(lbi_Unselected);
		}
		void lbi_Unselected(object sender, RoutedEventArgs e)
		{
			ListBoxItem lbi = sender as ListBoxItem;
			(lbi.DataContext as ImageListItem).IsSelected = false;
		}

		void lbi_Selected(object sender, RoutedEventArgs e)
		{
			ListBoxItem lbi = sender as ListBoxItem;
			(lbi.DataContext as ImageListItem).IsSelected = true;
		}


		public void OnStyleGotFocus(Object sender, EventArgs e)
		{
			OnSelectedStyleChanged(null, null);
		}

		/// <summary>
		/// The border of 2 marks the music label while music plays; OnMusicLostFocus, called from
		/// ShowImage and ShowVideo, sets it back to 0.
		/// </summary>
		private void OnMusicClicked(object sender, RoutedEventArgs e)
		{
		    if ( _strMusic.Length > 0 )
			{
				labelMusic.BorderThickness = new Thickness(2);
				ShowMusic(_strMusic);
			}
		}

		private void OnMusicLostFocus()
		{
			labelMusic.BorderThickness = new Thickness(0);
		}


		/// <summary>
		/// Pool-thread work queued by OnSave. It renders and writes the file, releases the server,
		/// registers the file with the photo program, clears the save prompt and reports completion
		/// to the UI thread. An exception from these steps deletes the target file and goes to
		/// ShowException instead.
		/// </summary>
		private void CreateTalmedor(Object obj)
		{
			try
			{
				SaveTalmedor(SaveSettings);
				FreeServer();
				AddToPhotos();
				_promptForSaveOnExit = false;
				Dispatcher.Invoke(DispatcherPriority.Normal,
					new SaveCompleteDelegate(SaveComplete), // handler
					SaveSettings.Filename                 // parameter
					);
			}
			catch (Exception e)
			{
				try
				{
					// File.Delete does not throw for a missing file; the inner catch covers other
					// failures such as a file still in use.
					System.IO.File.Delete(SaveSettings.Filename);
				}
				catch (Exception)
				{
				}

				Dispatcher.Invoke(DispatcherPriority.Normal,
					new ShowExceptionDelegate(ShowException), // handler
					e                                       // parameter
					);
			}
		}

		/// <summary>
		/// Queries the store for items whose URI matches the path, written in double quotes with
		/// its backslashes converted by MDataStoreUtils.ConvertBackSlashes. Any failure returns
		/// null.
		/// </summary>
		private Nokia.MPlatform.MItems.MEnum FileAllreadyInDataStore(string strFileName)
		{
			Nokia.MPlatform.MItems.MEnum pEnum = null;
			try
			{
	            string QUERYSTRING = "Item.URI LIKE \"" + strFileName + "\"";

                string converted = MDataStoreUtils.ConvertBackSlashes(QUERYSTRING);

				pEnum = m_Datastore.Get("Item.URI", converted, "");
			}
			catch (Exception )
			{
			}

			return pEnum;
		}
		/// <summary>
		/// Does nothing when no GUID is pending. Otherwise it launches only when exactly one
		/// process with the photo program's name is running, reusing that process's StartInfo with
		/// the found exe and the argument "-view" plus the GUID.
		/// </summary>
		private void LaunchPhotos()
		{
			if ( m_strLaunchGuid.Length > 0 )
			{
				System.Diagnostics.Process [] processlist =
					System.Diagnostics.Process.GetProcessesByName("NokiaPhotos2");

				if ( processlist.Length == 1 )
				{
		            string strExeFileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
					// The exe is looked for first beside this assembly. If it is not there, it is
					// looked for in the same path with "talmedor" removed. The path is lowercased so
					// that the Replace matches.
					string strFolder = System.IO.Path.GetDirectoryName(strExeFileName).ToLower();
					string strPhotos = System.IO.Path.Combine(strFolder, "NokiaPhotos2.exe");

					// in SBCC Mode
					strPhotos = System.IO.Path.GetFullPath(strPhotos);
					// Example: folder "c:\apps\talmedor" with no exe there becomes "c:\apps\", and
					// the exe is looked for there. Replace removes every occurrence of "talmedor"
					// in the path.
					if (!System.IO.File.Exists(strPhotos))
					{
						// Normal Mode
						strFolder = strFolder.Replace("talmedor", "");
						strPhotos = System.IO.Path.Combine(strFolder, "NokiaPhotos2.exe");
						strPhotos = System.IO.Path.GetFullPath(strPhotos);
					}

					if (System.IO.File.Exists(strPhotos))
					{

						{
							System.Diagnostics.ProcessStartInfo start =
								processlist[0].StartInfo;

							start.FileName = strPhotos;
							start.Arguments = "-view " + m_strLaunchGuid;

							System.Diagnostics.Process.Start(start);
						}
					}
				}

				// Cleared whether or not a launch happened, so later store events for the same
				// item launch nothing.
				m_strLaunchGuid = "";
			}
		}

		/// <summary>
		/// An event that is not an item makes the cast yield null, and the resulting exception is
		/// swallowed. Only put and change events whose item GUID matches the pending one launch the
		/// photo program; other types fall through the switch.
		/// </summary>
		private void Datastore_OnEvent(Object @event)
		{
            try
            {
				Nokia.MPlatform.MItems.IMItem eventItem = @event as Nokia.MPlatform.MItems.IMItem;
                Nokia.MPlatform.MDataStore.EMEventType eventType =
					(Nokia.MPlatform.MDataStore.EMEventType)eventItem.Properties[
						M_EVENT_PROPERTY_EVENTTYPE, M_DATASTORE_EVENT_NS];

				switch(eventType)
				{
				case Nokia.MPlatform.MDataStore.EMEventType.eChange:
				case Nokia.MPlatform.MDataStore.EMEventType.ePut:
					Nokia.MPlatform.MItems.MItem item =
						(Nokia.MPlatform.MItems.MItem)eventItem.Properties[
							M_EVENT_PROPERTY_ITEM, M_DATASTORE_EVENT_NS];

					if (item.GUID == m_strLaunchGuid)
					{
						LaunchPhotos();
					}
				break;
				}
			}
			catch(Exception )
			{
			}
		}

		/// <summary>
		/// Pool-thread work queued by OnPreview. It configures the local generator, fills the
		/// shared SaveSettings with auto-detected aspect and 3GP defaults, builds the movie, then
		/// opens the preview on the UI thread. With no pictures or videos added, nothing further
		/// happens here.
		/// </summary>
		private void CreatePreview(Object obj)
		{
			try
			{
				ConfigureTalmedor((MVPluginServerLib.ITalmedorGenerator)m_spTalmedor);

				uint nNumber = m_spTalmedor.PictureCount + m_spTalmedor.VideoCount;

				if (nNumber > 0)
				{
					Object objSaveSettings = SaveSettings;

					SaveSettings.VideoAspectRatio = VeltaDex.EAspectRatio.eAR_AutoDetect;
					m_spTalmedor.PopulateDefaultSettings(VeltaDex.ETalmedorFormat.eMF_3GP, objSaveSettings);
					m_spTalmedor.MakeTalmedor(objSaveSettings);
					Dispatcher.Invoke(DispatcherPriority.Normal,
						new PreviewTalmedorDelegate(PreviewTalmedor) // handler
						);
				}
			}
			catch (Exception e)
			{
				HandleTalmedorException(e);
			}
		}

		/// <summary>
		/// Keeps the popup's top-left at PanelImage's top-left in screen coordinates.
		/// </summary>
		void MainWindow_LocationChanged(object sender, EventArgs e)
		{
			if (_popPreview != null)
			{
				_popPreview.Top = PanelImage.PointToScreen(new Point(0, 0)).Y;
				_popPreview.Left = PanelImage.PointToScreen(new Point(0, 0)).X;
			}
		}

		/// <summary>
		/// Pool-thread work queued by OnBurn. _burning and UpdateUI disable the editing buttons
		/// before the slow work starts.
		/// </summary>
		private void PreBurnTalmedor(Object obj)
		{
            _burning = true;
			Dispatcher.Invoke(DispatcherPriority.Normal,
                new UpdateUIDelegate(UpdateUI) // handler
				);

			try
			{
				CreateServer();

				ConfigureTalmedor(m_spTalmedorServer);

                // A random name in the temp folder, reused with an .mp4 extension.
                string strPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
				// GetRandomFileName gives a name such as "k3x9q2ab.f1z"; its stem is kept and
				// ".mp4" added, giving "k3x9q2ab.mp4" in the temp folder.
				strPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(strPath),
                    System.IO.Path.GetFileNameWithoutExtension(strPath) + ".mp4");

				Object objSaveSettings = SaveSettings;

				SaveSettings.VideoAspectRatio = VeltaDex.EAspectRatio.eAR_AutoDetect;

				SaveSettings.Filename = strPath;

				// Fills the shared settings with defaults for the 3GP format before the movie is
				// made into the server.
				m_spTalmedorServer.PopulateDefaultSettings(MVPluginServerLib.ETalmedorFormat.eMF_3GP,
					objSaveSettings);
				m_spTalmedorServer.MakeTalmedor(SaveSettings);

				Dispatcher.Invoke(DispatcherPriority.Normal,
					new ShowBurnDlgDelegate(ShowBurnDlg) // handler
					);
			}
			catch (Exception e)
			{
				_burning = false;
				HandleTalmedorException(e);
			}

			// After the burn dialog has been shown, ShowBurnDlg has left the flag set only when it
			// queued a burn, which clears it when done. ShowBurnDlg runs synchronously inside
			// Invoke, so the buttons stay disabled while that dialog is open.
			Dispatcher.Invoke(DispatcherPriority.Normal,
                new UpdateUIDelegate(UpdateUI) // handler
				);
		}

		/// <summary>
		/// Runs on the UI thread. _burning follows the dialog's answer. A chosen burn shows the
		/// burning message with Cancel and progress and queues BurnTalmedor; otherwise the selected
		/// item is previewed again.
		/// </summary>
		private void ShowBurnDlg()
		{
			BurnToDvdDialog dlg = new BurnToDvdDialog(m_spTalmedorServer, SaveSettings);
			dlg.Owner = App.Current.MainWindow;
			dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			dlg.ShowDialog();
			_burning = dlg.BurnTalmedor;

			if ( dlg.BurnTalmedor )
			{
				ShowMessage(LocalizedString.GetString("IDS_VW_BURNING_TALMEDOR"), true);
				ThreadPool.QueueUserWorkItem(new WaitCallback(BurnTalmedor),
					null
					);
			}
			else
			{
				ShowSelectedItem();
			}
		}

		/// <summary>
		/// Burns the movie already made into the server by PreBurnTalmedor, then releases the
		/// server and clears the save prompt. The completion box (type 2) blocks this thread until
		/// it is closed. On an exception the burn dialog is shown again, and its answer decides
		/// _burning.
		/// </summary>
		private void BurnTalmedor(Object obj)
		{
			_burning = true;
			Dispatcher.Invoke(DispatcherPriority.Normal,
                new UpdateUIDelegate(UpdateUI) // handler
				);

			try
			{
				m_spTalmedorServer.BurnTalmedor(SaveSettings);
				FreeServer();
				_promptForSaveOnExit = false;
			    int result = 0;
                ShowMessageBox(LocalizedString.GetString("IDS_BURNING_COMPLETED"), 2, out result);

				Dispatcher.Invoke(DispatcherPriority.Normal,
					new ShowSelectedItemDelegate(ShowSelectedItem) // handler
					);
				_burning = false;
			}
			catch (Exception )
			{
				Dispatcher.Invoke(DispatcherPriority.Normal,
					new ShowBurnDlgDelegate(ShowBurnDlg) // handler
					);
			}
			Dispatcher.Invoke(DispatcherPriority.Normal,
                new UpdateUIDelegate(UpdateUI) // handler
				);
		}

		/// <summary>
		/// Order matters: AddMedia clears the generator before adding the list, and
		/// AddMagicSpotData then adjusts the generator's PhotoData entries by their index into
		/// pictureList.
		/// </summary>
		private void ConfigureTalmedor(MVPluginServerLib.ITalmedorGenerator talmedorGenerator)
		{
			// Set the current style
			talmedorGenerator.CurrentStyle = _currentStyle;

			// Add the media.
			AddMedia(talmedorGenerator);

			AddMagicSpotData(talmedorGenerator);

			// Set cut scene information.
			talmedorGenerator.TitleInfo = _titleInfo;
			talmedorGenerator.CreditsInfo = _creditsInfo;
		}

		/// <summary>
		/// Counts list items as images or, when IsImage is false, videos, and music as 0 or 1; e.g.
		/// 40 images, 2 videos and music give (40, 2, 1). A nonzero level from the generator shows
		/// the limit box (type 1) and returns true.
		/// </summary>
		private bool TestMediaLimit(MVPluginServerLib.ITalmedorGenerator talmedorGenerator)
		{
			int needLevel = 0;
			int curImageCount = 0;
			int curVideoCount = 0;
			int curMusicCount = 0;
            bool overLimit = false;

			foreach (ImageListItem media in pictureList)
			{
				if (media.IsImage)
				{
					curImageCount ++;
				}
				else
				{
					curVideoCount ++;
				}
			}

			if (_strMusic.Length>0)
			{
				curMusicCount ++;
			}

			talmedorGenerator.TestInputLimit(out needLevel, curImageCount, curVideoCount, curMusicCount);

			if (needLevel != 0)
			{
				int out_result= 0;
				this.ShowMessageBox(LocalizedString.GetString("IDS_TALMEDOR_LIMIT_MEDIA"),1, out out_result);
	            overLimit = true;
			}

			return overLimit;
		}

		/// <summary>
		/// ClearAll first, so configuring the same generator again does not add media twice.
		/// </summary>
		private void AddMedia(MVPluginServerLib.ITalmedorGenerator talmedorGenerator)
		{
            talmedorGenerator.ClearAll();
            bool isFreeLevelSoTest = TestMediaLimit(talmedorGenerator);

			int iImageCount = 0;
			int iVideoUsedCount= 0;

			foreach (ImageListItem media in pictureList)
			{
				if (media.IsImage)
				{
					// Over the limit, only the first 30 images and first 3 videos in list order
					// are added; with 40 images, images 31 to 40 are left out. Music is added last
					// in either case.
					if (!isFreeLevelSoTest || iImageCount < 30)
					{
						talmedorGenerator.AddMedia(media.Path);
                        ++iImageCount;
					}
				}
				else
				{
					if (!isFreeLevelSoTest || iVideoUsedCount < 3)
					{
						talmedorGenerator.AddMedia(media.Path);
						++iVideoUsedCount;
					}
				}
			}

			if (_strMusic.Length>0)
			{
				talmedorGenerator.AddMedia(_strMusic);
			}
		}

		/// <summary>
		/// For each PhotoData entry whose MediaIdx points at a list item marked Manual, copies that
		/// item's From and To rectangles into a two-entry clip list and marks the entry as modified
		/// with an in-and-out target. The count check skips indices beyond the list.
		/// </summary>
		private void AddMagicSpotData(MVPluginServerLib.ITalmedorGenerator talmedorGenerator)
		{
			LBEnumLib.LBNormalObjectEnum pEnum = (LBEnumLib.LBNormalObjectEnum)talmedorGenerator.PhotoData;
			for (int i = 0; i < pEnum.GetCount(); ++i)
			{
				VeltaDex.MVPhotoData data = (VeltaDex.MVPhotoData)pEnum.GetAt(i);
				int nMediaIdx = data.MediaIdx;

				if (pictureList.Count > nMediaIdx && pictureList[nMediaIdx].Manual)
				{
					LBEnumLib.LBNormalObjectEnum pEnumClip = new LBEnumLib.LBNormalObjectEnumClass();
					VeltaDex.MVRet spClipFrom = new VeltaDex.MVRetClass();
					VeltaDex.MVRet spClipTo = new VeltaDex.MVRetClass();
					spClipFrom.xPos = pictureList[data.MediaIdx].ClipDataFrom.xPos;
					spClipFrom.yPos = pictureList[data.MediaIdx].ClipDataFrom.yPos;
					spClipFrom.Width = pictureList[data.MediaIdx].ClipDataFrom.Width;
					spClipFrom.Height = pictureList[data.MediaIdx].ClipDataFrom.Height;

					spClipTo.xPos = pictureList[data.MediaIdx].ClipDataTo.xPos;
					spClipTo.yPos = pictureList[data.MediaIdx].ClipDataTo.yPos;
					spClipTo.Width = pictureList[data.MediaIdx].ClipDataTo.Width;
					spClipTo.Height = pictureList[data.MediaIdx].ClipDataTo.Height;

					pEnumClip.Add(spClipFrom);
					pEnumClip.Add(spClipTo);
					data.NormClips = pEnumClip;

					data.ModifiedClips = 1;
					data.ModifiedTargetSelect = 1;
					data.TargetType = VeltaDex.EImageTargetType.eIT_In_And_Out;
				}
			}
			// The changed enumeration is written back to the generator's PhotoData.
			talmedorGenerator.PhotoData = pEnum;

		}

		/// <summary>
		/// Asks only when there are pictures and unsaved changes. On Yes the close is left to
		/// SaveComplete; if the save or file dialog is cancelled, the window stays open.
		/// </summary>
		private void OnClose(object sender, EventArgs e)
		{
			if (_promptForSaveOnExit && pictureList.Count>0)
			{
				NMessageBoxResult result = NMessageBox.Show(this,
					LocalizedString.GetString("IDS_WANT_SAVEMUVEE"),
					LocalizedString.GetString("IDS_BASIC_APPTITLE"),
					NMessageBoxButtons.YesNo,
					NMessageBoxIcon.Information,
					NMessageBoxDefaultButton.FirstButton);

				if (result == NMessageBoxResult.Yes)
				{
					this._closeAfterSave = true;
					this.OnSave(null, null);
				}
				else
				{
					StopPreview();
					base.Close();
				}
			}
			else
			{
				StopPreview();
				base.Close();
			}
		}

		/// <summary>
		/// The save dialog gives the format and aspect ratio; the format chooses the file filter,
		/// and MPEG4 and any unlisted format share the MPEG4 filter.
		/// </summary>
		private void OnSave(object sender, EventArgs e)
		{
			try
			{
				SaveDialog dlgSave = new SaveDialog(m_spTalmedor);
				dlgSave.Owner = App.Current.MainWindow;
				dlgSave.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				dlgSave.ShowDialog();

				if ( dlgSave.SaveTalmedor )
				{
					SaveFileDialog saveFileDlg = new SaveFileDialog();
					saveFileDlg.InitialDirectory = System.Environment.GetFolderPath(
						System.Environment.SpecialFolder.Personal);

					// Based on Dropdown selection set filter.
					switch( dlgSave.Format )
					{
					case (VeltaDex.ETalmedorFormat.eMF_3GP):
						saveFileDlg.Filter = LocalizedString.GetString("IDS_SAVE_3GP_FILTER");
						break;

					case (VeltaDex.ETalmedorFormat.eMF_MPG_NTSC):
					case (VeltaDex.ETalmedorFormat.eMF_MPG_PAL):
						saveFileDlg.Filter = LocalizedString.GetString("IDS_SAVE_MPG_FILTER");
						break;

					case (VeltaDex.ETalmedorFormat.eMF_MPEG4_NTSC):
					case (VeltaDex.ETalmedorFormat.eMF_MPEG4_PAL):

					default:
						saveFileDlg.Filter = LocalizedString.GetString("IDS_SAVE_MPEG4_FILTER");
						break;
					}

					// Only once the user has chosen a file is the server created and configured on
					// the UI thread. The slow render and save are then handed to CreateTalmedor on
					// the thread pool.
					if (saveFileDlg.ShowDialog().Value)
					{
						CreateServer();

						ConfigureTalmedor(m_spTalmedorServer);

						Object objSaveSettings = SaveSettings;

						SaveSettings.VideoAspectRatio = dlgSave.AspectRatio;

						SaveSettings.Filename = saveFileDlg.FileName;

						m_spTalmedorServer.PopulateDefaultSettings((MVPluginServerLib.ETalmedorFormat)dlgSave.Format,
							objSaveSettings);
						String strMessage = LocalizedString.GetString("IDS_VW_SAVING_TALMEDOR");
						// "%s" in the localized text is replaced by the chosen file's name.
						ShowMessage(strMessage.Replace("%s", System.IO.Path.GetFileName(SaveSettings.Filename)), true);
						ThreadPool.QueueUserWorkItem(new WaitCallback(CreateTalmedor),
							null
							);
					}
				}
			}
			catch (Exception i)
            {
                HandleTalmedorException(i);
            }
		}

		/// <summary>
		/// Only the server generator can be cancelled, so this affects a save or burn but not a
		/// preview, which uses the local generator.
		/// </summary>
		private void OnClickCancel(object sender, EventArgs e)
		{
            if (null != m_spTalmedorServer)
            {
                m_spTalmedorServer.Cancel();
            }
		}

		private void OnPreview(object sender, EventArgs e)
		{
			ShowMessage(LocalizedString.GetString("IDS_VW_CONSTRUCT_TALMEDOR"), false);
			ThreadPool.QueueUserWorkItem(new WaitCallback(CreatePreview), null);
		}

		/// <summary>
		/// The filter is built from the local generator's picture and video extensions; for eAudio,
		/// continue also skips the trailing "|".
		/// </summary>
		private void OnAddPicture(object sender, EventArgs e)
		{
			try
			{
				// Configure open file dialog box
				Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
				dlg.CheckFileExists = true;
				dlg.CheckPathExists = true;

				// Get supported file extensions from Talmedor Dll
				string strFilter = "";
				string strFilterAll = "All files|";

				for (VeltaDex.EMediaType eType = VeltaDex.EMediaType.ePicture;
					eType <= VeltaDex.EMediaType.eAudio; ++eType)
				{
					int iCount = m_spTalmedor.get_FileExtensionCount(eType);

					switch (eType)
					{
					case VeltaDex.EMediaType.ePicture:
						strFilter += "Image files|";
						break;

					case VeltaDex.EMediaType.eVideo:
						strFilter += "Video files|";
						break;

					case VeltaDex.EMediaType.eAudio:
						continue;
					}

					for (int iIndex = 0; iIndex < iCount; ++iIndex)
					{
						String strPattern = "*." + m_spTalmedor.get_FileExtension(eType, iIndex) + ";";
						strFilter += strPattern;
						strFilterAll += strPattern;
					}
					strFilter += "|";
				}

				string strLoadFilter = strFilter + strFilterAll;
				// Example: picture extensions jpg and png, video wmv give "Image
				// files|*.jpg;*.png|Video files|*.wmv|All files|*.jpg;*.png;*.wmv;". The final ";"
				// stays because no "|" follows it.
				strLoadFilter = strLoadFilter.Replace(";|", "|");
				dlg.Filter = strLoadFilter;

				// set default as any media files

				dlg.FilterIndex = 3;
				dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
				dlg.Multiselect = true;

				// Show open file dialog box
				Nullable<bool> result = dlg.ShowDialog();

				// True only when the dialog returned true, i.e. the user confirmed.
				if ( result.GetValueOrDefault() && result.HasValue)
				{
					// Open document
					string[] filenames = dlg.FileNames;

					foreach(string filename in filenames)
					{
						pictureList.Add(new ImageListItem(filename, "", null));

						_promptForSaveOnExit = true;
					}
				}

				UpdateUI();
			}
			catch (Exception exception)
			{
				CGeneralUtils.DisplayErrorMessage(exception);
			}
		}

		/// <summary>
		/// The selection is copied first, because removing items from the bound list changes
		/// SelectedItems while it would still be enumerated.
		/// </summary>
		private void OnDeletePicture(object sender, EventArgs e)
		{
			try
			{
				List<ImageListItem> lstItemsToDelete = new List<ImageListItem>();

				foreach (ImageListItem item in listBoxPictures.SelectedItems)
				{
					if (item!=null)
					{
						lstItemsToDelete.Add(item);
					}
				}

				if (lstItemsToDelete.Count>0)
				{
					string strMessage = "";

					// Generate intended message
					if (lstItemsToDelete.Count == 1)
					{
						strMessage = String.Format(LocalizedString.GetString("IDS_DELETION_ITEM_CONF_ONE"),System.IO.Path.GetFileName(lstItemsToDelete[0].Path));
					}
					else if (lstItemsToDelete.Count>1)
					{
						strMessage = String.Format(LocalizedString.GetString("IDS_DELETION_CONF_MANY"), lstItemsToDelete.Count);
					}

					// Show confirm delete
					NMessageBoxResult result = NMessageBox.Show(this,
						strMessage,
						LocalizedString.GetString("IDS_BASIC_APPTITLE"),
						NMessageBoxButtons.YesNo);

					// As listbox items are bound to Image list
					// Remove item from the Image list
					if (result == NMessageBoxResult.Yes)
					{
						foreach (ImageListItem item in lstItemsToDelete)
						{
							if (item!=null)
							{
								pictureList.Remove(item);
							}
						}

						_promptForSaveOnExit = true;

						// With no pictures left, the style handler runs again, so the preview
						// falls back to the selected style.
						if (pictureList.Count == 0)
						{
							OnSelectedStyleChanged(null, null);
						}

						UpdateUI();
					}
				}
			}
			catch (Exception )
			{
			}
		}

		/// <summary>
		/// Same filter building as OnAddPicture, but only audio extensions are kept, giving "Music
		/// files|...|All files|...". Single selection, so the one chosen file becomes the music and
		/// its name the label text.
		/// </summary>
		private void OnAddMusic(object sender, EventArgs e)
		{
			try
			{
				// Configure open file dialog box
				Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
				dlg.CheckFileExists = true;
				dlg.CheckPathExists = true;

				// Get supported file extensions from Talmedor Dll
				string strFilter = "";
				string strFilterAll = "All files|";

				for (VeltaDex.EMediaType eType = VeltaDex.EMediaType.ePicture;
					eType <= VeltaDex.EMediaType.eAudio; ++eType)
				{
					int iCount = m_spTalmedor.get_FileExtensionCount(eType);

					switch (eType)
					{
					case VeltaDex.EMediaType.ePicture:
						continue;

					case VeltaDex.EMediaType.eVideo:
						continue;

					case VeltaDex.EMediaType.eAudio:
						strFilter += "Music files|";
						break;
					}

					for (int iIndex = 0; iIndex < iCount; ++iIndex)
					{
						String strPattern = "*." + m_spTalmedor.get_FileExtension(eType, iIndex) + ";";
						strFilter += strPattern;
						strFilterAll += strPattern;
					}
					strFilter += "|";
				}

				string strLoadFilter = strFilter + strFilterAll;
				strLoadFilter = strLoadFilter.Replace(";|", "|");
				dlg.Filter = strLoadFilter;
				// set default as any media files

				dlg.FilterIndex = 3;
				dlg.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
				dlg.Multiselect = false;

				// Show open file dialog box
				Nullable<bool> result = dlg.ShowDialog();

				if ( result.GetValueOrDefault() && result.HasValue)
				{
					// Open document
					string[] filenames = dlg.FileNames;

					foreach(string filename in filenames)
					{
						labelMusic.Content = System.IO.Path.GetFileName(filename);
						_strMusic = filename;

					}
					_promptForSaveOnExit = true;
				}

				UpdateUI();
			}
			catch (Exception exception)
			{
				CGeneralUtils.DisplayErrorMessage(exception);
			}
		}

		/// <summary>
		/// The DataContext is cleared while CGeneralUtils.Shuffle works on pictureList by ref, and
		/// set again afterwards to the field's current list.
		/// </summary>
		private void OnShuffle(object sender, EventArgs e)
		{
            // Remove the data source for ListView
            this.listBoxPictures.DataContext = null;
			// Shuffle the pictures
            CGeneralUtils.Shuffle(ref pictureList);
			// Set the selected index to 0
			this.listBoxPictures.SelectedIndex = 0;
			// Set the DataContext again for the ListView
			this.listBoxPictures.DataContext = this.pictureList;
			this._promptForSaveOnExit = true;
		}

		/// <summary>
		/// The dialog receives the current cut scenes and settings and its results replace them;
		/// assigning SaveSettings a null would mean defaults on next read.
		/// </summary>
		private void OnClickSettings(object sender, EventArgs e)
		{
			SettingsDialog dlgSetting = new SettingsDialog(m_spTalmedor);
			dlgSetting.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			dlgSetting.CreditsInfo = _creditsInfo;
			dlgSetting.TitleInfo = _titleInfo;
			dlgSetting.SaveSettings = SaveSettings;
			dlgSetting.Owner = App.Current.MainWindow;
			dlgSetting.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			dlgSetting.ShowDialog();

			_creditsInfo = dlgSetting.CreditsInfo;
			_titleInfo = dlgSetting.TitleInfo;
            SaveSettings = dlgSetting.SaveSettings;
		}

		/// <summary>
		/// Runs on the save worker: makes the movie into the server and then writes it with the
		/// same settings object; exceptions propagate to CreateTalmedor.
		/// </summary>
		private void SaveTalmedor(object objSettings)
		{
			m_spTalmedorServer.MakeTalmedor(objSettings);
			m_spTalmedorServer.SaveTalmedorEx(objSettings);
		}

		/// <summary>
		/// The confirmation shows the full music path. On Yes, ShowSelectedItem first switches the
		/// preview back to the selected picture, then the label and path are reset.
		/// </summary>
		private void OnDeleteMusic(object sender, EventArgs e)
		{
            string strMessage = String.Format(
            LocalizedString.GetString("IDS_DELETION_ITEM_CONF_ONE"), _strMusic);

			NMessageBoxResult result = NMessageBox.Show(this,
				strMessage,
				LocalizedString.GetString("IDS_BASIC_APPTITLE"),
				NMessageBoxButtons.YesNo);

			if (result == NMessageBoxResult.Yes)
			{
				this.ShowSelectedItem();
				labelMusic.Content = LocalizedString.GetString("IDS_SEL_MUSIC_DLGTITLE");
			    _strMusic = "";
                UpdateUI();
			}
		}

		/// <summary>
		/// The dialog edits the same items; its list then replaces pictureList and is rebound, and
		/// AddMagicSpotData later reads their Manual flags and clip rectangles.
		/// </summary>
		private void OnMagicSpot(object sender, EventArgs e)
		{

			if ( UpgradeHelper.AllowMagicSpot(m_spTalmedor) )
			{
				MagicSpotDialog dialog = new MagicSpotDialog();
				dialog.Items = this.pictureList;

				dialog.Owner = App.Current.MainWindow;
				dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				dialog.ShowDialog();

				this.pictureList = dialog.Items;
				this.listBoxPictures.DataContext = this.pictureList;

			}
		}

		/// <summary>
		/// Opens the generator's style upgrade URL with the shell after the warning is
		/// acknowledged; any failure is swallowed.
		/// </summary>
		private void OnAddStyle(object sender, EventArgs e)
		{
			try
			{
				if ( NMessageBox.Show(this,
					LocalizedString.GetString("IDS_MUVEEWEB_WARNING"),
					LocalizedString.GetString("IDS_BASIC_APPTITLE"),
					NMessageBoxButtons.OK)
					== NMessageBoxResult.OK )
				{
					string strURL = ((VeltaDex.ITalmedorGenerator)m_spTalmedor).GetStyleUpgradeURL();

					ProcessStartInfo si = new ProcessStartInfo(strURL);

					si.UseShellExecute = true;
					si.Verb = "open";

					Process.Start(si);
				}
			}
			catch(Exception )
			{
			}
		}

		/// <summary>
		/// Shows the burning message with Cancel and progress, then hands the slow part to
		/// PreBurnTalmedor on the thread pool.
		/// </summary>
		private void OnBurn(object sender, EventArgs e)
		{
			if ( UpgradeHelper.AllowBurnToDvd(m_spTalmedor) )
			{
				ShowMessage(LocalizedString.GetString("IDS_VW_BURNING_TALMEDOR"), true);
				ThreadPool.QueueUserWorkItem(new WaitCallback(PreBurnTalmedor),
					null
					);
			}
		}


		/// <summary>
		/// With a server present, its LastError goes to ShowErrorMessage and the server is
		/// released; otherwise the exception goes to ShowException. Both end in ShowSelectedItem,
		/// leaving the wait panel for the selected item's preview.
		/// </summary>
		private void HandleTalmedorException(Exception e)
		{
			if (null != m_spTalmedorServer)
			{
				Dispatcher.Invoke(DispatcherPriority.Normal,
					new ShowErrorMessageDelegate(ShowErrorMessage), // handler
					m_spTalmedorServer.LastError                     // parameter
					);

				FreeServer();
			}
			else
			{
				Dispatcher.Invoke(DispatcherPriority.Normal,
					new ShowExceptionDelegate(ShowException), // handler
					e                                       // parameter
					);
			}
		}

		private void ShowException(Exception e)
		{
            ShowSelectedItem();
		}

		private void ShowErrorMessage(string error)
		{
			ShowSelectedItem();
		}

		/// <summary>
		/// With a selection, previews it; with none but items present, selecting index 0 raises
		/// OnSelectedPictureChanged; with an empty list, an empty path shows the empty image panel.
		/// </summary>
		private void ShowSelectedItem()
		{
			ImageListItem selection = (ImageListItem) listBoxPictures.SelectedItem;

			if (selection != null)
			{
				PreviewImageVideoOrMusic(selection.Path);
			}
			else
			{
				if (listBoxPictures.Items.Count>0)
				{
					listBoxPictures.SelectedIndex = 0;
				}
				else
				{
					PreviewImageVideoOrMusic("");
				}
			}
		}

		/// <summary>
		/// Stops any video, music or popup preview first, then shows only the image panel. A
		/// missing file leaves the previous image source in place.
		/// </summary>
		private void ShowImage(string strPath)
		{
			ClearVideoSource();
			OnMusicLostFocus();
			StopPreview();

			PanelWait.Visibility = Visibility.Hidden;
			PanelVideo.Visibility = Visibility.Hidden;
			PanelImage.Visibility = Visibility.Visible;

			if (null != imageWindow && File.Exists(strPath))
			{
				imageWindow.ImageSource = new
					System.Windows.Media.Imaging.BitmapImage(new Uri(strPath));
			}

			UpdateUI();
		}

		/// <summary>
		/// Runs on the UI thread after a save. When the close prompt chose saving, OnClose runs
		/// again and now closes, because CreateTalmedor has cleared _promptForSaveOnExit.
		/// </summary>
		private void SaveComplete(string strPath)
		{
			ClearVideoSource();

			StopPreview();

			PanelWait.Visibility = Visibility.Hidden;
			PanelVideo.Visibility = Visibility.Visible;
			PanelImage.Visibility = Visibility.Hidden;

			ShowSelectedItem();

			UpdateUI();

			if (_closeAfterSave)
			{
				OnClose(null,null);
			}
		}

		/// <summary>
		/// SetMediaSource also stops any pending style-preview timer before playing.
		/// </summary>
		private void ShowVideo(string strPath)
		{
			OnMusicLostFocus();
			StopPreview();

			PanelWait.Visibility = Visibility.Hidden;
			PanelVideo.Visibility = Visibility.Visible;
			PanelImage.Visibility = Visibility.Hidden;

			SetMediaSource(strPath);

			UpdateUI();
		}

		/// <summary>
		/// Scrubbing is turned off for audio; ClearVideoSource turns it back on.
		/// </summary>
		private void ShowMusic(string strPath)
		{
			StopPreview();

			PanelWait.Visibility = Visibility.Hidden;
			PanelVideo.Visibility = Visibility.Visible;
			PanelImage.Visibility = Visibility.Hidden;

			mediaPlayer.ScrubbingEnabled = false;
			SetMediaSource(strPath);

			UpdateUI();
		}

		/// <summary>
		/// Tick handler of the style timer. SetMediaSource stops that timer, so it fires only once.
		/// </summary>
		private void ShowVideo(object sender, EventArgs e)
		{
			ShowVideo( (string)_dispatcherTimer.Tag );
		}

		/// <summary>
		/// Resets the progress bar, stops all playback and shows the wait panel; Cancel and the
		/// progress bar appear only for save and burn.
		/// </summary>
		private void ShowMessage(string strMessage, bool bShowCancelAndProgress)
		{
			progressBar.Value = 0;
			ClearVideoSource();
			StopPreview();

			PanelWait.Visibility = Visibility.Visible;
			PanelVideo.Visibility = Visibility.Hidden;
			PanelImage.Visibility = Visibility.Hidden;

			if (bShowCancelAndProgress)
			{
				buttonCancel.Visibility = Visibility.Visible;
				progressBar.Visibility = Visibility.Visible;
			}
			else
			{
				buttonCancel.Visibility = Visibility.Hidden;
				progressBar.Visibility = Visibility.Hidden;
			}

			textMessage.Content = strMessage;

			UpdateUI();
		}

		/// <summary>
		/// Hides all three panels and places a popup window of PanelVideo's size over the preview
		/// area, holding a PreviewGenerator that plays the local generator's movie. The volume
		/// slider's 0 to 1 value is scaled to an integer, e.g. 0.5 gives 50.
		/// </summary>
		private void PreviewTalmedor()
		{
			ClearVideoSource();

			PanelWait.Visibility = Visibility.Hidden;
			PanelVideo.Visibility = Visibility.Hidden;
			PanelImage.Visibility = Visibility.Hidden;

			_popPreview = new PreviewDialog();
			_popPreview.Top = PanelImage.PointToScreen(new Point(0, 0)).Y;
			_popPreview.Left = PanelImage.PointToScreen(new Point(0, 0)).X;
			_popPreview.Height = PanelVideo.ActualHeight;
			_popPreview.Width = PanelVideo.ActualWidth;

			_popPreview.Child = new PreviewGenerator(m_spTalmedor, (int)PanelVideo.ActualWidth, (int)PanelVideo.ActualHeight);
			_popPreview.Owner = this;
			_popPreview.Show();
			videoSlider.Maximum = m_spTalmedor.MadeMoveeLength;

			if (!muteContentControl.IsMuted)
			{
				((PreviewGenerator)_popPreview.Child).Volume = (int)(volumeSlider.Value * 100);
			}
			else
			{
				((PreviewGenerator)_popPreview.Child).Volume = 0;
			}

			UpdateUI();
            PlayMedia();
		}

		/// <summary>
		/// Stops the popup's generator, detaches it, and closes and drops the popup.
		/// </summary>
		private void StopPreview()
		{
			if (_popPreview != null)
			{
				((PreviewGenerator)_popPreview.Child).Stop();
				_popPreview.Child = null;
				_popPreview.Hide();
				_popPreview.Close();
				_popPreview = null;
			}
		}

		/// <summary>
		/// While burning, all editing buttons listed here are disabled. Otherwise they need at
		/// least one picture, and music delete needs the music file to exist. Media controls show
		/// while the video panel or the popup is visible.
		/// </summary>
		private void UpdateUI()
		{
			if (_burning)
			{
				buttonMagicSpot.IsEnabled = false;
				buttonDeletePicture.IsEnabled = false;
				buttonDeleteMusic.IsEnabled = false;
				buttonBurn.IsEnabled = false;
				buttonSave.IsEnabled = false;
				buttonPreview.IsEnabled = false;
				buttonShuffle.IsEnabled = false;
				buttonSettings.IsEnabled = false;
			}
			else
			{
				buttonMagicSpot.IsEnabled = pictureList.Count > 0;
				buttonDeletePicture.IsEnabled = pictureList.Count > 0;
				buttonDeleteMusic.IsEnabled = File.Exists(this._strMusic);

				buttonBurn.IsEnabled = pictureList.Count > 0;
				buttonSave.IsEnabled = pictureList.Count > 0;
				buttonPreview.IsEnabled = pictureList.Count > 0;
				buttonShuffle.IsEnabled = pictureList.Count > 0;
				buttonSettings.IsEnabled = pictureList.Count > 0;
			}

			if (PanelVideo.Visibility == Visibility.Visible || _popPreview != null)
			{
				videoSlider.Visibility = Visibility.Visible;
				volumeSlider.Visibility = Visibility.Visible;
				playButton.Visibility = Visibility.Visible;
				stopButton.Visibility = Visibility.Visible;
				muteButton.Visibility = Visibility.Visible;
			}
			else
			{
				videoSlider.Visibility = Visibility.Hidden;
				volumeSlider.Visibility = Visibility.Hidden;
				playButton.Visibility = Visibility.Hidden;
				stopButton.Visibility = Visibility.Hidden;
				muteButton.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// An empty path shows the selected item instead; with an empty list that path goes through
		/// ShowImage, not back here, so it does not loop. A file that does not exist leaves the
		/// player unchanged.
		/// </summary>
		private void SetMediaSource(string strPath)
		{
			if (_dispatcherTimer != null)
			{
				_dispatcherTimer.Stop();
				_dispatcherTimer = null;
			}
			if (strPath.Length > 0)
			{
				if (mediaPlayer != null)
				{
					if (System.IO.File.Exists(strPath))
					{
						mediaPlayer.Source = new Uri(strPath, UriKind.Absolute);
						if (!muteContentControl.IsMuted)
						{
							// MediaElement volume runs from 0 to 1, the same range as the slider.
							mediaPlayer.Volume = volumeSlider.Value;
						}
						else
						{
							mediaPlayer.Volume = 0.0;
						}
						PlayMedia();
					}
				}
			}
			else
			{
				ShowSelectedItem();
			}

		}

		/// <summary>
		/// Starts the player and any popup preview, plus the 100 ms position polling.
		/// </summary>
		private void PlayMedia()
		{
			if (mediaPlayer != null)
			{
				mediaPlayer.Play();
			}

			if (_popPreview != null)
			{
				((PreviewGenerator)_popPreview.Child).Play();
			}

			progressTimer.Start();
			playContentControl.IsPlaying = true;
		}

		/// <summary>
		/// Stops playback and the polling, and rewinds the slider.
		/// </summary>
		private void StopVideo()
		{
			if (mediaPlayer != null)
			{
				mediaPlayer.Stop();
			}

			if (_popPreview != null)
			{
				((PreviewGenerator)_popPreview.Child).Stop();
			}
			progressTimer.Stop();
			videoSlider.Value = 0;

			playContentControl.IsPlaying = false;
		}

		/// <summary>
		/// The progress timer keeps running while paused, so the slider still follows the position.
		/// </summary>
		private void PauseVideo()
		{
			if (mediaPlayer != null)
			{
				mediaPlayer.Pause();
			}

			if (_popPreview != null)
			{
				((PreviewGenerator)_popPreview.Child).Pause();
			}

			playContentControl.IsPlaying = false;
		}

		/// <summary>
		/// Stops playback, cancels a pending style preview and empties the player.
		/// </summary>
		private void ClearVideoSource()
		{
			StopVideo();

			if (_dispatcherTimer != null)
			{
				_dispatcherTimer.Stop();
				_dispatcherTimer = null;
			}

			mediaPlayer.ScrubbingEnabled = true;
			mediaPlayer.Source = null;
		}

		/// <summary>
		/// Slider maximum in milliseconds, matching UpdateSlider and SeekToMediaPosition; 2.5
		/// minutes gives 150000.
		/// </summary>
		private void MediaOpened(object sender, EventArgs e)
		{
			Duration duration = mediaPlayer.NaturalDuration;

			if (duration.HasTimeSpan)
				videoSlider.Maximum = mediaPlayer.NaturalDuration.TimeSpan.TotalMilliseconds;
		}

		/// <summary>
		/// Toggles between pause and play according to the play button's state.
		/// </summary>
		private void OnMediaPlay(object sender, EventArgs e)
		{
			try
			{
                if (mediaPlayer != null)
				{
					if (playContentControl.IsPlaying)
					{
						PauseVideo();
					}
					else
					{
						PlayMedia();
					}
				}
			}
			catch (Exception )
			{
			}
		}

		private void OnMediaStop(object sender, EventArgs e)
		{
			try
			{
				if (mediaPlayer != null)
				{
					StopVideo();
				}
			}
			catch (Exception )
			{
			}
		}

		/// <summary>
		/// Muting sets both outputs to 0 and locks the slider; unmuting restores the slider's
		/// value, scaled by 100 for the popup.
		/// </summary>
		private void OnMediaMute(object sender, EventArgs e)
		{
			muteContentControl.IsMuted = !muteContentControl.IsMuted;

			if (muteContentControl.IsMuted)
			{
				if (mediaPlayer != null)
				{
					mediaPlayer.Volume = 0.0;
				}
				if (_popPreview != null)
				{
					((PreviewGenerator)_popPreview.Child).Volume = 0;
				}
				volumeSlider.IsEnabled = false;
			}
			else
			{
				if (mediaPlayer != null)
				{
					mediaPlayer.Volume = volumeSlider.Value;
				}
				if (_popPreview != null)
				{
					((PreviewGenerator)_popPreview.Child).Volume = (int)(volumeSlider.Value * 100);
				}
				volumeSlider.IsEnabled = true;
			}
		}

		private void MediaEnded(object sender, RoutedEventArgs e)
		{
			StopVideo();
		}

		/// <summary>
		/// Skipped while the left mouse button is down, so a drag of the slider is not overwritten.
		/// For the popup it also stops playback once the preview reports that it is done.
		/// </summary>
		private void UpdateSlider()
		{
			if (_popPreview != null)
			{
				if (Mouse.LeftButton != MouseButtonState.Pressed)
				{
					videoSlider.Value = ((PreviewGenerator)_popPreview.Child).Position;
					if (((PreviewGenerator)_popPreview.Child).IsPreviewDone)
					{
						StopVideo();
					}
				}
			}
			else if (mediaPlayer != null && Mouse.LeftButton != MouseButtonState.Pressed)
			{
				videoSlider.Value = mediaPlayer.Position.TotalMilliseconds;
			}
		}

		/// <summary>
		/// Runs on a timer thread and marshals the slider update to the UI thread.
		/// </summary>
		void progressTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			Dispatcher.Invoke(DispatcherPriority.Normal,
				new UpdateSliderDelegate(UpdateSlider) // handler
				);
		}

		/// <summary>
		/// Seeks only while the left button is down, so the value changes made by UpdateSlider
		/// never seek. For the player, 150000 becomes a TimeSpan of 2 minutes 30 seconds.
		/// </summary>
		private void SeekToMediaPosition(object sender, RoutedPropertyChangedEventArgs<double> args)
		{


			if (Mouse.LeftButton == MouseButtonState.Pressed)
			{
				if (_popPreview != null)
				{
					((PreviewGenerator)_popPreview.Child).Position = videoSlider.Value;
				}
				else
				{
					int milli = (int)videoSlider.Value;
					TimeSpan ts = new TimeSpan(0, 0, 0, 0, milli);

					if (mediaPlayer != null)
					{
						mediaPlayer.Position = ts;
					}
				}
			}
		}

		/// <summary>
		/// Applies the slider to both outputs, scaled by 100 for the popup.
		/// </summary>
		private void VolumeChanged(object sender, RoutedPropertyChangedEventArgs<double> args)
		{
			if (mediaPlayer != null)
			{
				mediaPlayer.Volume = volumeSlider.Value;
			}
			if (_popPreview != null)
			{
				((PreviewGenerator)_popPreview.Child).Volume = (int)(volumeSlider.Value * 100);
			}

		}

		#endregion PopulateUI
	} // Class MainWindow
} // namespace ElteVia

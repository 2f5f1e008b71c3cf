/*
 * Collects disc-burning options: the constructor fills the burner, theme and TV-system lists from
 * the generator, shows the made length and preloads title and name from the settings object.
 * ClickOK writes the chosen values back into that same settings object and sets the flag read
 * through BurnTalmedor, while ClickCancel clears it, so callers check BurnTalmedor once the dialog
 * has closed.
 */
namespace ElteVia
{
	using System;
	using System.Windows;
	using System.IO;
	using MVPluginServerLib;

	using LBEnumLib;
	using VeltaDex;
	using Nokia.PCFramework.UI.Windows;

	public partial class BurnToDvdDialog : NDialog
	{
		private MVPluginServerLib.ITalmedorGenerator _talmedor;
		private LBNormalObjectEnum _enumBurners;
		private LBNormalObjectEnum _enumThemes;
		private ITalmedorSaveSettings _settings;
		private bool _burnTalmedor;

		public BurnToDvdDialog(MVPluginServerLib.ITalmedorGenerator talmedor, VeltaDex.TalmedorSaveSettingsClass settings)
		{
			this._talmedor = talmedor;
			this._settings = settings;

			// Must run before the Load methods, which fill the combo boxes created here.
			InitializeComponent();

			LoadBurners();
			LoadThemes();
			LoadTVSystems();

			// Calculate length of made talmedor
			int nSecs = (int)talmedor.MadeMoveeLength%60;
			// With a length of 125, nSecs is 5 and this gives (125 - 5) / 60 = 2 minutes.
			int nMins = ((int)talmedor.MadeMoveeLength-nSecs)/60;
			labelDuration2.Content = string.Format("{0} min {1} secs", nMins, nSecs);

			// Initialize the dialog
			textTitle.Text = this._settings.DiskTitle;
			textName.Text = this._settings.DiskName;
		}

		private void LoadThemes()
		{
			// Get list of themes from what is supported on this system
			_enumThemes = _talmedor.Themes as LBNormalObjectEnum;
			if (_enumThemes != null)
			{
				// Add all themes into the combo box
				for (int i=0; i<_enumThemes.GetCount(); i++)
				{
					VeltaDex.MVTheme theme = _enumThemes.GetAt(i) as VeltaDex.MVTheme;
					comboThemes.Items.Add(theme.LocalName); 
				}

				// Only the first theme's sample image is shown, and the images stay unchanged if
				// that file does not exist.
				if (_enumThemes.GetCount() > 0)
				{
					VeltaDex.MVTheme theme = _enumThemes.GetAt(0) as VeltaDex.MVTheme;
					if (File.Exists(theme.SampleImage))
					{
						// Set first theme's image on dialog
						this.imageTheme.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(theme.SampleImage));
						this.imageTheme2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(theme.SampleImage));
					}
					comboThemes.SelectedIndex = 0;
				}
			}
		}
		
		private void LoadBurners()
		{
			// Get list of burners from what is supported on this system
			_enumBurners = _talmedor.Burners as LBNormalObjectEnum;
			if (_enumBurners != null)
			{
				// Add all burners into the combo box
				for (int i=0; i<_enumBurners.GetCount(); i++)
				{
					VeltaDex.MVBurner burner = _enumBurners.GetAt(i) as VeltaDex.MVBurner;
					comboBurners.Items.Add(burner.Name); 
				}

				comboBurners.SelectedIndex = 0;
			}
		}

		private void LoadTVSystems()
		{
			comboTVSystem.Items.Add("PAL");
			comboTVSystem.Items.Add("NTSC");
			comboTVSystem.SelectedIndex = 0;
		}

		private void ClickOK(object sender, RoutedEventArgs e)
		{
			_settings.DiskTitle = textTitle.Text;
			_settings.DiskName = textName.Text;

			// Index 0 is PAL because LoadTVSystems adds it first; any other index maps to NTSC.
			if (comboTVSystem.SelectedIndex == 0)
				_settings.TVSystem = ETVSystem.TVSYSTEM_PAL;
			else
				_settings.TVSystem = ETVSystem.TVSYSTEM_NTSC;

			// With no theme list or no selection, the settings keep their previous theme.
			VeltaDex.MVTheme theme = (_enumThemes != null && comboThemes.SelectedIndex >= 0) ? _enumThemes.GetAt(comboThemes.SelectedIndex) as VeltaDex.MVTheme : null;
			if (theme != null)
			{
				_settings.Theme = theme.Name;
			}

			// Stores the position, not the name, which matches the enumeration because LoadBurners
			// added the burners in that order.
			_settings.Burner = comboBurners.SelectedIndex;

			_burnTalmedor = true;
			Close();
		}

		private void ClickCancel(object sender, RoutedEventArgs e)
		{
			_burnTalmedor = false;
			Close();
		}

		/// <summary>
		/// False unless OK was clicked, so Cancel or closing the window any other way leaves it
		/// false.
		/// </summary>
		public bool BurnTalmedor
		{
			get {return _burnTalmedor;}
		}
	}
}

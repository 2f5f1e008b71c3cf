/*
 * Code-behind for a dialog window derived from NDialog; its constructor builds the content
 * declared in the paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using Nokia.PCFramework;
using Nokia.MPlatform.MDataStore;
using Nokia.PCFramework.UI.Controls;
using Nokia.PCFramework.UI.Windows;
using Nokia.MPlatform.MItems;


namespace ElteVia
{
	/// <summary>
	/// Interaction logic for UpgradeDialog.xaml
	/// </summary>
	public partial class UpgradeDialog : NDialog
	{
		public UpgradeDialog()
		{
			// Loads the XAML-declared controls; it must run before any code uses the named
			// elements.
			InitializeComponent();
		}
	}
}

/*
 * Asks for a channel name and adds it as a channel on the first account held by
 * NPUIGlobals.OviController. An OK click first validates the name, then creates the channel and
 * closes with an OK result. Cancel closes with a Cancel result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Utilities;
using Nokia.MPlatform.MDataStore;
using Nokia.PCFramework.OviShareNet;


namespace Nokia.NokiaPhotos.Dialogs
{
  public partial class NPAddOviChannelDialog : NPDialogBase
  {
    public NPAddOviChannelDialog()
    {
      InitializeComponent();
    }

    /// <summary>
    /// OK closes the dialog only when validation and channel creation both succeed; any other
    /// source leaves it open.
    /// </summary>
    private void OnClose(object sender, RoutedEventArgs e)
    {
      if ((e.OriginalSource == ok_btn) && ValidateData())
        CreateChannel();

      if (e.OriginalSource == cancel_btn)
      {
        NPDialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.Close();
      }
    }

    private void CreateChannel()
    {
      // The wait cursor is application-wide, so it is cleared before closing and before showing
      // the error message.
      Mouse.OverrideCursor = Cursors.Wait;
      try
      {
        // Needs at least one account in the list; a false return leaves the dialog open.
        if (NPUIGlobals.OviController.Accounts[0].AddChannel(_textName.Text, false))
        {
          Mouse.OverrideCursor = null;
          NPDialogResult = System.Windows.Forms.DialogResult.OK;
          this.Close();
        }
      }
      catch (OviShareNetAPIException ex)
      {
        // An API failure keeps the dialog open so the user can change the name and press OK again.
        Mouse.OverrideCursor = null;
        NPMessageBox.Show(this, ex.Message, "Creation of channel failed", MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
      }
    }

    private bool ValidateData()
    {
      // Only an empty name is rejected; a name made of spaces passes.
      if (_textName.Text.Length == 0)
        return ValidateFail("Please enter a channel name");

      return true;
    }

    /// <summary>
    /// Returns false so a validation check can return this call directly.
    /// </summary>
    private bool ValidateFail(string strMessage)
    {
      NPMessageBox.Show(this, strMessage, "Error in account details", MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
      return false;
    }
  }
}

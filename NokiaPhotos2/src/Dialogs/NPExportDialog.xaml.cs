/*
 * Export options dialog whose fields bind to an NPExportController passed to Init, which must run
 * before any button is clicked because the handlers cast DataContext to that type. OK validates
 * the export folder, saves it as the export directory, turns on MP4 conversion for the second
 * video format and sets ExportFiles before closing. Browse lets the user pick a folder and writes
 * it to both the controller and the text box. The two TextChanged handlers strip any character not
 * allowed in the time and date format boxes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.IO;
using Nokia.NokiaPhotos.Controllers;
using Nokia.NokiaPhotos.Utilities;

namespace Nokia.NokiaPhotos.Dialogs
{
  /// <summary>
  /// Interaction logic for NPExportDialog.xaml
  /// </summary>
  public partial class NPExportDialog : NPDialogBase
  {
    public NPExportDialog()
    {
      InitializeComponent();
    }

    public void Init(NPExportController controller)
    {
      this.DataContext = controller;
    }

    /// <summary>
    /// Any other button closes with ExportFiles still false; OK with an invalid folder returns
    /// early and keeps the dialog open.
    /// </summary>
    public void OnBtnClicked(object sender, RoutedEventArgs e)
    {
      if (e.Source == _btnOk)
      {
        // validate folder
        NPExportController controller = (NPExportController)this.DataContext;

        if (ValidateFolderName((controller).ExportPath))
        {
          controller.SaveExportDirectory(controller.ExportPath);

          // Index 1 sets ConvertToMP4 to true; any other index leaves its current value untouched
          // rather than setting it to false.
          if (_videoFormat.SelectedIndex == 1)
          {
            controller.ConvertToMP4 = true;
          }

          _exportFiles = true;
        }
        else
        {
          return;
        }
      }
      Close();
    }

    private void OnBrowseClicked(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.FolderBrowserDialog folderBrowserDlg = new System.Windows.Forms.FolderBrowserDialog();

      NPExportController controller = (NPExportController)this.DataContext;

      // The browser opens at the current export path when one is set.
      if (controller.ExportPath != null && controller.ExportPath.Length > 0)
      {
        folderBrowserDlg.SelectedPath = controller.ExportPath;
      }
      System.Windows.Forms.DialogResult result =  folderBrowserDlg.ShowDialog();
      if (result == System.Windows.Forms.DialogResult.OK)
      {
        // DirectoryInfo turns the chosen path into its full form before it is stored.
        DirectoryInfo info = new DirectoryInfo(folderBrowserDlg.SelectedPath);
        controller.ExportPath = info.FullName;
        _ExportPath.Text = info.FullName;
      }
    }

    private void OnHelp(object sender, RoutedEventArgs e)
    {
      WinHelp.ShowNokiaPhotosHelp(NPHelpTopicIDs.ID_HELP_EXPORT);
    }

    private void textboxTimeFormat_TextChanged(object sender, EventArgs e)
    {
      // Rebuilds the text from the allowed characters only, moving the caret back once for each
      // removed character. For example, text "hhx" with the caret at 3 becomes "hh" with the caret
      // at 2.
      int CaretIndex = _textboxTimeFormat.CaretIndex;
      string text = _textboxTimeFormat.Text;

      _textboxTimeFormat.Text = "";

      // Matching is case-sensitive, so 'H' is removed like any other disallowed character.
      List<char> letters = new List<char>();
      letters.Add('h');
      letters.Add('m');
      letters.Add('s');
      letters.Add('-');
      letters.Add('_');

      foreach (char letter in text)
      {
        if (letters.Contains(letter))
        {
          _textboxTimeFormat.Text = _textboxTimeFormat.Text + letter;
        }
        else
        {
          CaretIndex--;
        }
      }

      // The caret can go negative when more characters are removed than lay before it, so it is
      // clamped to 0.
      if (CaretIndex < 0)
        CaretIndex = 0;

      _textboxTimeFormat.CaretIndex = CaretIndex;
    }

    private void textboxDateFormat_TextChanged(object sender, EventArgs e)
    {
      int CaretIndex = _textboxDateFormat.CaretIndex;
      string text = _textboxDateFormat.Text;

      _textboxDateFormat.Text = "";

      // The date box uses the same filter with d, m and y instead of h, m and s.
      List<char> letters = new List<char>();
      letters.Add('d');
      letters.Add('m');
      letters.Add('y');
      letters.Add('-');
      letters.Add('_');

      foreach (char letter in text)
      {
        if (letters.Contains(letter))
        {
          _textboxDateFormat.Text = _textboxDateFormat.Text + letter;
        }
        else
        {
          CaretIndex--;
        }
      }

      if (CaretIndex < 0)
        CaretIndex = 0;

      _textboxDateFormat.CaretIndex = CaretIndex;
    }

    /// <summary>
    /// Returns true only when the directory exists. Each failure case shows a resource message on
    /// the main window, using this dialog's title, and returns false.
    /// </summary>
    private bool ValidateFolderName(string folder)
    {
      try
      {
        if (!System.IO.Directory.Exists(folder))
        {
          NPMessageBox.Show(NPUIGlobals.MainWindow, NPResources.NPResourceUtilities.GetUIString("IDS_FOLDER_NOT_FOUND"),
                            Title, MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
          return false;
        }
        return true;
      }
      catch (ArgumentException)
      {
        NPMessageBox.Show(NPUIGlobals.MainWindow, NPResources.NPResourceUtilities.GetUIString("IDS_INVALID_FOLDER_NAME"),
                          Title, MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
        return false;
      }
      catch (PathTooLongException)
      {
        NPMessageBox.Show(NPUIGlobals.MainWindow, NPResources.NPResourceUtilities.GetUIString("IDS_FOLDER_NAME_TOO_LONG"),
                          Title, MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
        return false;
      }
      catch (Exception)
      {
        NPMessageBox.Show(NPUIGlobals.MainWindow, NPResources.NPResourceUtilities.GetUIString("IDS_INVALID_FOLDER_NAME"),
                          Title, MessageBoxButton.OK, ENPMessageBoxIcon.IconAlert);
        return false;
      }
    }

    /// <summary>
    /// Set to true only by an OK click whose folder passed validation.
    /// </summary>
    public bool ExportFiles
    {
      get { return _exportFiles; }
    }

    private bool _exportFiles = false;
  }
}

/*
 * Builds the about box text from a localized resource. The entry assembly's version is formatted
 * into that resource. Everything up to and including the version becomes the title, and the
 * trimmed rest becomes the body.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Nokia.NokiaPhotos.ClassLibrary;
using Nokia.NokiaPhotos.Controls;
using Nokia.NokiaPhotos.Controllers;
using System;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.Dialogs
{
    public partial class NPAboutDialog : NPDialogBase
    {
		public NPAboutDialog()
        {
            this.InitializeComponent();
            string text = NPResourceUtilities.GetUIString("IDS_ABOUT_TEXT");

            System.Reflection.Assembly p = System.Reflection.Assembly.GetEntryAssembly();
            
            Version aVersion = p.GetName().Version;
            string versionText =  aVersion.Major.ToString() + "." + aVersion.Minor.ToString() + "."
                + aVersion.Build.ToString();
            text = String.Format(text, versionText);

            // Separate the copyright message from title text.
            string TitleText = text.Substring(0, text.IndexOf(versionText)+versionText.Length);
            this.aboutTitleTxtBlock.Text = TitleText;
            // The split relies on the formatted version appearing in the resource text. The body
            // is whatever follows its first occurrence, with surrounding whitespace such as a
            // leading line break removed by Trim.
            text = text.Substring(text.IndexOf(versionText) + versionText.Length);
            text = text.Trim();
            
			this.aboutTxtBlock.Text = text;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

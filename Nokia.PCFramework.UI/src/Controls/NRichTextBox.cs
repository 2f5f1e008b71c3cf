/*
 * RichTextBox subclass that merges the shared framework resources on construction and adds a
 * string CornerRadius property. LoadFromFile replaces the whole document with a file's contents.
 * The data format is chosen from the file extension, and any error while loading is wrapped in
 * UIFrameworkException.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Documents;

namespace Nokia.PCFramework.UI.Controls
{
    /// <summary>
    /// Represents a Richtext box control which encapsulates properties to load/save files and dynamically change values
    /// </summary>
    public class NRichTextBox : System.Windows.Controls.RichTextBox
    {
            
        /// <summary>
        /// The default is "4", unlike the button's "2".
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(string), typeof(NRichTextBox),new FrameworkPropertyMetadata("4"));
       
        
        
        /// <summary>
        /// Static Constructor
        /// </summary>
        static NRichTextBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
              typeof(NRichTextBox),
             new FrameworkPropertyMetadata(typeof(NRichTextBox)));

        

        }

        /// <summary>
        /// Constructor
        /// </summary>
        public NRichTextBox()
        {
            
            if (!ResourceManager.m_bResUpdated)
            {
                Application.Current.Resources.MergedDictionaries.Add(ResourceManager.Resources);
                ResourceManager.m_bResUpdated = true;
            }

        }

        /// <summary>
        /// Method to load a rtf/xaml/txt file into the richtextbox
        /// </summary>
        /// <param name="filename">Full path to the file</param>
        /// <returns></returns>
        public bool LoadFromFile(string filename)
        {
            // A null or empty path returns false without opening anything or changing the
            // document.
            if (!String.IsNullOrEmpty(filename))
            {
                try
                {
                    using (FileStream stream = File.OpenRead(filename))
                    {
                        // The range spans ContentStart to ContentEnd, so Load replaces all
                        // existing content instead of inserting.
                        TextRange contents = new TextRange(this.Document.ContentStart, this.Document.ContentEnd);
                        // Plain text is the fallback: ".docx", for example, matches no branch and
                        // loads as Text, and ".txt" and ".xml" are set to Text explicitly.
                        string extendsion = DataFormats.Text;
                        String  strExtension = System.IO.Path.GetExtension(filename);
                        // The comparisons ignore case, so "NOTES.RTF" loads as Rtf.
                        if (String.Compare(strExtension, ".xaml", true) == 0)
                                extendsion = DataFormats.Xaml;
                        else if(String.Compare(strExtension,(".rtf"), true)==0)
                        extendsion = DataFormats.Rtf;
							else if (String.Compare(strExtension, (".txt"), true) == 0)
								extendsion = DataFormats.Text;
							else if (String.Compare(strExtension, (".xml"), true) == 0)
								extendsion = DataFormats.Text;
                        
                        contents.Load(stream, extendsion);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // A missing file, a denied access or malformed Rtf or Xaml all surface here as
                    // UIFrameworkException.
                    throw new UIFrameworkException(ex);
                }
            }
            
                // This is reached only for a null or empty filename; a load that fails throws
                // instead.
                return false;
            
        }
        /// <summary>
        /// Set/Get CornerRadius property
        /// </summary>
        public string CornerRadius
        {
            get { return (string)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}

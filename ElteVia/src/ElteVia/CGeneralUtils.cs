/*
 * Static helpers shared by the program's windows. They launch a file with its associated shell
 * handler, let the user pick one JPEG, shuffle the image list in place, turn startup arguments
 * into existing media paths, decode a scaled bitmap into an Image control, and show errors in an
 * NMessageBox. The bitmap helpers chain together: LoadFileIntoImage reads the control's width,
 * LoadFileIntoBitmap decodes the file at that width, and the private LoadBitmapIntoImage sets the
 * result as the control's Source. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Collections.ObjectModel;

using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;

using Nokia.PCFramework.UI.Windows;

namespace ElteVia
{
    class CGeneralUtils
    {
        /// <summary>
        /// Hands the path to the shell with the open verb, so the system picks the application
        /// registered for it; any failure to start it is caught and dropped, leaving the caller no
        /// signal.
        /// </summary>
        public static void OpenItem(string strPath)
        {
            try
            {
                ProcessStartInfo procInfo = new ProcessStartInfo();
                procInfo.FileName = strPath;
                procInfo.UseShellExecute = true;
                procInfo.Verb = "open";
                Process.Start(procInfo);
            }
            catch(Exception)
            {}
        }

        // Shows a OpenFileDialog for the user to choose one image and returns its path
        public static string OpenSingleImage()
        {
            string strPath = "";
            OpenFileDialog openfiledialog = new OpenFileDialog();
            openfiledialog.CheckFileExists = true;
            openfiledialog.CheckPathExists = true;
            string filter = "Image files|*.jpg;";
            // Drops a semicolon that sits right before a bar, so a filter like "A|*.jpg;|B|*.png"
            // becomes "A|*.jpg|B|*.png".
            string safetyFilter = filter.Replace(";|", "|");
            openfiledialog.Filter = safetyFilter;
            openfiledialog.FilterIndex = 1;
            openfiledialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            openfiledialog.Multiselect = false;
            bool? bMedia = openfiledialog.ShowDialog();
            // ShowDialog returns null or false when the user cancels, so the empty string is
            // returned unless a file was chosen.
            if (bMedia == true && bMedia.HasValue == true)
            {
                strPath = openfiledialog.FileName;
            }
            return strPath;
        }

        /// <summary>
        /// Visits each index in turn and swaps it with an index picked by rounding a random
        /// fraction of Count - 1, so the pick always lies in 0..Count-1; with Count 5, a draw of
        /// 0.6 gives 2.4, which rounds to 2. An empty list is left as it is, and each swap replaces
        /// two entries, which the collection reports to its observers.
        /// </summary>
        public static void Shuffle(ref ObservableCollection<ImageListItem> list)
        {
            Random rand = new Random();
            for (int a = 0; a < list.Count; a++)
            {
                ImageListItem temp = list[a];
                int b = (int)Math.Round(rand.NextDouble() * (list.Count - 1));

                if (a != b)
                {
                    list[a] = list[b];
                    list[b] = temp;
                }
            }
        }

        /// <summary>
        /// The media files named by the arguments the photo program starts this program with:
        /// /file:"path" arguments, or one /temp:"list file" argument naming a file of such lines.
        /// </summary>
        public static List<string> GetMediaFiles(string[] args)
        {
            List<string> files = new List<string>();
            // Starts at 1, so args[0] is never read as a media file.
            for (int i = 1; i < args.Length; ++i)
			{
				// Any argument that contains /temp: anywhere is taken as a list file; if it can't
				// be opened, the exception leaves this method and nothing is deleted.
				if ( args[i].Contains("/temp:") )
				{
					String strValue = args[i].Replace("/temp:", "");
					strValue = strValue.Replace("\"", "");
					// The string contains the temp filename, load the file
					using (StreamReader inputReader = new StreamReader(strValue))
					{
						string line;
						while((line = inputReader.ReadLine()) != null)
						{
							line = line.Replace("/file:", "");
							line = line.Replace("\"", "");
							line = line.Trim();
							if (File.Exists(line))
							{
								files.Add(line);
							}
						}
					}
					// The list file is deleted once read, and break ends the loop, so arguments
					// after it are ignored.
					File.Delete(strValue);
					break;
				}

                 	// For an argument like /file:"x.jpg" this leaves x.jpg; paths that don't exist
                 	// are skipped silently.
                 	String strNormal = args[i].Replace("/file:", "");
					strNormal = strNormal.Replace("\"", "");
					strNormal = strNormal.Replace("\n", "");
					strNormal = strNormal.Replace("\r", "");
					if (File.Exists(strNormal))
					{
						files.Add(strNormal);
					}

                }
            return files;
        }

        public static BitmapImage LoadFileIntoBitmap(string strFilename, double fWidth, double fHeight)
        {
            // The casts truncate, so 99.9 becomes 99.
            return LoadFileIntoBitmap(strFilename, (int)fWidth, (int)fHeight);
        }

        public static BitmapImage LoadFileIntoBitmap(string strFilename, int nWidth, int nHeight)
        {
            // create background bitmap
            BitmapImage spBitmap = null;
            spBitmap = new BitmapImage();
            spBitmap.BeginInit();
            // Only the width is set as the decode size, so WPF scales the height to keep the
            // aspect ratio.
            spBitmap.DecodePixelWidth = nWidth;
            // The Uri constructor throws for a relative path, so callers need an absolute file
            // path.
            spBitmap.UriSource = new Uri(strFilename);
            spBitmap.EndInit();

            return spBitmap;
        }

        private static void LoadBitmapIntoImage(BitmapImage spBitmap, ref Image spImage)
        {
            spImage.Source = spBitmap;
        }

        public static void LoadFileIntoImage(string strFilename, ref Image spImage)
        {
            // Uses the control's Width, cast to int, as the decode width.
            LoadBitmapIntoImage(LoadFileIntoBitmap(strFilename, spImage.Width, spImage.Height), ref spImage);
        }

        /// <summary>
        /// ex.ToString() includes the exception type, message and stack trace, all shown in one
        /// modal box with an OK button.
        /// </summary>
        public static void DisplayErrorMessage(Exception ex)
        {
            // display error window
            string strText =
                    string.Format("Exception:\n\n{0}\n", ex.ToString());
            NMessageBox.Show(strText, "Error", NMessageBoxButtons.OK, NMessageBoxIcon.Error, NMessageBoxDefaultButton.Button1);
        }

        public static void DisplayErrorMessage(string error)
        {
            NMessageBox.Show(error, "Error", NMessageBoxButtons.OK, NMessageBoxIcon.Error, NMessageBoxDefaultButton.Button1);
        }
    }
}

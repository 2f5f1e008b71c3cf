/*
 * Prints the stored items with the given guids. It loads them from the current view's data store
 * and has NPRotationController prepare rotated copies. It then keeps the image items whose URI
 * names an existing file and asks the user for a printer. Each image becomes one page of a
 * FixedDocument sized to the printable area. Nothing is printed when no image file remains or the
 * dialog is not confirmed.
 */
namespace Nokia.NokiaPhotos.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Nokia.MPlatform.MItems;
    using Nokia.MPlatform.MDataStore;
    using Nokia.NokiaPhotos.DataStoreLib;
    using Nokia.NokiaPhotos.NPResources;

    /// <summary>
    /// Prints the selected images, one per page, on the printer the user picks.
    /// </summary>
    public class NPPrintController
    {
        private const string NamespaceMdE = "http://sw.nokia.com/MdE";

        public void PrintItems(List<string> guids)
        {
            IMDataStore ds = NPUIGlobals.CurrentView.GetDS();
            IMEnum items = MDataStoreUtils.PopulateItems(guids, "Item", ds);

            // Printed from rotated copies, as for e-mail, so the pages show the items upright.
            NPRotationController rotationController = new NPRotationController(ds);
            rotationController.RotateToTempFolder(items, 0);

            List<string> files = new List<string>();
            foreach (IMItem item in items)
            {
                string type = MDataStoreUtils.GetStringProperty(item, "ItemType", NamespaceMdE);
                string uri = MDataStoreUtils.GetStringProperty(item, "URI", NamespaceMdE);
                // Only MIME types starting with "image/" are kept, and the URI is used directly as
                // a file path.
                if (type != null && type.StartsWith("image/") && uri != null && File.Exists(uri))
                {
                    files.Add(uri);
                }
            }
            if (files.Count == 0)
            {
                return;
            }

            PrintDialog printDialog = new PrintDialog();
            // ShowDialog returns a nullable bool; both false and null stop printing.
            if (printDialog.ShowDialog() != true)
            {
                return;
            }

            Size pageSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);
            FixedDocument document = new FixedDocument();
            foreach (string file in files)
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad decodes the whole image at EndInit and keeps it in memory, so the page no
                // longer needs the file.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(file);
                bitmap.EndInit();

                Image image = new Image();
                image.Source = bitmap;
                // Uniform keeps the aspect ratio; a landscape photo on a portrait page fills the
                // width and leaves blank space above and below.
                image.Stretch = Stretch.Uniform;
                image.Width = pageSize.Width;
                image.Height = pageSize.Height;

                FixedPage page = new FixedPage();
                page.Width = pageSize.Width;
                page.Height = pageSize.Height;
                page.Children.Add(image);

                PageContent content = new PageContent();
                ((IAddChild)content).AddChild(page);
                document.Pages.Add(content);
            }
            // The application name is the job description shown in the print queue.
            printDialog.PrintDocument(document.DocumentPaginator, NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME"));
        }
    }
}

/*
 * Sets the application-wide icon from a relative resource path when the application object is
 * created.
 */
using System;
using System.Windows;

using Nokia.PCFramework.UI;
using System.Windows.Media.Imaging;

namespace ElteVia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            Uri iconUri =  new Uri("/Themes/camera.ico", UriKind.Relative);
           ResourceManager.ApplicationIcon = new BitmapImage(iconUri);
        }
    }
}

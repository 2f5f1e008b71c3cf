using System.Windows.Input;

namespace Nokia.PCFramework.UI.Helper
{
    /// <summary>
    /// Commands shared by the dialog templates (the close button of the caption).
    /// </summary>
    public static class Commands
    {
        public static readonly RoutedUICommand WindowCaptionCloseCommand = new RoutedUICommand("Close", "WindowCaptionCloseCommand", typeof(Commands));
    }
}

// Stand-in for NNGuiDefLib.dll (the default skin library): the routed commands that the skin's
// window captions and dialogs send to their windows.
using System.Windows.Input;

namespace Nokia.NNGuiDefLib
{
    public static class Commands
    {
        public static readonly RoutedUICommand WindowCaptionCloseCommand = new RoutedUICommand("Close", "WindowCaptionCloseCommand", typeof(Commands));
        public static readonly RoutedUICommand WindowCaptionMinimizeCommand = new RoutedUICommand("Minimize", "WindowCaptionMinimizeCommand", typeof(Commands));
        public static readonly RoutedUICommand WindowCaptionMaximizeCommand = new RoutedUICommand("Maximize", "WindowCaptionMaximizeCommand", typeof(Commands));
        public static readonly RoutedUICommand WindowCaptionRestoreCommand = new RoutedUICommand("Restore", "WindowCaptionRestoreCommand", typeof(Commands));
        public static readonly RoutedUICommand WindowCaptionHelpCommand = new RoutedUICommand("Help", "WindowCaptionHelpCommand", typeof(Commands));
        public static readonly RoutedUICommand WindowCaptionMinimizeToTrayCommand = new RoutedUICommand("Minimize to tray", "WindowCaptionMinimizeToTrayCommand", typeof(Commands));
        public static readonly RoutedUICommand ContextHelpCommand = new RoutedUICommand("Help", "ContextHelpCommand", typeof(Commands));
        public static readonly RoutedUICommand DialogWindowCloseCommand = new RoutedUICommand("Close", "DialogWindowCloseCommand", typeof(Commands));
    }
}

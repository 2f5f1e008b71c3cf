using System.Windows.Controls;

namespace Nokia.PCFramework.UI.Controls
{
    /// <summary>
    /// TabControl of the framework; it keeps the look of the standard TabControl.
    /// </summary>
    public class NTabControl : TabControl
    {
    }
}

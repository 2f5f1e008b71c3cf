using System.Windows.Controls;

namespace Nokia.PCFramework.UI.Controls
{
    /// <summary>
    /// ListBox of the framework; it keeps the look of the standard ListBox.
    /// </summary>
    public class NListBox : ListBox
    {
    }
}

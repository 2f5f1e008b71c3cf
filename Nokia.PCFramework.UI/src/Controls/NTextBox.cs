using System.Windows.Controls;

namespace Nokia.PCFramework.UI.Controls
{
    /// <summary>
    /// TextBox of the framework; it keeps the look of the standard TextBox.
    /// </summary>
    public class NTextBox : TextBox
    {
    }
}

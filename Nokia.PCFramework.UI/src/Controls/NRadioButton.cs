using System.Windows.Controls;

namespace Nokia.PCFramework.UI.Controls
{
    /// <summary>
    /// RadioButton of the framework; it keeps the look of the standard RadioButton.
    /// </summary>
    public class NRadioButton : RadioButton
    {
    }
}

using System.Windows.Controls;

namespace Nokia.PCFramework.UI.Controls
{
    /// <summary>
    /// ProgressBar of the framework; it keeps the look of the standard ProgressBar.
    /// </summary>
    public class NProgressBar : ProgressBar
    {
    }
}

using System.Windows.Controls;

namespace Nokia.NokiaPhotos.Controls
{
    /// <summary>
    /// The text box the dialogs use; the plain TextBox behaviour is all they need.
    /// </summary>
    public class NPTextBox : TextBox
    {
    }
}

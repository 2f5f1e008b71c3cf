/*
 * Gives the dialog a window style looked up in the running application's resources.
 */
using System.Windows;
using System.Windows.Controls;

namespace Nokia.ElneBex.UI
{
    public class OviPremiumDialog : OviDialogBase
    {
        public OviPremiumDialog()
            : base()
        {
            // FindResource throws if the key is missing.
            Style = (Style)Application.Current.FindResource("OviDialogWindowStyle");
        }
    }
}

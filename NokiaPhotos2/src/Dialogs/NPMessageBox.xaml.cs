/*
 * Shows modal message boxes in two ways: most Show overloads convert WPF button and icon choices
 * into the Nokia.PCFramework NMessageBox types, call that dialog, and map its result back to a WPF
 * MessageBoxResult, while ShowTopmost builds an NPMessageBox window itself. For that self-built
 * window, SelectIcon and SelectButton set up the icon and up to three buttons with access-key
 * labels, and SelectButton records the layout in the static buttons field. When a button is
 * clicked, OnClose uses the clicked button and that recorded layout to set the static result, then
 * closes the window. ShowTopmost returns result once ShowDialog ends. Both static fields are
 * shared by every instance, so they reflect whichever call last wrote them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Nokia.NokiaPhotos.NPResources;

namespace Nokia.NokiaPhotos.Dialogs
{
    public partial class NPMessageBox : NPDialogBase
    {
        // Return the result of the last dialog opened
        private static MessageBoxResult result = MessageBoxResult.OK;

        // Remember the button choice for the last dialog opened
        private static MessageBoxButton buttons = MessageBoxButton.OK;

        /// <summary>
        /// InitializeComponent must run first because it creates the named elements (left_btn,
        /// middle_btn, right_btn, Message, MsgBoxIcon) that every other member here uses.
        /// </summary>
        public NPMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Maps the clicked button to a result using the layout recorded by the last SelectButton
        /// call. Only YesNoCancel uses the left button. The middle button is the first choice for
        /// OKCancel and YesNo and the second for YesNoCancel, and the right button is the last
        /// choice in every layout. Any other pairing throws. If the source is none of the three
        /// buttons, result keeps its old value but the window still closes.
        /// </summary>
        private void OnClose(object sender, RoutedEventArgs e)
        {
            // OriginalSource is compared by reference against the three named button instances.
            if (e.OriginalSource == left_btn)
            {
                switch (buttons)
                {
                    case MessageBoxButton.YesNoCancel:
                        result = MessageBoxResult.Yes;
                        break;
                    default:
                        throw new Exception("Internal error in NPMessageBox");
                }
            }
            else if (e.OriginalSource == middle_btn)
            {
                switch (buttons)
                {
                    case MessageBoxButton.OKCancel:
                        result = MessageBoxResult.OK;
                        break;

                    case MessageBoxButton.YesNoCancel:
                        result = MessageBoxResult.No;
                        break;

                    case MessageBoxButton.YesNo:
                        result = MessageBoxResult.Yes;
                        break;

                    default:
                        throw new Exception("Internal error in NPMessageBox");
                }
            }
            else if (e.OriginalSource == right_btn)
            {
                switch (buttons)
                {
                    case MessageBoxButton.OK:
                        result = MessageBoxResult.OK;
                        break;

                    case MessageBoxButton.OKCancel:
                        result = MessageBoxResult.Cancel;
                        break;

                    case MessageBoxButton.YesNoCancel:
                        result = MessageBoxResult.Cancel;
                        break;

                    case MessageBoxButton.YesNo:
                        result = MessageBoxResult.No;
                        break;

                    default:
                        throw new Exception("Internal error in NPMessageBox");
                }
            }

            // Close runs only after result is stored, so ShowTopmost reads the new value when
            // ShowDialog returns.
            this.Close();
        }

        #region NMessageBoxBridge

        /// <summary>
        /// Any framework result not listed here comes back as None rather than throwing.
        /// </summary>
        private static MessageBoxResult ConvertToMessageBoxResult(Nokia.PCFramework.UI.Windows.NMessageBoxResult nResults)
        {
            switch (nResults)
            {
                case Nokia.PCFramework.UI.Windows.NMessageBoxResult.Ok:
                    {
                        return MessageBoxResult.OK;
                    }

                case Nokia.PCFramework.UI.Windows.NMessageBoxResult.Cancel:
                    {
                        return MessageBoxResult.Cancel;
                    }

                case Nokia.PCFramework.UI.Windows.NMessageBoxResult.Yes:
                    {
                        return MessageBoxResult.Yes;
                    }

                case Nokia.PCFramework.UI.Windows.NMessageBoxResult.No:
                    {
                        return MessageBoxResult.No;
                    }

                default:
                    {
                        return MessageBoxResult.None;
                    }
            }
        }

        /// <summary>
        /// A button set not listed here falls back to a single Ok button.
        /// </summary>
        private static Nokia.PCFramework.UI.Windows.NMessageBoxButtons ConvertToNMessageBoxButton(MessageBoxButton btn)
        {
            switch (btn)
            {
                case MessageBoxButton.OK:
                    {
                        return Nokia.PCFramework.UI.Windows.NMessageBoxButtons.Ok;
                    }

                case MessageBoxButton.OKCancel:
                    {
                        return Nokia.PCFramework.UI.Windows.NMessageBoxButtons.OkCancel;
                    }

                case MessageBoxButton.YesNo:
                    {
                        return Nokia.PCFramework.UI.Windows.NMessageBoxButtons.YesNo;
                    }

                case MessageBoxButton.YesNoCancel:
                    {
                        return Nokia.PCFramework.UI.Windows.NMessageBoxButtons.YesNoCancel;
                    }

                default:
                    {
                        return Nokia.PCFramework.UI.Windows.NMessageBoxButtons.Ok;
                    }
            }
        }

        /// <summary>
        /// IconAlert and IconCancel both map to Alert, IconExclamation maps to Question, and every
        /// other value maps to Info.
        /// </summary>
        private static Nokia.PCFramework.UI.Windows.NMessageBoxIcon ConvertToNMessageBoxIcon(ENPMessageBoxIcon img)
        {
            switch (img)
            {
                case ENPMessageBoxIcon.IconAlert:
                    {
                        return Nokia.PCFramework.UI.Windows.NMessageBoxIcon.Alert;
                    }

                case ENPMessageBoxIcon.IconCancel:
                    {
                        return Nokia.PCFramework.UI.Windows.NMessageBoxIcon.Alert;
                    }

                case ENPMessageBoxIcon.IconExclamation:
                    {
                        return Nokia.PCFramework.UI.Windows.NMessageBoxIcon.Question;
                    }

                default:
                    {
                        return Nokia.PCFramework.UI.Windows.NMessageBoxIcon.Info;
                    }
            }
        }

        #endregion

        #region Overloaded Show methods

        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            // Uses the localised IDS_APPLICATION_NAME string as the caption and passes no button
            // set or icon.
            return ConvertToMessageBoxResult(Nokia.PCFramework.UI.Windows.NMessageBox.Show(owner, messageBoxText, NPResourceUtilities.GetUIString("IDS_APPLICATION_NAME")));
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            return ConvertToMessageBoxResult(Nokia.PCFramework.UI.Windows.NMessageBox.Show(owner, messageBoxText, caption));
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton but)
        {
            return ConvertToMessageBoxResult(Nokia.PCFramework.UI.Windows.NMessageBox.Show(owner, messageBoxText, caption, ConvertToNMessageBoxButton(but)));
        }

        /// <summary>
        /// Unlike the other overloads, builds an NPMessageBox directly, with no owner, Topmost set
        /// and always a single OK button. It returns the static result, which only OnClose sets. If
        /// the window closes without a button click, the value left by an earlier dialog (initially
        /// OK) is returned.
        /// </summary>
        public static MessageBoxResult ShowTopmost(string messageBoxText, string caption, ENPMessageBoxIcon icon)
        {
            NPMessageBox dlg = new NPMessageBox();
            dlg.Topmost = true;
            dlg.Message.Text = messageBoxText;
            dlg.Title = caption;

            // SelectIcon reads its templates from Application.Current.MainWindow, so a main window
            // must exist before this call.
            SelectIcon(icon, dlg);
            // This also records OK in the shared buttons field that OnClose reads.
            SelectButton(MessageBoxButton.OK, dlg);

            // ShowDialog blocks until the window closes, so result is read only after OnClose has
            // had its chance to set it.
            dlg.ShowDialog();

            return result;
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, ENPMessageBoxIcon icon)
        {
            // This overload always asks the framework for a single Ok button.
            return ConvertToMessageBoxResult(Nokia.PCFramework.UI.Windows.NMessageBox.Show(owner, messageBoxText, caption, Nokia.PCFramework.UI.Windows.NMessageBoxButtons.Ok, ConvertToNMessageBoxIcon(icon)));
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton but, ENPMessageBoxIcon icon)
        {
            return ConvertToMessageBoxResult(Nokia.PCFramework.UI.Windows.NMessageBox.Show(owner, messageBoxText, caption, ConvertToNMessageBoxButton(but), ConvertToNMessageBoxIcon(icon)));
        }

        public static MessageBoxResult ShowWithCheckBox(Window owner, string messageBoxText, string caption, MessageBoxButton but, ENPMessageBoxIcon icon, string checkString, ref bool wasChecked)
        {
            // Button1 is fixed as the default button, and wasChecked is handed by reference to the
            // framework call, so the caller's variable is the one passed through.
            return ConvertToMessageBoxResult(Nokia.PCFramework.UI.Windows.NMessageBox.ShowWithCheckBox(owner, messageBoxText, caption, ConvertToNMessageBoxButton(but), ConvertToNMessageBoxIcon(icon), Nokia.PCFramework.UI.Windows.NMessageBoxDefaultButton.Button1, checkString, ref wasChecked));
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Reads and writes the same Message text that ShowTopmost sets directly.
        /// </summary>
        public string MessageText
        {
            get
            {
                return this.Message.Text;
            }
            set
            {
                this.Message.Text = value;
            }
        }

        /// <summary>
        /// Lets code holding an instance change its layout; this also overwrites the shared buttons
        /// field for all instances.
        /// </summary>
        public void SelectButton(MessageBoxButton but)
        {
            SelectButton(but, this);
        }

        /// <summary>
        /// Layouts fill from the right: OK uses only the right button, the two-button layouts use
        /// middle and right, and YesNoCancel uses all three. The leftmost visible button becomes
        /// IsDefault and takes focus. In the multi-button layouts the right button is IsCancel, so
        /// pressing Escape clicks the last choice. Labels are localised strings with an underscore
        /// added to mark the access key.
        /// </summary>
        private static void SelectButton(MessageBoxButton but, NPMessageBox dlg)
        {
            switch (but)
            {
                case MessageBoxButton.YesNo:
                    dlg.middle_btn.Content = "_" + NPResourceUtilities.GetUIString("IDS_BUTTON_LABEL_YES");
                    // The No label must avoid the first character of the middle button's content
                    // as just set. AddUnderscore places the underscore before the first label
                    // character that differs from it.
                    dlg.right_btn.Content = AddUnderscore(NPResourceUtilities.GetUIString("IDS_BUTTON_LABEL_NO"), ((string)dlg.middle_btn.Content).Substring(0, 1));
                    dlg.left_btn.Visibility = Visibility.Collapsed;
                    dlg.middle_btn.Visibility = Visibility.Visible;
                    dlg.right_btn.Visibility = Visibility.Visible;
                    dlg.middle_btn.IsDefault = true;
                    dlg.middle_btn.Focus();
                    dlg.left_btn.IsCancel = false;
                    dlg.middle_btn.IsCancel = false;
                    dlg.right_btn.IsCancel = true;
                    dlg.left_btn.IsEnabled = false;
                    break;

                case MessageBoxButton.YesNoCancel:
                    dlg.left_btn.Content = "_" + NPResourceUtilities.GetUIString("IDS_BUTTON_LABEL_YES");
                    dlg.middle_btn.Content = AddUnderscore(NPResourceUtilities.GetUIString("IDS_BUTTON_LABEL_NO"), ((string)dlg.left_btn.Content).Substring(0, 1));
                    // The Cancel label avoids two characters from the No button's final content:
                    // its first character and the character after its first underscore, which is
                    // No's access key. Example: if middle content were "_No", the pair is "_" and
                    // "N".
                    dlg.right_btn.Content = AddUnderscore2(NPResourceUtilities.GetUIString("IDS_BUTTON_LABEL_CANCEL"), ((string)dlg.middle_btn.Content).Substring(0, 1), ((string)dlg.middle_btn.Content).Substring((dlg.middle_btn.Content as string).IndexOf('_') + 1, 1));
                    dlg.left_btn.Visibility = Visibility.Visible;
                    dlg.middle_btn.Visibility = Visibility.Visible;
                    dlg.right_btn.Visibility = Visibility.Visible;
                    dlg.left_btn.IsDefault = true;
                    dlg.left_btn.Focus();
                    dlg.left_btn.IsCancel = false;
                    dlg.right_btn.IsCancel = true;
                    dlg.middle_btn.IsCancel = false;
                    break;

                case MessageBoxButton.OKCancel:
                    dlg.middle_btn.Content = "_" + NPResourceUtilities.GetUIString("IDS_BUTTON_LABEL_OK");
                    dlg.right_btn.Content = AddUnderscore(NPResourceUtilities.GetUIString("IDS_BUTTON_LABEL_CANCEL"), ((string)dlg.middle_btn.Content).Substring(0, 1));
                    dlg.left_btn.Visibility = Visibility.Collapsed;
                    dlg.middle_btn.Visibility = Visibility.Visible;
                    dlg.right_btn.Visibility = Visibility.Visible;
                    dlg.middle_btn.IsDefault = true;
                    dlg.middle_btn.Focus();
                    dlg.right_btn.IsCancel = true;
                    dlg.middle_btn.IsCancel = false;
                    dlg.left_btn.IsCancel = false;
                    break;

                // The single OK sits on the right, which is the only button OnClose accepts for
                // the OK layout.
                case MessageBoxButton.OK:
                    dlg.right_btn.Content = "_" + NPResourceUtilities.GetUIString("IDS_BUTTON_LABEL_OK");
                    dlg.left_btn.Visibility = Visibility.Collapsed;
                    dlg.middle_btn.Visibility = Visibility.Collapsed;
                    dlg.right_btn.Visibility = Visibility.Visible;
                    dlg.right_btn.IsDefault = true;
                    dlg.right_btn.Focus();
                    break;
            }

            // Recorded after the layout is applied, because OnClose must see the layout of the
            // visible buttons. A value outside the four cases changes no button but is still
            // recorded.
            buttons = but;
        }

        // This method will insert an underscore in the label but will avoid the given character.
        private static string AddUnderscore(string label, string cannotuse)
        {
            int n;
            // Stops at the first character that differs from cannotuse[0], so cannotuse must be
            // non-empty. Example: "Cancel" with "C" stops at n = 1 and gives "C_ancel"; "No" with
            // "_" stops at n = 0 and gives "_No". If every character equals cannotuse[0], n
            // reaches label.Length and the underscore is appended at the end.
            for (n = 0; n < label.Length; n++)
            {
                if (label[n] != cannotuse[0])
                {
                    break;
                }
            }
            string s = label.Insert(n, "_");
            return s;
        }

        // This method will insert an underscore in the label but will avoid the given 2 characters.
        private static string AddUnderscore2(string label, string cannotuse1, string cannotuse2)
        {
            int n;
            // Same search as AddUnderscore, but it skips characters equal to either given
            // character, and both strings must be non-empty. Example: "Cancel" with "C" and "a"
            // stops at n = 2 and gives "Ca_ncel"; with "_" and "N" it stops at n = 0, giving
            // "_Cancel".
            for (n = 0; n < label.Length; n++)
            {
                if (label[n] != cannotuse1[0] && label[n] != cannotuse2[0])
                {
                    break;
                }
            }
            string s = label.Insert(n, "_");
            return s;
        }


        /// <summary>
        /// Templates are looked up in the main window's resources, so a key missing there makes
        /// FindResource throw. For any icon value not listed, the template stays as it was.
        /// </summary>
        private static void SelectIcon(ENPMessageBoxIcon icon, NPMessageBox dlg)
        {
            switch (icon)
            {
                case ENPMessageBoxIcon.IconCancel:
                    dlg.MsgBoxIcon.Template = Application.Current.MainWindow.FindResource("iconCancel") as ControlTemplate;
                    break;

                case ENPMessageBoxIcon.IconExclamation:
                    dlg.MsgBoxIcon.Template = Application.Current.MainWindow.FindResource("iconExclamation") as ControlTemplate;
                    break;

                case ENPMessageBoxIcon.IconAlert:
                    dlg.MsgBoxIcon.Template = Application.Current.MainWindow.FindResource("iconAlert") as ControlTemplate;
                    break;
            }

            // Visibility is set after the switch, so the icon area is shown even when no case
            // matched.
            dlg.MsgBoxIcon.Visibility = Visibility.Visible;
        }

        #endregion
    }
}

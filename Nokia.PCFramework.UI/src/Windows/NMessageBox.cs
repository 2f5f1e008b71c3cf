/*
 * Shows the framework's modal message window and returns the button that closed it. Every public
 * overload fills in defaults and ends in the private Show: no owner, an empty caption, OK, no
 * icon, the first button as default and no check box. That method sets the text, owner, icon, up
 * to three buttons and the optional check box. It then sets the static MsgBoxbuttons and clears
 * result just before ShowDialog. Because both fields are static, they always hold the state of the
 * most recently shown box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Nokia.PCFramework.UI.Controls;

namespace Nokia.PCFramework.UI.Windows
{
    /// <summary>
    /// Shows the framework's MessageBox window modally and returns the button that closed it.
    /// The window reads the button set from MsgBoxbuttons and writes the answer to result.
    /// </summary>
    public static class NMessageBox
    {
        /// <summary>
        /// Starts as OK, and the private Show overwrites it before every dialog.
        /// </summary>
        internal static NMessageBoxButtons MsgBoxbuttons = NMessageBoxButtons.OK;
        /// <summary>
        /// Cleared before each ShowDialog, so a box closed without a button reports NONE rather
        /// than the previous answer.
        /// </summary>
        internal static NMessageBoxResult result = NMessageBoxResult.NONE;

        /// <summary>
        /// Overloads without an owner always open the box centered on the screen.
        /// </summary>
        public static NMessageBoxResult Show(string messageBoxText)
        {
            return Show(null, messageBoxText, string.Empty);
        }

        public static NMessageBoxResult Show(string messageBoxText, string caption, NMessageBoxButtons buttons)
        {
            return Show(null, messageBoxText, caption, buttons);
        }

        public static NMessageBoxResult Show(string messageBoxText, string caption, NMessageBoxButtons buttons, NMessageBoxIcon icon)
        {
            return Show(null, messageBoxText, caption, buttons, icon);
        }

        public static NMessageBoxResult Show(string messageBoxText, string caption, NMessageBoxButtons buttons, NMessageBoxIcon icon, NMessageBoxDefaultButton defaultButton)
        {
            return Show(null, messageBoxText, caption, buttons, icon, defaultButton);
        }

        public static NMessageBoxResult Show(Window owner, string messageBoxText)
        {
            return Show(owner, messageBoxText, string.Empty);
        }

        public static NMessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            return Show(owner, messageBoxText, caption, NMessageBoxButtons.OK);
        }

        public static NMessageBoxResult Show(Window owner, string messageBoxText, string caption, NMessageBoxButtons buttons)
        {
            return Show(owner, messageBoxText, caption, buttons, NMessageBoxIcon.None);
        }

        public static NMessageBoxResult Show(Window owner, string messageBoxText, string caption, NMessageBoxButtons buttons, NMessageBoxIcon icon)
        {
            return Show(owner, messageBoxText, caption, buttons, icon, NMessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Passing a null check-box text hides the check box, and the local isChecked discards its
        /// state.
        /// </summary>
        public static NMessageBoxResult Show(Window owner, string messageBoxText, string caption, NMessageBoxButtons buttons, NMessageBoxIcon icon, NMessageBoxDefaultButton defaultButton)
        {
            bool isChecked = false;
            return Show(owner, messageBoxText, caption, buttons, icon, defaultButton, null, ref isChecked);
        }

        /// <summary>
        /// isChecked sets the box's starting state and, after the box closes, holds the state the
        /// user left.
        /// </summary>
        public static NMessageBoxResult ShowWithCheckBox(Window owner, string messageBoxText, string caption, NMessageBoxButtons buttons, NMessageBoxIcon icon, NMessageBoxDefaultButton defaultButton, string checkBoxText, ref bool isChecked)
        {
            return Show(owner, messageBoxText, caption, buttons, icon, defaultButton, checkBoxText, ref isChecked);
        }

        private static NMessageBoxResult Show(Window owner, string messageBoxText, string caption, NMessageBoxButtons buttons, NMessageBoxIcon icon, NMessageBoxDefaultButton defaultButton, string checkBoxText, ref bool isChecked)
        {
            MessageBox box = new MessageBox();
            box.Message.Text = messageBoxText;
            box.Title = caption;
            box.SizeToContent = SizeToContent.WidthAndHeight;
            // WPF throws when Owner is set to a window that has never been shown, so an owner that
            // is not loaded falls back to centering on the screen.
            if (owner != null && owner.IsLoaded)
            {
                box.Owner = owner;
                box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            string iconKey = IconKey(icon);
            // None and any unmapped value give no key, so the image is cleared and collapsed,
            // leaving no empty gap beside the text.
            box.MsgBoxIcon.Source = iconKey == null ? null : (ImageSource)Icons[iconKey];
            box.MsgBoxIcon.Visibility = iconKey == null ? Visibility.Collapsed : Visibility.Visible;

            string[] labels = ButtonLabels(buttons);
            // Labels go to the buttons left to right. For example, YESNO gives Yes on the left, No
            // in the middle, and a hidden right button.
            NButton[] btns = new NButton[] { box.left_btn, box.middle_btn, box.right_btn };
            for (int i = 0; i < btns.Length; i++)
            {
                // All three buttons exist in the window, so unused ones are emptied and collapsed.
                btns[i].Content = i < labels.Length ? labels[i] : null;
                btns[i].Visibility = i < labels.Length ? Visibility.Visible : Visibility.Collapsed;
            }
            // The default index is clamped to the last visible button. For example, Button3 (2)
            // with OKCancel (two labels) gives Min(2, 1) = 1, the middle Cancel button.
            NButton def = btns[Math.Min((int)defaultButton, labels.Length - 1)];
            def.IsDefault = true;
            // Focus is given once the window has loaded, so keyboard input starts on the default
            // button.
            box.Loaded += delegate { def.Focus(); };

            // Only null hides the check box; an empty string still shows an unlabeled one.
            box.extraOption.Visibility = checkBoxText == null ? Visibility.Collapsed : Visibility.Visible;
            box.extraOption.Content = checkBoxText;
            box.extraOption.IsChecked = isChecked;

            // btn_Click knows the sets OK (left OK, middle Cancel), YESNO, YESNOCANCEL, RETRYCANCEL
            // and ABORTRETRYIGNORE; OK and Cancel, and the single Close button, are read as OK.
            MsgBoxbuttons = (buttons == NMessageBoxButtons.OKCancel || buttons == NMessageBoxButtons.Close) ? NMessageBoxButtons.OK : buttons;
            result = NMessageBoxResult.NONE;
            // Blocks until the window closes, and result is read only after this returns.
            box.ShowDialog();

            // IsChecked is a bool?, and comparing with true turns null into false.
            isChecked = box.extraOption.IsChecked == true;
            return result;
        }

        /// <summary>
        /// Labels of the buttons, left to right, for a button set.
        /// </summary>
        private static string[] ButtonLabels(NMessageBoxButtons buttons)
        {
            // The labels are fixed English strings, and the default case covers OK, its alias Ok
            // and any unlisted value.
            switch (buttons)
            {
                case NMessageBoxButtons.OKCancel:
                    return new string[] { "OK", "Cancel" };
                case NMessageBoxButtons.YESNO:
                    return new string[] { "Yes", "No" };
                case NMessageBoxButtons.YESNOCANCEL:
                    return new string[] { "Yes", "No", "Cancel" };
                case NMessageBoxButtons.RETRYCANCEL:
                    return new string[] { "Retry", "Cancel" };
                case NMessageBoxButtons.ABORTRETRYIGNORE:
                    return new string[] { "Abort", "Retry", "Ignore" };
                case NMessageBoxButtons.Close:
                    return new string[] { "Close" };
                default:
                    return new string[] { "OK" };
            }
        }

        private static string IconKey(NMessageBoxIcon icon)
        {
            // Exclamation shares the warning picture and Alert shares the error picture.
            switch (icon)
            {
                case NMessageBoxIcon.Information:
                    return "InformationIcon";
                case NMessageBoxIcon.Warning:
                case NMessageBoxIcon.Exclamation:
                    return "WarningIcon";
                case NMessageBoxIcon.Error:
                case NMessageBoxIcon.Alert:
                    return "ErrorIcon";
                case NMessageBoxIcon.Question:
                    return "QuestionIcon";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Loaded on the first lookup of an icon and then kept for the life of the process.
        /// </summary>
        private static ResourceDictionary _icons;

        private static ResourceDictionary Icons
        {
            get
            {
                if (_icons == null)
                    _icons = (ResourceDictionary)Application.LoadComponent(new Uri(@"/Nokia.PCFramework.UI;component/themes/Icons.xaml", UriKind.Relative));
                return _icons;
            }
        }
    }
}

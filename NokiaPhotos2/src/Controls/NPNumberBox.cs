/*
 * A TextBox that strips every non-digit character whenever its text changes and moves the caret
 * back to match. Its context menu is replaced by one holding only Cut, Copy and Paste, so the
 * default menu items are not shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace Nokia.NokiaPhotos.Controls
{
    internal class NPNumberBox : TextBox
    {
        /// <summary>
        /// Setting Text inside OnTextChanged raises the method again. This flag makes that nested
        /// call return at once without calling base, so only the outer call passes the event on.
        /// </summary>
        private bool _alreadycalled;
        public NPNumberBox()
        {
            ContextMenu = new ContextMenu();
            var mi = new MenuItem();
            mi.Command = ApplicationCommands.Cut;
            ContextMenu.Items.Add(mi);
            mi = new MenuItem();
            mi.Command = ApplicationCommands.Copy;
            ContextMenu.Items.Add(mi);
            mi = new MenuItem();
            mi.Command = ApplicationCommands.Paste;
            ContextMenu.Items.Add(mi);


        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (_alreadycalled)
            {
                return;
            }
            _alreadycalled = true;
            // Removes anything outside ASCII 0-9. For example, "-1.5" becomes "15", and empty text
            // stays empty.
            string cleanedstring = Regex.Replace(Text, "[^0-9]", "", RegexOptions.Compiled);
            // Shifts the caret left by the number of removed characters, stopping at 0. For example, "12a3" with
            // the caret at 3 becomes "123" with the caret at 3 + 3 - 4 = 2.
            int start = Math.Max(0, SelectionStart + cleanedstring.Length - Text.Length);
            Text = cleanedstring;
            SelectionStart = start;

            _alreadycalled = false;
            base.OnTextChanged(e);
        }
    }
}

/*
 * Switches its Content between a TextBlock that mirrors Value and a TextBox used for renaming. F2
 * on the focused control copies Value into the text box and swaps it in; Enter, Escape or losing
 * focus swaps the text block back through EndEdit, which raises Renamed only when committing a
 * changed, non-blank name. Value itself is not changed here, so the shown text stays the old name
 * until Value is set again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Nokia.PCFramework.UI.Windows
{
    /// <summary>
    /// Name cell of the file dialog's list: shows Value as text; F2 turns it into a text field,
    /// Enter or leaving the field renames (Renamed), Escape keeps the old name.
    /// </summary>
    public class EditBox : UserControl
    {
        public delegate void RenamedEventHandler(object sender, string newName);

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(EditBox),
            new FrameworkPropertyMetadata(null, OnValueChanged));

        public event RenamedEventHandler Renamed;

        private readonly TextBlock _text = new TextBlock();
        private readonly TextBox _edit = new TextBox();

        public EditBox()
        {
            // A UserControl is not focusable by default; without this the control would not
            // receive the F2 key.
            Focusable = true;
            Content = _text;
            _edit.KeyDown += Edit_KeyDown;
            // Leaving the field commits, like Enter.
            _edit.LostFocus += delegate { EndEdit(true); };
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EditBox)d)._text.Text = (string)e.NewValue;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Only starts editing from display mode, so an F2 bubbling up from the text box does
            // not restart the edit.
            if (e.Key == Key.F2 && Content == _text)
            {
                _edit.Text = Value;
                Content = _edit;
                _edit.Focus();
                _edit.SelectAll();
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        private void Edit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Escape)
            {
                EndEdit(e.Key == Key.Enter);
                e.Handled = true;
            }
        }

        private void EndEdit(bool commit)
        {
            // Returns when not editing, so any later call, for example from LostFocus after Enter
            // or Escape, does nothing.
            if (Content != _edit)
                return;
            Content = _text;
            string newName = _edit.Text;
            // Escape, a blank or whitespace-only name, the unchanged name or no subscriber all end
            // the edit without raising Renamed; the untrimmed text is what gets passed on.
            if (commit && !string.IsNullOrEmpty(newName.Trim()) && newName != Value && Renamed != null)
                Renamed(this, newName);
        }
    }
}

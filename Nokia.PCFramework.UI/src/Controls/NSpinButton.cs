/*
 * Keeps a decimal Value between Minimum and Maximum and mirrors it in the template's text box.
 * Every Value change passes through CoerceValue, then OnValueChanged rewrites the text and raises
 * the bubbling ValueChanged event; changing either bound re-coerces Value. The buttons and the
 * Up/Down keys call Step, while Enter or leaving the box calls Commit; both hand the current text
 * and the bounds to MathUtil and store its result in Value. Before OnApplyTemplate finds a text
 * box, Step works from Value and Commit does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Nokia.PCFramework.UI.Helper;

namespace Nokia.PCFramework.UI.Controls
{
    /// <summary>
    /// Whole-number spin box: a text field with up and down buttons, kept between Minimum and
    /// Maximum. The template (themes/Generic.xaml) holds PART_TextBox, PART_UpButton and
    /// PART_DownButton.
    /// </summary>
    public class NSpinButton : Control
    {
        /// <summary>
        /// Changing either bound re-runs CoerceValue, so Value is pulled back into the new range
        /// without being set again.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(decimal), typeof(NSpinButton),
            new FrameworkPropertyMetadata(0m, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(decimal), typeof(NSpinButton),
            new FrameworkPropertyMetadata(100m, OnRangeChanged));

        /// <summary>
        /// Binds two-way by default, so bound sources receive Step and Commit results; every set is
        /// clamped by CoerceValue before OnValueChanged sees it.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(decimal), typeof(NSpinButton),
            new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(NSpinButton));

        /// <summary>
        /// Null until the template provides PART_TextBox; every use checks for that.
        /// </summary>
        private TextBox _textBox;

        static NSpinButton()
        {
            // Makes the control look up its default style keyed by its own type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(NSpinButton), new FrameworkPropertyMetadata(typeof(NSpinButton)));
        }

        public decimal Minimum
        {
            get { return (decimal)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public decimal Maximum
        {
            get { return (decimal)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<decimal> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _textBox = GetTemplateChild("PART_TextBox") as TextBox;
            ButtonBase up = GetTemplateChild("PART_UpButton") as ButtonBase;
            ButtonBase down = GetTemplateChild("PART_DownButton") as ButtonBase;
            // Each part is optional; a missing button simply gets no handler.
            if (up != null)
                up.Click += delegate { Step(true); };
            if (down != null)
                down.Click += delegate { Step(false); };
            if (_textBox != null)
            {
                _textBox.LostFocus += delegate { Commit(); };
                _textBox.KeyDown += TextBox_KeyDown;
                ShowValue();
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Commit();
            else if (e.Key == Key.Up)
                Step(true);
            else if (e.Key == Key.Down)
                Step(false);
        }

        private void Step(bool increment)
        {
            // Steps from the text as typed, not from Value, so an uncommitted entry is the base.
            // The bounds are cast to int, which drops fractions: a Maximum of 9.7 reaches MathUtil
            // as 9, while coercion still uses 9.7.
            Value = MathUtil.IncrementDecrementNumber(_textBox != null ? _textBox.Text : Value.ToString(), (int)Minimum, (int)Maximum, increment);
        }

        private void Commit()
        {
            if (_textBox == null)
                return;
            Value = MathUtil.ValidateNumber(_textBox.Text, (int)Minimum, (int)Maximum);
            // Needed when Value did not change: OnValueChanged then does not run, and the typed
            // text would otherwise stay in the box.
            ShowValue();
        }

        private void ShowValue()
        {
            if (_textBox != null)
                _textBox.Text = Value.ToString();
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            NSpinButton spin = (NSpinButton)d;
            // Clamps: with 0..100, 150 becomes 100 and -5 becomes 0. If Minimum exceeds Maximum,
            // Math.Min applied last makes Maximum win.
            return Math.Min(Math.Max((decimal)value, spin.Minimum), spin.Maximum);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NSpinButton spin = (NSpinButton)d;
            // The text is refreshed before handlers run, so they see the box already showing the
            // new value.
            spin.ShowValue();
            spin.RaiseEvent(new RoutedPropertyChangedEventArgs<decimal>((decimal)e.OldValue, (decimal)e.NewValue, ValueChangedEvent));
        }
    }
}

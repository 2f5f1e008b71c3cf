/*
 * Builds a font dialog in code and keeps its preview text in step with every control. Picking a
 * family refills the typeface list and selects its first face; weight, style and stretch are read
 * from and written to the selected face, so a combination the family lacks cannot be selected.
 * SetPropertiesFromObject loads the dialog from an element's TextElement font properties and
 * ApplyPropertiesToObject writes the choices back; text decorations travel only for a TextBlock.
 * The constructor starts from the system message font.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Nokia.PCFramework.UI.Windows
{
    /// <summary>
    /// Font picker window behind NFontDialog: family, typeface (weight, style, stretch), size and
    /// underline/strikethrough, with a preview. OK sets DialogResult to true.
    /// </summary>
    internal class FontChooser : Window
    {
        private readonly ListBox _families = new ListBox();
        private readonly ListBox _typefaces = new ListBox();
        private readonly TextBox _size = new TextBox();
        private readonly CheckBox _underline = new CheckBox();
        private readonly CheckBox _strikethrough = new CheckBox();
        private readonly TextBlock _preview = new TextBlock();

        public FontChooser()
        {
            Title = "Font";
            Width = 480;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // A List is stored because the SelectedFontFamily setter casts ItemsSource back to
            // List<FontFamily> to find a family by its Source name.
            _families.ItemsSource = Fonts.SystemFontFamilies.OrderBy(f => f.Source).ToList();
            _families.DisplayMemberPath = "Source";
            // FillTypefaces runs first so the preview uses the new family's first face rather than
            // a face of the previous family.
            _families.SelectionChanged += delegate { FillTypefaces(); UpdatePreview(); };
            _typefaces.SelectionChanged += delegate { UpdatePreview(); };
            _size.TextChanged += delegate { UpdatePreview(); };
            _underline.Content = "Underline";
            _underline.Click += delegate { UpdatePreview(); };
            _strikethrough.Content = "Strikethrough";
            _strikethrough.Click += delegate { UpdatePreview(); };
            _preview.Text = "AaBbYyZz";
            _preview.Margin = new Thickness(0, 8, 0, 8);

            Button ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(4) };
            // IsDefault makes Enter press OK; the Cancel button's IsCancel closes on Escape with
            // DialogResult false.
            ok.Click += delegate { DialogResult = true; };
            Button cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75, Margin = new Thickness(4) };

            Grid lists = new Grid();
            lists.ColumnDefinitions.Add(new ColumnDefinition());
            lists.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(_typefaces, 1);
            lists.Children.Add(_families);
            lists.Children.Add(_typefaces);

            StackPanel options = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
            options.Children.Add(new TextBlock { Text = "Size:", Margin = new Thickness(0, 0, 4, 0) });
            _size.Width = 50;
            options.Children.Add(_size);
            _underline.Margin = _strikethrough.Margin = new Thickness(12, 0, 0, 0);
            options.Children.Add(_underline);
            options.Children.Add(_strikethrough);

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            DockPanel root = new DockPanel { Margin = new Thickness(8) };
            // Children docked at the bottom stack upward in the order added: buttons at the very
            // bottom, the preview above them, then the options; lists, added last, fills the rest.
            DockPanel.SetDock(buttons, Dock.Bottom);
            DockPanel.SetDock(_preview, Dock.Bottom);
            DockPanel.SetDock(options, Dock.Bottom);
            root.Children.Add(buttons);
            root.Children.Add(_preview);
            root.Children.Add(options);
            root.Children.Add(lists);
            Content = root;

            // Setting the family also fills the typefaces and selects the first one through
            // SelectionChanged.
            SelectedFontFamily = SystemFonts.MessageFontFamily;
            SelectedFontSize = SystemFonts.MessageFontSize;
        }

        public string PreviewSampleText
        {
            get { return _preview.Text; }
            set { _preview.Text = value; }
        }

        public FontFamily SelectedFontFamily
        {
            get { return _families.SelectedItem as FontFamily; }
            set
            {
                // Matches by Source name, so a FontFamily object that is not the list's own
                // instance still finds its entry; a name not in the list clears the selection,
                // which empties the typeface list.
                _families.SelectedItem = ((System.Collections.Generic.List<FontFamily>)_families.ItemsSource).FirstOrDefault(f => f.Source == value.Source);
                _families.ScrollIntoView(_families.SelectedItem);
            }
        }

        public FontWeight SelectedFontWeight
        {
            // Without a selected face (no family chosen) the getters report Normal.
            get { return SelectedTypeface != null ? SelectedTypeface.Weight : FontWeights.Normal; }
            // Keeps the other two parts of the current face and selects an exact match; if the
            // family has none, the selection stays as it was.
            set { SelectTypeface(value, SelectedFontStyle, SelectedFontStretch); }
        }

        public FontStyle SelectedFontStyle
        {
            get { return SelectedTypeface != null ? SelectedTypeface.Style : FontStyles.Normal; }
            set { SelectTypeface(SelectedFontWeight, value, SelectedFontStretch); }
        }

        public FontStretch SelectedFontStretch
        {
            get { return SelectedTypeface != null ? SelectedTypeface.Stretch : FontStretches.Normal; }
            set { SelectTypeface(SelectedFontWeight, SelectedFontStyle, value); }
        }

        public double SelectedFontSize
        {
            get
            {
                double size;
                // Text that does not parse as a positive number under the current culture, such as
                // "abc" or "0", reads as the system message font size.
                return double.TryParse(_size.Text, out size) && size > 0 ? size : SystemFonts.MessageFontSize;
            }
            // ToString also uses the current culture, so the text parses back through the getter.
            set { _size.Text = value.ToString(); }
        }

        public TextDecorationCollection SelectedTextDecorations
        {
            get
            {
                TextDecorationCollection decorations = new TextDecorationCollection();
                if (_underline.IsChecked == true)
                    decorations.Add(TextDecorations.Underline);
                if (_strikethrough.IsChecked == true)
                    decorations.Add(TextDecorations.Strikethrough);
                return decorations;
            }
            set
            {
                // Only the locations are checked: any underline or strikethrough decoration ticks
                // its box, whatever its pen.
                _underline.IsChecked = value != null && value.Any(d => d.Location == TextDecorationLocation.Underline);
                _strikethrough.IsChecked = value != null && value.Any(d => d.Location == TextDecorationLocation.Strikethrough);
            }
        }

        public void SetPropertiesFromObject(DependencyObject obj)
        {
            // The family goes first: selecting it refills the typefaces and picks the first face,
            // which the following SelectTypeface then replaces when a match exists.
            SelectedFontFamily = (FontFamily)obj.GetValue(TextElement.FontFamilyProperty);
            SelectTypeface((FontWeight)obj.GetValue(TextElement.FontWeightProperty), (FontStyle)obj.GetValue(TextElement.FontStyleProperty),
                (FontStretch)obj.GetValue(TextElement.FontStretchProperty));
            SelectedFontSize = (double)obj.GetValue(TextElement.FontSizeProperty);
            // TextDecorations is read only from a TextBlock; for other objects the check boxes
            // keep their state.
            TextBlock block = obj as TextBlock;
            if (block != null)
                SelectedTextDecorations = block.TextDecorations;
        }

        public void ApplyPropertiesToObject(DependencyObject obj)
        {
            // With no family selected the object's family is left unchanged; the other properties
            // are always written.
            if (SelectedFontFamily != null)
                obj.SetValue(TextElement.FontFamilyProperty, SelectedFontFamily);
            obj.SetValue(TextElement.FontWeightProperty, SelectedFontWeight);
            obj.SetValue(TextElement.FontStyleProperty, SelectedFontStyle);
            obj.SetValue(TextElement.FontStretchProperty, SelectedFontStretch);
            obj.SetValue(TextElement.FontSizeProperty, SelectedFontSize);
            TextBlock block = obj as TextBlock;
            if (block != null)
                block.TextDecorations = SelectedTextDecorations;
        }

        private FamilyTypeface SelectedTypeface
        {
            get { return _typefaces.SelectedItem as FamilyTypeface; }
        }

        private void FillTypefaces()
        {
            FontFamily family = SelectedFontFamily;
            _typefaces.ItemsSource = family == null ? null : family.FamilyTypefaces.ToList();
            // Shows each face by its adjusted face name for the en-us key.
            _typefaces.DisplayMemberPath = "AdjustedFaceNames[en-us]";
            // Selects the first face so the weight, style and stretch getters have a face to read.
            if (_typefaces.Items.Count > 0)
                _typefaces.SelectedIndex = 0;
        }

        private void SelectTypeface(FontWeight weight, FontStyle style, FontStretch stretch)
        {
            foreach (FamilyTypeface face in _typefaces.Items)
            {
                // Needs an exact match of all three parts.
                if (face.Weight == weight && face.Style == style && face.Stretch == stretch)
                {
                    _typefaces.SelectedItem = face;
                    return;
                }
            }
        }

        private void UpdatePreview()
        {
            if (SelectedFontFamily != null)
                _preview.FontFamily = SelectedFontFamily;
            _preview.FontWeight = SelectedFontWeight;
            _preview.FontStyle = SelectedFontStyle;
            _preview.FontStretch = SelectedFontStretch;
            // SelectedFontSize already falls back for unparsable text, so the preview never
            // receives zero or a negative size.
            _preview.FontSize = SelectedFontSize;
            _preview.TextDecorations = SelectedTextDecorations;
        }
    }
}

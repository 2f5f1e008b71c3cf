namespace Nokia.PCFramework.UI.Controls
{
    /// <summary>
    /// Style names of NButton; a name other than Default is looked up as a style key.
    /// </summary>
    public enum NButtonStyles
    {
        Default
    }

    /// <summary>
    /// Style names of NCheckBox; a name other than Default is looked up as a style key.
    /// </summary>
    public enum NCheckBoxStyles
    {
        Default
    }

    /// <summary>
    /// Style names of NComboBox; a name other than Default is looked up as a style key.
    /// </summary>
    public enum NComboBoxStyles
    {
        Default
    }
}

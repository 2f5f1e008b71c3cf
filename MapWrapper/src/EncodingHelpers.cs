internal static class EncodingHelpers {
    /// <summary>
    /// Encoding.Default is the system ANSI code page on .NET Framework but UTF-8 on .NET Core, so
    /// results vary by runtime.
    /// </summary>
    internal static string DefaultBytesToString(byte[] bytes) {
        return System.Text.Encoding.Default.GetString(bytes);
    }

    /// <summary>
    /// Unicode means UTF-16 little-endian.
    /// </summary>
    internal static string UnicodeBytesToString(byte[] bytes) {
        return System.Text.Encoding.Unicode.GetString(bytes);
    }

    internal static byte[] StringToDefaultBytes(string text) {
        return System.Text.Encoding.Default.GetBytes(text);
    }

    /// <summary>
    /// For example, "hi" yields four bytes.
    /// </summary>
    internal static byte[] StringToUnicodeBytes(string text) {
        return System.Text.Encoding.Unicode.GetBytes(text);
    }
}

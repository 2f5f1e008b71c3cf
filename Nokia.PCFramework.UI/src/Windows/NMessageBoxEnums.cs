namespace Nokia.PCFramework.UI.Windows
{
    /// <summary>
    /// Button sets of NMessageBox. Both spellings callers use exist; an alias has the value of
    /// the member it repeats.
    /// </summary>
    public enum NMessageBoxButtons
    {
        OK,
        Ok = OK,
        OKCancel,
        OkCancel = OKCancel,
        YESNO,
        YesNo = YESNO,
        YESNOCANCEL,
        YesNoCancel = YESNOCANCEL,
        RETRYCANCEL,
        ABORTRETRYIGNORE,
        Close
    }

    /// <summary>
    /// The button that closed an NMessageBox; NONE when it closed otherwise.
    /// </summary>
    public enum NMessageBoxResult
    {
        NONE,
        OK,
        Ok = OK,
        CANCEL,
        Cancel = CANCEL,
        YES,
        Yes = YES,
        NO,
        No = NO,
        RETRY,
        ABORT,
        IGNORE
    }

    /// <summary>
    /// Icon shown beside the message.
    /// </summary>
    public enum NMessageBoxIcon
    {
        None,
        Information,
        Info = Information,
        Warning,
        IconWarning = Warning,
        Exclamation,
        Error,
        Alert,
        Question
    }

    /// <summary>
    /// Button that has the focus and answers Enter.
    /// </summary>
    public enum NMessageBoxDefaultButton
    {
        Button1,
        FirstButton = Button1,
        Button2,
        Button3
    }
}

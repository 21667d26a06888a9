// Stand-in for MsBox.Avalonia's enums (MsBox.Avalonia.Enums), written from the program's callers.
namespace MsBox.Avalonia.Enums
{
    /// <summary>The set of buttons a standard message box shows.</summary>
    public enum ButtonEnum
    {
        Ok,
        OkAbort,
        YesNo,
        YesNoCancel,
        YesCancel
    }

    /// <summary>The button a standard message box was answered with; None when it was closed otherwise.</summary>
    public enum ButtonResult
    {
        Ok,
        Yes,
        No,
        Abort,
        Cancel,
        None
    }

    /// <summary>The symbol shown beside the message.</summary>
    public enum Icon
    {
        None,
        Info,
        Question,
        Warning,
        Error,
        Success
    }
}

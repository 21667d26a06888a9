namespace LSS.GUI
{
    /// <summary>
    /// The file dialogs a window holds while it is open (LSSWindow.GetFileDialogs); the window
    /// drops them when it closes. No caller asks anything of them yet.
    /// </summary>
    public sealed class FileDialogs
    {
    }
}

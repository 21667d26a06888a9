using System.Threading.Tasks;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;

public static class IOHandling
{
    public static class MessageBoxUtil
    {
        /// <summary>
        /// Asks in a message box with the buttons and icon; the answer is the button pressed.
        /// </summary>
        public static Task<ButtonResult> ShowMessageBoxAsync(string text, string title, ButtonEnum buttons, Icon icon) =>
            MessageBoxManager.GetMessageBoxStandard(title, text, buttons, icon).ShowAsync();
    }
}

using System.Threading.Tasks;
using Avalonia.Controls;
using MsBox.Avalonia;

namespace LSS.GUI;

/// <summary>
/// Asks the user a question in a message box owned by the given window and answers with the button
/// pressed; closing the box otherwise counts as No.
/// </summary>
public static class MessageBoxFactory
{
    public enum ButtonEnum
    {
        YesNo,
    }

    public enum ButtonResultEnum
    {
        Yes,
        No,
    }

    public static async Task<ButtonResultEnum> ShowOptionAsync(Window owner, string title, string text, ButtonEnum buttons)
    {
        var box = MessageBoxManager.GetMessageBoxStandard(title, text, MsBox.Avalonia.Enums.ButtonEnum.YesNo);
        var result = await box.ShowWindowDialogAsync(owner);
        return result == MsBox.Avalonia.Enums.ButtonResult.Yes ? ButtonResultEnum.Yes : ButtonResultEnum.No;
    }
}

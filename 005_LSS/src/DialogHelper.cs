using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;

/// <summary>
/// A question box over a window with the caller's button texts standing for a standard button
/// set: the pressed button answers as the result at its place in that set (YesNoCancel: Yes, No,
/// Cancel); closing the box answers as the button at cancelIndex.
/// </summary>
public static class DialogHelper
{
    public static async Task<ButtonResult> DisplayMessageBox(Window owner, string title, string message,
        ButtonEnum buttons, string[] buttonNames, int cancelIndex)
    {
        ButtonResult[] results = buttons switch
        {
            ButtonEnum.YesNoCancel => new[] { ButtonResult.Yes, ButtonResult.No, ButtonResult.Cancel },
            ButtonEnum.YesNo => new[] { ButtonResult.Yes, ButtonResult.No },
            ButtonEnum.YesCancel => new[] { ButtonResult.Yes, ButtonResult.Cancel },
            _ => new[] { ButtonResult.Ok },
        };
        var box = MessageBoxManager.GetMessageBoxCustom(new MessageBoxCustomParams
        {
            ContentTitle = title,
            ContentMessage = message,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            ButtonDefinitions = buttonNames.Select((name, i) => new ButtonDefinition(name, i == 0, i == cancelIndex)).ToList(),
        });
        string pressed = await box.ShowWindowDialogAsync(owner);
        int index = Array.IndexOf(buttonNames, pressed);
        if (index < 0 || index >= results.Length)
            index = Math.Min(cancelIndex, results.Length - 1);
        return results[index];
    }
}

using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using MsBox.Avalonia;

namespace LSS.GUI.StripScenes;

/// <summary>
/// Tells the user something in a box with an OK button, owned by the given window.
/// </summary>
public static class MessageBox
{
    public static async Task ShowAsync(Window owner, string text, string title)
    {
        await MessageBoxManager.GetMessageBoxStandard(title, text).ShowWindowDialogAsync(owner);
    }
}

/// <summary>
/// The texts of the strip-scene window's error boxes, each with the reason the failure gives.
/// </summary>
public static class ErrorMessage
{
    public static string CantLoadStripAnims(Exception ex)
    {
        return "Can't load animations from the file: " + ex.Message;
    }

    public static string CantSaveStripAnims(Exception ex)
    {
        return "Can't save animations to the file: " + ex.Message;
    }
}

/*
 * Dialog base window kept off the taskbar and reachable project-wide under a second name, exposing
 * an edit command that subclasses may supply.
 */
global using DALDARELDialogWindow = LSS.GUI.LSSDialogWindow;
using System.Text.Json.Serialization;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace LSS.GUI;

public class LSSDialogWindow : Window
{
    public LSSDialogWindow() => ShowInTaskbar = false;

    /// <summary>
    /// Yields null unless a subclass overrides it, so callers must handle a missing command.
    /// </summary>
    public virtual IEditCommand Command { get => null; }
}

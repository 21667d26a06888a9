/*
 * Avalonia window whose ActiveView property always returns null.
 */
using Avalonia.Controls;

namespace LSS.GUI.NewDesign.Shell;

public class ShellWindow : Window
{
    public ShellView? ActiveView => null;
}

/*
 * Makes a LiveSettingsUC the dock window's content and returns it through UC.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using NP.Ava.UniDock;

namespace LSS.GUI.MainWindow;

public class LiveSettingsDockWindow : ParentDockWindow
{
    public LiveSettingsDockWindow()
    {
        Content = new LiveSettingsUC();
    }

    public LiveSettingsUC UC => (LiveSettingsUC)Content;
}

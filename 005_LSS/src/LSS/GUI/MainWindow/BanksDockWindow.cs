/*
 * Hosts a BanksUC as the dock window's content and exposes it typed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using NP.Ava.UniDock;

namespace LSS.GUI.MainWindow;


public class BanksDockWindow : ParentDockWindow
{
    public BanksDockWindow()
    {
        Content = new BanksUC();
    }

    public BanksUC BanksUC => (BanksUC)Content;
}

/*
 * Dock window that creates a MultiSceneBanksUC as its content and exposes it as UC.
 */
using Avalonia.Controls;


namespace LSS.GUI.MultiScenes;

public class MutliSceneBanksDockWindow : ParentDockWindow
{
    public MutliSceneBanksDockWindow()
    {
        this.Content = new MultiSceneBanksUC();
    }

    public MultiSceneBanksUC UC => (MultiSceneBanksUC)this.Content;
}

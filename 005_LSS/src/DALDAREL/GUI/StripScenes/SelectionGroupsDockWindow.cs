/*
 * Dock window that creates a SelectionGroupsUC as its content and exposes it, typed, through
 * SelectionGroupsView.
 */
using NP.Ava.UniDock;
using LSS.GUI.StripScenes;
using Avalonia.Controls;
using Avalonia;

namespace LSS.GUI.StripScenes;

public class SelectionGroupsDockWindow : ParentDockWindow
{
    public SelectionGroupsDockWindow()
    {
        Content = new SelectionGroupsUC();
    }

    public SelectionGroupsUC SelectionGroupsView
    {
        get
        {
            // Throws InvalidCastException if Content was later replaced by another type; yields
            // null if Content is null.
            return (SelectionGroupsUC)Content;
        }
    }
}

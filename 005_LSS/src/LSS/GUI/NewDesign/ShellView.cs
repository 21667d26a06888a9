/*
 * Abstract UserControl base for shell views; OwnerWindow and WindowContext return null, and
 * Refresh is an overridable no-op.
 */
using Avalonia.Controls;
using LSS.GUI.NewDesign.Shell;

namespace LSS.GUI.NewDesign;

public abstract class ShellView : UserControl
{
    public Window? OwnerWindow => null;

    public WindowContext2? WindowContext => null;

    public virtual void Refresh()
    {
    }

    public void RefreshAllDockWidgets()
    {
    }
}

/*
 * Mapping view whose Workspace and GetCurrentToolType return null and whose SetTool does nothing.
 */
using System;

namespace LSS.GUI.NewDesign.Mapping;

public class MappingView : ShellView
{
    public MappingWorkspaceState? Workspace => null;

    public void SetTool(Type toolType)
    {
    }

    public Type? GetCurrentToolType()
    {
        return null;
    }
}

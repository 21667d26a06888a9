using System;
using System.Collections.Generic;
using System.Net;
using FenbeRa.Ethernet;
using FenbeRa.Performance;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

public sealed class ColorBalanceNameAction : IEditCommand
{
    string _Name;
    string _PrevName;
    SourceRef _NodeName = SourceRef.Empty;

    public ColorBalanceNameAction() { }
    public ColorBalanceNameAction(SourceRef name, string newName) { _NodeName = name; _Name = newName; }

    public override string TypeName { get { return "SetCBName"; } }

    public override ActionKind ActionType { get { return ActionKind.Edit; } }

    public override string GenerateDescription(ActionContext context) { return "Change color balance"; }

    public override void Clear()
    {
        _NodeName = SourceRef.Empty;
        _Name = "";
        _PrevName = "";
    }

    public override void Copy(IEditCommand action)
    {
        Clear();

        ColorBalanceNameAction action2 = action as ColorBalanceNameAction;

        _NodeName = action2._NodeName;
        _Name = action2._Name;
        _PrevName = action2._PrevName;
    }

    public override IEditCommand Clone()
    {
        ColorBalanceNameAction action = new ColorBalanceNameAction();
        action.Copy(this);

        return action;
    }

    public override void Execute(ActionContext context)
    {
        ShellWindow shellWindow = context.NewShellWindow;
        MappingView mappingView = shellWindow != null ? shellWindow.ActiveView as MappingView : null;
        if (mappingView != null)
        {
            ColorBalancePreset node = context.Workspace.GetNodeById(_NodeName);
            node.Name = _Name;
            mappingView.Refresh();
        }
        else
        {
            ColorBalancePreset node = context.Workspace.GetNodeById(_NodeName);
            node.Name = _Name;
            context.LastOpenedWindow.UpdateControls();
        }
    }

    public override void InvExecute(ActionContext context)
    {
        ShellWindow shellWindow = context.NewShellWindow;
        MappingView mappingView = shellWindow != null ? shellWindow.ActiveView as MappingView : null;
        if (mappingView != null)
        {
            ColorBalancePreset node = context.Workspace.GetNodeById(_NodeName);
            node.Name = _PrevName;
            mappingView.Refresh();
        }
        else
        {
            ColorBalancePreset node = context.Workspace.GetNodeById(_NodeName);
            node.Name = _PrevName;
            context.LastOpenedWindow.UpdateControls();
        }
    }

    public override void RememberOrigValue(ActionContext context)
    {
        ColorBalancePreset node = context.Workspace.GetNodeById(_NodeName);
        _PrevName = node.Name;
    }

    public override bool CopyOrigValue(IEditCommand action)
    {
        if (!CompareProperty(action)) return false;

        ColorBalanceNameAction action2 = action as ColorBalanceNameAction;

        _PrevName = action2._PrevName;

        return true;
    }

    public override bool CompareProperty(IEditCommand action)
    {
        if (action.TypeName != TypeName) return false;

        ColorBalanceNameAction action2 = action as ColorBalanceNameAction;

        return action2._NodeName == _NodeName;
    }
}

/*
 * Runs an undoable edit command that sets ExampleDoubleNumber on the example workspace object.
 * Execute writes the new value, and InvExecute writes back the value captured by RememberOrigValue
 * or taken over through CopyOrigValue. Without one of those calls the restored value is 0.0. Both
 * directions then refresh the example dock of the open mapping window.
 */
using System.Reflection.Emit;
using CommunityToolkit.Mvvm.Input;
using LSS.GUI.ColorOutput;
using LSS.GUI.Mapping;
using FenbeRa.Mathematics;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;

public sealed partial class ExampleDoubleNumberAction : CommandBase2
{
    double _data;

    double _origData;

    public ExampleDoubleNumberAction(double data)
    {
        _data = data;
    }

    public override string TypeName => "ChangeExampleDoubleNumber";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel project)
    {
        return "Set example double number \"" + _data + "\"";
    }

    public override void Clear()
    {
        // Resets both the new and the remembered value to 0.0.
        _data = _origData = 0.0;
    }

    public override void Copy(CommandBase2 action)
    {
        Clear();
        ExampleDoubleNumberAction da = (ExampleDoubleNumberAction)action;
        _data = da._data;
        _origData = da._origData;
    }

    public override CommandBase2 Clone()
    {
        ExampleDoubleNumberAction clone = new ExampleDoubleNumberAction();
        clone.Copy(this);
        return clone;
    }

    public override void Execute(MainViewModel project)
    {
        project.WEExamples.ExampleWorkspaceObject.ExampleDoubleNumber = _data;
        MappingWindow feature = project.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
        // Refreshes the example dock's controls so the new number is shown.
        feature.ExampleDockWindow.UC.UpdateControls();
    }

    public override void InvExecute(MainViewModel project)
    {
        project.WEExamples.ExampleWorkspaceObject.ExampleDoubleNumber = _origData;
        MappingWindow feature = project.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
        feature.ExampleDockWindow.UC.UpdateControls();
    }

    public override void RememberOrigValue(MainViewModel project)
    {
        // Must run before Execute overwrites the value, because InvExecute restores exactly this
        // number.
        _origData = project.WEExamples.ExampleWorkspaceObject.ExampleDoubleNumber;
    }

    public override bool CopyOrigValue(CommandBase2 action)
    {
        ExampleDoubleNumberAction n = (ExampleDoubleNumberAction)action;
        // Takes over the other command's original value and keeps its own new value. For example,
        // if A remembered 1.0 and B sets 3.0, then after copying, undoing B restores 1.0.
        _origData = n._origData;
        return true;
    }

    public override bool CompareProperty(CommandBase2 acc)
    {
        // Matches any command of this type, whatever its value, because only TypeName is compared.
        return acc.TypeName == TypeName;
    }
}

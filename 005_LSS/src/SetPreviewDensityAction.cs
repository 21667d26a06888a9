/*
 * Undoable edit that sets PreviewDensity on a list of strip indices. RememberOrigValue must run
 * first to record each strip's current density by index, because InvExecute restores only those
 * recorded values. Both directions rebuild the strips' representations, mark the preview mappings
 * dirty and refresh the mapping view if it is active. CompareProperty treats actions covering the
 * same strip numbers as the same property, and CopyOrigValue takes over another action's recorded
 * densities.
 */
global using SetPreviewDensityCommand = SetPreviewDensityAction;
using LSS;
using FenbeRa;
using System.Collections.Generic;

public sealed class SetPreviewDensityAction :
CommandBase2
{
    private float                   density_;
    private List<int>               stripNums_   = new List<int>();
    private Dictionary<int, float>  origValues_  = new Dictionary<int, float>();

    public SetPreviewDensityAction()
    {
    }

    public SetPreviewDensityAction(IList<int> stripNums, float density)
    {
        foreach (var stripNum in stripNums)
            stripNums_.Add(stripNum);

        density_ = density;
    }

    public SetPreviewDensityAction(Avalonia.Collections.IAvaloniaReadOnlyList<int> stripNums, float density)
    {
        foreach (var stripNum in stripNums)
            stripNums_.Add(stripNum);

        density_ = density;
    }

    public override string TypeName => "SetPreviewDensity";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel executor)
    {
        return $"Set preview density {density_}";
    }

    public override void Clear()
    {
        stripNums_.Clear();
        density_ = 0;
        origValues_.Clear();
    }

    public override void Copy(CommandBase2 action)
    {
        Clear();

        var otherAction = (SetPreviewDensityAction)action;

        foreach (var stripNum in otherAction.stripNums_)
            stripNums_.Add(stripNum);

        density_ = otherAction.density_;

        // Copy also carries over the recorded densities, so a clone can undo without calling
        // RememberOrigValue again.
        foreach(var entry in otherAction.origValues_)
            origValues_.Add(entry.Key, entry.Value);
    }

    public override CommandBase2 Clone()
    {
        var clone = new SetPreviewDensityAction();

        clone.Copy(this);

        return clone;
    }

    public override void Execute(MainViewModel executor)
    {
        var strips = executor.WEStrips.LEDStrips;

        foreach (var stripNum in stripNums_)
        {
            var strip = strips[stripNum];
            strip.PreviewDensity = density_;
            strip.RebuildRepresentations();
        }

        executor.PreviewRenderer.MarkMappingsAsDirty();

        var shellWindow = executor.NewShellWindow;

        if (shellWindow != null)
        {
            // Only a mapping view that is currently active is refreshed; other views are left to
            // pick up the change later.
            if (shellWindow.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView mappingView)
            {
                mappingView.Refresh();
            }
        }
    }

    public override void InvExecute(MainViewModel executor)
    {
        var strips = executor.WEStrips.LEDStrips;

        // If RememberOrigValue never ran, this dictionary is empty and undo changes no strip,
        // though it still marks mappings dirty.
        foreach (var origNumDensity in origValues_)
        {
            var density = origNumDensity.Value;
            var strip   = strips[origNumDensity.Key];
            strip.PreviewDensity = density;
            strip.RebuildRepresentations();
        }

        executor.PreviewRenderer.MarkMappingsAsDirty();

        var shellWindow = executor.NewShellWindow;

        if (shellWindow != null)
        {
            if (shellWindow.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView mappingView)
            {
                mappingView.Refresh();
            }
        }
    }

    public override bool CompareProperty(CommandBase2 action)
    {
        if (action.TypeName != TypeName)
            return false;

        var castedAction = (SetPreviewDensityAction)action;

        // Order and density are ignored; membership is checked both ways, so [1, 1, 2] and [1, 2,
        // 2] count as equal, since the counts match and each number appears in both lists.
        if (castedAction.stripNums_.Count != stripNums_.Count)
            return false;

        foreach (var strip in castedAction.stripNums_)
        {
            if (!stripNums_.Contains(strip))
                return false;
        }

        foreach (var strip in stripNums_)
        {
            if (!castedAction.stripNums_.Contains(strip))
                return false;
        }

        return true;
    }

    public override void RememberOrigValue(MainViewModel executor)
    {
        origValues_.Clear();

        var strips = executor.WEStrips.LEDStrips;

        foreach (var num in stripNums_)
        {
            var strip   = strips[num];
            // A strip number listed twice makes Dictionary.Add throw ArgumentException.
            origValues_.Add(num, strip.PreviewDensity);
        }
    }

    public override bool CopyOrigValue(CommandBase2 action)
    {
        // The cast throws for any other action type, and the result is always true.
        var castedAction = (SetPreviewDensityAction)action;

        origValues_.Clear();

        foreach (var origNumDensity in castedAction.origValues_)
        {
            origValues_.Add(origNumDensity.Key, origNumDensity.Value);
        }

        return true;
    }

}

/*
 * Sets the preview density of LED strips, given as indexes into the document's strip list. Each
 * strip is rebuilt, and then the preview is recalculated once. Undo restores per-strip densities
 * stored in origValues. RememberOrigValue or CopyOrigValue must fill that dictionary before
 * InvExecute; otherwise undo restores nothing but still recalculates and refreshes.
 * CompareProperty matches commands that target the same set of strips, whatever their densities
 * are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using FenbeRa;

public sealed class SetPreviewDensityCommand : IEditCommand
{
    /// <summary>
    /// Indexes into the document's LED strip list; Copy can carry over duplicate indexes.
    /// </summary>
    List<int> strips = new List<int>();
    float density;

    /// <summary>
    /// Maps each strip index to the density it had before execution.
    /// </summary>
    Dictionary<int, float> origValues = new Dictionary<int, float>();

    public SetPreviewDensityCommand() { }

    /// <summary>
    /// The indexes are copied into this command's own list, so later changes to the caller's list
    /// do not affect the command.
    /// </summary>
    public SetPreviewDensityCommand(IList<int> strips, float density)
    {
        foreach (int strip in strips)
            this.strips.Add(strip);

        this.density = density;
    }

    public SetPreviewDensityCommand(Avalonia.Collections.IAvaloniaReadOnlyList<int> strips, float density)
    {
        foreach (int strip in strips)
            this.strips.Add(strip);

        this.density = density;
    }

    #region Properties

    public override string TypeName { get { return "SetPreviewDensity"; } }

    public override ActionKind ActionType { get { return ActionKind.Edit; } }

    #endregion

    #region Methods

    public override string GenerateDescription(ActionContext union)
    {
        // The density is formatted with the current culture, so 1.5 may appear as "1.5" or "1,5".
        return $"Set preview density {density}";
    }

    public override void Clear()
    {
        strips.Clear();
        density = 0;
        origValues.Clear();
    }

    public override void Copy(IEditCommand command)
    {
        Clear();

        SetPreviewDensityCommand tci = (SetPreviewDensityCommand)command;

        foreach (int strip in tci.strips)
            strips.Add(strip);

        density = tci.density;

        // Stored originals are copied too, so a clone can still undo.
        foreach (var pair in tci.origValues)
            origValues.Add(pair.Key, pair.Value);
    }

    public override IEditCommand Clone()
    {
        SetPreviewDensityCommand mce = new SetPreviewDensityCommand();
        mce.Copy(this);
        return mce;
    }

    public override void Execute(ActionContext union)
    {
        var ledStrips = union.WEStrips.LEDStrips;

        LedStrip strip;

        // A duplicate index simply sets and rebuilds the same strip again.
        foreach (int strip_ind in strips)
        {
            strip = ledStrips[strip_ind];
            strip.PreviewDensity = density;
            strip.Rebuild();
        }

        // Runs once, after every strip has been rebuilt.
        union.PreviewRenderer.RecalculatePreview();

        var newWindow = union.NewShellWindow;

        if (newWindow is not null)
        {

            // Only a MappingView active view is refreshed; other views are left as they are.
            if (newWindow.ActiveView is MappingView mappingView)
                mappingView.Refresh();
        }
    }

    public override void InvExecute(ActionContext union)
    {
        var ledStrips = union.WEStrips.LEDStrips;

        // Walks the keys of origValues rather than the strips list, so only strips with a recorded
        // density are restored.
        foreach (var osItem in origValues)
        {
            float oldDensity = osItem.Value;
            LedStrip strip = ledStrips[osItem.Key];

            strip.PreviewDensity = oldDensity;
            strip.Rebuild();
        }

        union.PreviewRenderer.RecalculatePreview();

        var newWindow = union.NewShellWindow;
        if (newWindow is not null)
        {
            if (newWindow.ActiveView is MappingView mappingView)
                mappingView.Refresh();
        }
    }

    /// <summary>
    /// Density is ignored. The lists must have equal counts, and every index in each list must
    /// occur in the other. For example, {1,2} matches {2,1}, and {1,1,2} also matches {1,2,2},
    /// because both have three entries and neither holds an index the other lacks.
    /// </summary>
    public override bool CompareProperty(IEditCommand command)
    {
        if (command.TypeName != TypeName)
            return false;

        SetPreviewDensityCommand mete = (SetPreviewDensityCommand)command;

        if (mete.strips.Count != strips.Count)
            return false;

        foreach (int strip in mete.strips)
            if (!strips.Contains(strip))
                return false;

        foreach (int strip in strips)
            if (!mete.strips.Contains(strip))
                return false;

        return true;
    }

    public override void RememberOrigValue(ActionContext union)
    {
        // Clearing first makes a repeated call replace the earlier snapshot instead of adding to
        // it.
        origValues.Clear();

        var ledStrips = union.WEStrips.LEDStrips;

        foreach (int strip_ind in strips)
        {
            LedStrip strip = ledStrips[strip_ind];
            // Dictionary.Add throws ArgumentException on a repeated key, so strips must not
            // contain a duplicate index when this runs.
            origValues.Add(strip_ind, strip.PreviewDensity);
        }
    }

    public override bool CopyOrigValue(IEditCommand command)
    {
        // The cast throws InvalidCastException for another command type; otherwise the method
        // always returns true after replacing origValues with the other command's entries.
        SetPreviewDensityCommand mete = (SetPreviewDensityCommand)command;

        origValues.Clear();

        foreach (var osItem in mete.origValues)
            origValues.Add(osItem.Key, osItem.Value);

        return true;
    }

    #endregion
}

/*
 * Undoable command that sets one maximum brightness value on a set of LED strips, chosen by index
 * in the context's strip list. RememberOrigValue stores each listed strip's current value keyed by
 * its index, Execute writes the new value to every listed strip, and InvExecute writes the stored
 * values back, so undo restores per-strip values even when they differed. Both then refresh the
 * mapping view when it is the shell's active view, with no fallback window update. The global
 * alias lets other code name this command SetMaxBrightnessEdit.
 */
global using SetMaxBrightnessEdit = SetMaxBrightnessAction;
using System.Collections.Generic;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.Mapping;
using Avalonia.Collections;

public sealed class SetMaxBrightnessAction : IEditCommand
{
    #region Private Data
    /// <summary>
    /// Indices into context.WEStrips.LEDStrips, which must be in range whenever the command reads
    /// or writes strips.
    /// </summary>
    List<int> stripInds = new List<int>();
    float newMaxBrightness;
    /// <summary>
    /// Maps a strip index to the value it had when RememberOrigValue ran. It is empty until then,
    /// and in that case InvExecute changes nothing.
    /// </summary>
    Dictionary<int, float> origMaxBrightness = new Dictionary<int, float>();
    #endregion // Private Data

    #region Constructor

    public SetMaxBrightnessAction() { }

    public SetMaxBrightnessAction(IList<int> ledStripInds, float newMaxBrightness)
    {
        foreach (int ind in ledStripInds)
            this.stripInds.Add(ind);
        this.newMaxBrightness = newMaxBrightness;
    }

    /// <summary>
    /// Same as the IList overload, for Avalonia read-only lists. The indices are copied, so later
    /// changes to the source list don't affect the command.
    /// </summary>
    public SetMaxBrightnessAction(IAvaloniaReadOnlyList<int> ledStripInds, float newMaxBrightness)
    {
        foreach (int ind in ledStripInds)
            this.stripInds.Add(ind);
        this.newMaxBrightness = newMaxBrightness;
    }

    #endregion // Constructor

    #region BaseAction methods

    public override string TypeName
    {
        get { return "SetMaxBrightness"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(ActionContext context)
    {
        return $"Set max brightness {newMaxBrightness}";
    }

    public override void Clear()
    {
        stripInds.Clear();
        newMaxBrightness = 0.0f;
        origMaxBrightness.Clear();
    }

    public override void Copy(IEditCommand srcAction)
    {
        Clear();

        SetMaxBrightnessAction copyAction = (SetMaxBrightnessAction)srcAction;
        foreach (int ind in copyAction.stripInds)
            stripInds.Add(ind);
        this.newMaxBrightness = copyAction.newMaxBrightness;
        foreach (KeyValuePair<int, float> kvp in copyAction.origMaxBrightness)
        {
            origMaxBrightness.Add(kvp.Key, kvp.Value);
        }
    }

    public override IEditCommand Clone()
    {
        SetMaxBrightnessAction newAction = new SetMaxBrightnessAction();
        newAction.Copy(this);
        return newAction;
    }

    public override void Execute(ActionContext context)
    {
        AvaloniaList<LedStrip> ledStrips = context.WEStrips.LEDStrips;

        foreach (int ind in stripInds)
        {
            LedStrip ledStrip = ledStrips[ind];
            ledStrip.MaxBrightness = newMaxBrightness;
        }

        ShellWindow shellWindow = context.NewShellWindow;
        if (shellWindow != null)
        {
            MappingView mappingView = shellWindow.ActiveView as MappingView;
            if (mappingView != null)
            {
                mappingView.Refresh();
            }
        }
    }

    public override void InvExecute(ActionContext context)
    {
        AvaloniaList<LedStrip> ledStrips = context.WEStrips.LEDStrips;

        foreach (KeyValuePair<int, float> kvp in origMaxBrightness)
        {
            int ind = kvp.Key;
            float mBright = kvp.Value;

            LedStrip ledStrip = ledStrips[ind];
            ledStrip.MaxBrightness = mBright;
        }

        ShellWindow shellWindow = context.NewShellWindow;
        if (shellWindow != null)
        {
            MappingView mappingView = shellWindow.ActiveView as MappingView;
            if (mappingView != null)
            {
                mappingView.Refresh();
            }
        }
    }

    public override bool CompareProperty(IEditCommand action)
    {
        if (action.TypeName != TypeName)
            return false;

        SetMaxBrightnessAction testAction = (SetMaxBrightnessAction)action;
        // Tests set equality of the index lists: equal counts plus containment both ways. Repeated
        // indices are not counted, so [1,1,2] and [1,2,2] compare equal, and the brightness values
        // are not compared.
        if (testAction.stripInds.Count != this.stripInds.Count)
            return false;

        foreach (int ind in testAction.stripInds)
        {
            if (this.stripInds.Contains(ind) == false)
                return false;
        }

        foreach (int ind in this.stripInds)
        {
            if (testAction.stripInds.Contains(ind) == false)
                return false;
        }

        return true;
    }

    public override void RememberOrigValue(ActionContext context)
    {
        // Cleared first so that repeated calls don't add keys twice. stripInds must hold distinct
        // indices, since Dictionary.Add throws on a repeated key.
        origMaxBrightness.Clear();

        AvaloniaList<LedStrip> ledStrips = context.WEStrips.LEDStrips;
        foreach (int ind in stripInds)
        {
            LedStrip ledStrip = ledStrips[ind];
            origMaxBrightness.Add(ind, ledStrip.MaxBrightness);
        }
    }

    public override bool CopyOrigValue(IEditCommand action)
    {
        // Replaces the stored originals with the source's without calling CompareProperty, and
        // always returns true.
        SetMaxBrightnessAction srcAction = (SetMaxBrightnessAction)action;
        origMaxBrightness.Clear();
        foreach (KeyValuePair<int, float> kvp in srcAction.origMaxBrightness)
        {
            origMaxBrightness.Add(kvp.Key, kvp.Value);
        }
        return true;
    }

    #endregion // BaseAction methods
}

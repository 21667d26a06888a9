/*
 * Sets one glow size on a chosen set of LED strips, and undoes that by restoring per-strip values
 * captured beforehand. RememberOrigValue must run before Execute so that originalGlowSizes holds
 * each strip's earlier size for InvExecute. CopyOrigValue can instead take that snapshot from
 * another instance. Both directions invalidate the preview renderer, and they refresh the mapping
 * view when it is the active view of the new shell window.
 */
global using SetGlowSizeCommand = GlowSizeAction;
using Avalonia.Collections;
using System.Collections.Generic;

/// <summary>
/// Action for setting the glow size of LED strip(s).
/// </summary>
public sealed class GlowSizeAction : IEditCommand
{
    private float newGlowSize;

    /// <summary>
    /// Indices into the context's LED strip list; the same list is used both for applying the size
    /// and for capturing originals.
    /// </summary>
    private List<int> stripIndices = new List<int>();

    /// <summary>
    /// Maps each strip index to its glow size before the edit; it is filled only by
    /// RememberOrigValue, CopyOrigValue or Copy.
    /// </summary>
    private Dictionary<int, float> originalGlowSizes = new Dictionary<int, float>();

    public GlowSizeAction()
    {
    }

    public GlowSizeAction(IList<int> ledStripIndices, float glowSize)
    {
        foreach (int ledStripIndex in ledStripIndices)
        {
            stripIndices.Add(ledStripIndex);
        }

        newGlowSize = glowSize;
    }

    /// <summary>
    /// Same as the IList overload, for Avalonia read-only lists.
    /// </summary>
    public GlowSizeAction(IAvaloniaReadOnlyList<int> ledStripIndices, float glowSize)
    {
        foreach (int ledStripIndex in ledStripIndices)
        {
            stripIndices.Add(ledStripIndex);
        }

        newGlowSize = glowSize;
    }

    public override string TypeName
    {
        get
        {
            return "SetGlowSize";
        }
    }

    public override ActionKind ActionType => ActionKind.Edit;

    #region Overrides
    /// <inheritdoc/>
    public override string GenerateDescription(ActionContext context)
    {
        return $"Set glow size {newGlowSize}";
    }

    public override void Clear()
    {
        stripIndices.Clear();
        newGlowSize = 0f;
        originalGlowSizes.Clear();
    }

    /// <summary>
    /// Clears first so that leftover indices or originals are not merged with the copied ones. The
    /// list and dictionary are filled element by element, so the two commands do not share
    /// collections.
    /// </summary>
    public override void Copy(IEditCommand _othr)
    {
        Clear();

        GlowSizeAction other = (GlowSizeAction)_othr;
        foreach (int ledStripIndex in other.stripIndices)
        {
            stripIndices.Add(ledStripIndex);
        }

        newGlowSize = other.newGlowSize;

        foreach (KeyValuePair<int, float> value in other.originalGlowSizes)
        {
            originalGlowSizes.Add(value.Key, value.Value);
        }
    }

    public override IEditCommand Clone()
    {
        GlowSizeAction copy = new GlowSizeAction();
        copy.Copy(this);

        return copy;
    }

    public override void Execute(ActionContext namespace_Rendering_Context)
    {
        AvaloniaList<LedStrip> ledStrips = namespace_Rendering_Context.WEStrips.LEDStrips;
        foreach (int item in stripIndices)
        {
            LedStrip ledStrip = ledStrips[item];
            ledStrip.GlowSize = newGlowSize;
        }

        namespace_Rendering_Context.PreviewRenderer.Invalidate();

        LSS.GUI.NewDesign.Shell.ShellWindow newShellWindow = namespace_Rendering_Context.NewShellWindow;
        if (newShellWindow != null)
        {
            if (newShellWindow.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView mappingView)
            {
                mappingView.Refresh();
            }
        }
    }

    /// <summary>
    /// Restores only the strips present in the snapshot, so without a prior RememberOrigValue
    /// nothing changes apart from the refresh.
    /// </summary>
    public override void InvExecute(ActionContext namespace_Rendering_Context)
    {
        AvaloniaList<LedStrip> ledStrips = namespace_Rendering_Context.WEStrips.LEDStrips;
        foreach (KeyValuePair<int, float> item in originalGlowSizes)
        {
            ledStrips[item.Key].GlowSize = item.Value;
        }

        namespace_Rendering_Context.PreviewRenderer.Invalidate();

        LSS.GUI.NewDesign.Shell.ShellWindow newShellWindow = namespace_Rendering_Context.NewShellWindow;
        if (newShellWindow != null)
        {
            if (newShellWindow.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView mappingView)
            {
                mappingView.Refresh();
            }
        }
    }

    /// <summary>
    /// Two commands match when they have the same type name and the same strip indices in any
    /// order; the glow size is not compared. For example, [1, 2] matches [2, 1], while [1, 1]
    /// against [1, 2] fails because 2 is missing from the first. The count test plus the checks in
    /// both directions reject such cases.
    /// </summary>
    public override bool CompareProperty(IEditCommand _cmp)
    {
        if (_cmp.TypeName != TypeName)
        {
            return false;
        }

        GlowSizeAction other = (GlowSizeAction)_cmp;
        if (other.stripIndices.Count != stripIndices.Count)
        {
            return false;
        }

        foreach (int ledStripIndex in other.stripIndices)
        {
            if (!stripIndices.Contains(ledStripIndex))
            {
                return false;
            }
        }

        foreach (int ledStripIndex in stripIndices)
        {
            if (!other.stripIndices.Contains(ledStripIndex))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException on a repeated key, so the index list must not
    /// contain duplicates when the snapshot is taken.
    /// </summary>
    public override void RememberOrigValue(ActionContext namespace_Rendering_Context)
    {
        originalGlowSizes.Clear();
        AvaloniaList<LedStrip> ledStrips = namespace_Rendering_Context.WEStrips.LEDStrips;
        foreach (int item in stripIndices)
        {
            LedStrip ledStrip = ledStrips[item];
            originalGlowSizes.Add(item, ledStrip.GlowSize);
        }
    }

    public override bool CopyOrigValue(IEditCommand _othr)
    {
        GlowSizeAction other = (GlowSizeAction)_othr;

        originalGlowSizes.Clear();

        foreach (KeyValuePair<int, float> value in other.originalGlowSizes)
        {
            originalGlowSizes.Add(value.Key, value.Value);
        }

        return true;
    }
    #endregion
}

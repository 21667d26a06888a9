/*
 * Undoable edit that sets MaxBrightness to one value on a set of LED strips, given as indices into
 * the view model's LEDStrips list. RememberOrigValue records each listed strip's current value,
 * keyed by index, before Execute writes the new value; InvExecute restores exactly the recorded
 * entries. Both then refresh the mapping view when it is active. Copy, Clone and CopyOrigValue
 * copy indices and recorded values into this command's own collections, so instances never share
 * them.
 */
using Avalonia.Collections;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using System.Collections.Generic;

public sealed class SetMaxBrightnessEdit : CommandBase2
{
    private float m_Brightness;
    private List<int> m_StripIndices = new List<int>();
    private Dictionary<int, float> m_OriginalBrightness = new Dictionary<int, float>();

    public SetMaxBrightnessEdit() { }

    /// <summary>
    /// Indices are copied, so later changes to the caller's list do not reach the command;
    /// duplicates are kept.
    /// </summary>
    public SetMaxBrightnessEdit(IList<int> stripIndices, float brightness)
    {
        foreach (int index in stripIndices)
            m_StripIndices.Add(index);
        m_Brightness = brightness;
    }

    /// <summary>
    /// Same as the IList overload, for Avalonia read-only lists.
    /// </summary>
    public SetMaxBrightnessEdit(IAvaloniaReadOnlyList<int> stripIndices, float brightness)
    {
        foreach (int index in (IEnumerable<int>)stripIndices)
            m_StripIndices.Add(index);
        m_Brightness = brightness;
    }

    public override string TypeName
    {
        get { return "SetMaxBrightness"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(MainViewModel state)
    {
        return $"Set max brightness {m_Brightness}";
    }

    public override void Clear()
    {
        m_StripIndices.Clear();
        m_Brightness = 0f;
        m_OriginalBrightness.Clear();
    }

    public override void Copy(CommandBase2 command)
    {
        Clear();

        SetMaxBrightnessEdit src = (SetMaxBrightnessEdit)command;
        foreach (int index in src.m_StripIndices)
            m_StripIndices.Add(index);
        m_Brightness = src.m_Brightness;
        foreach (KeyValuePair<int, float> pair in src.m_OriginalBrightness)
            m_OriginalBrightness.Add(pair.Key, pair.Value);
    }

    public override CommandBase2 Clone()
    {
        SetMaxBrightnessEdit cmd = new SetMaxBrightnessEdit();
        cmd.Copy(this);
        return cmd;
    }

    public override void Execute(MainViewModel state)
    {
        AvaloniaList<LedStrip> strips = state.WEStrips.LEDStrips;
        foreach (int index in m_StripIndices)
        {
            // An index past the end of the strip list makes the indexer throw.
            LedStrip strip = strips[index];
            strip.MaxBrightness = m_Brightness;
        }

        ShellWindow shellWindow = state.NewShellWindow;
        if (shellWindow != null)
        {
            if (shellWindow.ActiveView is MappingView view)
            {
                view.Refresh();
            }
        }
    }

    public override void InvExecute(MainViewModel state)
    {
        AvaloniaList<LedStrip> strips = state.WEStrips.LEDStrips;
        // Only strips recorded by RememberOrigValue or CopyOrigValue are restored; with an empty
        // dictionary nothing changes.
        foreach (KeyValuePair<int, float> pair in m_OriginalBrightness)
        {
            LedStrip strip = strips[pair.Key];
            strip.MaxBrightness = pair.Value;
        }

        ShellWindow shellWindow = state.NewShellWindow;
        if (shellWindow != null)
        {
            if (shellWindow.ActiveView is MappingView view)
            {
                view.Refresh();
            }
        }
    }

    public override bool CompareProperty(CommandBase2 command)
    {
        if (command.TypeName != TypeName)
            return false;

        SetMaxBrightnessEdit cmd = (SetMaxBrightnessEdit)command;
        // Compares the index sets in both directions and ignores order, so [1, 3] matches [3, 1]
        // while [1, 3] and [1, 4] do not.
        if (cmd.m_StripIndices.Count != m_StripIndices.Count)
            return false;

        foreach (int index in cmd.m_StripIndices)
        {
            if (!m_StripIndices.Contains(index))
                return false;
        }

        foreach (int index in m_StripIndices)
        {
            if (!cmd.m_StripIndices.Contains(index))
                return false;
        }

        return true;
    }

    public override void RememberOrigValue(MainViewModel state)
    {
        // Clearing first lets this run again without duplicate-key errors; a repeated strip index
        // in the list still makes Add throw ArgumentException.
        m_OriginalBrightness.Clear();
        AvaloniaList<LedStrip> strips = state.WEStrips.LEDStrips;
        foreach (int index in m_StripIndices)
        {
            LedStrip strip = strips[index];
            m_OriginalBrightness.Add(index, strip.MaxBrightness);
        }
    }

    public override bool CopyOrigValue(CommandBase2 command)
    {
        // The cast throws InvalidCastException for a command of another type.
        SetMaxBrightnessEdit cmp = (SetMaxBrightnessEdit)command;
        m_OriginalBrightness.Clear();
        foreach (KeyValuePair<int, float> pair in cmp.m_OriginalBrightness)
            m_OriginalBrightness.Add(pair.Key, pair.Value);
        return true;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Avalonia.Collections;
using LSS.Data;
using LSS.GUI.NewDesign.StripSceneWindow;
using FenbeRa.SystemUtils.KeyboardUtils;
using ReactiveUI;

/// <summary>
/// Stores a list of timeline events together with their offsets and a label.
/// </summary>
public sealed class EventTrack
{
    /// <summary>
    /// The fields are public and never initialised here. The lists must be assigned before any
    /// method is called. AddEvent keeps them the same length, index by index.
    /// </summary>
    public List<TimelineEvent> events;
    public List<int> offsets;
    public string? label;

    /// <summary>
    /// Retrieves the list of events.
    /// </summary>
    /// <returns>The list of events.</returns>
    public List<TimelineEvent> GetEvents()
    {
        return events;
    }

    /// <summary>
    /// Retrieves the amount of events.
    /// </summary>
    /// <returns>The amount of events.</returns>
    public int GetEventCount()
    {
        return events.Count;
    }

    /// <summary>
    /// Clears the events, offsets and label
    /// </summary>
    public void ClearAll()
    {
        events.Clear();
        offsets.Clear();
        // The label becomes empty, not null, after clearing.
        label = "";
    }

    /// <summary>
    /// Adds a new event with its offset
    /// </summary>
    /// <param name="input">The event to add</param>
    /// <param name="delay">The offset related to the event</param>
    public void AddEvent(TimelineEvent input, int delay)
    {
        events.Add(input);
        offsets.Add(delay);
    }

    /// <summary>
    /// Shifts all offsets so that the smallest one becomes zero
    /// </summary>
    public void NormalizeOffsets()
    {
        int min = int.MaxValue;
        for (int i = 0; i < offsets.Count; i++)
        {
            int offset = offsets[i];
            if (offset < min)
                min = offset;
        }

        // With an empty list, min stays int.MaxValue, and the loop below does nothing. For
        // example, offsets 5, 8, 12 become 0, 3, 7, and offsets -3, 2 become 0, 5.
        if (min == 0)
            return;

        for (int i = 0; i < offsets.Count; i++)
            offsets[i] -= min;
    }

    /// <summary>
    /// Shifts all event times so that the earliest one becomes zero
    /// </summary>
    public void NormalizeTimes()
    {
        long min = long.MaxValue;
        for (int i = 0; i < events.Count; i++)
        {
            TimelineEvent ev = events[i];
            if (ev.Time < min)
                min = ev.Time;
        }

        if (min == 0L)
            return;

        // Times are changed on the event objects themselves, so every other holder of these events
        // sees the shift. Offsets are not touched.
        for (int i = 0; i < events.Count; i++)
            events[i].Time -= min;
    }

    /// <summary>
    /// Returns the label
    /// </summary>
    /// <returns>The label</returns>
    public string? GetLabel()
    {
        return label;
    }

    /// <summary>
    /// Sets the label
    /// </summary>
    /// <param name="value">The new label</param>
    public void SetLabel(string value)
    {
        if (label == value)
            return;

        label = value;
    }

    /// <summary>
    /// Returns the event at the specified index
    /// </summary>
    /// <param name="index">The index of the event to retrieve</param>
    /// <returns>The event at the specified index, or null if out of range</returns>
    public TimelineEvent? GetEventAt(int index)
    {
        if (index < 0 || GetEventCount() - 1 < index)
        {
            return null;
        }

        return events[index];
    }

    /// <summary>
    /// Returns the offset at the specified index
    /// </summary>
    /// <param name="index">The index of the offset to retrieve</param>
    /// <returns>The offset at the specified index, or -1 if out of range</returns>
    public int GetOffsetAt(int index)
    {
        if (index < 0 || offsets.Count - 1 < index)
        {
            // -1 cannot be told apart from a stored offset of -1, since offsets may be negative.
            return -1;
        }

        return offsets[index];
    }
}

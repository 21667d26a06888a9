/*
 * Collects copied timeline events, each paired with an integer offset, along with a title, a
 * source timeline and a copy time. Events and Offsets are parallel lists that AddEvent keeps in
 * step, so entry i of one belongs to entry i of the other. Once the buffer is filled,
 * NormalizeOffsets and NormalizeTimes shift the offsets and event times so their smallest values
 * become zero. The indexed getters return null or -1 for an index outside the lists instead of
 * throwing.
 */
using System;
using System.Collections.Generic;

public sealed class CopyBuffer
{
    /// <summary>
    /// Kept the same length as Offsets, because ResetState clears both lists and AddEvent appends
    /// to both.
    /// </summary>
    public List<TimelineEvent> Events;
    public List<int> Offsets;
    public string Title;
    
    private void Init()
    {
        ResetState();
    }
    
    public List<TimelineEvent> GetEvents()
    {
        return Events;
    }
    
    public int GetEventCount()
    {
        return Events.Count;
    }
    
    public void ResetState()
    {
        Events.Clear();
        Offsets.Clear();
        Title = "";
    }
    
    public void AddEvent(TimelineEvent timelineEvent, int offset)
    {
        Events.Add(timelineEvent);
        Offsets.Add(offset);
    }
    
    /// <summary>
    /// Finds the smallest offset and subtracts it from every entry, e.g. offsets 3, 5, 4 become 0,
    /// 2, 1. An empty list leaves minOffset at Int32.MaxValue, but the second loop then has nothing
    /// to change.
    /// </summary>
    public void NormalizeOffsets()
    {
        int minOffset = Int32.MaxValue;
        for(int i = 0; i < Offsets.Count; i++)
        {
            int offset = Offsets[i];
            if(offset < minOffset)
            {
                minOffset = offset;
            }
        }
        
        if(minOffset == 0)
        {
            return;
        }
        
        for(int i = 0; i < Offsets.Count; i++)
        {
            Offsets[i] -= minOffset;
        }
    }
    
    /// <summary>
    /// Applies the same shift to event times, writing into each stored TimelineEvent object itself,
    /// e.g. times 1000 and 1500 become 0 and 500. The early return skips the pass when the earliest
    /// time is already zero.
    /// </summary>
    public void NormalizeTimes()
    {
        long minimalTime = System.Int64.MaxValue;
        for(int i = 0; i < Events.Count; i++)
        {
            TimelineEvent timelineEvent = Events[i];
            if(timelineEvent.Time < minimalTime)
            {
                minimalTime = timelineEvent.Time;
            }
        }
        
        if(minimalTime == 0)
        {
            return;
        }
        
        for(int i = 0; i < Events.Count; i++)
        {
            Events[i].Time -= minimalTime;
        }
    }
    
    // The copy routine's names of the steps above (TimelineEditor.Copy and Paste): start, label,
    // add each event with its track index, then normalize the track indices and the times.
    public void StartCopying() => ResetState();

    public void Clear() => ResetState();

    /// <summary>The timeline the copied events come from, and the time they are placed against.</summary>
    public Timeline CopySource;
    public long CopyTime;

    public void SetCopySourceActiveTimeline(Timeline timeline) => CopySource = timeline;

    public void SetCopyTime(long time) => CopyTime = time;

    public void SetDescription(String description) => SetTitle(description);

    public void AddItem(TimelineEvent timelineEvent, int line) => AddEvent(timelineEvent, line);

    public void FinishCopying() => NormalizeOffsets();

    public void CommitCopying() => NormalizeTimes();

    public int GetCount() => GetEventCount();

    public TimelineEvent GetEvent(int index) => GetEventAt(index);

    public int GetLine(int index) => GetOffsetAt(index);

    public String GetTitle()
    {
        return Title;
    }
    
    public void SetTitle(String p_type)
    {
        if(Title == p_type)
        {
            return;
        }
        
        Title = p_type;
    }
    
    public TimelineEvent GetEventAt(int p_index)
    {
        if(p_index < 0)
        {
            return null;
        }
        
        if((Events.Count - 1) < p_index)
        {
            return null;
        }
        
        return Events[p_index];
    }
    
    /// <summary>
    /// After NormalizeOffsets every stored offset is zero or more, so -1 then only signals an index
    /// outside the list, e.g. index 3 when there are three entries.
    /// </summary>
    public int GetOffsetAt(int p_index)
    {
        if(p_index < 0)
        {
            return -1;
        }
        
        if((Offsets.Count - 1) < p_index)
        {
            return -1;
        }
        
        return Offsets[p_index];
    }
}

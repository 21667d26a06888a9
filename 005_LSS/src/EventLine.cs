/*
 * Keeps a list of timeline events that belong to this line and, when a Timeline is attached,
 * mirrors each added or removed event in that timeline's own event list, so the two lists must
 * stay in step. CopyFrom first detaches the current events, then duplicates the source's events
 * into this line; DetachEvents removes them from the timeline, resets them and empties the list.
 * SaveEvents and LoadEvents write and read one Event element per event. The EventTrack alias and
 * the members at the bottom give the same operations the names other callers use.
 */
global using EventTrack = EventLine;
using System;
using System.Collections.Generic;
using FenbeRa.Xml;
using System.Xml;

public sealed class EventLine
{
    // Line
    private Timeline line_;
    /// <summary>
    /// Events owned by this line; each one's Line points back here.
    /// </summary>
    List<TimelineEvent> events_ = new List<TimelineEvent>();

    // EventLine
    public EventLine()
    {
        // InitializeObjects
        InitializeObjects();
    }

    // GetLine
    public Timeline GetLine()
    {
        return line_;
    }

    /// <summary>
    /// Changes only the reference: events already in the list are not moved into or out of any
    /// timeline's list.
    /// </summary>
    public void SetLine(Timeline line)
    {
        if (line_ == line)
            return;

        line_ = line;
    }

    // Events
    public List<TimelineEvent> GetEvents()
    {
        return events_;
    }

    // Reset
    public void Reset()
    {
        Clear();
    }

    // InitializeObjects
    private void InitializeObjects()
    {
        SetLine(null);
    }

    // Clear
    private void Clear()
    {
        // Because the line is cleared first, DetachEvents takes its null branch and only resets
        // each event.
        SetLine(null);

        // Destroy events
        DetachEvents();

        events_.Clear();
    }

    // Clone
    public EventLine Clone()
    {
        // The new line has no timeline, so the copied events go only into its own list.
        EventLine p = new EventLine();
        p.CopyFrom(this);

        return p;
    }

    // CopyFrom
    public void CopyFrom(EventLine line)
    {
        // Destroy events
        DetachEvents();

        // With a timeline attached, each duplicate is added to both lists; set the line before
        // copying if the events should appear on it.
        if (line_ != null)
        {
            foreach (TimelineEvent eventBase in line.GetEvents())
            {
                TimelineEvent e = eventBase.Duplicate();

                events_.Add(e);
                line_.GetEvents().Add(e);
                e.Line = this;
            }
        }
        else
        {
            foreach (TimelineEvent eventBase in line.GetEvents())
            {
                TimelineEvent e = eventBase.Duplicate();

                events_.Add(e);
                e.Line = this;
            }
        }
    }

    // DetachEvents
    public void DetachEvents()
    {
        if (line_ != null)
        {
            for (int i = 0; i < events_.Count; i++)
            {
                TimelineEvent e = events_[i];

                // Removes by the position IndexOf finds, so each owned event must be present in
                // the timeline's list.
                line_.GetEvents().RemoveAt(line_.GetEvents().IndexOf(e));
                e.Reset();
            }
        }
        else
        {
            for (int i = 0; i < events_.Count; i++)
            {
                TimelineEvent e = events_[i];
                e.Reset();
            }
        }

        // Emptied after the loop, so the loop bounds stay fixed while events are reset.
        events_.Clear();
    }

    // ContainsEffect
    public bool ContainsEffect(EffectBase effect)
    {
        foreach (TimelineEvent e in events_)
        {
            // Uses the == operator on the effect, not a lookup by any key.
            if (e.Effect == effect)
                return true;
        }

        return false;
    }

    // SaveEvents
    public void SaveEvents(XmlSaveFile saveFile, XmlElement element)
    {
        // Events
        foreach (TimelineEvent e in events_)
        {
            // One Event element per event, in list order.
            XmlElement mel = saveFile.XmlDoc.CreateElement("Event");

            e.SaveXml(saveFile, mel);
            element.AppendChild(mel);
        }
    }

    // LoadEvents
    public bool LoadEvents(XmlLoadFile loadFile, XmlNode element)
    {
        // End time of the last accepted event; an event starting before it is dropped. E.g. events
        // (time 0, duration 10), (5, 3), (10, 2): the first sets 10, the second is skipped since 5
        // < 10, the third is kept and sets 12.
        long ctime = 0L;

        foreach (XmlNode childNode in element.ChildNodes)
        {
            if (childNode.Name != "Event")
                continue;

            TimelineEvent e = new TimelineEvent();
            if (e.LoadXml(loadFile, childNode))
            {
                e.Line = this;
                if (e.Time >= ctime)
                {
                    ctime = e.Time + e.Duration;
                    // Loaded events are appended to any already in the list and are not added to
                    // the timeline's list.
                    events_.Add(e);
                }
            }
        }

        // Reports success even when events fail to load or are dropped.
        return true;
    }

    // Names the EventTrack callers use (joined from src/EventTrack.cs).
    public Timeline? GetOwner() => GetLine();
    public List<TimelineEvent> Animations => GetEvents();
    public void SetOwner(Timeline? value) => SetLine(value);
    public EventTrack Duplicate() => Clone();
}

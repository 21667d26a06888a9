/*
 * Keeps a list of timeline events and an optional owning Timeline. When an owner is set, the
 * events are also kept in the owner's clip list, so copying and removing update both lists. Each
 * event's Line points back to this track. Events are saved as "Event" XML elements, and loading
 * them back keeps only events that do not overlap the ones before them.
 */
using LSS.DATA_ENTRIES;
using FenbeRa.Xml;
using System.Xml;

public sealed class EventTrack {
    Timeline? lines = null;
    readonly List<TimelineEvent> peff = new();

    public EventTrack() => Initialize();

    public Timeline? GetOwner() => this.lines;

    public void SetOwner(Timeline? value) {
        if (this.lines == value) {
            return;
        }

        this.lines = value;
    }

    public List<TimelineEvent> GetEvents() => this.peff;

    /// <summary>
    /// Reset clears the owner before removing events, so the events are cleaned up but not taken
    /// out of the former owner's clip list.
    /// </summary>
    public void Reset() => DisposeOfLines();

    void Initialize() => SetOwner(null);

    void DisposeOfLines() {
        SetOwner(null);
        RemoveEvents();

        this.peff.Clear();
    }

    #region OPERATION: Copy
    
    public EventTrack Duplicate() {
        var retval = new EventTrack();

        retval.CopyFrom(this);

        return retval;
    }

    public void CopyFrom(EventTrack src) {
        // Existing events are removed first, so the track ends up with copies of the source's
        // events only.
        RemoveEvents();

        if (this.lines is not null) {
            for (int i = 0; i < src.GetEvents().Count; ++i) {
                var v = src.GetEvents()[i];

                var newEv = v.CreateCopy();

                this.peff.Add(newEv);

                // With an owner set, each copy is also added to the owner's clip list so both
                // lists stay in step.
                this.lines.GetClips().Add(newEv);

                newEv.Line = this;
            }
        }
        else {
            for (int i = 0; i < src.GetEvents().Count; ++i) {
                var v = src.GetEvents()[i];

                var newEv = v.CreateCopy();

                this.peff.Add(newEv);

                newEv.Line = this;
            }
        }
    }
    #endregion

    #region OPERATION: Events operator

    /// <summary>
    /// Each event is cleaned up with ClearUp and, when there is an owner, first removed from the
    /// owner's clip list. Each event must be in that clip list, because its position is looked up
    /// and then removed.
    /// </summary>
    public void RemoveEvents() {
        if (this.lines is not null) {
            for (int i = 0; i < this.peff.Count; ++i) {
                var item = this.peff[i];

                this.lines.GetClips().RemoveAt(this.lines.GetClips().IndexOf(item));

                item.ClearUp();
            }
        }
        else {
            for (int i = 0; i < this.peff.Count; ++i) {
                var item = this.peff[i];

                item.ClearUp();
            }
        }

        this.peff.Clear();
    }

    public bool ContainsEffect(Effect ef) {
        foreach (var item in this.peff) {
            if (item.Effect == ef) {
                return true;
            }
        }

        return false;
    }

    public void SaveEvents(XmlSaveFile s, XmlElement petEventsTag) {
        foreach (var item in this.peff) {
            XmlElement ev = s.XmlDoc.CreateElement("Event");

            item.SaveToXml(s, ev);

            petEventsTag.AppendChild(ev);
        }
    }

    /// <summary>
    /// Loaded events go only into this track's list and not into an owner's clip list. The method
    /// returns true even when single events fail to load or are skipped.
    /// </summary>
    public bool LoadEvents(XmlLoadFile lf, XmlNode peventsTag) {
        long last_time = 0;

        foreach (XmlNode peventTag in peventsTag.ChildNodes) {

            if (peventTag.Name != "Event") {
                continue;
            }

            var newEvent = new TimelineEvent();

            var retval = newEvent.LoadFromXML(lf, peventTag);
            if (retval) {
                newEvent.Line = this;
                // An event is kept only if it starts at or after the end of the last kept event.
                // For example, with events at 0 (duration 100), 50 and 100, the one at 50 is
                // dropped and the one at 100 is kept.
                if (newEvent.Time >= last_time) {
                    last_time = newEvent.Time + newEvent.Duration;
                    this.peff.Add(newEvent);
                }
            }
        }
        return true;
    }
    #endregion
}

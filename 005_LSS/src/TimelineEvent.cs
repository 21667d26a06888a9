/*
 * Models one clip on a timeline track: an effect placed at a start time with a duration, linked
 * back to its track. Changing Time asks the owning timeline to reinsert the clip so its ordering
 * follows the new time, and each setter raises a change notification only when the value really
 * changes. PreviousEvent and NextEvent search the track's event list for the nearest neighbours
 * around this clip. Duplicates copy time, duration and a cloned effect but no track link, and the
 * XML methods save and load start time, duration and the scene effect's own data.
 */
using System.Collections.Generic;
using System.Xml;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class TimelineEvent : ReactiveObject {
    private Effect? effect;
    private long time;
    private long duration;
    private EventTrack? line;

    // Конструкторы
    public TimelineEvent() {
        Clear();
    }

    /// <summary>
    /// The effect must be non-null here, because its ParentEvent is set at once.
    /// </summary>
    public TimelineEvent(Effect? effect, long time, long duration) {
        // Параметры события
        Clear();
        this.effect = effect;
        effect!.ParentEvent = this;
        this.time = time;
        this.duration = duration;
    }



    public Effect? Effect {
        get { return effect; }
        set {
            if (effect == value)
                return;

            effect = value;
            // Only the new effect is pointed back at this event; an effect that was replaced keeps
            // its old ParentEvent.
            if (effect != null) {
                effect.ParentEvent = this;
            }
            this.RaisePropertyChanged("Effect");
        }
    }

    public long Time {
        get { return time; }
        set {
            if (time == value)
                return;
            time = value;
            if (line is not null) {
                // The owner is asked to reinsert this clip after the field has changed, so the
                // reinsertion sees the new time.
                line.GetOwner().ReinsertClipByTime(this);
            }
            this.RaisePropertyChanged("Time");
        }
    }

    public long Duration {
        get { return duration; }
        set {
            if (duration == value)
                return;
            duration = value;
            this.RaisePropertyChanged("Duration");
        }
    }

    public EventTrack? Line {
        get { return line; }
        set {
            if (line == value)
                return;

            line = value;
            this.RaisePropertyChanged("Line");
        }
    }

    /// <summary>
    /// Linear scan of the track. An event at the same time counts with a delta of 0, and on equal
    /// deltas the first one in list order wins because the comparison is strict. Example: other
    /// events at 100, 250 and 400 with this one at 250 give the one at 250 as previous.
    /// </summary>
    public TimelineEvent? PreviousEvent {
        get {
            if (line is null) {
                return null;
            }

            long prevTimeDelta = long.MaxValue;
            TimelineEvent? prevEvent = null; // переменная видимости предыдущего события

            // Проходим по всем событиям линии
            List<TimelineEvent> events = line.GetEvents();
            for (int i = 0; i < events.Count; i++) {
                TimelineEvent e = events[i];

                // Проверка на "не данное событие", чтобы не совпадало с самим собой
                if (e == this)
                    continue;

                // Ищем ближайшее снизу
                if (e.Time <= time) {
                    long delta = time - e.Time;
                    if (delta < prevTimeDelta) {
                        prevTimeDelta = delta;
                        prevEvent = e;
                    }
                }
            }

            return prevEvent;
        }
    }

    /// <summary>
    /// Only strictly later events qualify, so with the same events at 100, 250 and 400 and this one
    /// at 250 the result is 400; an equal time is never next, which keeps it from also being
    /// previous.
    /// </summary>
    public TimelineEvent? NextEvent {
        get {
            if (line is null) {
                return null;
            }

            long nextTimeDelta = long.MaxValue;
            TimelineEvent? nextEvent = null; // переменная видимости следующего события

            // Проходим по всем событиям линии
            List<TimelineEvent> events = line.GetEvents();
            for (int i = 0; i < events.Count; i++) {
                TimelineEvent e = events[i];

                // Проверка на "не данное событие", чтобы не совпадало с самим собой
                if (e == this)
                    continue;

                // Ищем ближайшее первое сверху после исходного
                if (time < e.Time) {
                    long delta = e.Time - time;
                    if (delta < nextTimeDelta) {
                        nextTimeDelta = delta;
                        nextEvent = e;
                    }
                }
            }

            return nextEvent;
        }
    }

    public Timeline? Timeline {
        get {
            if (line == null)
                return null;
            return line.GetOwner();
        }
    }



    /// <summary>
    /// Reset and Dispose both run Release and do the same thing.
    /// </summary>
    public void Reset() {
        Release();
    }

    // A clip removed from its timeline (Timeline.RemoveEffect) is released the same way.
    public void Dispose() => Release();
    #region Private



    /// <summary>
    /// Nulls all four fields directly, without notifications, so it is only used before the object
    /// is observed.
    /// </summary>
    private void Clear() {
        effect = null;
        time = 0;
        duration = 0;
        line = null;
    }

    /// <summary>
    /// Clears the track link through the property so a notification is raised, and lets the effect
    /// reset itself. The effect reference is kept, while time and duration go to zero without
    /// notifications.
    /// </summary>
    private void Release() {
        Line = null;

        if (effect != null)
            effect.OnReset();

        time = 0;
        duration = 0;
    }

    #endregion



    /// <summary>
    /// The clone starts with no track; it keeps its own copy of the effect.
    /// </summary>
    public TimelineEvent Duplicate() {
        TimelineEvent clone = new TimelineEvent();
        clone.CopyFrom(this);
        return clone;
    }

    // The names the timeline editor's clipboard and drop tool use.
    public TimelineEvent Clone() => Duplicate();
    public TimelineEvent CloneForPreviews() => Duplicate();

    /// <summary>
    /// The source must have an effect, because Clone is called on it without a null check.
    /// </summary>
    public void CopyFrom(TimelineEvent source) {
        effect = (source.Effect!.Clone());
        effect.ParentEvent = this;
        time = (source.Time);
        duration = (source.Duration);
    }

    /// <summary>
    /// The time and duration elements are always written, but effect data is written only when the
    /// effect is a SceneEffect; other effect types save nothing.
    /// </summary>
    public void SaveXml(FenbeRa.Xml.XmlSaveFile saveFile, XmlElement parentNode) {

        XmlUtils.AppendElement(saveFile.XmlDoc, parentNode, "StartTime", time.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, parentNode, "Duration", duration.ToString());
        if (effect is SceneEffect) {
            SceneEffect lssAction = (effect as SceneEffect)!;
            lssAction.Save(saveFile, parentNode);
        }
    }

    /// <summary>
    /// Each child node is tried against both names, and every success adds one to the count.
    /// </summary>
    public bool LoadXml(FenbeRa.Xml.XmlLoadFile loadFile, XmlNode parentNode) {
        int runNumberOfLoadedParams = 0;
        XmlNode node = default!;

        // Параметры события
        foreach (XmlNode n in parentNode.ChildNodes) {
            node = n;
            if (XmlUtils.TryToLoadInt64(node, "StartTime", 0, long.MaxValue, ref time))
                ++runNumberOfLoadedParams;
            if (XmlUtils.TryToLoadInt64(node, "Duration", 0, long.MaxValue, ref duration))
                ++runNumberOfLoadedParams;
        }

        // Теперь считаем действие узла
        SceneEffect action = new SceneEffect();
        action.ParentEvent = this;
        if (action.Load(loadFile, parentNode))
            ++runNumberOfLoadedParams;
        effect = action;

        // Итог
        bool loadedWell = runNumberOfLoadedParams >= 3;
        return loadedWell;
    }
}

using System;
using System.Runtime.InteropServices;
using System.Xml;
using ReactiveUI;
using FenbeRa.Xml;

public sealed class TimelineEvent : ReactiveObject
{
    EffectBase m_aeEffect;
    long m_time;
    long m_duration;
    EventLine m_aeLine = null;

    public TimelineEvent()
    {
        Clear();
    }
    public TimelineEvent(EffectBase eff, long time, long duration)
    {
        Clear();
        m_aeEffect = eff;
        eff.ParentEvent = this;

        m_time = time;
        m_duration = duration;
    }
    public EffectBase Effect 
    { 
        get => m_aeEffect;
        set
        {
            if (m_aeEffect==value) return;
            m_aeEffect=value;
            if (m_aeEffect != null)
                m_aeEffect.ParentEvent = this;
            this.RaisePropertyChanged(nameof(Effect));
        }
    }
    public long Time 
    { 
        get => m_time;
        set
        {
            if (m_time == value) return;
            // The new time is stored before SortEvent so the line sorts by it.
            m_time = value;
            if (m_aeLine != null)
                m_aeLine.GetLine().SortEvent(this);
            this.RaisePropertyChanged(nameof(Time));
        }
    }
    public long Duration
    {
        get => m_duration;
        set
        {
            if (m_duration == value) return;
            m_duration = value;
            this.RaisePropertyChanged(nameof(Duration));
        }
    }
    public EventLine Line
    {
        get => m_aeLine;
        set
        {
            if (m_aeLine == value) return;
            m_aeLine = value;
            this.RaisePropertyChanged(nameof(Line));
        }
    }

    public TimelineEvent PreviousEvent
    {
        get
        {
            if (m_aeLine == null) return null;
            long bestDif = long.MaxValue;
            TimelineEvent bestRet = null;
            var lst = m_aeLine.GetEvents();
            for(int i=0;i<lst.Count;i++)
            {
                TimelineEvent t = lst[i];
                if (t == this) continue;
                // Events at the same time as this one count as previous, with a difference of
                // zero; NextEvent skips them. Ties keep the earliest in list order.
                if (t.Time> Time) continue;
                long dif = Time - t.Time;
                if (dif < bestDif)
                {
                    bestDif = dif;
                    bestRet = t;
                }
            }
            return bestRet;
        }
    }
    public TimelineEvent NextEvent
    {
        get
        {
            if (m_aeLine == null) return null;
            long bestDif = long.MaxValue;
            TimelineEvent bestRet = null;
            var lst = m_aeLine.GetEvents();
            for(int i=0;i<lst.Count;i++)
            {
                TimelineEvent t = lst[i];
                if (t == this) continue;
                // Strictly later events only, e.g. at time 100 an event at 100 is skipped and one
                // at 150 gives a difference of 50.
                if (Time >= t.Time) continue;
                long dif = t.Time - Time;
                if (dif < bestDif)
                {
                    bestDif = dif;
                    bestRet = t;
                }
            }
            return bestRet;
        }
    }

    public Timeline Timeline
    {
        get
        {
            if (m_aeLine == null) return null;
            else return m_aeLine.GetLine();
        }
    }
    public void Reset()
    {
        ClearRefs();
    }
    private void Clear()
    {
        m_aeEffect=null;
        m_time = 0;
        m_duration = 0;
        m_aeLine = null;
    }
    private void ClearRefs()
    {
        Line = null;
        if (m_aeEffect != null)
            m_aeEffect.OnActivated();
        // Fields are set directly here, so no Time notification is raised and no re-sort happens;
        // only Line raises a change.
        m_time = 0;
        m_duration = 0;
    }
    public TimelineEvent Duplicate()
    {
        TimelineEvent ret = new TimelineEvent();
        ret.CopyFrom(this);
        return ret;
    }
    public void CopyFrom(TimelineEvent src)
    {
        // The copy gets its own effect instance and keeps no Line, so it belongs to no event line
        // until one is assigned.
        m_aeEffect = src.Effect.CreateNewInstance();
        m_aeEffect.ParentEvent = this;
        m_time = src.Time;
        m_duration = src.Duration;
    }
    public void SaveXml(FenbeRa.Xml.XmlSaveFile file, XmlElement el)
    {
        XmlUtils.AppendElement(file.XmlDoc, el, "StartTime", m_time.ToString());
        XmlUtils.AppendElement(file.XmlDoc, el, "Duration", m_duration.ToString());
        // Only scene effects write their data; other effect types save just the two times.
        if (m_aeEffect is SceneEffect)
        {
            SceneEffect eff = m_aeEffect as SceneEffect;
            eff.SaveXml(file, el);
        }
    }
    public bool LoadXml(FenbeRa.Xml.XmlLoadFile file, XmlNode node)
    {
        int num = 0;
        foreach (XmlNode nod in node.ChildNodes)
        {
            // Times are read only within 0 to long.MaxValue; num counts each element that loads.
            if (XmlUtils.TryToLoadInt64(nod, "StartTime", 0, long.MaxValue, ref m_time)) num++;
            if (XmlUtils.TryToLoadInt64(nod, "Duration", 0, long.MaxValue, ref m_duration)) num++;
        }
        //EFFECT
        SceneEffect eff = new SceneEffect();
        eff.ParentEvent = this;
        if (eff.LoadXml(file, node)) num++;
        m_aeEffect = eff;


        // Three successful reads are required, e.g. StartTime, Duration and the effect; fewer
        // returns false but the loaded values stay set.
        return (num >= 3);
    }
}

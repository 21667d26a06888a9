using System;
using System.Runtime.InteropServices;
using System.Xml;
using ReactiveUI;
using FenbeRa.Xml;


/// <summary>
/// Sequential with Pack = 1 keeps the four bytes in declared order with no padding, so the struct
/// is exactly four bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct PackedHeader
{
    public byte FirstByte = 1;
    public byte SecondByte = 0;
    public byte ThirdByte = 0;
    public byte FourthByte = 0;

    /// <summary>
    /// The explicit constructor applies the field initializers, so new PackedHeader() starts as 1,
    /// 0, 0, 0; default(PackedHeader) skips them and is all zero.
    /// </summary>
    public PackedHeader()
    {
    }

    public byte[] ToBytes()
    {
        byte[] tmp = new byte[4]
        {
            FirstByte,
            SecondByte,
            ThirdByte,
            FourthByte
        };
        return tmp;
    }

    /// <summary>
    /// Needs at least four bytes; a shorter array throws IndexOutOfRangeException and bytes past
    /// the fourth are ignored.
    /// </summary>
    public static PackedHeader FromBytes(byte[] value)
    {
        PackedHeader ret = new PackedHeader();
        ret.FirstByte = value[0];
        ret.SecondByte = value[1];
        ret.ThirdByte = value[2];
        ret.FourthByte = value[3];
        return ret;
    }
}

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
public sealed class SelectTimeGraphAction : CommandBase2
{
    protected ChannelSlot selectedGraphRef;
    protected ChannelSlot previousGraphRef;

    protected string filterText;

    public override string TypeName
    { get { return "SelectTimeGraph"; } }


    public override ActionKind ActionType
    { get { return ActionKind.Select; } }

    public override string GenerateDescription(MainViewModel aeDatabase)
    {
        var graph = Timeline.GetGraph(selectedGraphRef);
        string des = "Select " + graph.Name;

        // Index -1 marks a cleared selection.
        if (selectedGraphRef.Index == -1) return "Unselect time graph";
        if (des == "") return "Select time graph";
        return des;
    }

    public override void Clear()
    {
        selectedGraphRef.Release();
        previousGraphRef.Release();
        filterText = "";
    }

    public override void Copy(CommandBase2 aeAction)
    {
        Clear();
        SelectTimeGraphAction sa = (SelectTimeGraphAction)aeAction;
        selectedGraphRef = sa.selectedGraphRef;
        previousGraphRef = sa.previousGraphRef;
        filterText = sa.filterText;
    }

    public override CommandBase2 Clone()
    {
        SelectTimeGraphAction ret = new SelectTimeGraphAction();
        ret.Copy(this);
        return ret;
    }

    public override void Execute(MainViewModel aeDatabase)
    {
        TimeGraphEffect graph = Timeline.GetGraph(selectedGraphRef);
        // The timeline comes through the effect's parent event, so it is null when that event has
        // no line.
        Timeline tl = graph.Effect.ParentEvent.Timeline;
        // The selection is stored on the graph's own effect, not in the action.
        graph.Effect.SelectedGraph = graph;
        var mainView = aeDatabase.NewMainWindow;
        if (mainView != null)
        {
            var timelineView = aeDatabase.GetNewDesignTimeline(tl);
            if (timelineView != null)
            {
                if (timelineView.GraphWindow.IsOpened)
                    timelineView.GraphWindow.UpdateControls();
                timelineView.Redraw();
            }

            //update time visualisation
            mainView.MainWindowModel.PreviewTime = aeDatabase.RenderingContext.GetClock().GetTime();
        }
        else
        {
            var timeline = aeDatabase.GetMainWindowTimeline(tl);

            if (timeline != null)
            {
                if (timeline.GraphWindow.IsOpened)
                    timeline.GraphWindow.UpdateControls();
                timeline.Redraw();
            }

            var wnd = aeDatabase.MainOpenedWindow;
            if (wnd != null)
                wnd.RedrawPreviews();
        }

    }

    public override void InvExecute(MainViewModel aeDatabase)
    {
        TimeGraphEffect graph = Timeline.GetGraph(previousGraphRef);
        Timeline tl = graph.Effect.ParentEvent.Timeline;
        graph.Effect.SelectedGraph = graph;
        
        var mainView = aeDatabase.NewMainWindow;
        if (mainView != null)
        {
            var timelineView = aeDatabase.GetNewDesignTimeline(tl);
            if (timelineView != null)
            {
                if (timelineView.GraphWindow.IsOpened)
                    timelineView.GraphWindow.UpdateControls();
                timelineView.Redraw();
            }
            
            //update time visualisation
            mainView.MainWindowModel.PreviewTime = aeDatabase.RenderingContext.GetClock().GetTime();
        }
        else
        {
            var timeline = aeDatabase.GetMainWindowTimeline(tl);

            if (timeline != null)
            {
                if (timeline.GraphWindow.IsOpened)
                    timeline.GraphWindow.UpdateControls();
                timeline.Redraw();
            }

            var wnd = aeDatabase.MainOpenedWindow;
            if (wnd != null)
                wnd.RedrawPreviews();
        }
    }

    public override void RememberOrigValue(MainViewModel aeDatabase)
    {
        TimeGraphEffect graph = Timeline.GetGraph(selectedGraphRef);
        EffectBase eff = graph.Effect;
        previousGraphRef = selectedGraphRef;
        // The previous reference keeps the selected reference's other fields but takes the index
        // of the graph currently selected on the same effect, so undo reselects it.
        previousGraphRef.Index = eff.IndexOfGraph(eff.SelectedGraph);
    }

    public override bool CompareProperty(CommandBase2 action)
    {
        // Any two time graph selection actions match, whatever graph they name.
        return (action.GetType() == this.GetType());
    }
}

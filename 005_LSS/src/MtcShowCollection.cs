/*
 * Holds an editable list of MTC show settings as one control command set, and copies, renders and
 * saves them as a group. Clone and CopyFrom rebuild the list from a clone of each show. The two
 * render passes hand one shared item list to every show in list order. The XML methods write one
 * MTCShow element per show and, after clearing the list, read those elements back.
 */
using Avalonia.Collections;

using FenbeRa.Xml;

using ReactiveUI;

using System.Collections.Generic;
using System.Xml;

public sealed class MtcShowCollection : ControlCommandSet
{
    private IAvaloniaList<MtcShowSettings> mtcShows = new AvaloniaList<MtcShowSettings>();

    public MtcShowCollection()
    {

    }

    public override string TypeName => "MTC";

    public string DefaultName => "MTC";

    public IAvaloniaList<MtcShowSettings> MTCShows
    {
        get
        {
            return mtcShows;
        }
    }

    #region Copy Methods

    public override void ClearAll()
    {
        mtcShows.Clear();
    }

    public override ControlCommandSet Clone()
    {
        MtcShowCollection copy = new MtcShowCollection();
        copy.CopyFrom(this);
        return copy;
    }

    /// <summary>
    /// The cast throws InvalidCastException when other is a different ControlCommandSet subtype.
    /// ClearAll has already run by then, so this collection is left empty.
    /// </summary>
    public override void CopyFrom(ControlCommandSet other)
    {
        ClearAll();

        MtcShowCollection other_wds = (MtcShowCollection) other;

        foreach (var wc in other_wds.MTCShows)
        {
            mtcShows.Add(wc.Clone());
        }
    }

    public void AddShow(MtcShowSettings value)
    {
        mtcShows.Add(value);
        // Notifies bindings of MTCShows after the list changes; ClearAll and CopyFrom do not raise
        // this notification.
        this.RaisePropertyChanged(nameof(MTCShows));
    }

    public void InsertShow(int index, MtcShowSettings value)
    {
        mtcShows.Insert(index, value);
        this.RaisePropertyChanged(nameof(MTCShows));
    }

    public void RemoveShowAt(int index)
    {
        mtcShows.RemoveAt(index);
        this.RaisePropertyChanged(nameof(MTCShows));
    }

    #endregion

    #region Derived Class Renderring

    public override void ReadCommands(ref List<RenderItem> props_list, RenderState transform)
    {
        // Without a rendering context, no show is processed and props_list is returned unchanged.
        if (ApplicationController.GetInstance().Context.RenderingContext == null)
        {
            return;
        }

        foreach (var mtcshow in mtcShows)
        {
            mtcshow.ProcessTimecode(ref props_list, transform);
        }
    }

    public void RenderShows(ref List<RenderItem> timestamp)
    {
        if (ApplicationController.GetInstance().Context.RenderingContext == null)
        {
            return;
        }

        foreach (var mtcshow in mtcShows)
        {
            mtcshow.ApplyAutoStop(ref timestamp);
        }
    }

    #endregion

    #region XML Save/Load

    public override void SaveXml(XmlSaveFile xml, XmlElement xml_parent)
    {
        foreach (var wc in mtcShows)
        {
            XmlElement xml_wes_vc = xml.XmlDoc.CreateElement("MTCShow");
            wc.SaveToXml(xml, xml_wes_vc);
            xml_parent.AppendChild(xml_wes_vc);
        }
    }

    public override void LoadXml(XmlLoadFile xml, XmlNode xml_parent)
    {
        ClearAll();

        // Child nodes with any other name are skipped, including comment or whitespace nodes, so a
        // parent with no MTCShow children leaves the collection empty.
        foreach (XmlNode xml_wc in xml_parent.ChildNodes)
        {
            if (xml_wc.Name != "MTCShow")
            {
                continue;
            }

            var wc = new MtcShowSettings();
            wc.LoadFromXml(xml, xml_wc);
            mtcShows.Add(wc);
        }
    }

    #endregion
}

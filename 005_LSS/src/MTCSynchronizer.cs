global using MidiTimecodeSynchronizer = MtcSynchronizer;
using LSS.Data;
using LSS.GUI.Timelines;
using FenbeRa.Xml;
using System;
using System.Xml;


/// <summary>
/// Synchronizes via MTC protocol
/// </summary>
public sealed partial class MtcSynchronizer : PluginBase
{
    public override string TypeName { get => "SynchronizerMTC"; }

    // The loader (PluginUtils) creates a saved synchronizer without a host; SetHost hands it its show.
    public MtcSynchronizer() : this(null) { }

    public MtcSynchronizer(ScenePreview host) : base(host)
    {
    }

    public override bool IsEnabled()
    {
        return false;
    }

    public override void SetEnabled(bool value)
    {
    }

    public override long GetVersion()
    {
        return 0;
    }

    public override string GetDescription()
    {
        return "MIDI Time code";
    }

    /// <summary>
    /// MTC shows are matched to shows by list position, so both lists must stay in the same order.
    /// </summary>
    public MidiTimecodeSync GetMtcShow()
    {
        MtcShowGroup c = ApplicationHost.GetInstance().Context.WEControls.MTC;
        WEShows shows = ApplicationHost.GetInstance().Context.WEShows;
        int index = shows.IndexOf(this.host);

        return c.MTCShows[index];
    }

    // The LSS2 show import sets each synchronizer's flag from the show's loop flag, as the clock
    // and audio synchronizers take it.
    public void AsyncStart(bool loop) => SetEnabled(loop);


    public override void Activate()
    {
    }

    public override void Deactivate()
    {
    }

    public override TimelinePlayer CreatePlayer(ScenePreview show)
    {
        return new MTCPlayer() { Show = show };
    }

    /// <summary>
    /// No state is held, so Duplicate only binds a new instance to the same host.
    /// </summary>
    public override void CopyFrom(PluginBase syn)
    {
    }

    public override PluginBase Duplicate()
    {
        MtcSynchronizer s = new MtcSynchronizer(this.host);
        s.CopyFrom(this);
        return s;
    }

    public override void ResetState()
    {
    }

    public override void Save(XmlSaveFile f, XmlElement e)
    {
    }

    /// <summary>
    /// Nothing is saved, so loading always succeeds.
    /// </summary>
    public override bool Load(XmlLoadFile f, XmlNode e)
    {
        return true;
    }
}

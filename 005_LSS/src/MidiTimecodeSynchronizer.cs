/*
 * Represents a MIDI time code synchronizer that keeps no state of its own: it reports that it
 * cannot execute and has zero length, its enable, reset, initialize, copy, clear and save methods
 * do nothing, and its load always succeeds. Playback comes from the MTCPlayer it creates for each
 * show. Its per-show MTC settings are looked up by the owning show's position in the application's
 * show list.
 */
using System.Xml;
using LSS.GUI.Timelines;
using FenbeRa.Xml;

public sealed partial class MidiTimecodeSynchronizer : ActiveSynchronizer
{
    public override string TypeName
    {
        get { return "SynchronizerMTC"; }
    }

    public override bool CanExecute()
    {
        return false;
    }

    public override void SetEnabled(bool enabled)
    {
    }

    public override long GetLength()
    {
        return 0L;
    }

    public override string GetDescription()
    {
        return "MIDI Time code";
    }

    public MtcShowSettings GetMtcShow()
    {
        MtcShowCollection mtc = ApplicationController.GetInstance().Context.WEControls.MTC;
        LSS.Data.WEShows shows = ApplicationController.GetInstance().Context.WEShows;
        // The MTC show settings list is read at the same position as the show list, so the owner's
        // index in one selects its settings in the other.
        int index = shows.IndexOf(Owner);
        return mtc.MTCShows[index];
    }

    public override void Reset()
    {
    }

    public override void Initialize()
    {
    }

    public override TimelinePlayer CreatePlayer(Show show)
    {
        MTCPlayer player = new MTCPlayer();
        player.Show = show;
        return player;
    }

    public override void CopyFrom(ActiveSynchronizer other)
    {
    }

    public override ActiveSynchronizer Clone()
    {
        // CopyFrom copies nothing here, so the clone differs from a new instance only in sharing
        // the same Owner.
        MidiTimecodeSynchronizer copy = new MidiTimecodeSynchronizer(Owner);
        copy.CopyFrom(this);
        return copy;
    }

    public override void Clear()
    {
    }

    public override void Save(XmlSaveFile file, XmlElement element)
    {
    }

    public override bool Load(XmlLoadFile file, XmlNode node)
    {
        return true;
    }
}

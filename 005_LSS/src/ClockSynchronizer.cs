/*
 * Clock-driven synchronizer plugin whose only state is an enabled flag. It creates a ClockPlayer
 * bound to the given show. Save writes no XML and Load reports success without reading anything.
 * Activate and Deactivate both clear the flag, so SetEnabled, called directly or through
 * AsyncStart, is how it gets turned on. Duplicate keeps the same host and copies the flag through
 * CopyFrom.
 */
using System.Xml;
using LSS.GUI.Timelines;
using FenbeRa.Xml;

public sealed partial class ClockSynchronizer : PluginBase
{
    #region Constants and fields

    private bool enabled;

    #endregion

    // The loader (PluginUtils) creates a saved synchronizer without a host; SetHost hands it its show.
    public ClockSynchronizer() : this(null) { }

    public ClockSynchronizer(ScenePreview host) : base(host) { }

    // The LSS2 show import sets each synchronizer's flag from the show's loop flag.
    public void AsyncStart(bool loop) => SetEnabled(loop);

    #region Public Properties

    public override string TypeName => "SynchronizerClock";

    #endregion

    #region Public Methods

    public override bool IsEnabled()
    {
        return enabled;
    }

    public override void SetEnabled(bool value)
    {
        // An unchanged value returns early. No change event is raised in either case.
        if (enabled == value)
            return;

        enabled = value;
    }

    public override long GetVersion()
    {
        return 0L;
    }

    public override string GetDescription()
    {
        return "clock";
    }

    public override void Activate()
    {
        enabled = false;
    }

    public override void Deactivate()
    {
        enabled = false;
    }

    public override TimelinePlayer CreatePlayer(ScenePreview show)
    {
        var player = new ClockPlayer();
        player.Show = show;
        return player;
    }

    public override PluginBase Duplicate()
    {
        var copy = new ClockSynchronizer(host);
        copy.CopyFrom(this);
        return copy;
    }

    public override void CopyFrom(PluginBase other)
    {
        // The as cast gives null for a different plugin type, and reading source.enabled then
        // throws a NullReferenceException.
        var source = other as ClockSynchronizer;
        enabled = source.enabled;
    }

    public override void ResetState()
    {
    }

    public override void Save(XmlSaveFile file, XmlElement parent)
    {
    }

    public override bool Load(XmlLoadFile file, XmlNode node)
    {
        return true;
    }

    #endregion
}

global using AddressKind = GridCell2;
global using ActiveSynchronizer = PluginBase;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;

/// <summary>
/// A row/column pair where (-1, -1) means no cell. The parameterless constructor, Reset and Unset
/// all give that value.
/// </summary>
public struct GridCell2
{
    public int row;
    public int column;

    public GridCell2()
    {
        row = -1;
        column = -1;
    }

    public GridCell2(int newRow, int newColumn)
    {
        row = -1;
        column = -1;
        row = newRow;
        column = newColumn;
    }

    public static GridCell2 Unset = new GridCell2(-1, -1);

    // The kind of an animation address that is addressed by time (ChannelKey.animType); no
    // library cell has it. StripAnimationUC's copies name it Time, ANIMTYPE_DIGITAL,
    // AnimationOnSampler and AnalogAnimation.
    public static GridCell2 Time = new GridCell2(-2, -2);
    public static GridCell2 ANIMTYPE_DIGITAL => Time;
    public static GridCell2 AnimationOnSampler => Time;
    public static GridCell2 AnalogAnimation => Time;

    // The names the callers of src/AddressKind.cs (left out) use: the group (or folder) and the
    // animation index of a library entry, and the unset value.
    public static GridCell2 Unassigned => Unset;
    public int Universe { get => row; set => row = value; }
    public int Channel { get => column; set => column = value; }
    public int GroupIndex { get => row; set => row = value; }
    public int FolderIndex { get => row; set => row = value; }
    public int AnimationIndex { get => column; set => column = value; }
    public int AnimIndex { get => column; set => column = value; }

    public void Reset()
    {
        row = -1;
        column = -1;
    }

    /// <summary>
    /// Cells are equal only when both row and column match.
    /// </summary>
    public static bool operator ==(GridCell2 a, GridCell2 b) { if (a.row == b.row) return a.column == b.column; return false; }
    public static bool operator !=(GridCell2 a, GridCell2 b) { return !(a == b); }
}

/// <summary>
/// A plugin keeps a host preview that SetHost can replace after construction. CreatePlayer is given
/// its preview separately.
/// </summary>
public abstract class PluginBase : IPlugin
{
    public abstract string TypeName { get; }
    protected ScenePreview host;

    public PluginBase(ScenePreview host) { this.host = host; }

    public abstract long GetVersion();

    public abstract string GetDescription();

    public abstract bool IsEnabled();
    public abstract void SetEnabled(bool enabled);
    public abstract void Activate();
    public abstract void Deactivate();

    public abstract LSS.GUI.Timelines.TimelinePlayer CreatePlayer(ScenePreview preview);
    public ScenePreview GetHost() { return host; }
    public void SetHost(ScenePreview host) { this.host = host; }

    // Names the shows' callers use: GetVersion is the synchronizer's length (ActiveSynchronizer's
    // GetLength), CreatePlayer its player.
    public long GetDuration() => GetVersion();
    public LSS.GUI.Timelines.TimelinePlayer GetPlayer(ScenePreview preview) => CreatePlayer(preview);

    public abstract PluginBase Duplicate();
    public abstract void CopyFrom(PluginBase fromObj);
    public abstract void ResetState();

    public abstract void Save(XmlSaveFile file, System.Xml.XmlElement parent);
    public abstract bool Load(XmlLoadFile file, System.Xml.XmlNode parentNode);
}

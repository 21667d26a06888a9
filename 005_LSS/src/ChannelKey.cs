global using AnimationAddress = ChannelKey;
using FenbeRa.Xml;
using FenbeRa;
using System.Dynamic;
using System.Resources;

/// <summary>
/// Three-part key. Two keys are equal only when Layer, Category and Kind all match.
/// </summary>
public struct ChannelKey
{
    /// <summary>
    /// Built with the parameterless constructor, so it holds Default and Unset rather than zeroed
    /// fields.
    /// </summary>
    public static ChannelKey Empty = new ChannelKey();

    public StripAddress Layer;

    public ElementAddress Category;

    public GridCell2 Kind;

    // The names StripAnimationUC's copies give the strip and video-element parts (they compare
    // them with StripPosition.Empty and VideoElementRef.Unset, as MainViewModel does Layer and Category).
    public StripAddress Position { get => Layer; set => Layer = value; }
    public ElementAddress VideoElement { get => Category; set => Category = value; }
    // The kind StripAnimationUC's copies read under these names and compare with AddressKind.Time
    // (also named ANIMTYPE_DIGITAL, AnimationOnSampler, AnalogAnimation): an animation addressed by
    // time, on a strip or video element of a scene, whose edits move the scene's playhead; a
    // library animation keeps its library cell.
    public GridCell2 animType => Layer != StripAddress.Default || Category != ElementAddress.Unset ? GridCell2.Time : Kind;
    public GridCell2 Type => animType;
    public GridCell2 DimmerType => animType;

    public ChannelKey() {
        Layer = StripAddress.Default;
        Category = ElementAddress.Unset;
        Kind = GridCell2.Unset;
    }

    /// <summary>
    /// Every field is set to its default before the one argument overrides it, since a struct
    /// constructor must assign all fields.
    /// </summary>
    public ChannelKey(StripAddress color)
    {
        Layer = StripAddress.Default;
        Category = ElementAddress.Unset;
        Kind = GridCell2.Unset;
        Layer = color;
    }

    public ChannelKey(ElementAddress standard)
    {
        Layer = StripAddress.Default;
        Category = ElementAddress.Unset;
        Kind = GridCell2.Unset;
        Category = standard;
    }

    public ChannelKey(GridCell2 channelMode)
    {
        Layer = StripAddress.Default;
        Category = ElementAddress.Unset;
        Kind = GridCell2.Unset;
        Kind = channelMode;
    }

    public void Reset()
    {
        Layer = StripAddress.Default;
        Category = ElementAddress.Unset;
        Kind = GridCell2.Unset;
    }

    public static bool operator == (ChannelKey p1, ChannelKey p2)
    {
        bool a = false;
        if (p1.Layer == p2.Layer)
        {
            if (p1.Category == p2.Category)
                if (p1.Kind == p2.Kind)
                    a = true;
        }
        return a;

    }

    public static bool operator !=(ChannelKey p1, ChannelKey p2)
    {
        return !(p1 == p2);

    }

}

/// <summary>
/// Holds a three-part address (a strip position, a video-element reference and an address kind) as
/// a value type. Each one-argument constructor chains to the parameterless one, so the other two
/// parts keep their Empty, Unset or Unassigned defaults. Equality is true only when all three parts
/// match, and Position and VideoElement read and write the same fields as Primary and Secondary.
/// </summary>
public struct AnimationAddress
{
    public StripPosition Primary = StripPosition.Empty;
    public VideoElementRef Secondary = VideoElementRef.Unset;
    public AddressKind Tertiary = AddressKind.Unassigned;
    public AnimationAddress()
    {
    }

    public AnimationAddress(StripPosition position)
        : this()
    {
        Primary = position;
    }

    public AnimationAddress(VideoElementRef videoElement)
        : this()
    {
        Secondary = videoElement;
    }

    public AnimationAddress(AddressKind kind)
        : this()
    {
        Tertiary = kind;
    }

    public static AnimationAddress Default = new AnimationAddress();

    // The names StripAnimationUC's copies give Default and the strip and video-element parts
    // (they compare them with StripPosition.Empty and VideoElementRef.Unset, as ActionContext
    // does Primary and Secondary).
    public static AnimationAddress Empty => Default;
    public StripPosition Position { get => Primary; set => Primary = value; }
    public VideoElementRef VideoElement { get => Secondary; set => Secondary = value; }

    public void ResetToDefaults()
    {
        // Assigning a new instance re-runs the field initializers, so all three parts return to
        // their defaults in one step.
        this = new AnimationAddress();
    }

    /// <summary>
    /// Parts are compared in order, and the first mismatch returns false without checking the rest.
    /// </summary>
    public static bool operator ==(AnimationAddress left, AnimationAddress right)
    {
        if (left.Primary == right.Primary)
        {
            if (left.Secondary == right.Secondary)
            {
                return left.Tertiary == right.Tertiary;
            }

            return false;
        }

        return false;
    }

    public static bool operator !=(AnimationAddress left, AnimationAddress right)
    {
        return !(left == right);
    }
}

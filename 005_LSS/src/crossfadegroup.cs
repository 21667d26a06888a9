/*
 * Rule that blends two groups of rules by a mix factor: 0 shows only the from side and 1 only the
 * to side. Each side renders into its own context, is faded by its weight and is blended into the
 * target.
 */
using System.Collections.Generic;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class CrossfadeGroup : RuleBase
{
    /// <summary>
    /// Weight of the to side; the from side gets 1 - mix.
    /// </summary>
    private double mix;
    private List<RuleBase> fromRules = new List<RuleBase>();
    private List<RuleBase> toRules = new List<RuleBase>();

    /// <summary>
    /// The rules are copied into the group's own lists, so later changes to the caller's lists
    /// don't reach it.
    /// </summary>
    public CrossfadeGroup(double mix, List<RuleBase> fromRules, List<RuleBase> toRules)
    {
        this.mix = mix;

        foreach (var rule in fromRules)
            this.fromRules.Add(rule);

        foreach (var rule in toRules)
            this.toRules.Add(rule);
    }

    public override bool IsApplicable()
    {
        return fromRules.Count == 0 && toRules.Count == 0;
    }

    /// <summary>
    /// Thumbnails come only from the dominant side; at exactly 0.5 the to side counts.
    /// </summary>
    public override void ReadItems(ref RenderContext target, ref List<ThumbnailPair> thumbnails)
    {
        // Only the dominant side of the crossfade reports its thumbnails
        var fromContext = new RenderContext();
        foreach (var rule in fromRules)
        {
            if (mix < 0.5)
            {
                rule.Process(ref fromContext, ref thumbnails);
            }
            else
            {
                List<ThumbnailPair> ignored = null;
                rule.Process(ref fromContext, ref ignored);
            }
        }

        var toContext = new RenderContext();
        foreach (var rule in toRules)
        {
            if (mix >= 0.5)
            {
                rule.Process(ref toContext, ref thumbnails);
            }
            else
            {
                List<ThumbnailPair> ignored = null;
                rule.Process(ref toContext, ref ignored);
            }
        }

        // Example: mix 0.25 fades the from side to 191 and the to side to 63, since the casts
        // truncate.
        fromContext.Fade((byte)((1d - mix) * 255d));
        toContext.Fade((byte)(mix * 255d));

        target.Blend(fromContext);
        target.Blend(toContext);
    }
}

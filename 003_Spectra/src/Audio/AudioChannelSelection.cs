/*
 * Selects one channel by non-negative index with a finite mix weight, checked in the constructor.
 */
namespace Spectra.Audio;

public sealed record AudioChannelSelection
{
    public AudioChannelSelection(int channelIndex, double mixWeight)
    {
        if (channelIndex < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(channelIndex));
        }

        // Zero and negative weights pass; only NaN and infinities throw.
        if (!double.IsFinite(mixWeight))
        {
            throw new ArgumentOutOfRangeException(nameof(mixWeight));
        }

        ChannelIndex = channelIndex;
        MixWeight = mixWeight;
    }

    public int ChannelIndex { get; }

    public double MixWeight { get; }
}

using System;
using System.IO;
using System.Linq;
using Spectra.Audio;
using Spectra.Audio.Offline;
using Xunit;

namespace LSS4.Tests.Spectra;

public class AudioFileAnalysisTests
{
    [Fact]
    public void ClickTrackGivesOneOnsetPerClickAndItsTempo()
    {
        var result = SpectraAudioFixture.Analyze(SpectraAudioFixture.Clicks(4.0, 0.25, 0.5));

        var onsets = result.Events.Where(e => e.Type == AudioAnalysisEventType.Onset)
            .Select(e => TimeSpan.FromTicks(e.Timestamp).TotalSeconds).ToArray();
        Assert.Equal(8, onsets.Length);
        for (var i = 0; i < onsets.Length; i++)
            Assert.InRange(onsets[i] - (0.25 + i * 0.5), 0.0, 0.06);
        Assert.InRange(result.Frames[^1].Clock.TempoBpm, 115, 125);
        Assert.Equal(TimeSpan.FromSeconds(4), result.Duration);
    }
}

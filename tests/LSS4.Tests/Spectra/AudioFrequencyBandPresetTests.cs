using System;
using Spectra.Audio;
using Xunit;

namespace LSS4.Tests.Spectra;

public class AudioFrequencyBandPresetTests
{
    [Fact]
    public void BandPresetRoundTripsAndBadDocumentsFailLoudly()
    {
        var preset = new AudioFrequencyBandPreset(1, "three", "Three bands", SpectraAudioFixture.Bands);

        var json = preset.ToJson();
        var back = AudioFrequencyBandPreset.FromJson(json);

        Assert.Equal(preset.Bands, back.Bands);
        Assert.Equal("Three bands", back.Name);
        Assert.Contains("\"lowerFrequencyHz\"", json);
        Assert.Throws<NotSupportedException>(() => AudioFrequencyBandPreset.FromJson(json.Replace("\"schemaVersion\": 1", "\"schemaVersion\": 2")));
        Assert.Throws<NotSupportedException>(() => AudioFrequencyBandPreset.FromJson("{ \"id\": \"x\", \"name\": \"x\", \"bands\": [] }"));
        Assert.Throws<ArgumentOutOfRangeException>(() => AudioFrequencyBandPreset.FromJson(
            json.Replace("\"upperFrequencyHz\": 250", "\"upperFrequencyHz\": 20")));
    }
}

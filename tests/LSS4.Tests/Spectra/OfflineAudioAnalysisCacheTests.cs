using System.IO;
using System.Linq;
using Spectra.Audio;
using Spectra.Audio.Offline;
using Xunit;

namespace LSS4.Tests.Spectra;

public class OfflineAudioAnalysisCacheTests
{
    [Fact]
    public void SecondRequestIsReadBackFromTheCacheWithTheSameAnalysis()
    {
        var directory = SpectraAudioFixture.TempPath("cache");
        var path = SpectraAudioFixture.TempPath("tone.wav");
        SpectraAudioFixture.WriteWav(path, SpectraAudioFixture.Tone(0.5, 440, 0.5));
        try
        {
            var cache = new OfflineAudioAnalysisCache(directory, AudioAnalysis.CreateFileAnalyzer());
            var selection = SpectraAudioFixture.MonoSelection();
            var configuration = SpectraAudioFixture.Configuration();

            var first = cache.AnalyzeOrLoad(path, selection, configuration);
            var second = cache.AnalyzeOrLoad(path, selection, configuration);

            Assert.False(first.WasCacheHit);
            Assert.True(second.WasCacheHit);
            Assert.Equal(first.CacheKey, second.CacheKey);
            Assert.Equal(first.Analysis.SourceSha256, second.Analysis.SourceSha256);
            Assert.Equal(first.Analysis.Format, second.Analysis.Format);
            Assert.Equal(first.Analysis.Frames.Select(f => f.Rms), second.Analysis.Frames.Select(f => f.Rms));
            Assert.Equal(first.Analysis.Frames[^1].BandEnvelope, second.Analysis.Frames[^1].BandEnvelope);
        }
        finally
        {
            File.Delete(path);
            if (Directory.Exists(directory)) Directory.Delete(directory, true);
        }
    }

    [Fact]
    public void ChangedSourceOrSettingsMissTheCacheAndAForeignDocumentIsRefused()
    {
        var directory = SpectraAudioFixture.TempPath("cache");
        var path = SpectraAudioFixture.TempPath("tone.wav");
        SpectraAudioFixture.WriteWav(path, SpectraAudioFixture.Tone(0.2, 440, 0.5));
        try
        {
            var cache = new OfflineAudioAnalysisCache(directory, AudioAnalysis.CreateFileAnalyzer());
            var selection = SpectraAudioFixture.MonoSelection();
            var first = cache.AnalyzeOrLoad(path, selection, SpectraAudioFixture.Configuration());

            var halfWeight = new AudioInputSelection("file", new[] { new AudioChannelSelection(0, 0.5) }, selection.CaptureBufferDuration, 2);
            var reweighted = cache.AnalyzeOrLoad(path, halfWeight, SpectraAudioFixture.Configuration());
            Assert.False(reweighted.WasCacheHit);
            Assert.NotEqual(first.CacheKey, reweighted.CacheKey);
            Assert.Equal(first.Analysis.Frames[0].Rms / 2, reweighted.Analysis.Frames[0].Rms, 9);

            SpectraAudioFixture.WriteWav(path, SpectraAudioFixture.Tone(0.2, 440, 0.25));
            Assert.False(cache.AnalyzeOrLoad(path, selection, SpectraAudioFixture.Configuration()).WasCacheHit);

            var document = Path.Combine(directory, first.CacheKey + ".json");
            var foreignKey = OfflineAudioAnalysisCache.CreateKey(path, selection, SpectraAudioFixture.Configuration());
            File.Copy(document, Path.Combine(directory, foreignKey + ".json"), overwrite: true);
            Assert.Throws<InvalidDataException>(() => cache.AnalyzeOrLoad(path, selection, SpectraAudioFixture.Configuration()));
        }
        finally
        {
            File.Delete(path);
            if (Directory.Exists(directory)) Directory.Delete(directory, true);
        }
    }
}

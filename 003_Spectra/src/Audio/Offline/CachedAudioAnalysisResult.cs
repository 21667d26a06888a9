namespace Spectra.Audio.Offline;

/// <summary>
/// One analysis returned by <see cref="OfflineAudioAnalysisCache"/>: its cache key, whether it was
/// read from the cache or analysed just now, and the analysis itself.
/// </summary>
public sealed class CachedAudioAnalysisResult
{
    public CachedAudioAnalysisResult(string cacheKey, bool wasCacheHit, AudioFileAnalysisResult analysis)
    {
        CacheKey = cacheKey ?? throw new ArgumentNullException(nameof(cacheKey));
        WasCacheHit = wasCacheHit;
        Analysis = analysis ?? throw new ArgumentNullException(nameof(analysis));
    }

    public string CacheKey { get; }
    public bool WasCacheHit { get; }
    public AudioFileAnalysisResult Analysis { get; }
}

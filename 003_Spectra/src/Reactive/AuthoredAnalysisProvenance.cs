namespace Spectra.Reactive;

/// <summary>
/// Identifies the immutable analysis output stored in an authored show.
///
/// <para>This schema preserves provenance recorded by a deterministic analysis phase. Schema
/// validation checks only that required concepts exist and are distinguishable. The separate
/// authored-analysis cache validates the cache-key relationship and whether it is current.</para>
/// </summary>
/// <param name="AnalyzerVersion">Versioned semantic identity of deterministic analysis code.</param>
/// <param name="AnalysisConfigurationId">Immutable behavior identity for analysis settings.</param>
/// <param name="CacheKey">Identity of the immutable analysis inputs.</param>
public sealed record AuthoredAnalysisProvenance(
    string AnalyzerVersion,
    string AnalysisConfigurationId,
    string CacheKey);

/*
 * Returns a stored analysis document when one exists for the same source bytes, input selection,
 * configuration and analyzer version, and otherwise runs the analyzer and stores its result.
 * AnalyzeOrLoad asks CreateKey for a key. CreateKey hashes the file's contents, then hashes that
 * digest together with the newline-separated name=value text built by BuildCanonicalConfiguration
 * through Append. The key names a JSON file in the cache directory. On a miss, the new document is
 * written to a uniquely named temporary file and then moved over that name.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Spectra.Audio.Offline;

/// Atomically caches completed audio-file analysis documents.
/// <remarks>
/// The cache is intended to be owned by one process at a time. The cache invalidates
/// automatically when the source file, the selection, the configuration, or the
/// analyzer's assembly version changes.
/// </remarks>
public sealed class OfflineAudioAnalysisCache
{
	/// <summary>
	/// Made absolute once in the constructor, so later changes to the process working directory do
	/// not move the cache.
	/// </summary>
	private readonly string _directory;
	private readonly IAudioFileAnalyzer _analyzer;
	private readonly JsonSerializerOptions _jsonOptions = new()
	{
		PropertyNameCaseInsensitive = true,
		WriteIndented = false,
	};

	/// Initializes a cache rooted in a directory.
	public OfflineAudioAnalysisCache(string directory, IAudioFileAnalyzer analyzer)
	{
		if (string.IsNullOrWhiteSpace(directory))
			throw new ArgumentException("A cache directory is required.", nameof(directory));
		_directory = Path.GetFullPath(directory);
		_analyzer = analyzer ?? throw new ArgumentNullException(nameof(analyzer));
	}

	/// Analyzes or loads a document keyed by source, endpoint, and configuration.
	public CachedAudioAnalysisResult AnalyzeOrLoad(string path, AudioInputSelection selection,
		AudioAnalysisConfiguration configuration)
	{
		if (string.IsNullOrWhiteSpace(path))
			throw new ArgumentException("An audio path is required.", nameof(path));
		if (selection is null) throw new ArgumentNullException(nameof(selection));
		if (configuration is null) throw new ArgumentNullException(nameof(configuration));

		string fullPath = Path.GetFullPath(path);
		// Computing the key reads the whole source file on every call, even on a cache hit. A
		// missing file fails in File.OpenRead before the cache is consulted.
		string key = CreateKey(fullPath, selection, configuration);
		string documentPath = Path.Combine(_directory, key + ".json");
		if (File.Exists(documentPath))
		{
			string json = File.ReadAllText(documentPath);
			CacheDocument document = JsonSerializer.Deserialize<CacheDocument>(json, _jsonOptions)
				?? throw new InvalidDataException("The analysis cache document is empty.");
			// The stored key must equal the file name's key. A copied or renamed document
			// therefore throws instead of being returned or re-analyzed.
			if (!string.Equals(document.CacheKey, key, StringComparison.Ordinal))
				throw new InvalidDataException("The analysis cache key does not match its file name.");
			return new CachedAudioAnalysisResult(key, wasCacheHit: true, document.Analysis);
		}

		AudioFileAnalysisResult analysis = _analyzer.AnalyzeWaveFile(fullPath, selection,
			configuration);

		// The directory is created only on a miss. CreateDirectory does nothing when it already
		// exists.
		Directory.CreateDirectory(_directory);
		// The GUID suffix gives each writer its own temporary file, so two writers for the same
		// key never interleave bytes in one file.
		string temporaryPath = Path.Combine(_directory, key + "." +
			Guid.NewGuid().ToString("N") + ".tmp");
		File.WriteAllText(temporaryPath, JsonSerializer.Serialize(
			new CacheDocument(key, analysis), _jsonOptions));
		// The JSON is fully written before this rename, so a reader of documentPath sees either
		// the previous document or the complete new one. An existing document for the key is
		// replaced.
		File.Move(temporaryPath, documentPath, overwrite: true);
		return new CachedAudioAnalysisResult(key, wasCacheHit: false, analysis);
	}

	/// Computes the canonical lower-case SHA-256 cache key.
	public static string CreateKey(string path, AudioInputSelection selection,
		AudioAnalysisConfiguration configuration)
	{
		// Hashing in two stages turns a file of any size into 32 bytes before the configuration
		// text is appended to the final digest.
		byte[] sourceHash;
		using (FileStream stream = File.OpenRead(path))
		using (SHA256 sha256 = SHA256.Create())
			sourceHash = sha256.ComputeHash(stream);

		string canonicalConfiguration = BuildCanonicalConfiguration(selection, configuration);
		using IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
		hash.AppendData(sourceHash);
		hash.AppendData(Encoding.UTF8.GetBytes(canonicalConfiguration));
		// The 32-byte digest becomes 64 lowercase hex characters, which is the file name stem used
		// by AnalyzeOrLoad.
		return Convert.ToHexString(hash.GetHashAndReset()).ToLowerInvariant();
	}

	private static string BuildCanonicalConfiguration(AudioInputSelection selection,
		AudioAnalysisConfiguration configuration)
	{
		StringBuilder builder = new();
		// The assembly version is part of the key, so a different analyzer version misses the
		// cache. A missing version is written as "unknown".
		Append(builder, "analyzer", typeof(OfflineAudioAnalysisCache).Assembly.GetName()
			.Version?.ToString() ?? "unknown");
		Append(builder, "device", selection.DeviceId);
		Append(builder, "captureBufferTicks", selection.CaptureBufferDuration.Ticks);
		Append(builder, "captureBufferCount", selection.CaptureBufferCount);
		// An unset rate is written as the literal text "null", so it never matches a numeric
		// request.
		Append(builder, "requestedSampleRate", selection.RequestedSampleRate?.ToString(
			CultureInfo.InvariantCulture) ?? "null");
		// Channels are sorted by index, so the same channel set in a different order produces the
		// same key. Duplicate indices each add their own lines.
		foreach (AudioChannelSelection channel in selection.Channels
			.OrderBy(channel => channel.ChannelIndex))
		{
			Append(builder, "channel", channel.ChannelIndex);
			Append(builder, "weight", channel.MixWeight);
		}
		Append(builder, "windowTicks", configuration.AnalysisWindowDuration.Ticks);
		Append(builder, "hopTicks", configuration.AnalysisHopDuration.Ticks);
		Append(builder, "processingTicks", configuration.ProcessingBufferDuration.Ticks);
		Append(builder, "attackTicks", configuration.EnvelopeAttackDuration.Ticks);
		Append(builder, "releaseTicks", configuration.EnvelopeReleaseDuration.Ticks);
		Append(builder, "signalThreshold", configuration.SignalThreshold);
		Append(builder, "onsetMinimumFlux", configuration.OnsetMinimumFlux);
		Append(builder, "onsetSensitivity", configuration.OnsetSensitivity);
		Append(builder, "onsetRefractoryTicks", configuration.OnsetRefractoryDuration.Ticks);
		Append(builder, "minimumTempoBpm", configuration.MinimumTempoBpm);
		Append(builder, "maximumTempoBpm", configuration.MaximumTempoBpm);
		Append(builder, "tempoHistoryTicks", configuration.TempoHistoryDuration.Ticks);
		Append(builder, "minimumTempoIntervals", configuration.MinimumTempoIntervals);
		Append(builder, "beatPhaseLockTolerance", configuration.BeatPhaseLockTolerance);
		Append(builder, "waveformSampleCount", configuration.WaveformSampleCount);
		Append(builder, "eventHistoryCapacity", configuration.EventHistoryCapacity);
		// Bands are written in list order, so reordering the same bands produces a different key.
		foreach (AudioFrequencyBand band in configuration.FrequencyBands)
		{
			Append(builder, "bandId", band.Id);
			Append(builder, "bandLower", band.LowerFrequencyHz);
			Append(builder, "bandUpper", band.UpperFrequencyHz);
		}
		return builder.ToString();
	}

	/// <summary>
	/// Formattable values use the invariant culture, so 0.5 is always written as "0.5" and not
	/// "0,5", whatever the machine's locale. Strings are appended as they are.
	/// </summary>
	private static void Append(StringBuilder builder, string name, object value)
	{
		builder.Append(name);
		builder.Append('=');
		builder.Append(value is IFormattable formattable
			? formattable.ToString(null, CultureInfo.InvariantCulture)
			: value);
		builder.Append('\n');
	}

	private sealed record CacheDocument(string CacheKey, AudioFileAnalysisResult Analysis);
}

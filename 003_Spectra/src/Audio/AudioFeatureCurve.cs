/*
 * Holds one feature curve as an ID plus an array of its keyframes sorted by timestamp. A blank ID,
 * a null keyframe list or any NaN or infinite value is rejected at construction, and the ID is
 * checked first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spectra.Audio;

/// <summary>
/// Named feature curve whose keyframes are ordered by timestamp and hold finite values.
/// </summary>
public sealed class AudioFeatureCurve
{
    public AudioFeatureCurve(string id, IReadOnlyList<AudioFeatureKeyframe> keyframes)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            throw new ArgumentException("A stable feature ID is required.", nameof(id));
        }

        Id = id;
        // OrderBy is stable, so keyframes with equal timestamps keep their input order, and
        // ToArray separates the curve from later changes to the caller's list.
        Keyframes = keyframes?.OrderBy(value => value.Timestamp).ToArray()
            ?? throw new ArgumentNullException(nameof(keyframes));

        if (Keyframes.Any(value => !double.IsFinite(value.Value)))
        {
            throw new ArgumentException("Feature values must be finite.", nameof(keyframes));
        }
    }

    public string Id { get; }

    public IReadOnlyList<AudioFeatureKeyframe> Keyframes { get; }
}

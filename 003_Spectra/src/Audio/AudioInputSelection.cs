using System;
using System.Collections.Generic;
using System.Linq;

namespace Spectra.Audio;

/// <summary>
/// Declares the immutable WASAPI capture source selection.
/// </summary>
public sealed class AudioInputSelection
{
  public AudioInputSelection(
    string deviceId,
    IReadOnlyList<AudioChannelSelection> channels,
    TimeSpan captureBufferDuration,
    int captureBufferCount,
    int? requestedSampleRate = null)
  {
    if (string.IsNullOrWhiteSpace(deviceId))
    {
      throw new ArgumentException("A stable device ID is required.", nameof(deviceId));
    }

    if (channels is null || channels.Count == 0)
    {
      throw new ArgumentException("At least one channel must be selected.", nameof(channels));
    }

    // Runs before the duplicate check, which reads ChannelIndex and would throw
    // NullReferenceException on a null entry.
    if (channels.Any(channel => channel is null))
    {
      throw new ArgumentException("Channel selections cannot contain null values.", nameof(channels));
    }

    // Rejects a repeated ChannelIndex, comparing index only: two entries for channel 3 fail here
    // even if their weights differ.
    if (channels.Select(channel => channel.ChannelIndex).Distinct().Count() != channels.Count)
    {
      throw new ArgumentException("A physical channel can only be selected once.", nameof(channels));
    }

    // Weights may be negative or mixed; only an all-zero set is rejected, since it would mix to
    // constant silence.
    if (channels.All(channel => channel.MixWeight == 0))
    {
      throw new ArgumentException("At least one selected channel must have a non-zero mix weight.", nameof(channels));
    }

    if (captureBufferDuration <= TimeSpan.Zero)
    {
      throw new ArgumentOutOfRangeException(nameof(captureBufferDuration));
    }

    if (captureBufferCount < 2)
    {
      throw new ArgumentOutOfRangeException(
        nameof(captureBufferCount),
        "At least two native capture buffers are required.");
    }

    // Null passes this pattern check and keeps the endpoint format; only an explicit zero or
    // negative rate throws.
    if (requestedSampleRate is <= 0)
    {
      throw new ArgumentOutOfRangeException(nameof(requestedSampleRate));
    }

    DeviceId = deviceId;
    // Copies into a new array so later changes to the caller's list can't alter this immutable
    // selection.
    Channels = channels.ToArray();
    CaptureBufferDuration = captureBufferDuration;
    CaptureBufferCount = captureBufferCount;
    RequestedSampleRate = requestedSampleRate;
  }

  /// <summary>Gets the stable device identifier returned by device enumeration.</summary>
  public string DeviceId { get; }

  /// <summary>Gets the selected physical channels and conversion weights.</summary>
  public IReadOnlyList<AudioChannelSelection> Channels { get; }

  /// <summary>Gets the target native WASAPI capture buffer duration.</summary>
  public TimeSpan CaptureBufferDuration { get; }

  /// <summary>Gets the rotating native capture buffer count.</summary>
  public int CaptureBufferCount { get; }

  /// <summary>Gets the optional native sample-rate request. Null accepts the endpoint format.</summary>
  public int? RequestedSampleRate { get; }
}

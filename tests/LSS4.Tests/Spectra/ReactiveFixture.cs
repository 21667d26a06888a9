using System;
using Spectra.Reactive;

namespace LSS4.Tests.Spectra;

/// <summary>Targets and signals the reactive tests share.</summary>
internal static class ReactiveFixture
{
    public static ReactiveTargetDescriptor Target(string id, double safetyMaximum = 1) => new(
        id,
        "Show/" + id,
        ReactiveTargetKind.Scalar,
        "",
        0,
        1,
        0,
        0,
        safetyMaximum,
        Enum.GetValues<ReactiveCombinationMode>(),
        Enum.GetValues<ReactiveSignalKind>(),
        new[] { "show" });

    public static ReactiveMapping Mapping(
        string id,
        string sourceId,
        string targetId,
        ReactiveTransform[] transforms,
        ReactiveMissingSignalBehavior missing = ReactiveMissingSignalBehavior.ReturnToBase,
        TimeSpan fade = default,
        ReactiveTriggerRule? trigger = null,
        ReactiveHoldRule? hold = null) => new(
        id, sourceId, targetId, true, ReactiveAuthority.LiveAudio, 0, ReactiveCombinationMode.Replace,
        1, 0, missing, fade, transforms, trigger, hold);

    public static ReactiveSignalFrame Scalar(long timestamp, string id, double value) =>
        new(timestamp, new[] { new ReactiveSignalValue(id, ReactiveSignalKind.ContinuousScalar, timestamp, true, 1, value) });

    public static ReactiveSignalFrame NoSignals(long timestamp) =>
        new(timestamp, Array.Empty<ReactiveSignalValue>());
}

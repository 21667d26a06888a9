/*
 * Enumerations that describe the reactive system: cue types, interpolation, authority levels, how
 * values are combined, hold units, what to do when a signal is missing, and the kinds of signals,
 * targets and transforms.
 */
namespace Spectra.Reactive;

public enum AuthoredCueType
{
    PersistentScene,
    TemporaryScene,
    Palette,
    VisualizerPreset
}

public enum AutomationInterpolation
{
    Step,
    Linear
}

/// <summary>
/// The values rise in steps of 100, from LiveAudio at 100 up to Safety at 500.
/// </summary>
public enum ReactiveAuthority
{
    LiveAudio = 100,
    AuthoredAutomation = 200,
    TemporaryPerformanceOverride = 300,
    ManualOperator = 400,
    Safety = 500
}

/// <summary>
/// WeightedMix is the only mode that blends values by weight instead of using a fixed operator.
/// </summary>
public enum ReactiveCombinationMode
{
    Replace,
    Add,
    Multiply,
    Minimum,
    Maximum,
    WeightedMix
}

public enum ReactiveHoldUnit
{
    Time,
    Beats
}

public enum ReactiveMissingSignalBehavior
{
    ReturnToBase,
    HoldLast,
    FadeToNeutral,
    Disable
}

public enum ReactiveSignalKind
{
    ContinuousScalar,
    ContinuousVector,
    Event,
    MusicalClock,
    Automation
}

public enum ReactiveTargetKind
{
    Scalar,
    CyclicScalar,
    Color,
    Boolean,
    Selection,
    Trigger,
    Phase,
    Vector
}

public enum ReactiveTransformKind
{
    InputRange,
    Gain,
    Gate,
    PowerCurve,
    AttackRelease,
    Invert,
    Clamp,
    ScaleOffset,
    OutputRange,
    Quantize
}

namespace Spectra.Reactive;

/// <summary>
/// The slew and flash rules the engine applies after every mapping and the target's safety range.
/// Each list is copied; the engine checks that every rule names one of its targets.
/// </summary>
public sealed record ReactiveSafetyPolicy
{
    public ReactiveSafetyPolicy(
        IReadOnlyList<ReactiveSlewSafetyRule> slewRules,
        IReadOnlyList<ReactiveFlashSafetyRule> flashRules)
    {
        SlewRules = slewRules?.ToArray() ?? throw new ArgumentNullException(nameof(slewRules));
        FlashRules = flashRules?.ToArray() ?? throw new ArgumentNullException(nameof(flashRules));
    }

    public IReadOnlyList<ReactiveSlewSafetyRule> SlewRules { get; }
    public IReadOnlyList<ReactiveFlashSafetyRule> FlashRules { get; }
}

namespace LSS.Data.Controls
{
    public enum ControlCondition
    {
        Less = 0,
        Equal = 1,
        Greatear = 2,
        /// <summary>
        /// MaxValue shares the value 2 with Greatear, so it marks the last condition.
        /// </summary>
        MaxValue = 2,
        // Names the callers use for the same conditions.
        None = Less,
        Smaller = Less,
        LessThan = Less,
        Greater = Greatear,
    }

    public enum DemoBanksSelection
    {
        CURRENT_BANK = 0,
        ALL_BANKS = 1,
        SELECTED_BANKS = 2,
        // Names the callers use for the same selections.
        ACTIVATED_BANK = CURRENT_BANK,
        AS_IN_MAIN_WINDOW = CURRENT_BANK,
        Current = CURRENT_BANK,
        All = ALL_BANKS,
        UNIFIED_CONTENT = ALL_BANKS,
        Selected = SELECTED_BANKS,
    }

    // The demo's selection mode, saved as its int value (DemoSequence.Save); the plain order, as
    // nothing else fixes it.
    public enum DemoSelectionMode
    {
        RANDOM = 0,
        SEQUENTIAL = 1,
        // Names the callers use for the same modes.
        Random = RANDOM,
        Sequential = SEQUENTIAL,
    }

    // RANDOM: a random duration between the demo's minimum and maximum; ORIGINAL: the started
    // scene's or show's own duration. Saved as its int value; the plain order, as nothing else fixes it.
    public enum DemoDurationMode
    {
        RANDOM = 0,
        ORIGINAL = 1,
        // Names the callers use for the same modes.
        Random = RANDOM,
        Original = ORIGINAL,
    }

    // NONE: round after round until stopped; ONCE: one round, then playing stops; ALWAYS: the
    // demo is deactivated after the first item it starts. Not saved; the plain order.
    public enum DemoRepeatKind
    {
        NONE = 0,
        ONCE = 1,
        ALWAYS = 2,
        // Names the callers use for the same modes (the demo commands, ActivateDemo's play modes,
        // the MCP "repeat", "finite" and "single").
        REPEAT_ALL = NONE,
        LOOP_REPEAT = NONE,
        Continuous = NONE,
        FORWARD_REPEAT = ONCE,
        Finite = ONCE,
        FORWARD_ONETIME = ALWAYS,
        Single = ALWAYS,
    }

    public enum MTCAutoStopAction
    {
        NoAction = 0,
        Pause = 1,
        Stop = 2,
    }
}

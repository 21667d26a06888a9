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

    public enum MTCAutoStopAction
    {
        NoAction = 0,
        Pause = 1,
        Stop = 2,
    }
}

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
    }

    public enum DemoBanksSelection
    {
        CURRENT_BANK = 0,
        ALL_BANKS = 1,
        SELECTED_BANKS = 2,
    }

    public enum MTCAutoStopAction
    {
        NoAction = 0,
        Pause = 1,
        Stop = 2,
    }
}

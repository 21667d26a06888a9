namespace LSS.Data.Timelines
{
    /// <summary>
    /// Explicit values, with Constant = 0 as the default when unset.
    /// </summary>
    public enum TimeGraphOutsideType
    {
        Constant = 0,
        Repeat = 1,
        InverseRepeat = 2,
        Original = 3,
        // The graph base's name for its default, the flat line outside the range (the repeat
        // TimeGraphEffect.cs leaves the same field at its default, Constant).
        ForceLine = Constant,
    }
}

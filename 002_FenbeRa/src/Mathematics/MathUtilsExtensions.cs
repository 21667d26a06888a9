namespace FenbeRa.Mathematics
{
    /// <summary>
    /// The MathUtils helpers in the call form the program uses: on the variable itself, which is
    /// clamped in place. Each forwards to the MathUtils method of the same name.
    /// </summary>
    public static class MathUtilsExtensions
    {
        public static void PutToRange(ref this int what, int low, int high)
            => MathUtils.PutToRange(ref what, low, high);
    }
}

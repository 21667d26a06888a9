namespace FenbeRa
{
    /// <summary>
    /// Strings hidden in the first commit (the search request text and the address parts of the
    /// local network). Each returns a placeholder made from its own name, not the hidden text.
    /// </summary>
    public static class ULTRUpdate
    {
        public static string AA_zQWBLGVG1_ejd => nameof(AA_zQWBLGVG1_ejd);
        public static string AA_zG9V8F4V2_ejd => nameof(AA_zG9V8F4V2_ejd);
        public static string AA_zLT7UV322_ejd => nameof(AA_zLT7UV322_ejd);
    }
}

namespace FenbeRa.FileUtils
{
    /// <summary>
    /// The FilePaths helpers in the call form the program uses: on the name or the path itself.
    /// Each forwards to the FilePaths method of the same name.
    /// </summary>
    public static class FilePathsExtensions
    {
        public static string Fix(this string path)
            => FilePaths.Fix(path);

        public static string RemoveLastWhiteSpaces(this string name)
            => FilePaths.RemoveLastWhiteSpaces(name);

        public static string IncrementCounterForName(this string name)
            => FilePaths.IncrementCounterForName(name);
    }
}

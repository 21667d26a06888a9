using System.Collections;

namespace FenbeRa.SystemUtils
{
    /// <summary>
    /// The Arrays and FileUtils helpers in the call form the program uses: on the index or the
    /// path itself. Each forwards to the helper of the same name.
    /// </summary>
    public static class SystemUtilsExtensions
    {
        public static bool IsInArrayRange(this int index, int count)
            => Arrays.IsInArrayRange(index, count);

        public static bool IsInArrayRange(this int index, ICollection collection)
            => Arrays.IsInArrayRange(index, collection);

        public static string ToRelativePathIfCan(this string path, string rootPath)
            => FileUtils.ToRelativePathIfCan(path, rootPath);

        public static string ToFullPath(this string path, string rootPath)
            => FileUtils.ToFullPath(path, rootPath);
    }
}

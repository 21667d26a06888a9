/*
 * Static helpers for choosing names that do not collide. GetUniqueFilePath probes the disk by
 * inserting " 1", " 2" and so on before the extension. GenerateUniqueName checks an in-memory list
 * and bumps a trailing number through IncrementCounterForFileName. The counter helpers peel
 * trailing digits off a name, parse them and append the next value after one space. Fix converts
 * separators to the current platform's style.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace FenbeRa.FileUtils
{
    public class FilePaths
    {
        public FilePaths()
        {
        }

        /// <summary>
        /// Both files and directories count as taken. Example: if "out.txt" and "out 1.txt" exist,
        /// this returns "out 2.txt". A free path is returned unchanged.
        /// </summary>
        public static string GetUniqueFilePath(string filePath)
        {
            if (File.Exists(filePath) || Directory.Exists(filePath) == true)
            {
                var dir = Path.GetDirectoryName(filePath) + Fix("/");
                var fileName = Path.GetFileNameWithoutExtension(filePath);
                var fileExt = Path.GetExtension(filePath);

                for (int i = 1; ; i++)
                {
                    var tmp = dir + fileName + " " + i + fileExt;
                    if (File.Exists(tmp) == false && Directory.Exists(tmp) == false)
                    {
                        return tmp;
                    }
                }
            }
            return filePath;
        }

        /// <summary>
        /// Trims trailing whitespace one character at a time; an all-whitespace or empty name ends
        /// up as the empty string.
        /// </summary>
        public static string RemoveLastWhiteSpaces(string name)
        {
            for (; 0 < name.Length; name = name.Substring(0, name.Length - 1))
            {
                var lastChar = name[name.Length - 1];
                if (Char.IsWhiteSpace(lastChar) == false)
                    break;
            }
            return name;
        }

        /// <summary>
        /// Example: "Layer 3" gives "Layer 4", "Layer3" also gives "Layer 4", and "Layer" gives
        /// "Layer 2", because a missing number counts as 1. Only one whitespace character before
        /// the digits is dropped. A digit run too large for int makes int.Parse throw
        /// OverflowException.
        /// </summary>
        public static string IncrementCounterForName(string name)
        {
            string sCounter = string.Empty;

            for (; 0 < name.Length; name = name.Substring(0, name.Length - 1))
            {
                var lastChar = name[name.Length - 1];
                if (Char.IsDigit(lastChar) == false)
                    break;
                sCounter = lastChar.ToString() + sCounter;
            }

            if (name.Length > 0)
            {
                if (Char.IsWhiteSpace(name[name.Length - 1]) == true)
                    name = name.Substring(0, name.Length - 1);
            }

            int counter = (sCounter != string.Empty) ? int.Parse(sCounter) : 1;
            counter = counter + 1;

            return name + " " + counter.ToString();
        }
        /// <summary>
        /// Same counting as IncrementCounterForName, applied before the extension: "photo 2.png"
        /// becomes "photo 3.png". GetFileNameWithoutExtension also drops any directory part, so the
        /// result is a bare file name.
        /// </summary>
        public static string IncrementCounterForFileName(string name)
        {
            string sCounter = string.Empty;
            string extension = Path.GetExtension(name);
            name = Path.GetFileNameWithoutExtension(name);

            for (; 0 < name.Length; name = name.Substring(0, name.Length - 1))
            {
                var lastChar = name[name.Length - 1];
                if (Char.IsDigit(lastChar) == false)
                    break;
                sCounter = lastChar.ToString() + sCounter;
            }

            if (name.Length > 0)
            {
                if (Char.IsWhiteSpace(name[name.Length - 1]) == true)
                    name = name.Substring(0, name.Length - 1);
            }

            int counter = (sCounter != string.Empty) ? int.Parse(sCounter) : 1;
            counter = counter + 1;

            return name + " " + counter.ToString() + extension;
        }

        public static string Fix(string path)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return path.Replace('/', '\\');
            else
                return path.Replace('\\', '/');
        }

        /// <summary>
        /// Example: with names {"a.txt", "a 2.txt"}, "a.txt" becomes "a 2.txt" and then "a 3.txt",
        /// which is returned.
        /// </summary>
        public static string GenerateUniqueName(List<string> names, string newName)
        {
            newName = RemoveLastWhiteSpaces(newName);
            while (true)
            {
                if (ExistName(names, newName) == false)
                {
                    break;
                }
                newName = IncrementCounterForFileName(newName);

            }
            return newName;
        }
        /// <summary>
        /// Uses string ==, so the match is ordinal and case-sensitive.
        /// </summary>
        public static bool ExistName(List<string> names, string newName)
        {
            foreach (var name in names)
            {
                if (name == newName)
                    return true;
            }
            return false;
        }
    }
}

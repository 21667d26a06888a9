using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;

namespace FenbeRa.SystemUtils
{
	public static class FileUtils
	{
		public static Encoding GetEncoding(string filename)
		{
			const int BOMBytesLength = 4;
			byte[] file = new byte[BOMBytesLength];

			using (FileStream afile = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				// The four bytes are not checked against the file length, so on a shorter file the
				// unread bytes stay zero.
				afile.Read(file, 0, BOMBytesLength);
			}

			if (file[0] == 0x2b && file[1] == 0x2f && file[2] == 0x76) return Encoding.UTF7;
			if (file[0] == 0xef && file[1] == 0xbb && file[2] == 0xbf) return Encoding.UTF8;
			if (file[0] == 0xff && file[1] == 0xfe) return Encoding.Unicode; //UTF-16LE
			if (file[0] == 0xfe && file[1] == 0xff) return Encoding.BigEndianUnicode; //UTF-16BE
			// This check runs after the UTF-16LE check, so only the big-endian four-byte mark can
			// match here.
			if (file[0] == 0 && file[1] == 0 && file[2] == 0xfe && file[3] == 0xff) return Encoding.UTF32;

			// Files without a recognized byte order mark are reported as ASCII.
			return Encoding.ASCII;
		}

		public static string CutFilenameTo83(string filename)
		{
			string shortName = Path.GetFileNameWithoutExtension(filename);
			if (shortName.Length > 8)
			{
				shortName = shortName.Substring(0, 8);
			}

			string extension = Path.GetExtension(filename);
			// The extension includes its dot, so four characters are kept: ".jpeg" becomes ".jpe".
			if (!string.IsNullOrEmpty(extension) && extension.Length > 3)
			{
				extension = extension.Substring(0, 4);
			}

			return shortName + extension;
		}

		/// <summary>
		/// Jeżeli sizeToCopy = 0, to wtedy plik będzie kopiowany cały. Zazwyczaj wypełniany przy kopiowaniu spakowanego pliku gdzie rozpakowany rozmiar się zmienia.
		/// </summary>
		/// <param name="br"></param>
		/// <param name="bw"></param>
		/// <param name="sizeToCopy"></param>
		public static void CopyFileContent(BinaryReader br, BinaryWriter bw, long sizeToCopy = 0)
		{
			// Zero means copy the whole stream. The length is used as a count from the current
			// position, so the reader should start at the beginning.
			if (sizeToCopy == 0)
			{
				sizeToCopy = br.BaseStream.Length;
			}

			long br_pos = 0;
			byte[] buffer = new byte[1024];
			while (br_pos < sizeToCopy)
			{
				int count = (int)(sizeToCopy - br_pos);

				if (count > buffer.Length)
					count = buffer.Length;

				int nbBytesRead = br.Read(buffer, 0, count);

				// Stops early at end of stream, so fewer than sizeToCopy bytes may be written.
				if (nbBytesRead == 0)
					break;

				bw.Write(buffer, 0, nbBytesRead);
				br_pos += nbBytesRead;
			}
		}

		/// <param name="path"> //MOZAIKA_13B/MOZAIKA_13B.pac )</param>
		/// <returns>Efekt OS_Dependiing: Windows: \MOZAIKA_13B\MOZAIKA_13B.pac    ; Other: //MOZAIKA_13B/MOZAIKA_13B.pac</returns>
		public static void PreparePathOSDependingPath(ref string path)
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				path = path.Replace('/', '\\');

				// On Windows one leading separator is dropped; "//A/B" becomes "\A\B" after the
				// replace, and then "A\B".
				if (path.StartsWith(@"\"))
				{
					path = path.Substring(1);
				}

				if (path.StartsWith("//"))
				{
					path = path.Substring(2);
				}
			}
			else
			{
				path = path.Replace('\\', '/');

				// After the replace there are no backslashes left, so this check can never be
				// true.
				if (path.StartsWith(@"\\"))
				{
					path = path.Substring(2);
				}
			}
		}

		/// <summary>
		/// Zwraca ścieżkę względną jeżeli może, funkcja pomocnicza StreamingAssets.GetFilePath
		/// </summary>
		/// <returns>The relative path if can.</returns>
		/// <param name="path">Path.</param>
		/// <param name="rootPath">Root path.</param>
		public static string ToRelativePathIfCan(string path, string rootPath)
		{
			// This is a plain prefix match with no separator check, so root "C:/a" also strips
			// "C:/ab/x" to "b/x".
			if ((rootPath != string.Empty) && path.StartsWith(rootPath))
			{
				path = path.Substring(rootPath.Length, path.Length - rootPath.Length);

				if (path.Length > 0)
				{
					if (path[0] == '/' || path[0] == '\\')
					{
						path = path.Substring(1, path.Length - 1);
					}
				}
			}

			return path;
		}

		/// <summary>
		/// Zwraca pełną scieżkę jeżeli nie jest podana, funkcja pomocnicza StreamingAssets.GetFilePath
		/// </summary>
		/// <returns>The full path if can.</returns>
		/// <param name="path">Path.</param>
		/// <param name="rootPath">Root path.</param>
		public static string ToFullPath(string path, string rootPath)
		{
			bool is_path_full_or_rooted = Path.IsPathRooted(path);

			// A drive letter such as "C:x" counts as rooted even on systems where
			// Path.IsPathRooted says it is not.
			if (2 < path.Length && path[1] == ':')
			{
				is_path_full_or_rooted = true;
			}

			path = is_path_full_or_rooted ? path : Path.Combine(rootPath, path);

			PreparePathOSDependingPath(ref path);

			return path;
		}

		public static string ReplaceInvalidFilenameCharacters(string filename, char replaceWith = ' ')
		{
			// Each listed character is replaced one by one; characters that appear in both sets
			// are just replaced again, which changes nothing.
			string invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());

			for (int charIdx = 0; charIdx < invalidChars.Length; charIdx++)
			{
				char invalidChar = invalidChars[charIdx];
				filename = filename.Replace(invalidChar, replaceWith);
			}

			return filename;
		}

		/// <summary>
		/// Metoda zwraca pełną scieżkę, która jest wolna dla plików
		/// </summary>
		/// <param name="path"> np. "C:/Users/DALDAREL_Any/Documents" lub "X:\\KEYS\\"</param>
		/// <param name="name">np. "Raport" (bez rozszerzenia)</param>
		///  <param name="ext">np. "txt"</param>
		/// <returns>Full path </returns>
		public static string FindFreeFileName(string path, string name, string ext, int startAt = 1, int numOfZeros = 2)
		{
			// Returns the plain name if it is free, otherwise the first free numbered one; for
			// example "Raport.txt", then "Raport01.txt" and "Raport02.txt" with the default two
			// digits.
			string path_name_first;
			string path_name;

			string index_with_zeros;
			int j;

			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				path = path.TrimEnd('\\');

				index_with_zeros = "0";
				// This builds a format string of numOfZeros zeros, with a minimum of one. Numbers
				// wider than that still print in full, so 100 gives "100".
				for (j = 0; j < (numOfZeros - 1); j++)
				{
					index_with_zeros += "0";
				}

				path_name_first = path + @"\" + name + "." + ext;

				if (!File.Exists(path_name_first))
					return path_name_first;

				while (true)
				{
					path_name = path + @"\" + name + startAt.ToString(index_with_zeros) + "." + ext;

					if (!File.Exists(path_name))
					{
						break;
					}

					startAt++;
				}
			}
			else
			{
				path = path.TrimEnd('/');

				index_with_zeros = "0";
				for (j = 0; j < (numOfZeros - 1); j++)
				{
					index_with_zeros += "0";
				}

				path_name_first = path + "/" + name + "." + ext;

				if (!File.Exists(path_name_first))
					return path_name_first;

				while (true)
				{
					path_name = path + "/" + name + startAt.ToString(index_with_zeros) + "." + ext;

					if (!File.Exists(path_name))
					{
						break;
					}

					startAt++;
				}
			}

			return path_name;
		}

		/// <summary>
		/// Metoda zwraca pełną scieżkę, która jest wolna dla foleru
		/// </summary>
		/// <param name="path"> np. X:\\KEYS\\ oraz "C:/Users/DALDAREL_Any/Documents"</param>
		/// <param name="name">np. "Raport" (bez rozszerzenia)</param>
		/// <returns>Full path </returns>
		public static string FindFreeDirectoryName(string path, string name, int startAt = 1, int numOfZeros = 2)
		{
			string dir_path;

			string index_with_zeros;
			int j;

			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				path = path.TrimEnd('\\');

				index_with_zeros = "0";
				for (j = 0; j < (numOfZeros - 1); j++)
				{
					index_with_zeros += "0";
				}

				dir_path = path + @"\" + name;

				if (!Directory.Exists(dir_path))
					return dir_path;

				while (true)
				{
					dir_path = path + @"\" + name + startAt.ToString(index_with_zeros);

					if (!Directory.Exists(dir_path))
					{
						break;
					}

					startAt++;
				}
			}
			else
			{
				path = path.TrimEnd('/');

				index_with_zeros = "0";
				for (j = 0; j < (numOfZeros - 1); j++)
				{
					index_with_zeros += "0";
				}

				dir_path = path + "/" + name;

				if (!Directory.Exists(dir_path))
					return dir_path;

				while (true)
				{
					dir_path = path + "/" + name + startAt.ToString(index_with_zeros);

					if (!Directory.Exists(dir_path))
					{
						break;
					}

					startAt++;
				}
			}

			return dir_path;
		}

		public static bool FilesContentsAreEqual(FileInfo fileInfo1, FileInfo fileInfo2)
		{
			// Comparing lengths first lets the byte comparison be skipped for files of different
			// sizes.
			return (fileInfo1.Length == fileInfo2.Length) && FileCompare(fileInfo1, fileInfo2);
		}

		static bool FileCompare(System.IO.FileInfo fileInfo1, System.IO.FileInfo fileInfo2)
		{
			using (FileStream fileStream1 = fileInfo1.OpenRead(), fileStream2 = fileInfo2.OpenRead())
			{
				return CompareStream(fileStream1, fileStream2);
			}
		}

		/// <summary>
		/// Najszybszą i najbardziej optymalną metodą do porównania dwóch plików jest porównywanie ich rozmiarów, jeżeli mają te same rozmiary, można porównywać ich zawartość.
		/// Za pomocą tejże metody można sprawnie porównać pliki bez kodowania MD5.
		/// </summary>
		/// <param name="input_stream1"></param>
		/// <param name="input_stream2"></param>
		/// <returns></returns>
		private static bool CompareStream(Stream input_stream1, Stream input_stream2)
		{
			const int buffer_size = sizeof(Int64) * 1024;
			var buffer1 = new byte[buffer_size];
			var buffer2 = new byte[buffer_size];

			while (true)
			{
				int result1 = input_stream1.Read(buffer1, 0, buffer_size);
				int result2 = input_stream2.Read(buffer2, 0, buffer_size);

				// This assumes both streams fill each read the same way; file streams normally
				// return full buffers until the end.
				if (result1 != result2)
					return false;

				if (result1 == 0)
					return true;

				// Rounds the word count up. A last partial word also reads leftover bytes, but
				// those came from the same earlier block in both buffers, because the lengths are
				// equal.
				int interpration_length = (int)Math.Ceiling((double)result1 / sizeof(Int64));

				for (int i = 0; i < interpration_length; i++)
				{
					if (BitConverter.ToInt64(buffer1, i * sizeof(Int64)) != BitConverter.ToInt64(buffer2, i * sizeof(Int64)))
					{
						return false;
					}
				}
			}
		}
	}
}

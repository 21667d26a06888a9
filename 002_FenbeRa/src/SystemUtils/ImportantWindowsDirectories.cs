/*
 * Builds per-application paths under the roaming application data, local application data and
 * documents folders, creating the application's subfolder on first use. It also exposes the entry
 * assembly's directory and the temp directory.
 */
using System;
using System.IO;
using FenbeRa.FileUtils;

namespace FenbeRa.SystemUtils
{
	public class ImportantWindowsDirectories
	{
		public ImportantWindowsDirectories()
		{
		}

		public static string GetIniFileWithPath(string applicationName, string iniFileName)
		{
			string ini_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

			// A missing or unresolved special folder yields the bare file name, which then
			// resolves against the current working directory.
			if (!Directory.Exists(ini_path))
				return iniFileName;

			ini_path = ini_path + FilePaths.Fix(@"\") + applicationName;

			if (!Directory.Exists(ini_path))
			{
				// CreateDirectory does nothing when the folder already exists, so another process
				// creating it first is harmless.
				Directory.CreateDirectory(ini_path);
			}

			return ini_path + FilePaths.Fix(@"\") + iniFileName;
		}

		public static string GetIniFileWithPathFromLocal(string applicationName, string iniFileName)
		{
			string ini_path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

			if (!Directory.Exists(ini_path))
				return iniFileName;

			ini_path = ini_path + FilePaths.Fix(@"\") + applicationName;

			if (!Directory.Exists(ini_path))
			{
				Directory.CreateDirectory(ini_path);
			}

			return ini_path + FilePaths.Fix(@"\") + iniFileName;
		}

		public static string GetDocumentWithPath(string applicationName, string docFileName)
		{
			string doc_path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

			if (!Directory.Exists(doc_path))
				return docFileName;

			doc_path = doc_path + FilePaths.Fix(@"\") + applicationName;

			if (!Directory.Exists(doc_path))
			{
				Directory.CreateDirectory(doc_path);
			}

			return doc_path + FilePaths.Fix(@"\") + docFileName;
		}

		public static string GetExePath()
		{
			// Gives the folder of the launched executable, not of this library's assembly.
			return Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
		}

		public static string GetTempPath()
		{
			return Path.GetTempPath();
		}
	}
}

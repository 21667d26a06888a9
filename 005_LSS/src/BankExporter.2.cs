/*
 * Exports a scene bank as a zip archive, working as a state machine that moves forward one step
 * per call. OnStarted makes a temporary folder beside the target zip and builds one entry for each
 * scene that has resources, then switches the state on the UI thread. Each later CanStart call
 * copies one resource, or writes the bank XML, or compresses and deletes the folder, and returns
 * false only once the state reaches Done. Progress and UI updates are posted to the UI dispatcher,
 * and OnStopped or OnCancelled reset the UI and the state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;

public sealed class BankExporter : RunnableTask
{
	private bool isLegacyExport;
	private string zipFilePath;
	private string tempDirectory;
	private SceneBank bank;
	private XmlSavingContext savingContext;
	private ResourceCursor cursor;
	private List<BankEntry> entries;
	private List<string> usedFileNames;
	private Avalonia.Controls.ProgressBar progressBar;
	private ExportState state;

	protected override void OnStarted(ActionContext context)
	{
		using (LockManager.Instance.WriteLock())
		{
			// The staging folder takes the zip's name without its extension and sits in the same
			// directory, e.g. "C:\out\MyBank.zip" gives "C:\out\MyBank", passed through
			// GetUniqueFilePath.
			tempDirectory = Path.Combine(Path.GetDirectoryName(zipFilePath), Path.GetFileNameWithoutExtension(zipFilePath));
			tempDirectory = FilePaths.GetUniqueFilePath(tempDirectory);
			if (!Directory.Exists(tempDirectory))
			{
				Directory.CreateDirectory(tempDirectory);
			}
			List<string> entryNames = new List<string>();
			foreach (SceneItem scene in (IEnumerable<SceneItem>)bank.Scenes)
			{
				List<string> resources = scene.GetResources();
				if (resources.Count == 0)
				{
					// A scene without resources gets no entry, but its name is still reserved so
					// that later entry names stay distinct from it.
					entryNames.Add(scene.Name);
				}
				else
				{
					BankEntry entry = new BankEntry();
					entry.EntryName = FilePaths.GenerateUniqueName(entryNames, scene.Name);
					entryNames.Add(entry.EntryName);
					foreach (string resource in resources)
					{
						// A resource listed twice by the same scene is kept only once.
						if (!entry.Resources.ContainsKey(resource))
						{
							entry.Resources.Add(resource, "");
						}
					}
					entries.Add(entry);
				}
			}
			cursor = new ResourceCursor(entries);
		}
		UiDispatcher.Post2(_ =>
		{
			context.ProgressBar.MainTitle = Path.GetFileName(zipFilePath);
			context.ProgressBar.Title = "Export bank";
			context.IsWorkspaceLoading = true;
			context.ProgressBar.Start();
			if (context.LastOpenedWindow != null)
			{
				((Avalonia.Layout.Layoutable)context.LastOpenedWindow).UpdateLayout();
			}
			// The state changes only inside this posted callback. Until it runs, CanStart finds
			// the state Idle, does no work and returns true.
			state = entries.Count == 0 ? ExportState.WritingBank : ExportState.CopyingResources;
		}, null);
	}

	protected override bool CanStart(ActionContext context)
	{
		if (state == ExportState.CopyingResources)
		{
			using (LockManager.Instance.WriteLock())
			{
				string entryName = cursor.CurrentEntryName();
				string resource = cursor.CurrentResourceName();
				// ChangedResources maps each copied resource path to its new file name. A resource
				// shared by several scenes is therefore copied once, under the first entry that
				// reaches it, but the cursor still advances past it.
				if (resource != "" && !savingContext.ChangedResources.ContainsKey(resource))
				{
					// The name is built from the entry and the resource's file name, e.g. "Scene1"
					// and "tex/a.png" give "Scene1-a.png", and it is made unique across every
					// entry.
					string fileName = FilePaths.GenerateUniqueName(usedFileNames, entryName + "-" + Path.GetFileName(resource));
					usedFileNames.Add(fileName);
					string targetPath;
					// Legacy exports nest the entry folders under "ExportedBanks" and use the
					// "LSS2" root, while other exports use "LSS4".
					if (isLegacyExport)
					{
						targetPath = Path.Combine(tempDirectory, "ExportedBanks", entryName, fileName);
					}
					else
					{
						targetPath = Path.Combine(tempDirectory, entryName, fileName);
					}
					if (!Directory.Exists(Path.GetDirectoryName(targetPath)))
					{
						Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
					}
					savingContext.ChangedResources.Add(resource, fileName);
					string sourcePath = FenbeRa.SystemUtils.FileUtils.ToFullPath(resource, ApplicationController.GetInstance().Context.Paths.WorkspaceDirectoryPath);
					File.Copy(sourcePath, targetPath);
				}
				if (!cursor.AdvanceResource())
				{
					state = ExportState.WritingBank;
				}
			}
		}
		else if (state == ExportState.WritingBank)
		{
			using (LockManager.Instance.WriteLock())
			{
				cursor.CurrentEntryName();
				XmlSaveFile saveFile = new XmlSaveFile();
				string bankPath = Path.Combine(tempDirectory, "Bank");
				saveFile.Init(isLegacyExport ? "LSS2" : "LSS4", out XmlElement root, bankPath, savingContext);
				XmlUtils.AppendAttribute((XmlDocument)saveFile, root, "LSSVersion", context.Info.ProductVersion);
				XmlUtils.AppendElement(saveFile.XmlDoc, root, "Version", context.Info.ProductVersion);
				StripCollection strips = context.WEStrips;
				string stripsHash = strips.GetHash();
				XmlUtils.AppendElement(saveFile.XmlDoc, root, "StripsHash", stripsHash);
				XmlElement bankElement = saveFile.XmlDoc.CreateElement("Bank");
				root.AppendChild(bankElement);
				bank.Save(saveFile, bankElement);
				saveFile.Close();
				state = ExportState.Compressing;
			}
		}
		else if (state == ExportState.Compressing)
		{
			// The whole archive is written within this single call, outside the lock, and
			// ReportZipProgress receives its progress along the way.
			FenbeRa.FileUtils.ZipFile.CompressDirectory(tempDirectory, zipFilePath, ReportZipProgress);
			Directory.Delete(tempDirectory, true);
			state = ExportState.Compressed;
		}
		UiDispatcher.Post2(_ =>
		{
			UpdateProgress(context);
			// Compressed becomes Done only on the UI thread, after the final progress update, so
			// the task ends after that update has been queued.
			if (state == ExportState.Compressed)
			{
				state = ExportState.Done;
			}
		}, null);
		return state != ExportState.Done;
	}

	protected override void OnStopped(ActionContext context)
	{
		UiDispatcher.Post2(_ =>
		{
			EZLogger.Info("Exporting bank is finished");
			context.ProgressBar.Stop();
			context.IsWorkspaceLoading = false;
			if (context.MainWindow != null)
			{
				context.MainWindow.UpdateControls();
			}
			if (context.NewMainWindow != null)
			{
				context.NewMainWindow.UpdateControls();
			}
		}, null);
		state = ExportState.Idle;
	}

	protected override void OnCancelled(ActionContext context)
	{
		UiDispatcher.Post2(_ =>
		{
			EZLogger.Info("Exporting bank is stoped");
			context.ProgressBar.Stop();
			context.IsWorkspaceLoading = false;
			if (context.MainWindow != null)
			{
				context.MainWindow.UpdateControls();
			}
			if (context.NewMainWindow != null)
			{
				context.NewMainWindow.UpdateControls();
			}
		}, null);
		state = ExportState.Idle;
	}

	private void UpdateProgress(ActionContext context)
	{
		UiDispatcher.Post2(_ =>
		{
			// The state weighs 0.3 and the copied resources weigh 0.35. Example: CopyingResources
			// (1) with 2 of 4 copied gives 0.2 × 0.3 + 0.5 × 0.35 = 0.235.
			double progress = (int)state / 5d * 0.3 + (double)cursor.ProcessedResourceCount() / (double)cursor.TotalResourceCount() * 0.35;
			context.ProgressBar.Next(progress);
		}, null);
	}

	private void ReportZipProgress(string fileName, double fraction)
	{
		UiDispatcher.Post2(_ =>
		{
			// Zip progress fills the last 35%, e.g. a fraction of 0.5 gives 0.825.
			double progress = 0.65 + 0.35 * fraction;
			ApplicationController.GetInstance().Context.ProgressBar.Next(progress);
		}, null);
	}

	private enum ExportState
	{
		Idle,
		CopyingResources,
		WritingBank,
		Compressing,
		Compressed,
		Done
	}

	/// <summary>
	/// Walks every resource of every entry in order. Entries are only created with at least one
	/// resource, so no entry is empty.
	/// </summary>
	private sealed class ResourceCursor
	{
		private List<BankEntry> entries;
		private int entryIndex;
		private int resourceIndex;

		public ResourceCursor(List<BankEntry> entries)
		{
			entryIndex = 0;
			resourceIndex = 0;
			this.entries = entries;
		}

		public string CurrentEntryName()
		{
			if (entries.Count <= entryIndex)
			{
				return "";
			}
			return entries[entryIndex].EntryName;
		}

		public string CurrentResourceName()
		{
			if (entries.Count <= entryIndex)
			{
				return "";
			}
			BankEntry entry = entries[entryIndex];
			if (entry.Resources.Count <= resourceIndex)
			{
				return "";
			}
			// Indexes into the dictionary's key order, which stays the same because Resources is
			// not changed after OnStarted.
			return entry.Resources.Keys.ToList()[resourceIndex];
		}

		public int TotalResourceCount()
		{
			int total = 0;
			foreach (BankEntry entry in entries)
			{
				total += entry.Resources.Count;
			}
			return total;
		}

		/// <summary>
		/// Counts every resource of the earlier entries plus the position within the current entry,
		/// e.g. entries of 3 and 2 at entry 1, index 1 give 4.
		/// </summary>
		public int ProcessedResourceCount()
		{
			int processed = 0;
			for (int i = 0; i < entryIndex; i++)
			{
				BankEntry entry = entries[i];
				processed += entry.Resources.Count;
			}
			if (entryIndex < entries.Count)
			{
				processed += resourceIndex;
			}
			return processed;
		}

		public bool AdvanceEntry()
		{
			if (entries.Count <= entryIndex)
			{
				return false;
			}
			entryIndex++;
			return true;
		}

		public bool AdvanceResource()
		{
			if (entries.Count <= entryIndex)
			{
				return false;
			}
			resourceIndex++;
			// Past an entry's last resource, moves to the first resource of the next entry. It
			// returns false once no entries remain.
			if (entries[entryIndex].Resources.Count <= resourceIndex)
			{
				entryIndex++;
				resourceIndex = 0;
			}
			if (entries.Count <= entryIndex)
			{
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// A struct holding a dictionary reference, so copies of it share the same Resources map.
	/// </summary>
	private struct BankEntry
	{
		public string EntryName;
		public Dictionary<string, string> Resources;

		public BankEntry()
		{
			EntryName = "";
			Resources = new Dictionary<string, string>();
		}
	}
}

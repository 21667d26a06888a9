/*
 * Exports a show to one compressed file through a state machine that does one step per call.
 * OnStarted, under the write lock, collects the distinct scenes used by timeline events, groups
 * their resource paths and creates a working folder beside the target file. BeginExport then picks
 * the first step on the UI dispatcher. Each CanStart call copies the music file or one resource,
 * writes the XML show file, or zips and deletes the folder, and then posts a UI callback that
 * moves the progress bar. OnStopped and OnAborted post UI cleanup and reset the state to Idle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Avalonia.Controls;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;

public sealed class ShowExporter : RunnableTask
{
	/// <summary>
	/// The order matters because the integer value of the state feeds the progress formula, where
	/// Finished (6) yields the full 0.3 share.
	/// </summary>
	private enum ExportState
	{
		Idle,
		ExportMusic,
		ExportResources,
		SaveShowFile,
		Compress,
		Compressed,
		Finished
	}

	private sealed class ProgressUpdater
	{
		public double progressFraction;

		internal void ReportProgress(object state)
		{
			// Compression fills the last 35% of the bar, starting where the export steps end at
			// 0.65; a progress of 0.5 gives 0.65 + 0.175 = 0.825.
			double num = 0.65 + 0.35 * progressFraction;
			ApplicationController.GetInstance().Context.ProgressBar.Next(num);
		}
	}

	private sealed class ExportCompletion
	{
		public ActionContext context;

		internal void CompleteExport(object state)
		{
			EZLogger.Info("Exporting show is finished");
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
		}
	}

	private sealed class ExportProgressRefresher
	{
		public ShowExporter exporter;

		public ActionContext context;

		internal void ReportExportProgress(object state)
		{
			// Example: in ExportResources (2) with 3 of 10 resources copied, 2/6*0.3 = 0.1 plus
			// 0.3*0.35 = 0.105 gives 0.205.
			double value = (int)exporter.state / 6.0 * 0.3 + (double)exporter.resourceCursor.ProcessedResourceCount() / (double)exporter.resourceCursor.TotalResourceCount() * 0.35;
			context.ProgressBar.Next(value);
		}
	}

	private sealed class ExportStateAdvancer
	{
		public ShowExporter exporter;

		public ActionContext context;

		/// <summary>
		/// Finished is set only here, on the UI dispatcher, so the compressing step still returns
		/// true and a later CanStart call returns false.
		/// </summary>
		internal void AdvanceExport(object state)
		{
			exporter.RefreshExportProgress(context);
			if (exporter.state == ExportState.Compressed)
			{
				exporter.state = ExportState.Finished;
			}
		}
	}

	/// <summary>
	/// Walks the groups in list order and each group's resources in key order; the group index only
	/// increases, and the resource index restarts at 0 for each new group.
	/// </summary>
	private sealed class ResourceCursor
	{
		private List<ResourceGroup> groups;

		private int groupIndex;

		private int resourceIndex;

		public ResourceCursor(List<ResourceGroup> resourceGroups)
		{
			groupIndex = 0;
			resourceIndex = 0;
			groups = resourceGroups;
		}

		public string CurrentItemName()
		{
			if (groups.Count <= groupIndex)
			{
				return "";
			}
			return groups[groupIndex].Name;
		}

		public string CurrentResourceName()
		{
			if (groups.Count <= groupIndex)
			{
				return "";
			}
			ResourceGroup group = groups[groupIndex];
			if (group.Resources.Count <= resourceIndex)
			{
				return "";
			}
			return group.Resources.Keys.ToList()[resourceIndex];
		}

		public int TotalResourceCount()
		{
			int num = 0;
			foreach (ResourceGroup item in groups)
			{
				num += item.Resources.Count;
			}
			return num;
		}

		/// <summary>
		/// Example: with group sizes 2 and 3 and the cursor at group 1, resource 1, the count is 2
		/// + 1 = 3.
		/// </summary>
		public int ProcessedResourceCount()
		{
			int num = 0;
			int index = 0;
			while (index < groupIndex)
			{
				ResourceGroup group = groups[index];
				num += group.Resources.Count;
				index++;
			}
			if (groupIndex < groups.Count)
			{
				num += resourceIndex;
			}
			return num;
		}

		public bool AdvanceItem()
		{
			if (groups.Count <= groupIndex)
			{
				return false;
			}
			groupIndex++;
			return true;
		}

		/// <summary>
		/// Example: with one group of two resources, the first call moves to (0,1) and returns
		/// true, and the second moves to (1,0) and returns false.
		/// </summary>
		public bool AdvanceResource()
		{
			if (groups.Count <= groupIndex)
			{
				return false;
			}
			resourceIndex++;
			if (groups[groupIndex].Resources.Count <= resourceIndex)
			{
				groupIndex++;
				resourceIndex = 0;
			}
			if (groups.Count <= groupIndex)
			{
				return false;
			}
			return true;
		}
	}

	private sealed class ExportStopHandler
	{
		public ActionContext context;

		internal void HandleStopped(object state)
		{
			EZLogger.Info("Exporting show is stoped");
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
		}
	}

	/// <summary>
	/// Resources serves as a set of paths whose values are always empty strings; the object
	/// initializer in OnStarted runs this constructor, so Resources is never null there.
	/// </summary>
	private struct ResourceGroup
	{
		public string Name;

		public Dictionary<string, string> Resources;

		public ResourceGroup()
		{
			Name = "";
			Resources = new Dictionary<string, string>();
		}
	}

	private sealed class ExportStarter
	{
		public ActionContext context;

		public ShowExporter exporter;

		/// <summary>
		/// With no resource groups the resource step is skipped, so Idle goes to ExportMusic only
		/// when ity() is non-empty, and any other state goes to SaveShowFile.
		/// </summary>
		internal void BeginExport(object state)
		{
			context.ProgressBar.MainTitle = Path.GetFileName(exporter.filePath);
			context.ProgressBar.Title = "Export show";
			context.IsWorkspaceLoading = true;
			context.ProgressBar.Start();
			if (exporter.resourceGroups.Count == 0)
			{
				if (exporter.state == ExportState.Idle)
				{
					MusicSynchronizer synchronizer = exporter.show.Synchronization.hli() as MusicSynchronizer;
					if (synchronizer != null && synchronizer.ity() != "")
					{
						exporter.state = ExportState.ExportMusic;
					}
					else
					{
						exporter.state = ExportState.SaveShowFile;
					}
				}
				else
				{
					exporter.state = ExportState.SaveShowFile;
				}
			}
			else if (exporter.state == ExportState.Idle)
			{
				MusicSynchronizer synchronizer2 = exporter.show.Synchronization.hli() as MusicSynchronizer;
				if (synchronizer2 != null && synchronizer2.ity() != "")
				{
					exporter.state = ExportState.ExportMusic;
				}
				else
				{
					exporter.state = ExportState.ExportResources;
				}
			}
			else if (exporter.state == ExportState.ExportMusic)
			{
				exporter.state = ExportState.ExportResources;
			}
		}
	}

	private bool saveAsLegacyFormat;

	private string filePath;

	private string tempDirectory;

	private Show show;

	/// <summary>
	/// sceneMappings maps a scene's bank location to its index in scenes; both are used unchecked
	/// in OnStarted, so they must exist before the task starts.
	/// </summary>
	private List<SceneItem> scenes;

	private Dictionary<SceneAddress, int> sceneMappings;

	private XmlSavingContext savingContext;

	private ResourceCursor resourceCursor;

	private List<ResourceGroup> resourceGroups;

	/// <summary>
	/// Every copied name, music included, is made unique against this list, so equal file names
	/// from different folders stay distinct.
	/// </summary>
	private List<string> exportedFileNames;

	private ProgressBar progressBar;

	private ExportState state;

	protected override void OnStarted(ActionContext a)
	{
		ExportStarter starter = new ExportStarter();
		starter.context = a;
		starter.exporter = this;
		using (LockManager.Instance.WriteLock())
		{
			// The folder is named after the target file without its extension and made unique, so
			// an existing folder is not reused.
			tempDirectory = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath));
			tempDirectory = FilePaths.GetUniqueFilePath(tempDirectory);
			if (!Directory.Exists(tempDirectory))
			{
				Directory.CreateDirectory(tempDirectory);
			}
			foreach (TimelineEvent item in show.Timeline.jcb())
			{
				// Scenes are added once each, in the order they first appear on the timeline, and
				// that position becomes their new index.
				if (item.Effect is SceneEffect sceneEffect)
				{
					SceneItem scene = sceneEffect.Scene;
					if (!scenes.Contains(scene))
					{
						SceneAddress key = starter.context.WEBanks.FindSceneLocation(scene);
						int value = scenes.Count;
						scenes.Add(scene);
						sceneMappings.Add(key, value);
					}
				}
			}
			List<string> list = new List<string>();
			foreach (SceneItem item2 in scenes)
			{
				List<string> resources = item2.GetResources();
				// A scene without resources gets no group, but its name still joins the list so
				// that later group names cannot collide with it.
				if (resources.Count == 0)
				{
					list.Add(item2.Name);
					continue;
				}
				ResourceGroup group = new ResourceGroup
				{
					Name = FilePaths.GenerateUniqueName(list, item2.Name)
				};
				list.Add(group.Name);
				foreach (string item3 in resources)
				{
					if (!group.Resources.ContainsKey(item3))
					{
						group.Resources.Add(item3, "");
					}
				}
				resourceGroups.Add(group);
			}
			resourceCursor = new ResourceCursor(resourceGroups);
		}
		UiDispatcher.PostWrite(starter.BeginExport, null);
	}

	protected override bool CanStart(ActionContext a)
	{
		ExportStateAdvancer advancer = new ExportStateAdvancer();
		advancer.exporter = this;
		advancer.context = a;
		if (state == ExportState.ExportMusic)
		{
			MusicSynchronizer synchronizer = show.Synchronization.hli() as MusicSynchronizer;
			if (synchronizer != null && synchronizer.ity() != "")
			{
				string name = show.Name;
				string musicPath = synchronizer.ity();
				// ChangedResources maps an original path to the exported file name; a path that is
				// already present, such as one shared by two scenes, is copied only once.
				if (musicPath != "" && !savingContext.ChangedResources.ContainsKey(musicPath))
				{
					string text = FilePaths.GenerateUniqueName(exportedFileNames, name + "-" + Path.GetFileName(musicPath));
					exportedFileNames.Add(text);
					string destFileName = Path.Combine(tempDirectory, name, text);
					if (!Directory.Exists(Path.GetDirectoryName(destFileName)))
					{
						Directory.CreateDirectory(Path.GetDirectoryName(destFileName));
					}
					savingContext.ChangedResources.Add(musicPath, text);
					string sourceFileName = FenbeRa.SystemUtils.FileUtils.ToFullPath(musicPath, ApplicationController.GetInstance().Context.Paths.WorkspaceDirectoryPath);
					File.Copy(sourceFileName, destFileName);
				}
			}
			state = ExportState.ExportResources;
		}
		else if (state == ExportState.ExportResources)
		{
			using (LockManager.Instance.WriteLock())
			{
				string text2 = resourceCursor.CurrentItemName();
				string resource = resourceCursor.CurrentResourceName();
				// An empty name happens when music was exported but no groups exist; nothing is
				// copied, and AdvanceResource returns false, which moves straight to SaveShowFile.
				if (resource != "" && !savingContext.ChangedResources.ContainsKey(resource))
				{
					string text3 = FilePaths.GenerateUniqueName(exportedFileNames, text2 + "-" + Path.GetFileName(resource));
					exportedFileNames.Add(text3);
					string destFileName2 = Path.Combine(tempDirectory, text2, text3);
					if (!Directory.Exists(Path.GetDirectoryName(destFileName2)))
					{
						Directory.CreateDirectory(Path.GetDirectoryName(destFileName2));
					}
					savingContext.ChangedResources.Add(resource, text3);
					string sourceFileName2 = FenbeRa.SystemUtils.FileUtils.ToFullPath(resource, ApplicationController.GetInstance().Context.Paths.WorkspaceDirectoryPath);
					File.Copy(sourceFileName2, destFileName2);
				}
				if (!resourceCursor.AdvanceResource())
				{
					state = ExportState.SaveShowFile;
				}
			}
		}
		else if (state == ExportState.SaveShowFile)
		{
			using (LockManager.Instance.WriteLock())
			{
				resourceCursor.CurrentItemName();
				XmlSaveFile saveFile = new XmlSaveFile();
				string outputDirectoryPath = Path.Combine(tempDirectory, "Show");
				// The file is written inside the working folder, so the zip includes it.
				saveFile.Init(saveAsLegacyFormat ? "LSS2" : "LSS4", out XmlElement xmlElement, outputDirectoryPath, savingContext);
				XmlUtils.AppendAttribute(saveFile.XmlDoc, xmlElement, "LSSVersion", advancer.context.Info.ProductVersion);
				XmlUtils.AppendElement(saveFile.XmlDoc, xmlElement, "Version", advancer.context.Info.ProductVersion);
				StripCollection wEStrips = advancer.context.WEStrips;
				XmlUtils.AppendElement(saveFile.XmlDoc, xmlElement, "StripsHash", wEStrips.ComputeFingerprint());
				XmlElement xmlElement2 = saveFile.XmlDoc.CreateElement("Mappings");
				// Each entry pairs a saved bank location with that scene's position in the Scenes
				// element written next.
				foreach (SceneAddress key in sceneMappings.Keys)
				{
					int value = sceneMappings[key];
					XmlElement xmlElement3 = saveFile.XmlDoc.CreateElement("MapSceneToEvent");
					XmlUtils.AppendElement(saveFile.XmlDoc, xmlElement3, "NewSceneIndex", value.ToString());
					key.Save(saveFile, xmlElement3);
					xmlElement2.AppendChild(xmlElement3);
				}
				xmlElement.AppendChild(xmlElement2);
				XmlElement xmlElement4 = saveFile.XmlDoc.CreateElement("Scenes");
				foreach (SceneItem scene in scenes)
				{
					PluginUtils.SavePlugin("Scene", scene, saveFile, xmlElement4);
				}
				xmlElement.AppendChild(xmlElement4);
				XmlElement xmlElement5 = saveFile.XmlDoc.CreateElement("Show");
				xmlElement.AppendChild(xmlElement5);
				show.SaveShow(saveFile, xmlElement5);
				saveFile.Close();
				state = ExportState.Compress;
			}
		}
		else if (state == ExportState.Compress)
		{
			// The zip must be complete before the working folder is deleted.
			ZipFile.CompressDirectory(tempDirectory, filePath, OnCompressProgress);
			Directory.Delete(tempDirectory, recursive: true);
			state = ExportState.Compressed;
		}
		UiDispatcher.PostWrite(advancer.AdvanceExport, null);
		return state != ExportState.Finished;
	}

	protected override void OnStopped(ActionContext a)
	{
		ExportCompletion completion = new ExportCompletion();
		completion.context = a;
		UiDispatcher.PostWrite(completion.CompleteExport, null);
		state = ExportState.Idle;
	}

	protected override void OnAborted(ActionContext a)
	{
		ExportStopHandler stopHandler = new ExportStopHandler();
		stopHandler.context = a;
		UiDispatcher.PostWrite(stopHandler.HandleStopped, null);
		state = ExportState.Idle;
	}

	private void RefreshExportProgress(ActionContext a)
	{
		ExportProgressRefresher refresher = new ExportProgressRefresher();
		refresher.exporter = this;
		refresher.context = a;
		UiDispatcher.PostWrite(refresher.ReportExportProgress, null);
	}

	private void OnCompressProgress(string fileName, double progress)
	{
		ProgressUpdater updater = new ProgressUpdater();
		updater.progressFraction = progress;
		UiDispatcher.PostWrite(updater.ReportProgress, null);
	}
}

/*
 * Builds undoable command batches that renumber references after scenes, banks or shows are
 * inserted or removed, plus a batch that stops playback. The SD-card builders read the shared
 * context from ApplicationHost and look up each file of SDCards[0] only in the scene banks. They
 * add one SetSdCardFileAction per file whose address must change, either clearing it to
 * SceneKey.Unset or shifting its index, and return a NoOpAction instead of an empty MultiCommand2
 * when nothing changes. The timeline builders walk every show's effects and group the affected
 * effect indices into shift and move actions per show.
 */
global using CommandFactory = SceneCommandFactory;
using System.Collections.Generic;

public static class SceneCommandFactory
{
	/// <summary>
	/// Makes room for a scene inserted at target: every card file whose scene lies in the same bank
	/// at or after target.SceneIndex moves up by one. Example: with target bank 2 scene 3, files at
	/// scenes 2, 3 and 5 of bank 2 become 2 (no action), 4 and 6.
	/// </summary>
	public static CommandBase2 CreateInsertSceneCommands(SceneKey target)
	{
		MainViewModel context = ApplicationHost.GetInstance().Context;
		SceneBankStore webanks = context.WEBanks;
		SdCardSource wesdcards = context.WESDCards;
		// SDCards must hold at least one card, or this indexing throws.
		ExportSettings first_sd = wesdcards.SDCards[0];
		MultiCommand2 ret = new MultiCommand2();
		for (int i = 0; i < first_sd.Files.Length; i++)
		{
			SdCardFileEntry f = first_sd.Files[i];
			SceneKey a = webanks.FindSceneLocation(f.Scene);
			if (!(a == SceneKey.Unset) && a.BankIndex == target.BankIndex && a.SceneIndex >= target.SceneIndex)
			{
				int n = a.SceneIndex + 1;
				SceneKey newAddress = new SceneKey(n, a.BankIndex);
				ret.AddCommand(new SetSdCardFileAction(i, newAddress));
			}
		}
		if (ret.Commands.Count == 0)
		{
			return new NoOpAction();
		}
		return ret;
	}

	/// <summary>
	/// For a removed scene, the file pointing at target is cleared to Unset and files later in the
	/// same bank move down by one. Example: removing bank 0 scene 2 clears scene 2, turns 4 into 3,
	/// and leaves 1 alone.
	/// </summary>
	public static CommandBase2 CreateRemoveSceneCommands(SceneKey target)
	{
		MainViewModel context = ApplicationHost.GetInstance().Context;
		SceneBankStore webanks = context.WEBanks;
		SdCardSource wesdcards = context.WESDCards;
		ExportSettings sdCard = wesdcards.SDCards[0];
		MultiCommand2 compositeCommand = new MultiCommand2();
		for (int i = 0; i < sdCard.Files.Length; i++)
		{
			SdCardFileEntry bankFile = sdCard.Files[i];
			SceneKey sceneAddress = webanks.FindSceneLocation(bankFile.Scene);
			if (!(sceneAddress == SceneKey.Unset) && sceneAddress.BankIndex == target.BankIndex)
			{
				if (sceneAddress.SceneIndex == target.SceneIndex)
				{
					compositeCommand.AddCommand(new SetSdCardFileAction(i, SceneKey.Unset));
				}
				else if (sceneAddress.SceneIndex > target.SceneIndex)
				{
					int newIndex = sceneAddress.SceneIndex - 1;
					SceneKey newAddress = new SceneKey(newIndex, sceneAddress.BankIndex);
					compositeCommand.AddCommand(new SetSdCardFileAction(i, newAddress));
				}
			}
		}
		if (compositeCommand.Commands.Count == 0)
		{
			return new NoOpAction();
		}
		return compositeCommand;
	}

	/// <summary>
	/// Same pattern keyed on ShowIndex alone, and files with a negative ShowIndex are skipped.
	/// Removing show 1 clears the file on show 1 and turns show 3 into show 2 through the int
	/// overload of SetSdCardFileAction.
	/// </summary>
	public static CommandBase2 CreateRemoveShowCommands(int targetIndex)
	{
		MainViewModel context = ApplicationHost.GetInstance().Context;
		SdCardSource wesdcards = context.WESDCards;
		ExportSettings sdCard = wesdcards.SDCards[0];
		MultiCommand2 compositeCommand = new MultiCommand2();
		for (int i = 0; i < sdCard.Files.Length; i++)
		{
			SdCardFileEntry bankFile = sdCard.Files[i];
			int showIndex = bankFile.ShowIndex;
			if (showIndex >= 0)
			{
				if (showIndex == targetIndex)
				{
					compositeCommand.AddCommand(new SetSdCardFileAction(i, SceneKey.Unset));
				}
				else if (showIndex > targetIndex)
				{
					int newIndex = showIndex - 1;
					compositeCommand.AddCommand(new SetSdCardFileAction(i, newIndex));
				}
			}
		}
		if (compositeCommand.Commands.Count == 0)
		{
			return new NoOpAction();
		}
		return compositeCommand;
	}

	/// <summary>
	/// Removing a bank clears every file in that bank and lowers by one the bank index of files in
	/// later banks, keeping their scene index. When bank 1 is removed, bank 3 scene 4 becomes bank
	/// 2 scene 4.
	/// </summary>
	public static CommandBase2 CreateRemoveBankCommands(int targetIndex)
	{
		MainViewModel context = ApplicationHost.GetInstance().Context;
		SceneBankStore webanks = context.WEBanks;
		SdCardSource wesdcards = context.WESDCards;
		ExportSettings sdCard = wesdcards.SDCards[0];
		MultiCommand2 compositeCommand = new MultiCommand2();
		for (int i = 0; i < sdCard.Files.Length; i++)
		{
			SdCardFileEntry f = sdCard.Files[i];
			SceneKey a = webanks.FindSceneLocation(f.Scene);
			if (!(a == SceneKey.Unset))
			{
				if (a.BankIndex == targetIndex)
				{
					compositeCommand.AddCommand(new SetSdCardFileAction(i, SceneKey.Unset));
				}
				else if (a.BankIndex > targetIndex)
				{
					int newBankIndex = a.BankIndex - 1;
					SceneKey newAddress = a;
					newAddress.BankIndex = newBankIndex;
					compositeCommand.AddCommand(new SetSdCardFileAction(i, newAddress));
				}
			}
		}
		if (compositeCommand.Commands.Count == 0)
		{
			return new NoOpAction();
		}
		return compositeCommand;
	}

	/// <summary>
	/// Handles several removed scenes in one pass. Removed scenes are grouped per bank, and each
	/// group is sorted and deduplicated. Each file is then cleared if its scene was removed, or
	/// moved down by the number of removed scenes below it in its bank. Null, empty or all-Unset
	/// input yields NoOpAction.
	/// </summary>
	public static CommandBase2 CreateRemoveScenesCommands(IReadOnlyList<SceneKey> _removedScenes)
	{
		if (_removedScenes == null || _removedScenes.Count == 0)
		{
			return new NoOpAction();
		}
		MainViewModel context = ApplicationHost.GetInstance().Context;
		SceneBankStore webanks = context.WEBanks;
		SdCardSource wesdcards = context.WESDCards;
		ExportSettings first_sd = wesdcards.SDCards[0];
		Dictionary<int, List<int>> sceneRangeDictionary = new Dictionary<int, List<int>>();
		for (int n = 0; n < _removedScenes.Count; n++)
		{
			SceneKey removedScene = _removedScenes[n];
			if (!(removedScene == SceneKey.Unset))
			{
				if (!sceneRangeDictionary.TryGetValue(removedScene.BankIndex, out var value))
				{
					value = new List<int>();
					sceneRangeDictionary.Add(removedScene.BankIndex, value);
				}
				value.Add(removedScene.SceneIndex);
			}
		}
		if (sceneRangeDictionary.Count == 0)
		{
			return new NoOpAction();
		}
		foreach (KeyValuePair<int, List<int>> item in sceneRangeDictionary)
		{
			item.Value.Sort();
			// In-place dedupe of the sorted list: uniqueCount counts the distinct values kept at
			// the front and starts at 1 because every group holds at least one value. {2,2,5}
			// becomes {2,5,5} with uniqueCount 2, and the tail is then cut off.
			int uniqueCount = 1;
			for (int j = 1; j < item.Value.Count; j++)
			{
				if (item.Value[j] != item.Value[uniqueCount - 1])
				{
					item.Value[uniqueCount] = item.Value[j];
					uniqueCount++;
				}
			}
			if (item.Value.Count != uniqueCount)
			{
				item.Value.RemoveRange(uniqueCount, item.Value.Count - uniqueCount);
			}
		}
		MultiCommand2 compositeCommand = new MultiCommand2();
		for (int i = 0; i < first_sd.Files.Length; i++)
		{
			SdCardFileEntry bankFile = first_sd.Files[i];
			SceneKey sceneAddress = webanks.FindSceneLocation(bankFile.Scene);
			if (!(sceneAddress == SceneKey.Unset) && sceneRangeDictionary.TryGetValue(sceneAddress.BankIndex, out var bankScenes))
			{
				int sceneIndex = sceneAddress.SceneIndex;
				if (ContainsScene(bankScenes, sceneIndex))
				{
					compositeCommand.AddCommand(new SetSdCardFileAction(i, SceneKey.Unset));
				}
				else
				{
					// The lower-bound position equals how many removed scenes in this bank sit
					// below sceneIndex. Example with removed {2,5}: scene 4 gives 1 and becomes 3,
					// scene 7 gives 2 and becomes 5, and scene 1 gives 0 and gets no action.
					int removedBefore = FindIndexOfFirstLargerOrEqual(bankScenes, sceneIndex);
					if (removedBefore > 0)
					{
						int newIndex = sceneIndex - removedBefore;
						if (newIndex != sceneIndex)
						{
							compositeCommand.AddCommand(new SetSdCardFileAction(i, new SceneKey(newIndex, sceneAddress.BankIndex)));
						}
					}
				}
			}
		}
		if (compositeCommand.Commands.Count == 0)
		{
			return new NoOpAction();
		}
		return compositeCommand;
	}

	/// <summary>
	/// Binary search that needs an ascending list; the groups are sorted before it is called.
	/// </summary>
	private static bool ContainsScene(List<int> _sceneIndices, int _sceneIndex)
	{
		int low = 0;
		int high = _sceneIndices.Count - 1;
		while (low <= high)
		{
			int middle = low + (high - low) / 2;
			int value = _sceneIndices[middle];
			if (value == _sceneIndex)
			{
				return true;
			}
			if (value < _sceneIndex)
			{
				low = middle + 1;
			}
			else
			{
				high = middle - 1;
			}
		}
		return false;
	}

	/// <summary>
	/// Lower bound: returns the first position whose value is not less than _sceneIndex, or Count
	/// when every value is smaller, which is why high starts at Count. For {2,5} and 7, low moves
	/// from 0 to 2 and 2 is returned.
	/// </summary>
	private static int FindIndexOfFirstLargerOrEqual(List<int> _sceneIndices, int _sceneIndex)
	{
		int low = 0;
		int high = _sceneIndices.Count;
		while (low < high)
		{
			int middle = low + (high - low) / 2;
			if (_sceneIndices[middle] < _sceneIndex)
			{
				low = middle + 1;
			}
			else
			{
				high = middle;
			}
		}
		return low;
	}

	/// <summary>
	/// With no player, only an empty timeline activation is returned. Otherwise a running show is
	/// stopped first, then a selection action with a null effect is added, then the empty timeline
	/// is activated, in that order.
	/// </summary>
	public static CommandBase2 CreateStopPlaybackCommands()
	{
		MainViewModel context = ApplicationHost.GetInstance().Context;
		LSS.GUI.Timelines.TimelinePlayer player = context.Player;
		if (player == null)
		{
			return new ActivateTimelineAction(ShowSelection.Empty);
		}
		MultiCommand2 compositeCommand = new MultiCommand2();
		if (player.IsPlaying)
		{
			compositeCommand.AddCommand(new StopShowAction(0L, true));
		}
		compositeCommand.AddCommand(new SelectEffectsAction((EffectBase)null));
		compositeCommand.AddCommand(new ActivateTimelineAction(ShowSelection.Empty));
		return compositeCommand;
	}

	/// <summary>
	/// For each show, collects effects relative to _address and adds at most one action per kind. A
	/// SceneIndex of -1 addresses a whole bank: scene effects in that bank with a scene index below
	/// the bank's scene count are moved, and effects in later banks have their timeline indices
	/// gathered for a ShowIndexCommand. Otherwise effects on exactly that scene are moved, and
	/// effects later in the same bank each get a decrease of 1.
	/// </summary>
	public static MultiCommand2 CreateShowUpdateCommands(SceneKey _address)
	{
		MainViewModel context = ApplicationHost.GetInstance().Context;
		MultiCommand2 compositeCommand = new MultiCommand2();
		compositeCommand.AddCommand(new SelectEffectsAction());
		foreach (ScenePreview show in context.WEShows.Shows)
		{
			ShowSelection selection = ShowSelection.Empty;
			Timeline.GetSelection(out selection, show.Timeline);
			List<EffectBase> movedEffects = new List<EffectBase>();
			Dictionary<int, int> decreasedIndices = new Dictionary<int, int>();
			List<int> removedIndices = new List<int>();
			if (_address.SceneIndex == -1)
			{
				// Banks is indexed by _address.BankIndex, which must be a valid bank here.
				SceneBank bankData = context.Workspace.WEBanks.Banks[_address.BankIndex];
				foreach (TimelineEvent current2 in show.Timeline.EnumerateEffects())
				{
					if (!(current2.Effect is SceneEffect showSceneEffect))
					{
						continue;
					}
					bool flag = false;
					for (int i = 0; i < bankData.Scenes.Count; i++)
					{
						SceneKey sceneAddress = showSceneEffect.SceneAddress;
						if (sceneAddress.BankIndex != _address.BankIndex)
						{
							continue;
						}
						SceneKey sceneAddress2 = showSceneEffect.SceneAddress;
						if (sceneAddress2.SceneIndex == i)
						{
							movedEffects.Add(current2.Effect);
							flag = true;
							break;
						}
					}
					if (flag)
					{
						continue;
					}
					int bankIndex = _address.BankIndex;
					SceneKey sceneAddress3 = showSceneEffect.SceneAddress;
					// Only effects in banks after the addressed bank are gathered; those in
					// earlier banks are passed over.
					if (bankIndex >= sceneAddress3.BankIndex)
					{
						continue;
					}
					int value = -1;
					Timeline.GetEffectIndex(out value, current2);
					removedIndices.Add(value);
				}
			}
			else
			{
				foreach (TimelineEvent current3 in show.Timeline.EnumerateEffects())
				{
					if (!(current3.Effect is SceneEffect showSceneEffect2))
					{
						continue;
					}
					if (showSceneEffect2.SceneAddress == _address)
					{
						movedEffects.Add(current3.Effect);
					}
					else
					{
						int bankIndex2 = _address.BankIndex;
						SceneKey sceneAddress4 = showSceneEffect2.SceneAddress;
						if (bankIndex2 != sceneAddress4.BankIndex)
						{
							continue;
						}
						int sceneIndex = _address.SceneIndex;
						sceneAddress4 = showSceneEffect2.SceneAddress;
						if (sceneIndex >= sceneAddress4.SceneIndex)
						{
							continue;
						}
						int value2 = -1;
						Timeline.GetEffectIndex(out value2, current3);
						// Maps a timeline effect index to a decrease of 1; Dictionary.Add throws
						// if the same index is added twice.
						decreasedIndices.Add(value2, 1);
					}
				}
			}
			// Per show, the actions go in the order decrease, bank shift, move, all against the
			// same selection.
			if (decreasedIndices.Count != 0)
			{
				compositeCommand.AddCommand(new DecreaseSceneIndexesAction(selection, decreasedIndices));
			}
			if (removedIndices.Count != 0)
			{
				compositeCommand.AddCommand(new ShowIndexCommand(selection, removedIndices));
			}
			if (movedEffects.Count != 0)
			{
				compositeCommand.AddCommand(new MoveEffectAction(selection, movedEffects, true));
			}
		}
		return compositeCommand;
	}

	/// <summary>
	/// Raises indices for each show. With SceneIndex -1, every effect whose bank is at or after
	/// _scene.BankIndex is gathered for IncreaseSceneIndexes; otherwise effects in the same bank at
	/// or after the scene get an increase of 1. Example: bank 1 scene 2 gathers effects on bank 1
	/// scenes 2 and 6, but not scene 1 or anything in bank 0.
	/// </summary>
	public static MultiCommand2 CreateShowRemovalCommands(SceneKey _scene)
	{
		MainViewModel context = ApplicationHost.GetInstance().Context;
		MultiCommand2 compositeCommand = new MultiCommand2();
		compositeCommand.AddCommand(new SelectEffectsAction());
		foreach (ScenePreview show in context.WEShows.Shows)
		{
			ShowSelection selection = ShowSelection.Empty;
			Timeline.GetSelection(out selection, show.Timeline);
			Dictionary<int, int> increasedIndices = new Dictionary<int, int>();
			List<int> shiftedIndices = new List<int>();
			if (_scene.SceneIndex == -1)
			{
				foreach (TimelineEvent current2 in show.Timeline.EnumerateEffects())
				{
					SceneEffect showSceneEffect = current2.Effect as SceneEffect;
					int bankIndex = _scene.BankIndex;
					SceneKey sceneAddress = showSceneEffect.SceneAddress;
					if (bankIndex <= sceneAddress.BankIndex)
					{
						int value = -1;
						Timeline.GetEffectIndex(out value, current2);
						shiftedIndices.Add(value);
					}
				}
			}
			else
			{
				foreach (TimelineEvent current3 in show.Timeline.EnumerateEffects())
				{
					SceneEffect showSceneEffect2 = current3.Effect as SceneEffect;
					int bankIndex2 = _scene.BankIndex;
					SceneKey sceneAddress2 = showSceneEffect2.SceneAddress;
					if (bankIndex2 == sceneAddress2.BankIndex)
					{
						int sceneIndex = _scene.SceneIndex;
						sceneAddress2 = showSceneEffect2.SceneAddress;
						if (sceneIndex <= sceneAddress2.SceneIndex)
						{
							int value2 = -1;
							Timeline.GetEffectIndex(out value2, current3);
							increasedIndices.Add(value2, 1);
						}
					}
				}
			}
			if (increasedIndices.Count != 0)
			{
				compositeCommand.AddCommand(new IncreaseSceneIndexesCommand(selection, increasedIndices));
			}
			if (shiftedIndices.Count != 0)
			{
				compositeCommand.AddCommand(new IncreaseSceneIndexes(selection, shiftedIndices));
			}
		}
		return compositeCommand;
	}

	// The names the CommandFactory callers (the scene and bank views, the main window, the scene
	// and show controls, the importers) give these builders; each call site names the builder by
	// the place it stands in (stop first, then the memory-card fix and the show fix of a removed
	// or inserted scene).
	public static CommandBase2 GetInstance() => CreateStopPlaybackCommands();
	public static CommandBase2 AllGroups() => CreateStopPlaybackCommands();
	public static CommandBase2 CreateUndoCheckpoint() => CreateStopPlaybackCommands();
	public static CommandBase2 SelectCurrentBank() => CreateStopPlaybackCommands();
	public static CommandBase2 CreateDefault() => CreateStopPlaybackCommands();
	public static CommandBase2 GetOpenOrImportTMT() => CreateStopPlaybackCommands();
	public static CommandBase2 AddScene() => CreateStopPlaybackCommands();
	public static CommandBase2 CreateEmpty() => CreateStopPlaybackCommands();
	public static CommandBase2 CreateUnselectBankScene() => CreateStopPlaybackCommands();
	public static CommandBase2 CreateCommandContext() => CreateStopPlaybackCommands();
	public static CommandBase2 gxe() => CreateStopPlaybackCommands();
	/// <summary>
	/// Card renumbering after one scene is removed from its bank.
	/// </summary>
	public static CommandBase2 SelectSceneAt(SceneKey target) => CreateRemoveSceneCommands(target);
	public static CommandBase2 RemoveScene(SceneKey target) => CreateRemoveSceneCommands(target);
	public static CommandBase2 CreateUnselectBankSceneWithOff(SceneKey target) => CreateRemoveSceneCommands(target);
	/// <summary>
	/// Timeline fix for a removed scene, or for a whole bank when SceneIndex is -1.
	/// </summary>
	public static MultiCommand2 RemoveSceneAt(SceneKey _address) => CreateShowUpdateCommands(_address);
	public static MultiCommand2 RemoveHistory(SceneKey _address) => CreateShowUpdateCommands(_address);
	public static MultiCommand2 CreateSelectBankSceneWithOff(SceneKey _address) => CreateShowUpdateCommands(_address);
	/// <summary>
	/// Card renumbering for a scene inserted at target.
	/// </summary>
	public static CommandBase2 SelectLineAt(SceneKey target) => CreateInsertSceneCommands(target);
	public static CommandBase2 ShiftScenes(SceneKey target) => CreateInsertSceneCommands(target);
	/// <summary>
	/// Timeline shift that raises indices at or after the inserted scene or bank.
	/// </summary>
	public static MultiCommand2 InsertLineAt(SceneKey _scene) => CreateShowRemovalCommands(_scene);
	public static MultiCommand2 ShiftHistory(SceneKey _scene) => CreateShowRemovalCommands(_scene);
	public static CommandBase2 CreateRemoveScenesCommand(IReadOnlyList<SceneKey> _removedScenes) => CreateRemoveScenesCommands(_removedScenes);
}

/*
 * Hands MCP command parameter dictionaries to the code that acts on them, and mostly does so
 * through the Avalonia UI dispatcher. Most Post methods wrap the dictionary in a handler object
 * and queue that handler's run method with Dispatcher.UIThread.Post, then return at once.
 * AddKeyboardCommandFromArgs, ChangeKeyboardCommandFromArgs and SetShowSourceFromArgs parse the
 * dictionary themselves and run their command on the calling thread. They do so inside
 * LockManager's write lock through ApplicationHost.ExecuteCommand. AddStartupCommandFromArgs posts
 * a cached delegate that takes the same lock on the UI thread. GetBankCount reads the bank count
 * directly and returns it, or an error, as a dictionary.
 */
using System;
using System.Collections.Generic;
using Avalonia.Input;
using Avalonia.Threading;

using LSS.Commands.Controls.Keyboards;
using FenbeRa.SystemUtils;

public static partial class McpCommands
{
	private sealed partial class CommandDispatcher
	{
		internal void PostSetVideoElementRect(Dictionary<string, object> command_parms)
		{
			// This is the pattern the Post methods share. The handler is built on the calling
			// thread with the parameter dictionary, and Post only queues the named method for the
			// UI thread. The caller gets control back before the handler runs, so no result, parse
			// error or failure comes back through this method.
			var handler = new SetVideoElementRectCommand { Arguments = command_parms };
			// Work posted at the same priority runs on the UI thread in the order it was queued,
			// so two commands posted back to back apply in that order.
			Dispatcher.UIThread.Post(handler.ApplyElementRect);
		}

		internal void PostSelectGraphPoint(Dictionary<string, object> command_parms)
		{
			var handler = new SelectGraphPointHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostSelectMidiDevice(Dictionary<string, object> command_parms)
		{
			var handler = new SelectMidiDeviceHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostSelectMidiNote(Dictionary<string, object> command_parms)
		{
			var handler = new SelectMidiNoteHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostSelectMtc(Dictionary<string, object> command_parms)
		{
			var handler = new SelectMtcCommand { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostSelectDemo(Dictionary<string, object> command_parms)
		{
			var handler = new SelectDemoHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostActivateDemo(Dictionary<string, object> command_parms)
		{
			var handler = new ActivateDemoCommand { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostRenameDemo(Dictionary<string, object> command_parms)
		{
			var handler = new RenameDemoHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostSelectKeyboard(Dictionary<string, object> command_parms)
		{
			var handler = new SelectKeyboardHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostSelectArtnetSpecial(Dictionary<string, object> command_parms)
		{
			// This handler takes its dictionary through SelectArtnetSpecialArgs and runs
			// ExecuteSelectArtnetSpecial rather than Arguments and Execute. The property and
			// method names differ from one handler type to the next, so each wrapper has to use
			// the members of its own handler.
			var handler = new SelectArtnetSpecialHandler { SelectArtnetSpecialArgs = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteSelectArtnetSpecial);
		}

		internal void PostSelectReactivo(Dictionary<string, object> command_parms)
		{
			var handler = new SelectReactivoCommandHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostSelectDmxInSpecial(Dictionary<string, object> command_parms)
		{
			var handler = new SelectDmxInSpecialCommandHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteSelectDmxInSpecialCommand);
		}

		internal void PostChangeDemoSelectionMode(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeDemoSelectionModeCommand { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostChangeDemoMinDuration(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeDemoMinDurationHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteChangeDemoMinDuration);
		}

		internal void PostChangeDemoRepeatMode(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeDemoRepeatModeHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostUseDemoBank(Dictionary<string, object> command_parms)
		{
			var handler = new UseDemoBankHandler { UseDemoBankArgs = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteUseDemoBank);
		}

		internal void PostChangeDmxInUsedEthernet(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeDmxInUsedEthernetHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostChangeMtcAutoStop(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeMtcAutoStopHandler { ChangeMtcAutoStopArgs = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteChangeMtcAutoStop);
		}

		internal void PostChangeMtcTimeOffset(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeMtcTimeOffsetHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostUseDemoShow(Dictionary<string, object> command_parms)
		{
			var handler = new UseDemoShowHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteUseDemoShow);
		}

		internal void PostRemoveBankFromDemos(Dictionary<string, object> command_parms)
		{
			var handler = new RemoveBankFromDemosHandler { RemoveBankFromDemosArgs = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteRemoveBankFromDemos);
		}

		internal void PostRemoveShowFromDemos(Dictionary<string, object> command_parms)
		{
			var handler = new RemoveShowFromDemosHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostChangeMcpBind(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeMcpBindHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteChangeMcpBind);
		}

		internal void PostChangeMcpAllowApplicationExit(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeMcpAllowApplicationExitHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteChangeMcpAllowApplicationExit);
		}

		internal void PostAddMidiNote(Dictionary<string, object> command_parms)
		{
			var handler = new AddMidiNoteHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteAddMidiNote);
		}

		internal void PostChangeMidiNote(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeMidiNoteHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostRemoveMidiNote(Dictionary<string, object> command_parms)
		{
			var handler = new RemoveMidiNoteHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteRemoveMidiNote);
		}

		internal void PostChangeMidiControl(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeMidiControlHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostAddMidiSpecial(Dictionary<string, object> command_parms)
		{
			var handler = new MidiSpecialCommandHandler { Arguments = command_parms };
			// The handler type name does not match this method's name, and its entry point is
			// AddMidiSpecialCommand rather than Execute.
			Dispatcher.UIThread.Post(handler.AddMidiSpecialCommand);
		}

		internal void PostChangeMidiSpecial(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeMidiSpecialCommandHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteChangeMidiSpecialCommand);
		}

		internal void PostRemoveMidiSpecial(Dictionary<string, object> command_parms)
		{
			var handler = new RemoveMidiSpecialHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostSelectMidiSpecial(Dictionary<string, object> command_parms)
		{
			var handler = new SelectMidiSpecialHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostChangeArtnetAddress(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeArtnetAddressHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostArtnetControl(Dictionary<string, object> command_parms)
		{
			var handler = new ArtnetControlCommand { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostEmptyArgumentsHolder(Dictionary<string, object> command_parms)
		{
			var handler = new EmptyArgumentsHolder { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostAddArtnetSpecial(Dictionary<string, object> command_parms)
		{
			var handler = new AddArtnetSpecialHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.AddArtnetSpecial);
		}

		internal void PostChangeArtnetSpecial(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeArtnetSpecialHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.ChangeArtnetSpecial);
		}

		internal void PostEmptyArgsHolder(Dictionary<string, object> command_parms)
		{
			var handler = new EmptyArgsHolder { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostLearnArtnetSpecial(Dictionary<string, object> command_parms)
		{
			var handler = new LearnArtnetSpecialHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostChangeDmxInControl(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeDmxInControlHandler { ChangeDmxInControlArgs = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteChangeDmxInControl);
		}

		internal void PostLearnDmxInControl(Dictionary<string, object> command_parms)
		{
			var handler = new LearnDmxInControlHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.LearnDmxInControl);
		}

		internal void PostAddDmxInSpecial(Dictionary<string, object> command_parms)
		{
			var handler = new AddDmxInSpecialHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.AddDmxInSpecial);
		}

		internal void PostChangeDmxInSpecial(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeDmxInSpecialCommandHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostRemoveDmxInSpecial(Dictionary<string, object> command_parms)
		{
			var handler = new RemoveDmxInSpecialHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostLearnDmxInSpecial(Dictionary<string, object> command_parms)
		{
			var handler = new LearnDmxInSpecialHandler { LearnDmxInSpecialArgs = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteLearnDmxInSpecial);
		}

		internal void AddKeyboardCommandFromArgs(Dictionary<string, object> command_parms)
		{
			// Unlike the Post methods, this runs inline on the calling thread, so conversion
			// errors and ExecuteCommand failures reach the caller directly. Each value starts at
			// the default used when its key is absent or the whole dictionary is null: key 0, on,
			// enabled, a "scene" command with all three indices 0, and show control "play".
			int key = 0;
			bool is_on = true;
			bool is_enabled = true;
			string command_type = "scene";

			int scene_index = 0;
			int bank_index = 0;
			int show_index = 0;
			string show_control = "play";

			if (command_parms != null)
			{
				if (command_parms.ContainsKey("key"))
				{
					// The value goes through ToString and then Convert.ToInt32, so both the number
					// 5 and the string "5" give 5. A value of 5.5 gives "5.5" and throws
					// FormatException. A key that is present with a null value throws on ToString
					// before any conversion.
					key = Convert.ToInt32(command_parms["key"].ToString());
				}

				if (command_parms.ContainsKey("is_on"))
				{
					is_on = ParseBoolean(command_parms["is_on"]);
				}

				if (command_parms.ContainsKey("is_enabled"))
				{
					is_enabled = ParseBoolean(command_parms["is_enabled"]);
				}
				if (command_parms.ContainsKey("command_type"))
				{
					// The text is passed on unchanged, with no check here that it names a known
					// command type. Checking it, if it happens at all, is up to
					// CloneCommandTemplate.
					command_type = command_parms["command_type"].ToString();
				}
				if (command_parms.ContainsKey("scene_index"))
				{
					scene_index = Convert.ToInt32(command_parms["scene_index"].ToString());
				}
				if (command_parms.ContainsKey("bank_index"))
				{
					bank_index = Convert.ToInt32(command_parms["bank_index"].ToString());
				}
				if (command_parms.ContainsKey("show_index"))
				{
					show_index = Convert.ToInt32(command_parms["show_index"].ToString());
				}
				if (command_parms.ContainsKey("show_control"))
				{
					show_control = command_parms["show_control"].ToString();
				}
			}

			// The command is built from the Keyboard controls' SupportedCommands list. Only
			// command_type and the scene, bank, show and show-control values feed into it. key,
			// is_on and is_enabled go only into the KeyBinding below.
			var specialCommands = ApplicationHost.GetInstance().Context.WEControls.Keyboard;
			var command = CloneCommandTemplate(specialCommands.SupportedCommands, command_type, scene_index, bank_index, show_index, show_control);

			// The int is cast to Avalonia's Key enum without a range check, so any number is
			// accepted and the caller must already send a Key value.
			var keyboard_entry = new KeyBinding((Key)key, is_on, is_enabled, command);

			// The using block holds the write lock for the whole ExecuteCommand call and releases
			// it even if the call throws. Parsing above happens before the lock is taken, so bad
			// input never holds the lock.
			using (LockManager.Instance.WriteLock())
			{
				ApplicationHost.GetInstance().ExecuteCommand(new AddKeyboardCommand(keyboard_entry), ActionKind.None, true, false);
			}
		}

		internal void ChangeKeyboardCommandFromArgs(Dictionary<string, object> command_parms)
		{
			// index and cmd_index select what is changed. Both default to 0 when "midi_index" or
			// "key_cmd_index" is missing, so a call without them still runs and targets index 0.
			int index = 0;
			int cmd_index = 0;
			int key = 0;
			bool is_on = true;
			bool is_enabled = true;
			string command_type = "scene";
			int scene_index = 0;
			int bank_index = 0;
			int show_index = 0;
			string show_control = "play";

			if (command_parms != null)
			{
				// The entry index is read from the "midi_index" key even though this method
				// changes a keyboard command; callers must use that key name.
				if (command_parms.ContainsKey("midi_index"))
				{
					index = Convert.ToInt32(command_parms["midi_index"].ToString());
				}
				
				if (command_parms.ContainsKey("key_cmd_index"))
				{
					cmd_index = Convert.ToInt32(command_parms["key_cmd_index"].ToString());
				}

				if (command_parms.ContainsKey("key"))
				{
					key = Convert.ToInt32(command_parms["key"].ToString());
				}

				if (command_parms.ContainsKey("is_on"))
				{
					is_on = ParseBoolean(command_parms["is_on"]);
				}

				if (command_parms.ContainsKey("is_enabled"))
				{
					is_enabled = ParseBoolean(command_parms["is_enabled"]);
				}

				if (command_parms.ContainsKey("command_type"))
				{
					command_type = command_parms["command_type"].ToString();
				}

				if (command_parms.ContainsKey("scene_index"))
				{
					scene_index = Convert.ToInt32(command_parms["scene_index"].ToString());
				}

				if (command_parms.ContainsKey("bank_index"))
				{
					bank_index = Convert.ToInt32(command_parms["bank_index"].ToString());
				}

				if (command_parms.ContainsKey("show_index"))
				{
					show_index = Convert.ToInt32(command_parms["show_index"].ToString());
				}

				if (command_parms.ContainsKey("show_control"))
				{
					show_control = command_parms["show_control"].ToString();
				}
			}

			var specialCommands = ApplicationHost.GetInstance().Context.WEControls.Keyboard;
			// The replacement is built the same way as in AddKeyboardCommandFromArgs, so
			// unspecified fields fall back to the defaults rather than keeping the entry's current
			// values.
			var command = CloneCommandTemplate(specialCommands.SupportedCommands, command_type, scene_index, bank_index, show_index, show_control);

			var keyboard_entry = new KeyBinding((Key)key, is_on, is_enabled, command);

			using (LockManager.Instance.WriteLock())
			{
				// ChangeKeyboardCommand receives both indices and the new binding, and the change
				// runs under the same write lock as the add.
				ApplicationHost.GetInstance().ExecuteCommand(new ChangeKeyboardCommand(index, cmd_index, keyboard_entry), ActionKind.None, true, false);
			}
		}

		internal void PostRemoveKeyboard(Dictionary<string, object> command_parms)
		{
			// Keyboard removal and learning are posted to the UI thread, while keyboard add and
			// change above run inline on the caller's thread.
			var handler = new RemoveKeyboardHandler { RemoveKeyboardArgs = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteRemoveKeyboard);
		}

		internal void PostLearnKeyboard(Dictionary<string, object> command_parms)
		{
			var handler = new LearnKeyboardCommandHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostAddReactivo(Dictionary<string, object> command_parms)
		{
			var handler = new AddReactivoHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostChangeReactivo(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeReactivoCommand2 { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostRemoveReactivo(Dictionary<string, object> command_parms)
		{
			var handler = new RemoveReactivoHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostChangeDemoBanks(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeDemoBanksHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.ChangeDemoBanks);
		}

		internal void PostChangeDemoShows(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeDemoShowsCommand { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostChangeDemoDurationMode(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeDemoDurationModeHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostChangeDemoCountOfIgnored(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeDemoCountOfIgnoredHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteChangeDemoCountOfIgnored);
		}

		internal void PostActivateMidiDevice(Dictionary<string, object> command_parms)
		{
			var handler = new ActivateMidiDeviceHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostRemoveMidiDevice(Dictionary<string, object> command_parms)
		{
			var handler = new RemoveMidiDeviceHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteRemoveMidiDevice);
		}

		internal void PostChangeMidiDevice(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeMidiDeviceHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostChangeDemoMaxDuration(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeDemoMaxDurationHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.ChangeDemoMaxDuration);
		}

		internal void PostChangeMtcDevice(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeMtcDeviceHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteChangeMtcDevice);
		}

		internal void PostMtcPlayShow(Dictionary<string, object> command_parms)
		{
			var handler = new MtcPlayShowHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostChangeLssRemoteEnabled(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeLssRemoteEnabledHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostChangeReactivoDevice(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeReactivoDeviceHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostChangeReactivoActive(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeReactivoActiveHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.ExecuteChangeReactivoActive);
		}

		internal void PostAddDemo(Dictionary<string, object> command_parms)
		{
			var handler = new AddDemoHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostRemoveDemo(Dictionary<string, object> command_parms)
		{
			var handler = new RemoveDemoHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostChangeDmxInAddress(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeDmxInAddressHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.ChangeDmxInAddress);
		}

		internal void PostMtcStopShow(Dictionary<string, object> command_parms)
		{
			var handler = new MtcStopShowHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostAddSelectionGroup(Dictionary<string, object> command_parms)
		{
			var handler = new AddSelectionGroupHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostInsertDmxItem(Dictionary<string, object> command_parms)
		{
			var handler = new InsertDmxItemCommand { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostRemoveArtnetDevice(Dictionary<string, object> command_parms)
		{
			var handler = new RemoveArtnetDeviceCommand { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostInsertArtnetStrip(Dictionary<string, object> command_parms)
		{
			var handler = new InsertArtnetStripHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void AddStartupCommandFromArgs(Dictionary<string, object> command_parms)
		{
			// The delegate is built once and stored in CachedStartupAction by ??=, and later calls
			// post that same instance. It reads nothing from command_parms, so every posted run
			// does the same thing.
			Dispatcher.UIThread.Post(CachedStartupAction ??= () =>
			{
				try
				{
					// The lock is taken on the UI thread when the posted delegate runs, not when
					// this method is called.
					using (LockManager.Instance.WriteLock())
					{
						var specialCommands = ApplicationHost.GetInstance().Context.WEStartupCommands;
						// With no supported startup commands there is no template to copy. The
						// early return still leaves the using block, so the lock is released.
						if (specialCommands.SupportedCommands.Count == 0)
						{
							return;
						}

						// The first supported command is cloned into a new enabled entry, and the
						// selection points at Commands.Count. That count is read while the
						// MultiCommand2 is being built, before it executes. With 3 existing
						// entries the selection targets index 3, the slot just past the current
						// list.
						ApplicationHost.GetInstance().ExecuteCommand(
							new MultiCommand2(
								new AddStartupCommandAction(new CommandEntry(true, specialCommands.SupportedCommands[0].Clone())),
								new StartupCommandSelection(specialCommands.Commands.Count, true),
								true,
								"Add special commands"),
							ActionKind.None,
							true,
							false);
					}
				}
				catch (Exception ex)
				{
					// Exceptions are caught inside the posted delegate and only written to the
					// console. Nothing reaches the original caller, which returned as soon as the
					// delegate was queued.
					Console.WriteLine($"!!! MCP: add_startup_command command error: {ex.Message} !!!");
				}
			});
		}

		internal void PostChangeStartupCommand(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeStartupCommand { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostAddSceneCommand(Dictionary<string, object> command_parms)
		{
			var handler = new AddSceneCommandHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostRemoveSceneCommand(Dictionary<string, object> command_parms)
		{
			var handler = new RemoveSceneCommandHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.RemoveSceneCommand);
		}

		internal void PostAddGrid(Dictionary<string, object> command_parms)
		{
			var handler = new AddGridHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void PostChangeGrid(Dictionary<string, object> command_parms)
		{
			var handler = new ChangeGridHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.ChangeGrid);
		}

		internal void PostAddMultisceneLayer(Dictionary<string, object> command_parms)
		{
			var handler = new AddMultisceneLayerHandler { Arguments = command_parms };
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal void SetShowSourceFromArgs(Dictionary<string, object> command_parms)
		{
			// Runs inline on the caller's thread. Defaults are show 0, source "clock" and an empty
			// path, which is enough for the clock and mtc sources.
			int showIndex = 0;
			string source = "clock";
			string filePath = "";
			if (command_parms != null)
			{
				if (command_parms.ContainsKey("show_index")) showIndex = Convert.ToInt32(command_parms["show_index"].ToString());
				if (command_parms.ContainsKey("source")) source = command_parms["source"].ToString();
				// Accept either key for the audio file path.
				if (command_parms.ContainsKey("file_path")) filePath = command_parms["file_path"].ToString();
				// "audio_path" is read after "file_path", so when both keys are present the
				// audio_path value wins.
				if (command_parms.ContainsKey("audio_path")) filePath = command_parms["audio_path"].ToString();
			}

			Type type = typeof(ClockSynchronizer);
			// Matching is done on the lowercased text, so "MTC" and "Audio" are accepted. Any
			// other value throws here, before the lock is taken, so nothing changes.
			switch (source.ToLower())
			{
				case "audio": type = typeof(AudioSynchronizer); break;
				case "mtc": type = typeof(MtcSynchronizer); break;
				case "clock": type = typeof(ClockSynchronizer); break;
				default: throw new Exception($"set_show_source: unsupported source '{source}' (use clock/audio/mtc)");
			}
			// An audio source needs a path. For example, source "audio" with neither path key
			// leaves filePath as "", and the call throws.
			if (type == typeof(AudioSynchronizer) && string.IsNullOrEmpty(filePath))
				throw new Exception("set_show_source: audio source requires file_path (absolute WAV path)");

			using (LockManager.Instance.WriteLock())
			{
				// The stop and the source change go to ExecuteCommand together as one
				// MultiCommand2, with the stop listed first.
				ApplicationHost.GetInstance().ExecuteCommand(
					new MultiCommand2(
						new StopShowAction(0L, true),
						new SetPlayerSourceAction(showIndex, type, filePath),
						true,
						""),
					ActionKind.None, true, false);
			}
		}

		internal void PostAddShowControlEvent(Dictionary<string, object> command_parms)
		{
			var handler = new AddShowControlEvent { Arguments = command_parms };
			// The handler type is AddShowControlEvent, and it runs through Execute like most of
			// the posted handlers.
			Dispatcher.UIThread.Post(handler.Execute);
		}

		internal Dictionary<string, object> GetBankCount()
		{
			Dictionary<string, object> result;
			try
			{
				// The count is read on the calling thread, with no UI dispatch and no LockManager
				// lock.
				var bank_count = ApplicationHost.GetInstance().Context.WEBanks.Banks.Count;

				result = new Dictionary<string, object>
				{
					{ "bank_count", bank_count }
				};
			}
			catch (Exception ex)
			{
				// On failure the message is logged and also returned, so the caller still gets a
				// dictionary back.
				Console.WriteLine($"!!! MCP: get_bank_count error: {ex.Message} !!!");
				result = new Dictionary<string, object>
				{
					{ "error", ex.Message }
				};
			}

			// The result holds either "bank_count" or "error", never both, so callers tell success
			// from failure by which key is present.
			return result;
		}
	}
}

/*
 * Connects the main window to an external automation channel that is keyed by string actions.
 * RegisterComponent receives a MainWindow and hands each of its ICommand properties, plus a set of
 * hand-written handlers, to CommandRouter.fzw().fzx under snake_case keys. Action handlers post
 * their work to the Avalonia UI thread and return at once. Query handlers post a closure, block
 * the calling thread on a TaskCompletionSource, and return a dictionary of plain values such as
 * indices, names and pixel bounds. Selection actions replay the app's own tab and pointer handlers
 * with synthetic event arguments. Pointer actions turn window coordinates into screen pixels for
 * PointerInjector, and dialog helpers close secondary desktop windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using LSS.GUI;
using LSS.GUI.MainWindow;
using FenbeRa.GUIUtils;

/// <summary>
/// All state here is static. If RegisterComponent runs again with another MainWindow,
/// _mcpScopedBanksUC is overwritten and every key below is passed to fzx a second time.
/// </summary>
public static class McpBridge
{
    /// <summary>
    /// Set from mw.BanksUC during RegisterMainWindow. select_bank and select_show return early
    /// while it is null, and RefreshCurrentBankUC searches only beneath it.
    /// </summary>
    private static BanksUC _mcpScopedBanksUC;
    /// <summary>
    /// Holds the BankUC found in the selected banks tab by the last RefreshCurrentBankUC call. It
    /// keeps its previous value whenever that lookup finds nothing.
    /// </summary>
    private static BankUC _mcpCurrentBankUC;

    /// <summary>
    /// Takes any object so callers need no compile-time link to the window type. Null, or anything
    /// that is not a MainWindow, is only logged; for null the type name prints as empty.
    /// </summary>
    public static void RegisterComponent(object component)
    {
        Console.WriteLine($"!!! MCP: RegisterComponent called with type {component?.GetType().Name} !!!");
        if (component is MainWindow mw)
        {
            Console.WriteLine("!!! MCP: Component is MainWindow, calling RegisterMainWindow !!!");
            RegisterMainWindow(mw);
        }
    }

    /// <summary>
    /// Re-reads which BankUC is showing by walking the visual tree below the captured BanksUC. It
    /// does not consult the application context's selected bank. If any step of the lookup fails,
    /// the method quietly keeps the old value.
    /// </summary>
    private static void RefreshCurrentBankUC()
    {
        if (_mcpScopedBanksUC == null) return;
        // The tab control is matched by its XAML name. If banksTabs is renamed, the lookup returns
        // null and the whole method does nothing.
        var tabControl = _mcpScopedBanksUC.GetVisualDescendants().OfType<TabControl>().FirstOrDefault(tc => tc.Name == "banksTabs");
        if (tabControl != null)
        {
            // When no tab is selected, SelectedIndex is -1 and no container comes back. A
            // container whose Content is not a BankUC also leaves the field unchanged.
            var selectedContainer = tabControl.ItemContainerGenerator.ContainerFromIndex(tabControl.SelectedIndex) as TabItem;
            if (selectedContainer?.Content is BankUC bankUC)
            {
                _mcpCurrentBankUC = bankUC;
            }
        }
    }

    /// <summary>
    /// Turns a loosely typed option value into a flag. A real bool is returned as is; anything else
    /// goes through ToString and bool.TryParse, which accepts "true" or "False" in any letter case.
    /// Null, "1", "yes" and any other text all give false, so a missing or malformed flag reads as
    /// off.
    /// </summary>
    private static bool ExtractBoolean(object value)
    {
        if ( value is bool boolVal ) return boolVal;
        var str = value?.ToString();
        if( str != null && bool.TryParse(str, out var parsed) ) return parsed;
        return false;
    }

    /// <summary>
    /// Wires every automation key for one window. The generic commands come first, then custom
    /// selection and query handlers that read ApplicationController's context at call time rather
    /// than at registration. Because of this, later changes to banks, shows or windows are seen by
    /// each call.
    /// </summary>
    private static void RegisterMainWindow(MainWindow mw)
    {
        // Maps the public action names to the window's command properties. The property values are
        // read once here, so a command property that is reassigned on the window after
        // registration keeps its old object under that key.
        var commands = new Dictionary<string, ICommand>
        {
            ["new"] = mw.NewCommand,
            ["open"] = mw.OpenCommand,
            ["save"] = mw.SaveCommand,
            ["save_as"] = mw.SaveAsCommand,
            ["import_lss"] = mw.ImportLSSCommand,
            ["export_lss"] = mw.ExportLSSCommand,
            ["undo"] = mw.UndoCommand,
            ["redo"] = mw.RedoCommand,
            ["cut_scene"] = mw.CutSceneCommand,
            ["copy_scene"] = mw.CopySceneCommand,
            ["paste_scene"] = mw.PasteSceneCommand,
            ["add_bank"] = mw.AddBankCommand,
            ["rename_bank"] = mw.RenameBankCommand,
            ["remove_bank"] = mw.RemoveBankCommand,
            ["add_strip_scene"] = mw.AddStripSceneCommand,
            ["add_video_scene"] = mw.AddVideoSceneCommand,
            ["add_multi_scene"] = mw.AddMultiSceneCommand,
            ["remove_scene"] = mw.RemoveSceneCommand,
            ["edit_scene"] = mw.EditSceneCommand,
            ["play_pause_show"] = mw.PlayPauseShowCommand,
            ["play_from_show"] = mw.PlayFromShowCommand,
            ["stop_show"] = mw.StopShowCommand,
            ["add_show"] = mw.AddShowCommand,
            ["rename_show"] = mw.RenameShowCommand,
            ["remove_show"] = mw.RemoveShowCommand,
            ["mapping"] = mw.MappingCommand,
            ["controls"] = mw.ControlsCommand,
            ["scene_start_cmds"] = mw.SceneStartCommandsCommand,
            ["scene_end_cmds"] = mw.SceneEndCommandsCommand,
            ["startup_cmds"] = mw.StartupCommandsCommand,
            ["workspace_settings"] = mw.WorkspaceSettingsCommand,
            ["software_settings"] = mw.SoftwareSettingsCommand,
            ["lss_spi_settings"] = mw.LssSpiSettingsCommand,
            ["background"] = mw.BackgroundCommand,
            ["foreground"] = mw.ForegroundCommand,
            ["export_sd_card"] = mw.ExportToSDCardCommand,
            ["export_scene"] = mw.ExportSceneCommand,
            ["export_bank"] = mw.ExportBankCommand,
            ["export_show"] = mw.ExportShowCommand,
            ["import_scene"] = mw.ImportSceneCommand,
            ["import_bank"] = mw.ImportBankCommand,
            ["import_show"] = mw.ImportShowCommand,
            ["render_video_scene"] = mw.RenderVideoSceneCommand,
            ["render_video_show"] = mw.RenderVideoShowCommand,
            ["remove_unused_scenes"] = mw.RemoveUnusedScenesButtonCommand,
            ["reset"] = mw.ResetCommand,
            ["layout1"] = mw.Layout1Command,
            ["layout2"] = mw.Layout2Command,
            ["layout3"] = mw.Layout3Command,
            ["fullscreen"] = mw.FullscreenLSSCommand,
            ["edit_mode"] = mw.EditModeCommand,
            ["about"] = mw.AboutCommand,
            ["help"] = mw.HelpCommand,
            ["feedback"] = mw.FeedbackCommand
        };
        // Captured before any handler runs so that select_bank and select_show can test it as a
        // gate. Those handlers then fetch the live BanksUC from the context anyway.
        _mcpScopedBanksUC = mw.BanksUC;
        int count = 0;
        int nullCount = 0;

        // Each non-null command gets a parameterless handler. A null property is logged and
        // skipped, so that key is never passed to fzx and the action stays unavailable.
        foreach (KeyValuePair<string, ICommand> kvp in commands)
        {
            string key = kvp.Key;
            ICommand cmd = kvp.Value;
            if (cmd != null)
            {
                count++;
                // Capturing the loop variables key and cmd in locals gives each closure its own
                // command. The handler only posts to the dispatcher, so the caller returns before
                // the command has run.
                CommandRouter.fzw().fzx(key, () => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    // CanExecute is checked on the UI thread at execution time, not at
                    // registration. A command that is disabled when the post runs is silently
                    // ignored and nothing reports this back to the caller.
                    if (cmd.CanExecute(null))
                        cmd.Execute(null);
                }));
            }
            else
            {
                nullCount++;
                Console.WriteLine($"!!! MCP: SKIPPED null command for action '{key}' !!!");
            }
        }

        // Selects a bank tab by index. The default index is 0 when the "bank_index" option is
        // missing. The value goes through ToString and Convert.ToInt32, so the number 2 and the
        // string "2" both work, while "2.5" throws and is logged.
        CommandRouter.fzw().fzx("select_bank", options => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            try
            {
                if (_mcpScopedBanksUC == null) return;
                int bankIndex = 0;
                if (options != null && options.ContainsKey("bank_index"))
                    bankIndex = Convert.ToInt32(options["bank_index"].ToString());

                // The live BanksUC is taken from the context's main window rather than the
                // captured field, so a replaced BanksUC is still reached.
                var banksUC = ApplicationController.GetInstance().Context.MainOpenedWindow.BanksUC;
                if (banksUC == null) return;
                var tabControl = banksUC.GetVisualDescendants().OfType<TabControl>()
                    .FirstOrDefault(tc => tc.Name == "banksTabs");
                if (tabControl == null) return;
                // An index outside the bank list throws here. The catch below logs that and the
                // selection stays unchanged.
                var bank = ApplicationController.GetInstance().Context.WEBanks.BanksReadonly[bankIndex];
                if (bank == null) return;
                // Builds a SelectionChangedEventArgs that reports the bank as the newly added item
                // with nothing removed, and sets its Source to the tab control. The BanksUC
                // handler then sees the same shape of event a user click would raise.
                var selectionEvent = new SelectionChangedEventArgs(SelectingItemsControl.SelectionChangedEvent, Array.Empty<object>(), new[] { bank })
                { Source = tabControl };
                // Calling the handler directly runs the app's own selection logic instead of
                // setting SelectedIndex. Whatever that handler does to the context then happens in
                // the usual way.
                banksUC.banksTabs_SelectionChanged(tabControl, selectionEvent);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: select_bank error: {ex.Message} !!!");
            }
        }));

        // Selects a scene in the currently selected bank by replaying a left mouse press on its
        // list item. The default is index 0 when "scene_index" is absent.
        CommandRouter.fzw().fzx("select_scene", options => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            try
            {
                var context = ApplicationController.GetInstance().Context;
                int sceneIndex = 0;
                if (options != null && options.ContainsKey("scene_index"))
                    sceneIndex = Convert.ToInt32(options["scene_index"].ToString());

                var tabControl = context.MainOpenedWindow.GetVisualDescendants().OfType<TabControl>()
                    .FirstOrDefault(tc => tc.Name == "banksTabs");

                BankUC bankUC = null;
                // The BankUC is matched by reference against context.SelectedBank, so the bank
                // must already be selected, for example by select_bank, before this call can
                // succeed.
                if (tabControl != null)
                    bankUC = tabControl.GetVisualDescendants().OfType<BankUC>().FirstOrDefault(uc => uc.Bank == context.SelectedBank);
                if (bankUC == null) return;
                var scenesListbox = bankUC.FindControl<ListBox>("scenesListbox");

                if (scenesListbox == null) return;

                // ContainerFromIndex returns null for an index with no realized item, such as one
                // beyond the list. In that case the handler returns without any effect or log
                // message.
                var container = scenesListbox.ContainerFromIndex(sceneIndex);
                if (container == null) return;

                // Creates a primary mouse pointer with id 0 and a press event for the left button
                // at local point (0, 0), with timestamp 0 and click count 1. The container is both
                // source and root, so scene_PointerPressed receives the arguments a single click
                // would produce.
                var fakePointer = new Pointer(0, PointerType.Mouse, true);
                var pointerEvent = new PointerPressedEventArgs(
                    container,
                    fakePointer,
                    container,
                    new Point(0, 0),
                    0,
                    new PointerPointProperties(RawInputModifiers.LeftMouseButton, PointerUpdateKind.LeftButtonPressed),
                    KeyModifiers.None,
                    1);

                // The container is passed as sender, so the BankUC handler can tell which scene
                // item was pressed.
                bankUC.scene_PointerPressed(container, pointerEvent);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: select_scene error: {ex.Message} !!!");
            }
        }));

        // Replays the same synthetic left press as select_scene, but with the BankUC itself as
        // sender instead of a scene container. It returns early when no bank is selected.
        CommandRouter.fzw().fzx("unselect_scene", () => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            try
            {
                var context = ApplicationController.GetInstance().Context;
                if (context.SelectedBank == null) return;
                var window = context.MainOpenedWindow;

                var tabControl = window.GetVisualDescendants().OfType<TabControl>()
                    .FirstOrDefault(tc => tc.Name == "banksTabs");
                
                BankUC bankUC = null;
                if (tabControl != null)
                    bankUC = tabControl.GetVisualDescendants().OfType<BankUC>()
                        .FirstOrDefault(uc => uc.Bank == context.SelectedBank);

                var fakePointer = new Pointer(0, PointerType.Mouse, true);
                // Source and root are the BankUC here. The handler receives a press whose sender
                // and source are not any scene item.
                var pointerEvent = new PointerPressedEventArgs(
                    bankUC,
                    fakePointer,
                    bankUC,
                    new Point(0, 0),
                    0,
                    new PointerPointProperties(RawInputModifiers.LeftMouseButton, PointerUpdateKind.LeftButtonPressed),
                    KeyModifiers.None,
                    1);
                // The null-conditional call skips the handler when no BankUC matching the selected
                // bank was found in the tab control.
                bankUC?.scene_PointerPressed(bankUC, pointerEvent);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: unselect_scene error: {ex.Message} !!!");
            }
        }));

        // Mirrors select_bank for the shows tab strip. It reads "show_index" with a default of 0,
        // finds the tab control named showsTabs, and feeds a synthetic SelectionChangedEventArgs
        // into ShowsUC's own handler.
        CommandRouter.fzw().fzx("select_show", options => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            try
            {
                if (_mcpScopedBanksUC == null) return;
                int showIndex = 0;
                if (options != null && options.ContainsKey("show_index"))
                    showIndex = Convert.ToInt32(options["show_index"].ToString());

                var showsUC = ApplicationController.GetInstance().Context.MainOpenedWindow.ShowsUC;
                if (showsUC == null) return;
                var tabControl = showsUC.GetVisualDescendants().OfType<TabControl>()
                    .FirstOrDefault(tc => tc.Name == "showsTabs");
                if (tabControl == null) return;
                // Indexes WEShows.Shows directly. An index past the end throws, and the catch
                // below logs it.
                var shows = ApplicationController.GetInstance().Context.WEShows.Shows[showIndex];
                if (shows == null) return;
                var selectionEvent = new SelectionChangedEventArgs(SelectingItemsControl.SelectionChangedEvent, Array.Empty<object>(), new[] { shows })
                { Source = tabControl };
                showsUC.showsTabs_SelectionChanged(tabControl, selectionEvent);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: select_bank error: {ex.Message} !!!");
            }
        }));

        // Runs on the caller's thread with no dispatcher hop and reads only the bank collection's
        // Count. Failures come back as an "error" entry instead of being thrown.
        CommandRouter.fzw().fzx("get_bank_count", () =>
        {
            try
            {
                var context = ApplicationController.GetInstance().Context;
                int bankCount = context.WEBanks.Banks.Count;
                return new Dictionary<string, object> { ["bank_count"] = bankCount };
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: get_bank_count error: {ex.Message} !!!");
                return new Dictionary<string, object> { ["error"] = ex.Message };
            }
        });

        // Counts scenes in the bank that is selected at the time of the call. With no selected
        // bank it reports 0 rather than an error.
        CommandRouter.fzw().fzx("get_scene_count", () =>
        {
            try
            {
                var context = ApplicationController.GetInstance().Context;
                var bank = context.SelectedBank;
                if ( bank == null )
                    return new Dictionary<string, object> { ["scene_count"] = 0 };
                int sceneCount = bank.Scenes.Count;
                return new Dictionary<string, object> { ["scene_count"] = sceneCount };
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: get_scene_count error: {ex.Message} !!!");
                return new Dictionary<string, object> { ["error"] = ex.Message };
            }
        });

        // Lists banks and their scenes for the option-taking form of the query. The work runs on
        // the UI thread because it walks the visual tree and reads control bounds. The caller
        // blocks until the posted closure sets the completion source, and result is then read from
        // the captured local.
        CommandRouter.fzw().fzx("get_banks_scenes", (Dictionary<string, object> options) =>
        {
            // Every path inside the posted closure, including the early return and the catch,
            // calls SetResult. Without that, the WaitAll below would never return.
            var tcs = new TaskCompletionSource<bool>();
            Dictionary<string, object> result = null;
			
			Avalonia.Threading.Dispatcher.UIThread.Post( () =>
			{
				try
				{
					var context = ApplicationController.GetInstance().Context;
					var mainWindow = context.MainOpenedWindow;
					if ( mainWindow == null )
					{
						result = new Dictionary<string, object> { ["error"] = "MainWindow not found" };
						tcs.SetResult(true);
						return;
					}

					// May be null. The code below then treats the selected bank as having no
					// BankUC, so bounds are skipped and the scene list falls back to names only.
					var tabControl = mainWindow.GetVisualDescendants().OfType<TabControl>()
						.FirstOrDefault(tc => tc.Name == "banksTabs");

					// Both selection indices are found by reference equality in a linear scan.
					// Each stays -1 when nothing is selected or the selected object is not in the
					// list.
					var sel = context.SelectedBank;
					int selectedBankIndex = -1;
					if ( sel != null )
					{
						for ( int i = 0; i < context.WEBanks.Banks.Count; i++ )
						{
							if ( context.WEBanks.Banks[i] == sel )
							{
								selectedBankIndex = i;
								break;
							}
						}
					}

					// Get selected scene
					int selectedSceneIndex = -1;
					if ( context.SelectedScene != null && context.SelectedBank != null )
					{
                        var scenes = context.SelectedBank.Scenes;
						for ( int i = 0; i < scenes.Count; i++ )
						{
							if ( scenes[i] == context.SelectedScene )
							{
								selectedSceneIndex = i;
								break;
							}
						}
					}

					// "all" adds scene lists for every bank, and "bounds" adds pixel rectangles.
					// Both use ExtractBoolean, so a missing, null or unparsable value means false.
					bool getAllBanks = false;
					bool wantBounds = false;
					if ( options != null )
					{
						if ( options.ContainsKey( "all" ) )
						{
							var allVal = options["all"];
							getAllBanks = ExtractBoolean( allVal );
						}
						if ( options.ContainsKey( "bounds" ) )
						{
							var boundsVal = options["bounds"];
							wantBounds = ExtractBoolean( boundsVal );
						}
					}
					var banksList = new List<Dictionary<string, object>>();
					var banks2 = context.WEBanks.Banks;
					for ( int bi = 0; bi < banks2.Count; bi++ )
					{
						var bank = banks2[bi];
						var bankDict = new Dictionary<string, object>
						{
							["index"] = bi,
							["name"] = bank.NameReadonly
						};

						var isSelectedBank = ( bi == selectedBankIndex );
						// Banks that are neither selected nor requested through "all" are reported
						// with only index and name, with no scenes key at all.
						bool shouldShowScenes = getAllBanks || isSelectedBank;
						if ( shouldShowScenes )
						{
							// Only the selected bank can have a realized BankUC in the tab
							// control. Other banks never get one here, which is why bounds are
							// limited to the selected bank.
							var bankUCObj = isSelectedBank && tabControl != null
								? ( tabControl.GetVisualDescendants().OfType<BankUC>().FirstOrDefault(uc => uc.Bank == bank) )
								: null;

							// The bounds branch needs a found BankUC. Without one, the selected
							// bank drops to the names-only branch below even when bounds were
							// requested.
							if ( isSelectedBank && wantBounds && bankUCObj != null )
							{
								// The bank x adds the rounded window-relative offset and the
								// control's layout Left. For example, an offset of 120.7 with Left
								// 4 gives 120 + 4 = 124; each part is truncated on its own.
								var bankPos = bankUCObj.TranslatePoint( new Point(0,0), mainWindow );
								var bankSize = bankUCObj.Bounds;
								var bankBounds = new Dictionary<string, object>
								{
									["x"] = (int)( bankPos?.X ?? 0 ) + (int)bankSize.Left,
									["y"] = (int)( bankPos?.Y ?? 0 ) + (int)bankSize.Top,
									["width"] = (int)bankSize.Width,
									["height"] = (int)bankSize.Height
								};
								bankDict["bounds"] = bankBounds;

								// If this list box is missing, the bank still gets bounds but no
								// scenes key.
								var scenesListbox = bankUCObj.FindControl<ListBox>( "scenesListbox" );
								if ( scenesListbox != null )
								{
									var sceneList = new List<Dictionary<string, object>>();
									var scenesIM = bank.Scenes;
									for ( int si = 0; si < scenesIM.Count; si++ )
									{
										var scene = scenesIM[si];
										var sceneDict = new Dictionary<string, object>
										{
											["index"] = si,
											["name"] = scene.NameReadOnly
										};

										// Scene items that have no container, for example because
										// they are not realized, are listed without a bounds key.
										// Scene x and y come from TranslatePoint alone, without
										// adding Bounds.Left or Top as the bank does.
										var cont = scenesListbox.ContainerFromIndex( si );
										if ( cont != null )
										{
											var contTopLeft = cont.TranslatePoint( new Point(0,0), mainWindow );
											var contSize = cont.Bounds;
											var sceneBounds = new Dictionary<string, object>
											{
												["x"] = (int)( contTopLeft?.X ?? 0 ),
												["y"] = (int)( contTopLeft?.Y ?? 0 ),
												["width"] = (int)contSize.Width,
												["height"] = (int)contSize.Height
											};
											sceneDict["bounds"] = sceneBounds;
										}

										sceneList.Add( sceneDict );
									}
									bankDict["scenes"] = sceneList;
								}
							}
							else if ( isSelectedBank )
							{
								var sceneList = new List<Dictionary<string, object>>();
								var scenesIM = bank.Scenes;
								for ( int si = 0; si < scenesIM.Count; si++ )
								{
									var scene = scenesIM[si];
									sceneList.Add( new Dictionary<string, object>
									{
										["index"] = si,
										["name"] = scene.NameReadOnly
									} );
								}
								bankDict["scenes"] = sceneList;
							}
							else if ( !isSelectedBank )
							{
								var sceneList = new List<Dictionary<string, object>>();
								var scenesIM = bank.Scenes;
								for ( int si = 0; si < scenesIM.Count; si++ )
								{
									var scene = scenesIM[si];
									sceneList.Add( new Dictionary<string, object>
									{
										["index"] = si,
										["name"] = scene.NameReadOnly
									} );
								}
								bankDict["scenes"] = sceneList;
							}
						}

						banksList.Add( bankDict );
					}

					// A failed bank lookup shows up as -1 indices and an empty or partial banks
					// list rather than an error. Only a thrown exception produces an "error"
					// entry.
					result = new Dictionary<string, object>
					{
						["selected_bank_index"] = selectedBankIndex,
						["selected_scene_index"] = selectedSceneIndex,
						["banks"] = banksList
					};

					tcs.SetResult(true);
				}
				catch ( Exception ex )
				{
					Console.WriteLine( $"!!! MCP: get_banks_scenes error: {ex.Message} !!!" );
					result = new Dictionary<string, object> { ["error"] = ex.Message };
					tcs.SetResult(true);
				}
			} );

			// Blocks the calling thread until the UI thread has filled result. If the UI thread is
			// busy, this call waits that long too.
			Task.WaitAll( tcs.Task );
			return result;
		});

        // The parameterless form of get_banks_scenes takes no options. It lists every bank by
        // index and name, and adds scenes only for the selected bank, and only when its BankUC and
        // scenesListbox are both found. It never adds bounds.
        CommandRouter.fzw().fzx("get_banks_scenes", () =>
        {
            var tcs = new TaskCompletionSource<bool>();
            Dictionary<string, object> result = null;

            Dispatcher.UIThread.Post( () =>
            {
                try
                {
                    var context = ApplicationController.GetInstance().Context;
                    var mainWindow = context.MainOpenedWindow;
                    if ( mainWindow == null )
                    {
                        result = new Dictionary<string, object> { ["error"] = "MainWindow not found" };
                        tcs.SetResult(true);
                        return;
                    }

                    var tabControl = mainWindow.GetVisualDescendants().OfType<TabControl>()
                        .FirstOrDefault(tc => tc.Name == "banksTabs");

                    var sel = context.SelectedBank;
                    int selectedBankIndex = -1;
                    if ( sel != null )
                    {
                        for ( int i = 0; i < context.WEBanks.Banks.Count; i++ )
                        {
                            if ( context.WEBanks.Banks[i] == sel )
                            {
                                selectedBankIndex = i;
                                break;
                            }
                        }
                    }

                    int selectedSceneIndex = -1;
                    if ( context.SelectedScene != null && context.SelectedBank != null )
                    {
                        var scenes = context.SelectedBank.Scenes;
                        for ( int i = 0; i < scenes.Count; i++ )
                        {
                            if ( scenes[i] == context.SelectedScene )
                            {
                                selectedSceneIndex = i;
                                break;
                            }
                        }
                    }

                    var banksList = new List<Dictionary<string, object>>();
                    var banks = context.WEBanks.Banks;
                    for ( int bi = 0; bi < banks.Count; bi++ )
                    {
                        var bank = banks[bi];
                        var bankDict = new Dictionary<string, object>
                        {
                            ["index"] = bi,
                            ["name"] = bank.NameReadonly
                        };

                        // Scene names are read from the bank model. The BankUC and list box
                        // lookups only decide whether a scenes key is added at all.
                        if ( bi == selectedBankIndex && tabControl != null )
                        {
                            var bankUCObj = tabControl.GetVisualDescendants().OfType<BankUC>().FirstOrDefault(uc => uc.Bank == bank);
                            if ( bankUCObj != null )
                            {
                                var scenesListbox = bankUCObj.FindControl<ListBox>( "scenesListbox" );
                                if ( scenesListbox != null )
                                {
                                    var sceneList = new List<Dictionary<string, object>>();
                                    var scenesIM = bank.Scenes;
                                    for ( int si = 0; si < scenesIM.Count; si++ )
                                    {
                                        var scene = scenesIM[si];
                                        sceneList.Add( new Dictionary<string, object>
                                        {
                                            ["index"] = si,
                                            ["name"] = scene.NameReadOnly
                                        } );
                                    }
                                    bankDict["scenes"] = sceneList;
                                }
                            }
                        }

                        banksList.Add( bankDict );
                    }

                    result = new Dictionary<string, object>
                    {
                        ["selected_bank_index"] = selectedBankIndex,
                        ["selected_scene_index"] = selectedSceneIndex,
                        ["banks"] = banksList
                    };

                    tcs.SetResult(true);
                }
                catch ( Exception ex )
                {
                    Console.WriteLine( $"!!! MCP: get_banks_scenes error: {ex.Message} !!!" );
                    result = new Dictionary<string, object> { ["error"] = ex.Message };
                    tcs.SetResult(true);
                }
            } );

            Task.WaitAll( tcs.Task );
            return result;
        });

        // Runs ExecuteGetShows on the UI thread and waits for it. SetResult sits after the
        // try/catch, so the waiting caller is released on both success and failure. The full
        // exception, stack included, goes to the console.
        CommandRouter.fzw().fzx("get_shows", (Dictionary<string, object> options) =>
        {
            var tcs = new TaskCompletionSource<bool>();
            Dictionary<string, object> result = null;
            Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    result = ExecuteGetShows( options );
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"!!! MCP: get_shows outer error: {ex} !!!");
                    result = new Dictionary<string, object> { ["error"] = ex.Message };
                }
                tcs.SetResult(true);
            });

            Task.WaitAll( tcs.Task );
            return result;
        });

        // The parameterless form hands the same key to CommandRouter.fzw().fzz with null options
        // and returns what that call returns, so both forms share the body above.
        CommandRouter.fzw().fzx("get_shows", () => { return CommandRouter.fzw().fzz("get_shows", (Dictionary<string, object>)null); });

        // Closes the crash message box, if one is open. CheckAccess avoids blocking the UI thread
        // on its own queue. Off that thread, InvokeAsync at Send priority runs ahead of normal
        // queued work, and GetResult blocks until the close has run or rethrows its exception into
        // the catch.
        CommandRouter.fzw().fzx("close_crash_dialog", () =>
        {
            try
            {
                if ( Dispatcher.UIThread.CheckAccess() )
                {
                    CloseCrashDialogWindow();
                }
                else
                {
                    Dispatcher.UIThread.InvokeAsync( CloseCrashDialogWindow, DispatcherPriority.Send ).GetAwaiter().GetResult();
                }
                Console.WriteLine("!!! MCP: close_crash_dialog executed !!!");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: close_crash_dialog error: {ex.Message} !!!");
            }
        });

        // Runs on the caller's thread. Shutdown of the classic desktop lifetime is tried first,
        // and the process exits with code 0 only when the context has no Desktop.
        CommandRouter.fzw().fzx("quit_app", () =>
        {
            try
            {
                var desktop = ApplicationController.GetInstance().Context.Desktop;
                if (desktop != null)
                {
                    desktop.Shutdown();
                    Console.WriteLine("!!! MCP: quit_app - Shutdown called !!!");
                }
                else
                {
                    Console.WriteLine("!!! MCP: quit_app - Desktop is null, using Environment.Exit !!!");
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: quit_app error: {ex.Message} !!!");
            }
        });

        // Both flags come from static methods on the main window type and are read on the UI
        // thread. The caller blocks until they are gathered.
        CommandRouter.fzw().fzx("is_crash_dialog_open", () =>
        {
            var tcs = new TaskCompletionSource<bool>();
            Dictionary<string, object> result = null;
            Dispatcher.UIThread.Post( () =>
            {
                try
                {
                    bool isOpen = LSS.GUI.MainWindow.MainWindow.IsCrashDialogOpen();
                    bool isInForeground = LSS.GUI.MainWindow.MainWindow.IsCrashDialogInForeground();
                    result = new Dictionary<string, object> { ["crash_dialog_open"] = isOpen, ["crash_dialog_in_foreground"] = isInForeground };
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"!!! MCP: is_crash_dialog_open error: {ex.Message} !!!");
                    result = new Dictionary<string, object> { ["error"] = ex.Message };
                }
                tcs.SetResult(true);
            });

            Task.WaitAll( tcs.Task );
            return result;
        });

        // Reports the type name of the first desktop window whose type is not named MainWindow, in
        // the lifetime's window order. The value is null when no other window is open.
        CommandRouter.fzw().fzx("get_open_dialog_type", () =>
        {
            var tcs = new TaskCompletionSource<bool>();
            Dictionary<string, object> result = null;
            Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    string dialogType = null;
                    var desktop = ApplicationController.GetInstance().Context.Desktop;
                    if (desktop != null)
                    {
                        // The match is on the short type name only, so any window class called
                        // MainWindow, in any namespace, is skipped.
                        foreach (var window in desktop.Windows)
                        {
                            var t = window.GetType().Name;
                            if (t != "MainWindow")
                            {
                                dialogType = t;
                                break;
                            }
                        }
                    }
                    result = new Dictionary<string, object> { ["open_dialog_type"] = dialogType };
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"!!! MCP: get_open_dialog_type error: {ex.Message} !!!");
                    result = new Dictionary<string, object> { ["error"] = ex.Message };
                }
                tcs.SetResult(true);
            });
            Task.WaitAll(tcs.Task);
            return result;
        });

        // Same thread handling as close_crash_dialog, but closes the first non-main window of any
        // kind. Nothing is returned to the caller, and failures are only logged.
        CommandRouter.fzw().fzx("close_dialog", () =>
        {
            try
            {
                if ( Dispatcher.UIThread.CheckAccess() )
                {
                    CloseDialogWindow();
                }
                else
                {
                    Dispatcher.UIThread.InvokeAsync( CloseDialogWindow, DispatcherPriority.Send ).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"!!! MCP: close_dialog error: {ex.Message} !!!");
            }
        });

        // The three pointer keys share HandlePointerAction. Each posts to the UI thread, so a
        // quick down, move and up sequence runs in posting order but after the callers have
        // already returned.
        CommandRouter.fzw().fzx("pointer_down", options => Dispatcher.UIThread.Post(() =>
        {
            HandlePointerAction( "pointer_down", options );
        }));

        CommandRouter.fzw().fzx("pointer_move", options => Dispatcher.UIThread.Post(() =>
        {
            HandlePointerAction( "pointer_move", options );
        }));

        CommandRouter.fzw().fzx("pointer_up", options => Dispatcher.UIThread.Post(() =>
        {
            HandlePointerAction( "pointer_up", options );
        }));

        // Wraps GetMainWindowPosition on the UI thread. The options are passed through, although
        // that method does not read them.
        CommandRouter.fzw().fzx("get_window_position", (Dictionary<string, object> options) =>
        {
            var tcs = new TaskCompletionSource<bool>();
            Dictionary<string, object> result = null;
            Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    result = GetMainWindowPosition( options );
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"!!! MCP: get_window_position error: {ex.Message} !!!");
                    result = new Dictionary<string, object> { ["error"] = ex.Message };
                }
                tcs.SetResult(true);
            });

            Task.WaitAll( tcs.Task );
            return result;
        });

        // Parameterless form: forwards to fzz with null options so that both forms return the same
        // shape.
        CommandRouter.fzw().fzx("get_window_position", () => { return CommandRouter.fzw().fzz("get_window_position", (Dictionary<string, object>)null); });

        Console.WriteLine("!!! MCP: Registering get_controls !!!");
        // Runs ExecuteGetControls on the UI thread. This catch also receives errors thrown before
        // ExecuteGetControls' own try, such as an invalid "type" or "name" pattern, and returns
        // them as an "error" entry.
        CommandRouter.fzw().fzx("get_controls", (Dictionary<string, object> options) =>
        {
            var tcs = new TaskCompletionSource<bool>();
            Dictionary<string, object> result = null;
            Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    result = ExecuteGetControls( options );
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"!!! MCP: get_controls outer error: {ex} !!!");
                    result = new Dictionary<string, object> { ["error"] = ex.Message };
                }
                tcs.SetResult(true);
            });

            Task.WaitAll( tcs.Task );
            return result;
        });

        // Parameterless form of get_controls, forwarded with null options, meaning no filters and
        // no docked window.
        CommandRouter.fzw().fzx("get_controls", () => { return CommandRouter.fzw().fzz("get_controls", (Dictionary<string, object>)null); });
    }

    /// <summary>
    /// Turns window-client coordinates into a real OS mouse event. x and y default to 0, so a call
    /// without options acts at the client origin. A value such as "12.5" fails Convert.ToInt32 and
    /// is logged without sending anything.
    /// </summary>
    private static void HandlePointerAction(string actionType, Dictionary<string, object> options)
    {
        try
        {
            int x = 0, y = 0;
            if (options != null)
            {
                if (options.ContainsKey("x"))
                    x = Convert.ToInt32(options["x"].ToString());
                if (options.ContainsKey("y"))
                    y = Convert.ToInt32(options["y"].ToString());
            }

            var context = ApplicationController.GetInstance().Context;
            if (context.MainOpenedWindow == null) return;
            var window = context.MainOpenedWindow;

            // Activate brings the main window forward first. Injected input goes to whatever is
            // under the screen point, not to this window object.
            window.Activate();
            // PointToScreen maps client units to screen pixels, including scaling. For example, a
            // client origin at screen pixel (300, 200) at scale 1 maps x 100, y 50 to (400, 250).
            var globalPos = window.PointToScreen(new Avalonia.Point(x, y));
            int absX = globalPos.X;
            int absY = globalPos.Y;

            // Any other action string sends nothing, since only the three exact names are checked.
            if (actionType == "pointer_down")
                PointerInjector.SendMouseDown(absX, absY);
            else if (actionType == "pointer_move")
                PointerInjector.SendMouseMove(absX, absY);
            else if (actionType == "pointer_up")
                PointerInjector.SendMouseUp(absX, absY);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"!!! MCP: pointer action error: {ex.Message} !!!");
        }
    }

    /// <summary>
    /// Returns the screen pixel of the main window's client origin, which callers can add to client
    /// coordinates from the other queries. The options argument is not read.
    /// </summary>
    private static Dictionary<string, object> GetMainWindowPosition(Dictionary<string, object> options)
    {
        try
        {
            var context = ApplicationController.GetInstance().Context;
            if (context.MainOpenedWindow == null) return new Dictionary<string, object> { ["error"] = "MainWindow not found" };
            var window = context.MainOpenedWindow;
            var topLeft = window.PointToScreen(new Point(0, 0));
            return new Dictionary<string, object>
            {
                ["x"] = topLeft.X,
                ["y"] = topLeft.Y
            };
        }
        catch (Exception ex)
        {
            Console.WriteLine($"!!! MCP: get_window_position error: {ex.Message} !!!");
            return new Dictionary<string, object> { ["error"] = ex.Message };
        }
    }

    /// <summary>
    /// Collects interactive controls of the most recently opened window, or of the main window when
    /// there is none, grouped by control type. Each entry gives name, id and integer bounds.
    /// Optional regex filters narrow them by type or name, and a "dockedWindow" option limits the
    /// search to one ParentDockWindow with coordinates relative to it.
    /// </summary>
    private static Dictionary<string, object> ExecuteGetControls(Dictionary<string, object> options)
    {
        var context = ApplicationController.GetInstance().Context;
        // LastOpenedWindow takes priority, so an open secondary window is inspected instead of the
        // main window.
        LSSWindow window = context.LastOpenedWindow ?? context.MainOpenedWindow;
        if (window == null)
            return new Dictionary<string, object> { ["error"] = "No window found" };

        var result = new Dictionary<string, object>();
        int totalCount = 0;

        string typeFilter = null;
        string nameFilter = null;
        Regex typeFilterRegex = null;
        Regex nameFilterRegex = null;

        string dockedName = null;

        // Each option is taken with ToString. A null value under a present key throws here, before
        // the try below, and reaches the caller's catch.
        if (options != null)
        {
            if (options.ContainsKey("type"))
                typeFilter = options["type"].ToString();
            if (options.ContainsKey("name"))
                nameFilter = options["name"].ToString();
            if (options.ContainsKey("dockedWindow"))
                dockedName = options["dockedWindow"].ToString();
        }

        // The patterns are unanchored and case-insensitive. For example, "button" matches Button,
        // ToggleButton and RepeatButton, while "^Button$" matches only Button. A pattern that does
        // not compile throws from this constructor.
        typeFilterRegex = null;
        if (!string.IsNullOrEmpty(typeFilter))
            typeFilterRegex = new Regex(typeFilter, RegexOptions.IgnoreCase);

        nameFilterRegex = null;
        if (!string.IsNullOrEmpty(nameFilter))
            nameFilterRegex = new Regex(nameFilter, RegexOptions.IgnoreCase);

        bool getParentDockWindow = !String.IsNullOrEmpty(dockedName) ? true : false;

        ParentDockWindow parentDockWindow = null;
        if (getParentDockWindow)
        {
            // The dock window is found by its Name or its runtime type name, both compared
            // case-insensitively. The first match in visual-tree order wins.
            var parentDockWindows = window.GetVisualDescendants().OfType<ParentDockWindow>().ToList();
            foreach (var adw in parentDockWindows)
            {
                bool nameMatch = (adw.Name ?? "").Equals(dockedName, StringComparison.OrdinalIgnoreCase);
                bool typeMatch = (adw.GetType().Name ?? "").Equals(dockedName, StringComparison.OrdinalIgnoreCase);
                if (nameMatch || typeMatch)
                {
                    parentDockWindow = adw;
                    break;
                }
            }
            // An unknown docked name is an error result rather than an empty list, so the caller
            // can tell a typo from a window with no controls.
            if (parentDockWindow == null)
                return new Dictionary<string, object> { ["error"] = $"Docked window '{dockedName}' not found" };
        }

        try
        {
            var visuals = window.GetVisualDescendants().ToList();
            // In docked mode only the dock window's descendants are scanned. Otherwise the whole
            // window's visual tree, taken once above, is used.
            List<Visual> controlVisuals = getParentDockWindow && parentDockWindow != null ? parentDockWindow.GetVisualDescendants().ToList() : visuals;

            if ( getParentDockWindow && parentDockWindow != null )
            {
                // In Avalonia, ToggleButton derives from Button and CheckBox from ToggleButton. A
                // check box therefore shows up under Button, ToggleButton and CheckBox, each time
                // as a separate entry that also advances totalCount.
                var buttons = controlVisuals.OfType<Button>().Where( b => IsControlMatch( b, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( buttons.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var b in buttons )
                    {
                        // Docked mode measures every position from the dock window's origin, not
                        // the window's. Adding the ParentDockWindow entry's x and y gives window
                        // coordinates.
                        var pos = b.TranslatePoint( new Point( 0, 0 ), parentDockWindow );
                        var bounds = b.Bounds;
                        list.Add( new Dictionary<string, object>
                        {
                            ["type"] = "Button",
                            ["name"] = b.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( b.Name ) ? b.Name : $"Button_{totalCount}",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        } );
                        // totalCount is shared across all control types, so unnamed fallback ids
                        // carry a running number. For example, two unnamed buttons and then an
                        // unnamed check box get Button_0, Button_1 and CheckBox_2.
                        totalCount++;
                    }
                    result["Button"] = list;
                }

                var toggleButtons = controlVisuals.OfType<ToggleButton>().Where( b => IsControlMatch( b, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( toggleButtons.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var tb in toggleButtons )
                    {
                        var pos = tb.TranslatePoint( new Point( 0, 0 ), parentDockWindow );
                        var bounds = tb.Bounds;
                        list.Add( new Dictionary<string, object>
                        {
                            ["type"] = "ToggleButton",
                            ["name"] = tb.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( tb.Name ) ? tb.Name : $"ToggleButton_{totalCount}",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        } );
                        totalCount++;
                    }
                    result["ToggleButton"] = list;
                }

                var checkBoxes = controlVisuals.OfType<CheckBox>().Where( cb => IsControlMatch( cb, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( checkBoxes.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var cb in checkBoxes )
                    {
                        var pos = cb.TranslatePoint( new Point( 0, 0 ), parentDockWindow );
                        var bounds = cb.Bounds;
                        list.Add( new Dictionary<string, object>
                        {
                            ["type"] = "CheckBox",
                            ["name"] = cb.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( cb.Name ) ? cb.Name : $"CheckBox_{totalCount}",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        } );
                        totalCount++;
                    }
                    result["CheckBox"] = list;
                }

                var sliders = controlVisuals.OfType<Slider>().Where( s => IsControlMatch( s, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( sliders.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var s in sliders )
                    {
                        var pos = s.TranslatePoint( new Point( 0, 0 ), parentDockWindow );
                        var bounds = s.Bounds;
                        list.Add( new Dictionary<string, object>
                        {
                            ["type"] = "Slider",
                            ["name"] = s.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( s.Name ) ? s.Name : $"Slider_{totalCount}",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        } );
                        totalCount++;
                    }
                    result["Slider"] = list;
                }

                var lssSliders = controlVisuals.OfType<LSSSlider>().Where( ls => IsControlMatch( ls, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( lssSliders.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var ls in lssSliders )
                    {
                        var pos = ls.TranslatePoint( new Point( 0, 0 ), parentDockWindow );
                        var bounds = ls.Bounds;
                        // The value comes from the inner Slider named "slider". It is 0.0 when
                        // that child is not found, which looks the same as a slider truly at 0.
                        var innerSlider = ls.FindControl<Slider>( "slider" );
                        var sliderValue = innerSlider != null ? innerSlider.Value : 0.0;
                        list.Add( new Dictionary<string, object>
                        {
                            ["type"] = "LSSSlider",
                            ["name"] = ls.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( ls.Name ) ? ls.Name : $"LSSSlider_{totalCount}",
                            ["value"] = sliderValue,
                            ["title"] = ls.Title ?? "",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        } );
                        totalCount++;
                    }
                    result["LSSSlider"] = list;
                }

                var numericUpDowns = controlVisuals.OfType<NumericUpDown>().Where( nud => IsControlMatch( nud, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( numericUpDowns.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var nud in numericUpDowns )
                    {
                        var pos = nud.TranslatePoint( new Point( 0, 0 ), parentDockWindow );
                        var bounds = nud.Bounds;
                        list.Add( new Dictionary<string, object>
                        {
                            ["type"] = "NumericUpDown",
                            ["name"] = nud.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( nud.Name ) ? nud.Name : $"NumericUpDown_{totalCount}",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        } );
                        totalCount++;
                    }
                    result["NumericUpDown"] = list;
                }

                // Text boxes are the only entries that also report their current text, with null
                // given as an empty string.
                var textBoxes = controlVisuals.OfType<TextBox>().Where( tb => IsControlMatch( tb, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( textBoxes.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var tb in textBoxes )
                    {
                        var pos = tb.TranslatePoint( new Point( 0, 0 ), parentDockWindow );
                        var bounds = tb.Bounds;
                        list.Add( new Dictionary<string, object>
                        {
                            ["type"] = "TextBox",
                            ["name"] = tb.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( tb.Name ) ? tb.Name : $"TextBox_{totalCount}",
                            ["text"] = tb.Text ?? "",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        } );
                        totalCount++;
                    }
                    result["TextBox"] = list;
                }

                var comboBoxes = controlVisuals.OfType<ComboBox>().Where( cmb => IsControlMatch( cmb, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( comboBoxes.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var cmb in comboBoxes )
                    {
                        var pos = cmb.TranslatePoint( new Point( 0, 0 ), parentDockWindow );
                        var bounds = cmb.Bounds;
                        list.Add( new Dictionary<string, object>
                        {
                            ["type"] = "ComboBox",
                            ["name"] = cmb.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( cmb.Name ) ? cmb.Name : $"ComboBox_{totalCount}",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        } );
                        totalCount++;
                    }
                    result["ComboBox"] = list;
                }

                // Tab controls nest their own TabItems under "TabItems". The items get header text
                // from GetTabItemHeader but do not advance totalCount, so every unnamed tab inside
                // one control shares the same TabItem_n id.
                var tabControls = controlVisuals.OfType<TabControl>().Where( tc => IsControlMatch( tc, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( tabControls.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var tc in tabControls )
                    {
                        var pos = tc.TranslatePoint( new Point( 0, 0 ), parentDockWindow );
                        var bounds = tc.Bounds;
                        var itemDict = new Dictionary<string, object>
                        {
                            ["type"] = "TabControl",
                            ["name"] = tc.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( tc.Name ) ? tc.Name : $"TabControl_{totalCount}",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        };

                        // Nested tab items are gathered without the type or name filters. Only the
                        // tab control itself must match.
                        var tabItems = tc.GetVisualDescendants().OfType<TabItem>().ToList();
                        if ( tabItems.Count > 0 )
                        {
                            var tabList = new List<Dictionary<string, object>>();
                            foreach ( var ti in tabItems )
                            {
                                var tpos = ti.TranslatePoint( new Point( 0, 0 ), parentDockWindow );
                                var tbounds = ti.Bounds;
                                tabList.Add( new Dictionary<string, object>
                                {
                                    ["type"] = "TabItem",
                                    ["name"] = ti.Name ?? "",
                                    ["header"] = GetTabItemHeader( ti ),
                                    ["id"] = !String.IsNullOrEmpty( ti.Name ) ? ti.Name : $"TabItem_{totalCount}",
                                    ["bounds"] = new Dictionary<string, object>
                                    {
                                        ["x"] = (int)( tpos?.X ?? 0 ),
                                        ["y"] = (int)( tpos?.Y ?? 0 ),
                                        ["width"] = (int)tbounds.Width,
                                        ["height"] = (int)tbounds.Height
                                    }
                                } );
                            }
                            itemDict["TabItems"] = tabList;
                        }

                        list.Add( itemDict );
                        totalCount++;
                    }
                    result["TabControl"] = list;

                    // Filtered tab items are also listed flat under "TabItem", but only when at
                    // least one TabControl matched. A tab item can therefore appear both nested
                    // and flat.
                    var standaloneTabItems = controlVisuals.OfType<TabItem>().Where( ti => IsControlMatch( ti, typeFilterRegex, nameFilterRegex ) ).ToList();
                    if (standaloneTabItems.Count > 0)
                    {
                        var tabList = new List<Dictionary<string, object>>();
                        foreach (var ti in standaloneTabItems)
                        {
                            var tpos = ti.TranslatePoint(new Point(0, 0), parentDockWindow);
                            var tbounds = ti.Bounds;
                            tabList.Add(new Dictionary<string, object>
                            {
                                ["type"] = "TabItem",
                                ["name"] = ti.Name ?? "",
                                ["header"] = GetTabItemHeader(ti),
                                ["id"] = !String.IsNullOrEmpty(ti.Name) ? ti.Name : $"TabItem_{totalCount}",
                                ["bounds"] = new Dictionary<string, object>
                                {
                                    ["x"] = (int)(tpos?.X ?? 0),
                                    ["y"] = (int)(tpos?.Y ?? 0),
                                    ["width"] = (int)tbounds.Width,
                                    ["height"] = (int)tbounds.Height
                                }
                            });
                        }
                        result["TabItem"] = tabList;
                    }
                }

                // Docked mode always adds one ParentDockWindow dictionary positioned relative to
                // the inspected window. It ignores the filters and is not counted in "total".
                var wndBounds = parentDockWindow.Bounds;

                var wndPos = parentDockWindow.TranslatePoint( new Point( 0, 0 ), window );
				result["ParentDockWindow"] = new Dictionary<string, object>
				{
					["type"] = "ParentDockWindow",
					["name"] = parentDockWindow.Name ?? "",
					["id"] = !String.IsNullOrEmpty( parentDockWindow.Name ) ? parentDockWindow.Name : $"ParentDockWindow_{totalCount}",
					["bounds"] = new Dictionary<string, object>
					{
						["x"] = (int)( wndPos?.X ?? 0 ),
						["y"] = (int)( wndPos?.Y ?? 0 ),
						["width"] = (int)wndBounds.Width,
						["height"] = (int)wndBounds.Height
					}
				};
            }
            else
            {
                // The non-docked branch repeats the same per-type collection over the whole
                // window, with every position relative to that window.
                var buttons = visuals.OfType<Button>().Where( b => IsControlMatch( b, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( buttons.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var b in buttons )
                    {
                        var pos = b.TranslatePoint( new Point( 0, 0 ), window );
                        var bounds = b.Bounds;
                        list.Add( new Dictionary<string, object>
                        {
                            ["type"] = "Button",
                            ["name"] = b.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( b.Name ) ? b.Name : $"Button_{totalCount}",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        } );
                        totalCount++;
                    }
                    result["Button"] = list;
                }

                var toggleButtons = visuals.OfType<ToggleButton>().Where( b => IsControlMatch( b, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( toggleButtons.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var tb in toggleButtons )
                    {
                        var pos = tb.TranslatePoint( new Point( 0, 0 ), window );
                        var bounds = tb.Bounds;
                        list.Add( new Dictionary<string, object>
                        {
                            ["type"] = "ToggleButton",
                            ["name"] = tb.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( tb.Name ) ? tb.Name : $"ToggleButton_{totalCount}",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        } );
                        totalCount++;
                    }
                    result["ToggleButton"] = list;
                }

                var checkBoxes = visuals.OfType<CheckBox>().Where( cb => IsControlMatch( cb, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( checkBoxes.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var cb in checkBoxes )
                    {
                        var pos = cb.TranslatePoint( new Point( 0, 0 ), window );
                        var bounds = cb.Bounds;
                        list.Add( new Dictionary<string, object>
                        {
                            ["type"] = "CheckBox",
                            ["name"] = cb.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( cb.Name ) ? cb.Name : $"CheckBox_{totalCount}",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        } );
                        totalCount++;
                    }
                    result["CheckBox"] = list;
                }

                var sliders = visuals.OfType<Slider>().Where( s => IsControlMatch( s, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( sliders.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var s in sliders )
                    {
                        var pos = s.TranslatePoint( new Point( 0, 0 ), window );
                        var bounds = s.Bounds;
                        list.Add( new Dictionary<string, object>
                        {
                            ["type"] = "Slider",
                            ["name"] = s.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( s.Name ) ? s.Name : $"Slider_{totalCount}",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        } );
                        totalCount++;
                    }
                    result["Slider"] = list;
                }

                var lssSliders = visuals.OfType<LSSSlider>().Where( ls => IsControlMatch( ls, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( lssSliders.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var ls in lssSliders )
                    {
                        var pos = ls.TranslatePoint( new Point( 0, 0 ), window );
                        var bounds = ls.Bounds;
                        var innerSlider = ls.FindControl<Slider>( "slider" );
                        var sliderValue = innerSlider != null ? innerSlider.Value : 0.0;
                        list.Add( new Dictionary<string, object>
                        {
                            ["type"] = "LSSSlider",
                            ["name"] = ls.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( ls.Name ) ? ls.Name : $"LSSSlider_{totalCount}",
                            ["value"] = sliderValue,
                            ["title"] = ls.Title ?? "",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        } );
                        totalCount++;
                    }
                    result["LSSSlider"] = list;
                }

                var numericUpDowns = visuals.OfType<NumericUpDown>().Where( nud => IsControlMatch( nud, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( numericUpDowns.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var nud in numericUpDowns )
                    {
                        var pos = nud.TranslatePoint( new Point( 0, 0 ), window );
                        var bounds = nud.Bounds;
                        list.Add( new Dictionary<string, object>
                        {
                            ["type"] = "NumericUpDown",
                            ["name"] = nud.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( nud.Name ) ? nud.Name : $"NumericUpDown_{totalCount}",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        } );
                        totalCount++;
                    }
                    result["NumericUpDown"] = list;
                }

                var textBoxes = visuals.OfType<TextBox>().Where( tb => IsControlMatch( tb, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( textBoxes.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var tb in textBoxes )
                    {
                        var pos = tb.TranslatePoint( new Point( 0, 0 ), window );
                        var bounds = tb.Bounds;
                        list.Add( new Dictionary<string, object>
                        {
                            ["type"] = "TextBox",
                            ["name"] = tb.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( tb.Name ) ? tb.Name : $"TextBox_{totalCount}",
                            ["text"] = tb.Text ?? "",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        } );
                        totalCount++;
                    }
                    result["TextBox"] = list;
                }

                var comboBoxes = visuals.OfType<ComboBox>().Where( cmb => IsControlMatch( cmb, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( comboBoxes.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var cmb in comboBoxes )
                    {
                        var pos = cmb.TranslatePoint( new Point( 0, 0 ), window );
                        var bounds = cmb.Bounds;
                        list.Add( new Dictionary<string, object>
                        {
                            ["type"] = "ComboBox",
                            ["name"] = cmb.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( cmb.Name ) ? cmb.Name : $"ComboBox_{totalCount}",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        } );
                        totalCount++;
                    }
                    result["ComboBox"] = list;
                }

                // Same tab rules as the docked branch: nested items are unfiltered and uncounted,
                // and the flat TabItem list depends on a matching TabControl.
                var tabControls = visuals.OfType<TabControl>().Where( tc => IsControlMatch( tc, typeFilterRegex, nameFilterRegex ) ).ToList();
                if ( tabControls.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var tc in tabControls )
                    {
                        var pos = tc.TranslatePoint( new Point( 0, 0 ), window );
                        var bounds = tc.Bounds;
                        var itemDict = new Dictionary<string, object>
                        {
                            ["type"] = "TabControl",
                            ["name"] = tc.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( tc.Name ) ? tc.Name : $"TabControl_{totalCount}",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        };

                        var tabItems = tc.GetVisualDescendants().OfType<TabItem>().ToList();
                        if ( tabItems.Count > 0 )
                        {
                            var tabList = new List<Dictionary<string, object>>();
                            foreach ( var ti in tabItems )
                            {
                                var tpos = ti.TranslatePoint( new Point( 0, 0 ), window );
                                var tbounds = ti.Bounds;
                                tabList.Add( new Dictionary<string, object>
                                {
                                    ["type"] = "TabItem",
                                    ["name"] = ti.Name ?? "",
                                    ["header"] = GetTabItemHeader( ti ),
                                    ["id"] = !String.IsNullOrEmpty( ti.Name ) ? ti.Name : $"TabItem_{totalCount}",
                                    ["bounds"] = new Dictionary<string, object>
                                    {
                                        ["x"] = (int)( tpos?.X ?? 0 ),
                                        ["y"] = (int)( tpos?.Y ?? 0 ),
                                        ["width"] = (int)tbounds.Width,
                                        ["height"] = (int)tbounds.Height
                                    }
                                } );
                            }
                            itemDict["TabItems"] = tabList;
                        }

                        list.Add( itemDict );
                        totalCount++;
                    }
                    result["TabControl"] = list;

                    var standaloneTabItems = visuals.OfType<TabItem>().Where( ti => IsControlMatch( ti, typeFilterRegex, nameFilterRegex ) ).ToList();
                    if (standaloneTabItems.Count > 0)
                    {
                        var tabList = new List<Dictionary<string, object>>();
                        foreach (var ti in standaloneTabItems)
                        {
                            var tpos = ti.TranslatePoint(new Point(0, 0), window);
                            var tbounds = ti.Bounds;
                            tabList.Add(new Dictionary<string, object>
                            {
                                ["type"] = "TabItem",
                                ["name"] = ti.Name ?? "",
                                ["header"] = GetTabItemHeader(ti),
                                ["id"] = !String.IsNullOrEmpty(ti.Name) ? ti.Name : $"TabItem_{totalCount}",
                                ["bounds"] = new Dictionary<string, object>
                                {
                                    ["x"] = (int)(tpos?.X ?? 0),
                                    ["y"] = (int)(tpos?.Y ?? 0),
                                    ["width"] = (int)tbounds.Width,
                                    ["height"] = (int)tbounds.Height
                                }
                            });
                        }
                        result["TabItem"] = tabList;
                    }
                }

                // Outside docked mode, every ParentDockWindow is listed regardless of the filters
                // and each one advances totalCount. Callers can then pick one for a later
                // "dockedWindow" query.
                var parentDockWindows = visuals.OfType<ParentDockWindow>().ToList();
                if ( parentDockWindows.Count > 0 )
                {
                    var list = new List<Dictionary<string, object>>();
                    foreach ( var pdw in parentDockWindows )
                    {
                        var pos = pdw.TranslatePoint( new Point( 0, 0 ), window );
                        var bounds = pdw.Bounds;
                        list.Add( new Dictionary<string, object>
                        {
                            ["type"] = "ParentDockWindow",
                            ["name"] = pdw.Name ?? "",
                            ["id"] = !String.IsNullOrEmpty( pdw.Name ) ? pdw.Name : $"ParentDockWindow_{totalCount}",
                            ["bounds"] = new Dictionary<string, object>
                            {
                                ["x"] = (int)( pos?.X ?? 0 ),
                                ["y"] = (int)( pos?.Y ?? 0 ),
                                ["width"] = (int)bounds.Width,
                                ["height"] = (int)bounds.Height
                            }
                        } );
                        totalCount++;
                    }
                    result["ParentDockWindow"] = list;
                }
            }

            // "total" counts the top-level entries added above. Nested and flat tab items are
            // excluded, and so is the single docked ParentDockWindow entry.
            result["total"] = totalCount;
        }
        catch (Exception itemEx)
        {
            // Errors raised while reading controls return the message and stack trace. Groups
            // built before the failure are discarded.
            Console.WriteLine($"!!! MCP: ExecuteGetControls error: {itemEx} !!!");
            return new Dictionary<string, object> { ["error"] = itemEx.Message, ["stacktrace"] = itemEx.StackTrace ?? "" };
        }

        return result;
    }

    /// <summary>
    /// Describes every show with its timeline view. Each show's TimelineUC supplies a viewport
    /// dictionary through GetTimelineViewport, and the pieces the caller asked for are copied out.
    /// Bounds are included only when the "bounds" option is true. Shows without a timeline are
    /// skipped, but they keep their original index in the list.
    /// </summary>
    private static Dictionary<string, object> ExecuteGetShows( Dictionary<string, object> options )
    {
        Dictionary<string, object> result = null;
        var context = ApplicationController.GetInstance().Context;
        var shows = context.WEShows;
        // The selected show index is read from the context, not from the tab control, and reported
        // unchanged.
        int selShowIndex = context.SelShowIndex;

        var showsList = new List<object>();

        // Every track's width is taken from the first TimelineUC's main panel. A width of 0,
        // meaning no main window, no timeline control or no panel, leaves width out of the track
        // bounds.
        int panelWidth = 0;
        if ( context.MainOpenedWindow != null )
        {
            var timelineUCs = context.MainOpenedWindow.GetVisualDescendants().OfType<TimelineUC>().ToList();
            if ( timelineUCs.Count > 0 )
            {
                var firstTimelineUC = timelineUCs[0];
                if ( firstTimelineUC.MainPanel != null )
                    panelWidth = (int)firstTimelineUC.MainPanel.Bounds.Width;
            }
        }

        for ( int si = 0; si < shows.Count; si++ )
        {
            var show = shows.Shows[si];
            if ( show == null || show.Timeline == null )
                continue;

            var timeline = show.Timeline;

            // A show whose timeline has no TimelineUC reference is listed with only index and
            // name.
            var timelineUC = context.GetTimelineUCReferenceFromTimeline(timeline);
            bool getBounds = false;
            // Computed again on every iteration from the same options, so it has the same value
            // for every show.
            if ( options != null && options.ContainsKey( "bounds" ) )
            {
                var boundsVal = options["bounds"];
                getBounds = ExtractBoolean( boundsVal );
            }

            var showDict = new Dictionary<string, object>
            {
                ["index"] = si,
                ["name"] = show.Name
            };

            if ( timelineUC != null )
            {
                var viewportInfo = timelineUC.GetTimelineViewport(timeline);

                if ( viewportInfo.ContainsKey( "viewport" ) )
                {
                    var vp = viewportInfo["viewport"] as Dictionary<string, object>;
                    // Panel rectangles are copied only when bounds were requested. Main panel
                    // bounds become the show's own "bounds", and top and left panels are nested
                    // under their own "bounds" keys.
                    if ( vp != null && getBounds )
                    {
                        if ( vp["main_panel"] is Dictionary<string, object> mpDict )
                        {
                            showDict["bounds"] = mpDict;
                        }
                        if ( vp["top_panel"] is Dictionary<string, object> tpDict )
                        {
                            showDict["top_panel"] = new Dictionary<string, object> { ["bounds"] = tpDict };
                        }
                        if ( vp["left_panel"] is Dictionary<string, object> lpDict )
                        {
                            showDict["left_panel"] = new Dictionary<string, object> { ["bounds"] = lpDict };
                        }
                    }
                    // time_pos, visible_start_time and zoom form the base metadata. Matching keys
                    // from a separate "metadata" entry later replace these values.
                    var meta = new Dictionary<string, object>();
                    if ( vp.ContainsKey( "time_pos" ) )
                        meta["time_pos"] = vp["time_pos"];
                    if ( vp.ContainsKey( "visible_start_time" ) )
                        meta["visible_start_time"] = vp["visible_start_time"];
                    if ( vp.ContainsKey( "zoom" ) )
                        meta["zoom"] = vp["zoom"];
                    showDict["metadata"] = meta;
                }

                // Tracks may come back as a List<object>, a list of dictionaries or any other
                // enumerable. All three are normalized to List<object>, and items that are not
                // dictionaries are dropped below.
                if ( viewportInfo.ContainsKey( "tracks" ) )
                {
                    var tracksItem = viewportInfo["tracks"];
                    List<object> tracksList = null;
                    if ( tracksItem is List<object> lo )
                        tracksList = lo;
                    else if ( tracksItem is List<Dictionary<string, object>> ld )
                        tracksList = ld.Cast<object>().ToList();
                    else
                    {
                        var enumerable = tracksItem as System.Collections.IEnumerable;
                        if ( enumerable != null )
                        {
                            tracksList = new List<object>();
                            foreach ( var it in enumerable )
                                tracksList.Add( it );
                        }
                    }

                    if ( tracksList != null )
                    {
                        var trackInfos = new List<object>();
                        foreach ( var item in tracksList )
                        {
                            var trackDict = item as Dictionary<string, object>;
                            if ( trackDict == null ) continue;

                            var infoDict = new Dictionary<string, object>();
                            // Both branches copy index and event_count. The bounds branch also
                            // builds a rectangle at x 0 from the track's y_start and height, with
                            // the shared panel width.
                            if ( getBounds )
                            {
                                var bounds = new Dictionary<string, object>();
                                bounds["x"] = 0;
                                if ( trackDict.ContainsKey( "y_start" ) )
                                    bounds["y"] = trackDict["y_start"];
                                if ( panelWidth > 0 )
                                    bounds["width"] = panelWidth;
                                if ( trackDict.ContainsKey( "height" ) )
                                    bounds["height"] = trackDict["height"];

                                if ( bounds.Count > 0 )
                                    infoDict["bounds"] = bounds;

                                if ( trackDict.ContainsKey( "index" ) )
                                    infoDict["index"] = trackDict["index"];
                                if ( trackDict.ContainsKey( "event_count" ) )
                                    infoDict["event_count"] = trackDict["event_count"];
                            }
                            else
                            {
                                if ( trackDict.ContainsKey( "index" ) )
                                    infoDict["index"] = trackDict["index"];
                                if ( trackDict.ContainsKey( "event_count" ) )
                                    infoDict["event_count"] = trackDict["event_count"];
                            }
                            trackInfos.Add( infoDict );
                        }
                        showDict["tracks"] = trackInfos;
                    }
                }

                // Events come keyed by strings. Only keys of the form "scene:<n>,bank:<m>" give
                // scene and bank indices; other events contribute just their bounds, or an empty
                // dictionary when bounds were not requested.
                if ( viewportInfo.ContainsKey( "events" ) )
                {
                    var eventsDict = viewportInfo["events"] as Dictionary<string, object>;
                    if ( eventsDict != null )
                    {
                        var eventList = new List<object>();
                        foreach ( var kvp in eventsDict )
                        {
                            var eventInfo = kvp.Value as Dictionary<string, object>;
                            if ( eventInfo == null ) continue;

                            var evtDict = new Dictionary<string, object>();
                            var eventKey = kvp.Key;

                            if ( eventKey.StartsWith( "scene:" ) && eventKey.Contains( ",bank:" ) )
                            {
                                // Both markers are six characters long. For "scene:3,bank:1",
                                // IndexOf gives 7, so scenePart is Substring(6, 1) = "3" and
                                // bankPart is Substring(13) = "1". Parts that do not parse as
                                // integers leave that index out.
                                var scenePart = eventKey.Substring( 6, eventKey.IndexOf( ",bank:" ) - 6 );
                                var bankPart = eventKey.Substring( eventKey.IndexOf( ",bank:" ) + 6 );

                                int sceneIndex;
                                if (int.TryParse(scenePart.ToString(), out sceneIndex))
                                    evtDict["scene_index"] = sceneIndex;
                                int bankIndex;
                                if (int.TryParse(bankPart.ToString(), out bankIndex))
                                    evtDict["bank_index"] = bankIndex;
                            }

                            if ( getBounds )
                            {
                                var bounds = new Dictionary<string, object>();
                                if ( eventInfo.ContainsKey( "x" ) ) bounds["x"] = eventInfo["x"];
                                if ( eventInfo.ContainsKey( "y" ) ) bounds["y"] = eventInfo["y"];
                                if ( eventInfo.ContainsKey( "width" ) ) bounds["width"] = eventInfo["width"];
                                if ( eventInfo.ContainsKey( "height" ) ) bounds["height"] = eventInfo["height"];

                                if ( bounds.Count > 0 )
                                    evtDict["bounds"] = bounds;
                            }

                            eventList.Add( evtDict );
                        }
                        showDict["events"] = eventList;
                    }
                }

                // Merges the viewport's own metadata into the base dictionary. Its keys override
                // time_pos, visible_start_time or zoom when they share a name.
                if ( viewportInfo.ContainsKey( "metadata" ) )
                {
                    var mdDict = viewportInfo["metadata"] as Dictionary<string, object>;
                    if ( mdDict != null )
                    {
                        var meta = (showDict["metadata"] as Dictionary<string, object>) ?? new Dictionary<string, object>();
                        foreach ( var kvp in mdDict )
                        {
                            meta[kvp.Key] = kvp.Value;
                        }
                        showDict["metadata"] = meta;
                    }
                }
            }

            showsList.Add( showDict );
        }

        // A show list with skipped shows has gaps in its index values, which still refer to
        // positions in WEShows.
        result = new Dictionary<string, object>
        {
            ["selected_show_index"] = selShowIndex,
            ["shows"] = showsList
        };

        return result;
    }

    /// <summary>
    /// The type pattern is matched against the runtime class name and the name pattern against
    /// Name, with null read as empty text. A null regex means no filter, so with both null every
    /// control passes.
    /// </summary>
    private static bool IsControlMatch(Control c, Regex typeRegex, Regex nameRegex)
    {
        if (typeRegex != null && !typeRegex.IsMatch(c.GetType().Name))
            return false;
        if (nameRegex != null && !nameRegex.IsMatch(c.Name ?? ""))
            return false;
        return true;
    }

    /// <summary>
    /// A TextBlock header gives its text, a string header is returned as is, and any other header
    /// uses ToString. Null gives an empty string.
    /// </summary>
    private static string GetTabItemHeader(TabItem ti)
    {
        if (ti.Header is TextBlock tb)
            return tb.Text ?? "";
        if (ti.Header is string s)
            return s;
        return ti.Header?.ToString() ?? "";
    }

	/// <summary>
	/// Finds the crash dialog among the desktop windows and closes it. It returns without doing
	/// anything outside a classic desktop lifetime.
	/// </summary>
	internal static void CloseCrashDialogWindow()
	{
		var app = Avalonia.Application.Current;
		if (app?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
			return;

		// ToArray copies the window list first, because closing a window changes the live
		// collection during enumeration.
		foreach (var window in desktop.Windows.ToArray())
		{
			var fullName = window.GetType().FullName ?? string.Empty;
			var title = window.Title ?? string.Empty;
			// A window counts as the crash dialog when its full type name contains "MsBox", in any
			// letter case, or its title is exactly "Application crashed".
			var looksLikeDialog = fullName.Contains("MsBox", StringComparison.OrdinalIgnoreCase) ||
				title == "Application crashed";

			if (looksLikeDialog)
			{
				// A message-box view gets the No result before closing, so whoever is waiting on
				// the box receives an answer instead of none. Other matching windows are closed
				// directly.
				if (window.Content is MsBox.Avalonia.Base.IFullApi<MsBox.Avalonia.Enums.ButtonResult> api)
				{
					api.SetButtonResult(MsBox.Avalonia.Enums.ButtonResult.No);
					api.Close();
				}
				else
				{
					window.Close();
				}
				// Only the first match is closed. Stacked dialogs need one call each.
				return;
			}
		}
	}

    /// <summary>
    /// Closes one secondary window, the first in the desktop's list whose type name is not
    /// MainWindow. Nothing happens when the context has no desktop or only the main window is open.
    /// </summary>
    internal static void CloseDialogWindow()
    {
        var desktop = ApplicationController.GetInstance().Context.Desktop;
        if (desktop == null) return;

        // The list is copied before Close so that the loop is not iterating the collection it
        // changes.
        foreach (var window in desktop.Windows.ToArray())
        {
            var name = window.GetType().Name;
            if (name == "MainWindow") continue;
            window.Close();
            Console.WriteLine($"!!! MCP: close_dialog - closed {name} !!!");
            return;
        }
    }
}

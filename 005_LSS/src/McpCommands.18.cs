/*
 * Serves MCP requests that read or change the running application. The CommandDispatcher part
 * answers queries such as the scene count, progress bar and dialog status, and it closes dialogs
 * or the whole app. Queries that touch UI objects are handed to InvokeOnUiThread, or forwarded by
 * name to MessageBus, while pointer-style updates are posted to the Avalonia UI thread without
 * waiting. Each small sealed class holds an Arguments dictionary and turns it into one application
 * command through ApplicationHost.ExecuteCommand. Arguments are read by key from their ToString()
 * form, with a default when the key or the whole map is absent. Each command handler catches and
 * logs its own exceptions.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using LSS.Commands.Controls.MIDIs;
using LSS.Data.Controls;
using LSS.GUI.NewDesign.Mapping;
using System;
using System.Collections.Generic;
using System.Drawing;

/// <summary>
/// Обработчики команд MCP для управления приложением
/// </summary>
public static partial class McpCommands
{
    private sealed partial class CommandDispatcher
    {
        /// <summary>
        /// Получить количество сцен в текущем банке
        /// </summary>
        internal Dictionary<string, object> GetSceneCount()
        {
            // Any exception while reading the host or the bank is caught below and becomes an
            // "error" entry instead of reaching the MCP caller.
            try
            {
                MainViewModel context = ApplicationHost.GetInstance().Context;
                // With no selected bank the count is reported as 0, so a caller cannot tell "no
                // bank selected" from a bank with no scenes.
                bool flag = context.SelectedBank == null;
                Dictionary<string, object> result;
                if (flag)
                {
                    result = new Dictionary<string, object>
                    {
                        { "scene_count", 0 }
                    };
                }
                else
                {
                    // Counts the scenes of the selected bank at call time; for example, a bank
                    // holding three scenes yields {"scene_count": 3}.
                    int count = context.SelectedBank.Scenes.Count;
                    result = new Dictionary<string, object>
                    {
                        { "scene_count", count }
                    };
                }
                return result;
            }
            catch (Exception ex)
            {
                // The error path logs to the console and returns the one-key dictionary {"error":
                // message}; callers detect failure by that key, not by an exception.
                Console.WriteLine("!!! MCP: get_scene_count error: " + ex.Message + " !!!");
                return new Dictionary<string, object>
                {
                    { "error", ex.Message }
                };
            }
        }

        /// <summary>
        /// Получить состояние прогресс-бара
        /// </summary>
        internal Dictionary<string, object> GetProgressState()
        {
            try
            {
                // Reads the ProgressBar from the main view model directly, without going through
                // the UI dispatcher.
                LSS.GUI.Tools.ProgressBar pb = ApplicationHost.GetInstance().Context.ProgressBar;
                // Copies five progress-bar properties into a flat dictionary under snake_case
                // keys, using the values current at read time.
                Dictionary<string, object> result2 = new Dictionary<string, object>();
                result2.Add("is_active", pb.IsActive);
                result2.Add("title", pb.Title);
                result2.Add("main_title", pb.MainTitle);
                result2.Add("progress", pb.LoadingProgress);
                result2.Add("progress_title", pb.LoadingProgressTitle);
                return result2;
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: get_progress error: " + ex.Message + " !!!");
                return new Dictionary<string, object>
                {
                    { "error", ex.Message }
                };
            }
        }

        /// <summary>
        /// Wraps the arguments in a GetBanksScenesHandler and passes its Execute method to
        /// InvokeOnUiThread, returning that call's dictionary unchanged. The other Dispatch methods
        /// repeat this pattern (create handler, set Arguments, invoke) with different handler
        /// classes.
        /// </summary>
        internal Dictionary<string, object> DispatchQuery(Dictionary<string, object> arguments)
        {
            GetBanksScenesHandler handler = new GetBanksScenesHandler();
            handler.Arguments = arguments;
            return McpCommands.InvokeOnUiThread(new Func<Dictionary<string, object>>(handler.Execute));
        }

        /// <summary>
        /// Проверить, является ли вкладка вкладкой банков
        /// </summary>
        internal bool IsBanksTab(TabControl tabControl)
        {
            // Ordinal, case-sensitive comparison of the control's Name with "banksTabs"; a null
            // Name gives false, while a null tabControl throws.
            return tabControl.Name == "banksTabs";
        }

        internal Dictionary<string, object> DispatchBankQuery(Dictionary<string, object> arguments)
        {
            // Same create-handler-then-invoke pattern as DispatchQuery, with
            // ArgumentsCopier.GetArguments as the delegate.
            ArgumentsCopier handler = new ArgumentsCopier();
            handler.Arguments = arguments;
            return McpCommands.InvokeOnUiThread(new Func<Dictionary<string, object>>(handler.GetArguments));
        }

        /// <summary>
        /// Получить список шоу
        /// </summary>
        internal Dictionary<string, object> GetShows()
        {
            // Sends the named query "get_shows" with a null argument to the MessageBus instance
            // and returns its dictionary as is. The other MessageBus-based Get methods differ only
            // in the query name.
            return MessageBus.GetInstance().Query("get_shows", null);
        }

        internal Dictionary<string, object> DispatchWindowQuery(Dictionary<string, object> arguments)
        {
            ArgumentsCopier3 handler = new ArgumentsCopier3();
            handler.Arguments = arguments;
            return McpCommands.InvokeOnUiThread(new Func<Dictionary<string, object>>(handler.CopyArguments));
        }

        /// <summary>
        /// Получить кадры превью
        /// </summary>
        internal Dictionary<string, object> GetPreviewFrames()
        {
            return MessageBus.GetInstance().Query("get_preview_frames", null);
        }

        internal Dictionary<string, object> DispatchPreviewQuery(Dictionary<string, object> arguments)
        {
            ArgumentCloner handler = new ArgumentCloner();
            handler.Arguments = arguments;
            return McpCommands.InvokeOnUiThread(new Func<Dictionary<string, object>>(handler.CloneArguments));
        }

        /// <summary>
        /// Получить информацию о canvas превью
        /// </summary>
        internal Dictionary<string, object> GetCanvasPreview()
        {
            return MessageBus.GetInstance().Query("get_canvas_preview", null);
        }

        internal Dictionary<string, object> DispatchCanvasQuery(Dictionary<string, object> arguments)
        {
            ArgumentsCopierThree handler = new ArgumentsCopierThree();
            handler.Arguments = arguments;
            return McpCommands.InvokeOnUiThread(new Func<Dictionary<string, object>>(handler.CopyArguments));
        }

        /// <summary>
        /// Получить превью анимации ленты
        /// </summary>
        internal Dictionary<string, object> GetStripAnimationPreview()
        {
            return MessageBus.GetInstance().Query("get_strip_animation_preview", null);
        }

        internal Dictionary<string, object> DispatchStripQuery(Dictionary<string, object> arguments)
        {
            ArgumentsCopierOne handler = new ArgumentsCopierOne();
            handler.Arguments = arguments;
            return McpCommands.InvokeOnUiThread(new Func<Dictionary<string, object>>(handler.CopyArguments));
        }

        /// <summary>
        /// Получить превью библиотечной анимации
        /// </summary>
        internal Dictionary<string, object> GetLibraryAnimationPreview()
        {
            return MessageBus.GetInstance().Query("get_library_animation_preview", null);
        }

        internal Dictionary<string, object> DispatchLibraryQuery(Dictionary<string, object> arguments)
        {
            // Unlike the other Dispatch methods, this handler receives the map through a Source
            // field, and its Copy method is the delegate passed on.
            ArgumentsCopier2 handler = new ArgumentsCopier2();
            handler.Source = arguments;
            return McpCommands.InvokeOnUiThread(new Func<Dictionary<string, object>>(handler.Copy));
        }

        /// <summary>
        /// Сделать скриншот главного окна
        /// </summary>
        internal Dictionary<string, object> GetScreenshot()
        {
            return MessageBus.GetInstance().Query("get_screenshot", null);
        }

        /// <summary>
        /// Закрыть диалог обработки ошибки (если открыт)
        /// </summary>
        internal void CloseCrashDialog()
        {
            try
            {
                // CheckAccess is true on the UI thread. In that case the message boxes are closed
                // directly, which avoids the UI thread blocking on work it would itself have to
                // run.
                bool flag = Dispatcher.UIThread.CheckAccess();
                if (flag)
                {
                    McpCommands.CloseMessageBoxes();
                }
                else
                {
                    // From any other thread, the close is queued at Send priority, and
                    // GetAwaiter().GetResult() blocks the caller until the UI thread has run it.
                    // The success line below is therefore written only after the close has
                    // completed.
                    Dispatcher.UIThread.InvokeAsync(new Action(McpCommands.CloseMessageBoxes), DispatcherPriority.Send).GetAwaiter().GetResult();
                }
                Console.WriteLine("!!! MCP: close_crash_dialog executed !!!");
            }
            catch (Exception ex)
            {
                // Failures are only logged, including ones raised inside CloseMessageBoxes and
                // rethrown through GetResult; the caller gets no signal.
                Console.WriteLine("!!! MCP: close_crash_dialog error: " + ex.Message + " !!!");
            }
        }

        /// <summary>
        /// Закрыть приложение
        /// </summary>
        internal void QuitApp()
        {
            try
            {
                IClassicDesktopStyleApplicationLifetime desktop = ApplicationHost.GetInstance().Context.Desktop;
                bool flag = desktop != null;
                if (flag)
                {
                    // Asks the Avalonia desktop lifetime to shut down with exit code 0; the log
                    // line after it runs once the call returns.
                    desktop.Shutdown(0);
                    Console.WriteLine("!!! MCP: quit_app - Shutdown called !!!");
                }
                else
                {
                    Console.WriteLine("!!! MCP: quit_app - Desktop is null, using Environment.Exit !!!");
                    // With no desktop lifetime there is nothing to shut down, so the process ends
                    // at once with exit code 0, and nothing after this line runs.
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: quit_app error: " + ex.Message + " !!!");
            }
        }

        /// <summary>
        /// Получить статус диалога ошибки
        /// </summary>
        internal Dictionary<string, object> GetCrashDialogState()
        {
            // The delegate to ReadCrashDialogState is created on the first call and stored in
            // CrashDialogStateCache, so later calls reuse that instance instead of allocating a
            // new one.
            Func<Dictionary<string, object>> func = CrashDialogStateCache;
            if (func == null)
            {
                func = new Func<Dictionary<string, object>>(Instance.ReadCrashDialogState);
                CrashDialogStateCache = func;
            }
            return McpCommands.InvokeOnUiThread(func);
        }

        internal Dictionary<string, object> ReadCrashDialogState()
        {
            // Both flags come from static MainWindow queries, and the result has the keys
            // crash_dialog_open and crash_dialog_in_foreground.
            bool flag = LSS.GUI.MainWindow.MainWindow.IsCrashDialogOpen();
            bool flag2 = LSS.GUI.MainWindow.MainWindow.IsCrashDialogInForeground();
            return new Dictionary<string, object>
            {
                { "crash_dialog_open", flag },
                { "crash_dialog_in_foreground", flag2 }
            };
        }

        /// <summary>
        /// Получить имя открытого диалогового окна
        /// </summary>
        internal Dictionary<string, object> GetOpenDialogType()
        {
            // Same one-time delegate caching as GetCrashDialogState, kept in OpenDialogTypeCache.
            Func<Dictionary<string, object>> func = OpenDialogTypeCache;
            if (func == null)
            {
                func = new Func<Dictionary<string, object>>(Instance.ReadOpenDialogType);
                OpenDialogTypeCache = func;
            }
            return McpCommands.InvokeOnUiThread(func);
        }

        internal Dictionary<string, object> ReadOpenDialogType()
        {
            IClassicDesktopStyleApplicationLifetime desktop = ApplicationHost.GetInstance().Context.Desktop;
            // text stays null when there is no desktop lifetime or every open window is the main
            // one, so "open_dialog_type" may be null in the result.
            string text = null;
            bool flag = desktop != null;
            if (flag)
            {
                foreach (Window window in desktop.Windows)
                {
                    // Compares the runtime type's short name, so any window whose class is not
                    // named exactly "MainWindow" counts as a dialog. Only the first one in
                    // desktop.Windows order is reported: with MainWindow, SettingsWindow and
                    // AboutWindow open, the result is "SettingsWindow".
                    string name = window.GetType().Name;
                    bool flag2 = name != "MainWindow";
                    if (flag2)
                    {
                        text = name;
                        break;
                    }
                }
            }
            return new Dictionary<string, object>
            {
                { "open_dialog_type", text }
            };
        }

        /// <summary>
        /// Закрыть все окна, кроме главного
        /// </summary>
        internal void CloseDialog()
        {
            try
            {
                // Same thread handling as CloseCrashDialog: a direct call on the UI thread,
                // otherwise a blocking Send-priority invoke. No success line is logged here.
                bool flag = Dispatcher.UIThread.CheckAccess();
                if (flag)
                {
                    McpCommands.CloseNonMainWindows();
                }
                else
                {
                    Dispatcher.UIThread.InvokeAsync(new Action(McpCommands.CloseNonMainWindows), DispatcherPriority.Send).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: close_dialog error: " + ex.Message + " !!!");
            }
        }

        /// <summary>
        /// Post queues handler.Execute on the UI thread and returns immediately, so the caller
        /// neither waits for it nor sees an exception it throws. PostStateUpdate and
        /// PostSettingsUpdate follow the same fire-and-forget pattern.
        /// </summary>
        internal void PostLayoutUpdate(Dictionary<string, object> arguments)
        {
            PointerDownCommand handler = new PointerDownCommand();
            handler.Arguments = arguments;
            Dispatcher.UIThread.Post(new Action(handler.Execute));
        }

        internal void PostStateUpdate(Dictionary<string, object> arguments)
        {
            PointerMoveHandler handler = new PointerMoveHandler();
            handler.Arguments = arguments;
            // Queued the same way as PostLayoutUpdate, with a PointerMoveHandler carrying the
            // arguments.
            Dispatcher.UIThread.Post(new Action(handler.Execute));
        }

        internal void PostSettingsUpdate(Dictionary<string, object> arguments)
        {
            PointerUpCommand handler = new PointerUpCommand();
            handler.Arguments = arguments;
            // Queued the same way, with a PointerUpCommand carrying the arguments.
            Dispatcher.UIThread.Post(new Action(handler.Execute));
        }

        internal Dictionary<string, object> DispatchPositionQuery(Dictionary<string, object> arguments)
        {
            ArgumentSnapshot handler = new ArgumentSnapshot();
            handler.Arguments = arguments;
            return McpCommands.InvokeOnUiThread(new Func<Dictionary<string, object>>(handler.SnapshotArguments));
        }

        /// <summary>
        /// Получить положение окна
        /// </summary>
        internal Dictionary<string, object> GetWindowPosition()
        {
            return MessageBus.GetInstance().Query("get_window_position", null);
        }

        internal Dictionary<string, object> DispatchControlsQuery(Dictionary<string, object> arguments)
        {
            ArgumentsCopierTwo handler = new ArgumentsCopierTwo();
            handler.Arguments = arguments;
            return McpCommands.InvokeOnUiThread(new Func<Dictionary<string, object>>(handler.CopyArguments));
        }

        /// <summary>
        /// Получить список элементов управления
        /// </summary>
        internal Dictionary<string, object> GetControls()
        {
            return MessageBus.GetInstance().Query("get_controls", null);
        }
    }

    /// <summary>
    /// The caller sets Arguments before AddMidiSpecialCommand runs; the method reads the map once
    /// and issues a single AddMIDISpecialCommand.
    /// </summary>
    private sealed class MidiSpecialCommandHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// Добавить специальную MIDI команду
        /// </summary>
        internal void AddMidiSpecialCommand()
        {
            try
            {
                // Defaults used when a key or the whole map is missing: channel 1, number 1,
                // parameter 64, condition "greater", enabled true.
                int num = 1;
                int num2 = 1;
                int num3 = 64;
                string text = "greater";
                bool flag = true;
                bool flag2 = Arguments != null;
                if (flag2)
                {
                    bool flag3 = Arguments.ContainsKey("channel");
                    if (flag3)
                    {
                        // Each number is converted from its ToString() form, so 5, 5L and "5" all
                        // give 5. "5.5" or a null value throws, ending in the catch below with
                        // nothing added.
                        num = Convert.ToInt32(Arguments["channel"].ToString());
                    }
                    bool flag4 = Arguments.ContainsKey("number");
                    if (flag4)
                    {
                        num2 = Convert.ToInt32(Arguments["number"].ToString());
                    }
                    bool flag5 = Arguments.ContainsKey("parameter");
                    if (flag5)
                    {
                        num3 = Convert.ToInt32(Arguments["parameter"].ToString());
                    }
                    bool flag6 = Arguments.ContainsKey("condition");
                    if (flag6)
                    {
                        text = Arguments["condition"].ToString();
                    }
                    bool flag7 = Arguments.ContainsKey("is_enabled");
                    if (flag7)
                    {
                        flag = McpCommands.ParseBoolean(Arguments["is_enabled"]);
                    }
                }
                ControlCondition controlCondition;
                // Matching is case-insensitive: "LESS" gives Less, "Equal" gives Equal, and any
                // other text falls back to Greater rather than failing.
                string a = text.ToLowerInvariant();
                bool flag8 = a == "less";
                if (flag8)
                {
                    controlCondition = ControlCondition.Less;
                }
                else
                {
                    bool flag9 = a == "equal";
                    if (flag9)
                    {
                        controlCondition = ControlCondition.Equal;
                    }
                    else
                    {
                        controlCondition = ControlCondition.Greater;
                    }
                }
                ControlRegistry webcontrols = ApplicationHost.GetInstance().Context.WEControls;
                // Index 0 of MIDI.SupportedCommands must exist; the binding receives what Clone
                // returns rather than the list entry itself.
                CommandBase2 supportedCommand = webcontrols.MIDI.SupportedCommands[0].Clone();
                // For example, {"channel": 2, "number": 7} with no other keys yields
                // ChannelNumber(2, 7), enabled true, Greater and parameter 64.
                ControlBinding command = new ControlBinding(new ChannelNumber(num, num2), flag, controlCondition, num3, supportedCommand);
                // ExecuteCommand runs while holding the LockManager write lock, and the using
                // block releases the lock even if the command throws.
                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new AddMIDISpecialCommand(command), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: add_midi_special_command command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Turns a "mode" text argument into a MappingDeviceDetailMode and issues a
    /// SelectDetailModeAction for it.
    /// </summary>
    private sealed class CommandPayload202
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// Установить режим подробной информации устройства ('ethernet', 'analog', 'dmx' или 'artnet')
        /// </summary>
        internal void SelectDeviceDetailMode()
        {
            try
            {
                // A missing map or "mode" key selects "ethernet"; the text is lowercased below, so
                // "DMX" and "dmx" match the same branch.
                string text = ((Arguments != null && Arguments.ContainsKey("mode")) ? Arguments["mode"].ToString() : "ethernet");
                MappingDeviceDetailMode mode;
                string a = text.ToLowerInvariant();
                bool flag = a == "dmx";
                if (flag)
                {
                    mode = MappingDeviceDetailMode.Dmx;
                }
                else
                {
                    bool flag2 = a == "analog";
                    if (flag2)
                    {
                        mode = MappingDeviceDetailMode.Dmx;
                    }
                    else
                    {
                        // Both "artnet" and "art-net" select ArtNet; any unrecognised text selects
                        // Ethernet instead of raising an error.
                        bool flag3 = a == "artnet" || a == "art-net";
                        if (flag3)
                        {
                            mode = MappingDeviceDetailMode.ArtNet;
                        }
                        else
                        {
                            mode = MappingDeviceDetailMode.Ethernet;
                        }
                    }
                }
                // This command is issued without taking the LockManager write lock.
                ApplicationHost.GetInstance().ExecuteCommand(new SelectDetailModeAction(mode), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: select_device_detail_mode command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Reads two integer addresses and issues one MoveDmxItemCommand under the write lock.
    /// </summary>
    private sealed class CommandPayload61
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// Переместить DMX элемент на новый адрес
        /// </summary>
        internal void MoveDmxItem()
        {
            try
            {
                // Both addresses default to 0 when absent, so a call with no arguments issues a
                // move from 0 to 0.
                int num = 0;
                int num2 = 0;
                bool flag = Arguments != null;
                if (flag)
                {
                    bool flag2 = Arguments.ContainsKey("address");
                    if (flag2)
                    {
                        num = Convert.ToInt32(Arguments["address"].ToString());
                    }
                    bool flag3 = Arguments.ContainsKey("new_address");
                    if (flag3)
                    {
                        num2 = Convert.ToInt32(Arguments["new_address"].ToString());
                    }
                }
                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    ApplicationHost.GetInstance().ExecuteCommand(new MoveDmxItemCommand(num, num2), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: move_dmx_item command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Builds a SceneEffect from an explicit scene, the selected scene or nothing at all, and
    /// inserts it into the selected show's timeline.
    /// </summary>
    private sealed class TimelineInsertEffectHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// Вставить эффект на timeline
        /// </summary>
        internal void TimelineInsertEffect()
        {
            try
            {
                int num = (Arguments != null && Arguments.ContainsKey("line")) ? Convert.ToInt32(Arguments["line"].ToString()) : 0;
                long num2 = (Arguments != null && Arguments.ContainsKey("time")) ? Convert.ToInt64(Arguments["time"].ToString()) : 0L;
                long num3 = (Arguments != null && Arguments.ContainsKey("duration")) ? Convert.ToInt64(Arguments["duration"].ToString()) : 1000L;
                // -1 marks scene_index and bank_index as not given; update_timeline_duration
                // defaults to true.
                int num4 = -1;
                int num5 = -1;
                bool flag = true;
                bool flag2 = Arguments != null;
                if (flag2)
                {
                    bool flag3 = Arguments.ContainsKey("scene_index");
                    if (flag3)
                    {
                        num4 = Convert.ToInt32(Arguments["scene_index"].ToString());
                    }
                    bool flag4 = Arguments.ContainsKey("bank_index");
                    if (flag4)
                    {
                        num5 = Convert.ToInt32(Arguments["bank_index"].ToString());
                    }
                    bool flag5 = Arguments.ContainsKey("update_timeline_duration");
                    if (flag5)
                    {
                        flag = McpCommands.ParseBoolean(Arguments["update_timeline_duration"]);
                    }
                }
                MainViewModel context = ApplicationHost.GetInstance().Context;
                Timeline mappingLogicFromViewModel = McpCommands.GetSelectedShowTimeline(context);
                bool flag6 = mappingLogicFromViewModel == null;
                // Without a timeline for the selected show, the method returns silently, with no
                // command and no log line.
                if (!flag6)
                {
                    ShowSelection mappingLogic;
                    bool mappingLogic2 = Timeline.izn(out mappingLogic, mappingLogicFromViewModel);
                    // The insert only proceeds when Timeline.izn returns true; the ShowSelection
                    // it outputs is the insert target.
                    if (mappingLogic2)
                    {
                        SceneEffect sceneEffect;
                        // The explicit lookup needs both indexes to be non-negative. For example,
                        // scene_index 2 with bank_index absent skips the lookup and falls back to
                        // the selected scene.
                        bool flag7 = num4 >= 0 && num5 >= 0;
                        if (flag7)
                        {
                            // SceneKey takes the scene index first and the bank index second. When
                            // kbc finds no scene, an empty SceneEffect is inserted instead of
                            // failing.
                            Scene x = context.WEBanks.kbc(new SceneKey(num4, num5));
                            sceneEffect = ((x != null) ? new SceneEffect(x) : new SceneEffect());
                        }
                        else
                        {
                            // With no indexes given, the selected scene is used; with no scene
                            // selected either, an empty SceneEffect is used.
                            bool flag8 = context.SelectedScene != null;
                            if (flag8)
                            {
                                sceneEffect = new SceneEffect(context.SelectedScene);
                            }
                            else
                            {
                                sceneEffect = new SceneEffect();
                            }
                        }
                        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                        {
                            ApplicationHost.GetInstance().ExecuteCommand(new InsertEffectsAction(mappingLogic, sceneEffect, num, num2, num3, flag), ActionKind.None, true, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: timeline_insert_effect command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Moves one grid line to new end points by issuing a ChangeGridAction for its index.
    /// </summary>
    private sealed class ChangeGridHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// Изменить grid линию вручную
        /// </summary>
        internal void ChangeGrid()
        {
            try
            {
                // Defaults describe a line from (0,0) to (100,100) at grid index 0. The
                // coordinates are parsed from their string form with Convert.ToSingle, which
                // follows the current culture's number format.
                int num = (Arguments != null && Arguments.ContainsKey("grid_index")) ? Convert.ToInt32(Arguments["grid_index"].ToString()) : 0;
                float num2 = (Arguments != null && Arguments.ContainsKey("x1")) ? Convert.ToSingle(Arguments["x1"].ToString()) : 0f;
                float num3 = (Arguments != null && Arguments.ContainsKey("y1")) ? Convert.ToSingle(Arguments["y1"].ToString()) : 0f;
                float num4 = (Arguments != null && Arguments.ContainsKey("x2")) ? Convert.ToSingle(Arguments["x2"].ToString()) : 100f;
                float num5 = (Arguments != null && Arguments.ContainsKey("y2")) ? Convert.ToSingle(Arguments["y2"].ToString()) : 100f;
                // The bounds check, the clone and the command all happen inside the same write
                // lock.
                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                {
                    MainViewModel context = ApplicationHost.GetInstance().Context;
                    GridCollection wegrids = context.WEGrids;
                    // An out-of-range index, such as 5 when there are five grids, or any negative
                    // index, ends the method silently with no command issued.
                    bool flag = num < 0 || num >= wegrids.Grids.Count;
                    if (!flag)
                    {
                        // The new points are set on the object returned by Clone, not on the list
                        // entry. That object is handed to ChangeGridAction together with the
                        // index.
                        AnnotationElement gridLine = wegrids.Grids[num].Clone();
                        gridLine.StartPt = new PointF(num2, num3);
                        gridLine.EndPt = new PointF(num4, num5);
                        ApplicationHost.GetInstance().ExecuteCommand(new ChangeGridAction(num, gridLine), ActionKind.None, true, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_grid command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Issues one ChangeDemoMaxDuration command built from a demo index and a duration.
    /// </summary>
    private sealed class ChangeDemoMaxDurationHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// Изменить максимальную длительность демо
        /// </summary>
        internal void ChangeDemoMaxDuration()
        {
            try
            {
                // Both values default to 0, and no range check or lock is applied before the
                // command runs.
                int num = (Arguments != null && Arguments.ContainsKey("demo_index")) ? Convert.ToInt32(Arguments["demo_index"].ToString()) : 0;
                long num2 = (Arguments != null && Arguments.ContainsKey("duration")) ? Convert.ToInt64(Arguments["duration"].ToString()) : 0L;
                ApplicationHost.GetInstance().ExecuteCommand(new LSS.Commands.Controls.Demos.ChangeDemoMaxDuration(num, num2), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: change_demo_max_duration command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Removes a selection group by index through RemoveSelectionGroupAction.
    /// </summary>
    private sealed class CommandPayload47
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// Удалить группу выделения
        /// </summary>
        internal void RemoveSelectionGroup()
        {
            try
            {
                // group_index defaults to 0, so a call without arguments targets index 0; no lock
                // is taken.
                int num = (Arguments != null && Arguments.ContainsKey("group_index")) ? Convert.ToInt32(Arguments["group_index"].ToString()) : 0;
                ApplicationHost.GetInstance().ExecuteCommand(new RemoveSelectionGroupAction(num), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: remove_selection_group command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Hides a library group by index through a HideLibraryGroup command.
    /// </summary>
    private sealed class CommandPayload58
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// Скрыть библиотечную группу
        /// </summary>
        internal void HideLibGroup()
        {
            try
            {
                // group_index defaults to 0 when absent; the index is passed on without a bounds
                // check.
                int num = (Arguments != null && Arguments.ContainsKey("group_index")) ? Convert.ToInt32(Arguments["group_index"].ToString()) : 0;
                ApplicationHost.GetInstance().ExecuteCommand(new HideLibraryGroup(num), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: hide_lib_group command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Sends a brightness value to BrightnessCommand.
    /// </summary>
    private sealed class CommandPayload342
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// Изменить значение яркости
        /// </summary>
        internal void SetLiveBrightness()
        {
            try
            {
                // value defaults to 0.0 and is passed on without clamping. It is parsed from its
                // string form, so "0.5" follows the current culture's decimal separator.
                double num = (Arguments != null && Arguments.ContainsKey("value")) ? Convert.ToDouble(Arguments["value"].ToString()) : 0.0;
                ApplicationHost.GetInstance().ExecuteCommand(new BrightnessCommand(num), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: set_live_brightness command error: " + ex.Message + " !!!");
            }
        }
    }

    /// <summary>
    /// Replaces the start points of one graph on a timeline event's effect with x, y pairs from the
    /// "points" argument.
    /// </summary>
    private sealed class GraphChangePointsHandler
    {
        public Dictionary<string, object> Arguments;

        /// <summary>
        /// Изменить точки графа события: 'event_address', 'graph_address', 'points' (x, y попарно)
        /// </summary>
        internal void GraphChangePoints()
        {
            try
            {
                // An event_address of -1 means "use the selected event's effect"; graph_address
                // defaults to 0.
                int num = -1;
                int num2 = 0;
                bool flag = Arguments != null;
                if (flag)
                {
                    bool flag2 = Arguments.ContainsKey("event_address");
                    if (flag2)
                    {
                        num = Convert.ToInt32(Arguments["event_address"].ToString());
                    }
                    bool flag3 = Arguments.ContainsKey("graph_address");
                    if (flag3)
                    {
                        num2 = Convert.ToInt32(Arguments["graph_address"].ToString());
                    }
                }
                List<double> list = new List<double>();
                bool flag4 = Arguments != null;
                if (flag4)
                {
                    bool flag5 = Arguments.ContainsKey("points");
                    if (flag5)
                    {
                        // ParseNumberList supplies the flat x, y sequence; without "points" the
                        // list stays empty.
                        list = McpCommands.ParseNumberList(Arguments["points"]);
                    }
                }
                MainViewModel context = ApplicationHost.GetInstance().Context;
                Timeline mappingLogicFromViewModel = McpCommands.GetSelectedShowTimeline(context);
                bool flag6 = mappingLogicFromViewModel == null;
                // Without a timeline for the selected show, the method returns silently.
                if (!flag6)
                {
                    ShowSelection mappingLogic;
                    bool mappingLogic2 = Timeline.izn(out mappingLogic, mappingLogicFromViewModel);
                    if (mappingLogic2)
                    {
                        EffectBase controlsEffect = null;
                        bool flag7 = num >= 0;
                        // A non-negative event_address picks the event through Timeline.izl. If
                        // there is no event there, the effect stays null and the method ends
                        // below.
                        if (flag7)
                        {
                            TimelineEvent timelineEvent = Timeline.izl(mappingLogic, num);
                            controlsEffect = ((timelineEvent != null) ? timelineEvent.Effect : null);
                        }
                        else
                        {
                            controlsEffect = McpCommands.GetSelectedEventEffect(context, mappingLogicFromViewModel);
                        }
                        bool flag8 = controlsEffect == null;
                        if (!flag8)
                        {
                            // A null result from GetGraphAt for the requested graph index ends the
                            // method without a command.
                            TimeGraphEffect timeGraphEffect = controlsEffect.GetGraphAt(num2);
                            bool flag9 = timeGraphEffect == null;
                            if (!flag9)
                            {
                                // The handle uses the given event index, or 0 when event_address
                                // was not supplied.
                                ShowHandle webcontrolAddress = new ShowHandle(mappingLogic, (num >= 0) ? num : 0);
                                ChannelSlot obj = new ChannelSlot(webcontrolAddress, num2);
                                // The cast expects CreateCopy to return a TimeGraph; any other
                                // type throws InvalidCastException, which lands in the catch
                                // block. The edits below are made on this copy.
                                TimeGraph timeGraph = (TimeGraph)timeGraphEffect.CreateCopy();
                                // With an empty list, the command is still issued, carrying an
                                // unmodified copy of the graph.
                                bool flag10 = list.Count > 0;
                                if (flag10)
                                {
                                    // Values are consumed in pairs, each setting the start point
                                    // at index i/2. For [10, 20, 30, 40, 50], point 0 becomes (10,
                                    // 20), point 1 becomes (30, 40), and the unpaired 50 is
                                    // ignored.
                                    for (int i = 0; i + 1 < list.Count; i += 2)
                                    {
                                        double num3 = list[i];
                                        double num4 = list[i + 1];
                                        timeGraph.SetStartPoint(i / 2, new Avalonia.Point(num3, num4));
                                    }
                                }
                                // The write lock is held only around ExecuteCommand; reading the
                                // timeline and building the copy happen outside it.
                                using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                                {
                                    ApplicationHost.GetInstance().ExecuteCommand(new ChangeGraphPointsCommand(obj, timeGraph), ActionKind.None, true, false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: graph_change_points command error: " + ex.Message + " !!!");
            }
        }
    }

    private sealed partial class ReservedHandler
    {
        /// <summary>
        /// Argument map for this handler; nothing in this part of the class reads it.
        /// </summary>
        public Dictionary<string, object> Arguments;
    }
}

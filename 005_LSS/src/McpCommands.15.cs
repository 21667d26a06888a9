/*
 * Implements handlers for the MCP command dispatcher that change the strip scene or video scene
 * open for edit, the first SD card, selected curves, network mappings, the workspace and the
 * running show, all through ApplicationHost.ExecuteCommand. Two patterns appear.
 * ApplyLibraryAnimation and SetVideoSceneDuration validate their arguments and execute directly in
 * the caller, throwing on bad input. The Post*, Handle* and DispatchCommand methods instead queue
 * work on Avalonia's UI thread and return at once. The queued handlers defined here mostly take
 * LockManager's write lock around ExecuteCommand, and they catch exceptions and write them to the
 * console.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Threading;
using LSS.Data.Scenes.StripScene;
using LSS.GUI.SDCards;
using LSS.GUI.StripEditor;
using FenbeRa.SystemUtils;

public static partial class McpCommands
{
    private sealed partial class CommandDispatcher
    {
        // format=apply_library_animation
        /// <summary>
        /// Applies a library animation as new content to strip <c>strip_index</c>
        /// of the strip scene open for edit.
        /// Group: name if given, otherwise group_index.
        /// Animation: name if given within the group, otherwise animation_index.
        /// </summary>
        internal void ApplyLibraryAnimation(Dictionary<string, object> data)
        {
            // These defaults apply to keys that are absent from data. Group index 0 and animation
            // index 0 pick the first entries, and strip 0 the first strip, when neither a name nor
            // an index is passed.
            int libraryGroupIndex = 0;
            int libraryAnimationIndex = 0;
            int stripIndex = 0;
            // An empty name means the lookup goes by index. Any non-empty name takes precedence
            // over the matching index, even when that index is also present.
            string libraryGroupName = "";
            string libraryAnimationName = "";
            if (data != null)
            {
                // Each numeric value is turned into text and then parsed, so "3" and 3 both give
                // 3. A non-numeric value throws FormatException, and a null value throws
                // NullReferenceException from ToString. Both reach the caller, because nothing in
                // this method catches them.
                if (data.ContainsKey("group_index"))
                    libraryGroupIndex = Convert.ToInt32(data["group_index"].ToString());
                if (data.ContainsKey("animation_index"))
                    libraryAnimationIndex = Convert.ToInt32(data["animation_index"].ToString());
                if (data.ContainsKey("group_name"))
                    libraryGroupName = data["group_name"].ToString();
                if (data.ContainsKey("animation_name"))
                    libraryAnimationName = data["animation_name"].ToString();
                if (data.ContainsKey("strip_index"))
                    stripIndex = Convert.ToInt32(data["strip_index"].ToString());
            }

            // Context is read on the calling thread, not through Dispatcher.UIThread.Post as the
            // handlers further down do.
            MainViewModel context = ApplicationHost.GetInstance().Context;
            AnimationLibrary2 lib = context.Library;
            if (lib == null)
                throw new Exception("apply_library_animation: no animation library loaded");

            EffectGroup? group = null;
            // When a name is given, the index is ignored entirely. A name that matches no group
            // leaves group null and throws below, even if group_index would have been valid. The
            // match uses string ==, so it is case-sensitive, and the first equal Name wins.
            if (!string.IsNullOrEmpty(libraryGroupName))
            {
                foreach (EffectGroup g in lib.Groups)
                {
                    if (g.Name == libraryGroupName)
                    {
                        group = g;
                        break;
                    }
                }
            }
            else if (libraryGroupIndex >= 0 && libraryGroupIndex < lib.Groups.Count)
            {
                group = lib.Groups[libraryGroupIndex];
            }
            if (group == null)
                throw new Exception($"apply_library_animation: library group not found (group_index {libraryGroupIndex}, group_name '{libraryGroupName}')");

            StripSceneEntry? anim = null;
            // Same precedence as for groups: a non-empty animation_name goes to
            // group.FindAnimation and animation_index is not consulted.
            if (!string.IsNullOrEmpty(libraryAnimationName))
                anim = group.FindAnimation(libraryAnimationName);
            else if (libraryAnimationIndex >= 0 && libraryAnimationIndex < group.Animations.Count)
                anim = group.Animations[libraryAnimationIndex];
            if (anim == null)
                throw new Exception($"apply_library_animation: animation not found in group '{group.Name}' (animation_index {libraryAnimationIndex}, animation_name '{libraryAnimationName}')");

            // A SceneIndexValue below 0 is rejected here, before WEStrips is used as the target
            // scene and before sceneAddr goes into the StripAddress below.
            SceneKey sceneAddr = context.SceneForEditAddr;
            if (sceneAddr.SceneIndexValue < 0)
                throw new Exception("apply_library_animation: no strip scene open for edit (open_strip_scene_window first)");

            LedStripCollection scene = context.WEStrips;
            // Example: with 4 strips, strip_index 4 fails because Count 4 <= 4, while 0 to 3 pass.
            // A negative index fails on the first test.
            if (stripIndex < 0 || scene.LEDStrips.Count <= stripIndex)
                throw new Exception($"apply_library_animation: strip_index {stripIndex} out of range (count {scene.LEDStrips.Count})");

            LedStrip strip = scene.LEDStrips[stripIndex];

            // analog on a digital strip -> convert; digital on analog is not possible
            StripAnimation srcAnim = anim.Animation;
            StripAnimation applied;
            // There are three outcomes. An analog source on a digital strip is converted with
            // ConvertToDigital. A digital source on an analog strip is refused. Every other
            // pairing, including matching kinds, takes srcAnim.Clone().
            if (srcAnim.IsAnalog && strip.IsDigital)
                applied = ((AnalogAnim)srcAnim).ConvertToDigital();
            else if (srcAnim.IsDigital && strip.IsAnalog)
                throw new Exception("apply_library_animation: digital animation cannot be applied to an analog strip");
            else
                applied = srcAnim.Clone();

            // The write lock is held only while the command executes. All lookups and validation
            // above run outside it, so the strip count is checked before the lock is taken.
            using (LockManager.Instance.WriteLock())
            {
                // One MultiCommand2 named "Add animation for strip" holds three steps in order. It
                // clears the animation point selection (-1), clears the frame selection
                // (Unassigned), and then replaces the animation at the StripAddress built from the
                // edited scene and strip_index.
                ApplicationHost.GetInstance().ExecuteCommand(
                    new MultiCommand2(new SelectAnimPointAction(-1), new SelectAnimFrameAction(StripFrameKey.Unassigned),
                        new ChangeStripSceneAnimAction(new StripAddress(sceneAddr, stripIndex), applied, ""),
                        true, "Add animation for strip")
                    , ActionKind.None
                    , true
                    , false);
            }
        }

        // format=set_video_scene_duration
        /// <summary>
        /// Sets the display duration (ms) of the video scene open for edit to <c>duration</c> ms.
        /// </summary>
        internal void SetVideoSceneDuration(Dictionary<string, object> data)
        {
            // Starts at 0, so a missing duration key fails the positive check below. The value is
            // parsed as a long through its string form; for example, "2500" gives 2500 ms.
            long duration = 0;
            if (data != null)
            {
                if (data.ContainsKey("duration"))
                    duration = Convert.ToInt64(data["duration"].ToString());
            }
            if (duration <= 0)
                throw new Exception("set_video_scene_duration: duration must be > 0");

            // Only the presence of a video scene for edit is checked. VideoSceneDurationAction
            // receives just the duration and is not told which scene to change.
            if (ApplicationHost.GetInstance().Context.VideoSceneForEdit == null)
                throw new Exception("set_video_scene_duration: no video scene open for edit (open_video_scene_window first)");

            using (LockManager.Instance.WriteLock())
            {
                ApplicationHost.GetInstance().ExecuteCommand(
                    new VideoSceneDurationAction(duration)
                    , ActionKind.None
                    , true
                    , false);
            }
        }

        /// <summary>
        /// Every DispatchCommandNNN method follows this pattern. A fresh payload object is created
        /// per call, takes the argument dictionary, and has one of its methods posted to the UI
        /// thread. The method returns before that work runs, so the caller sees neither a result
        /// nor an exception from it.
        /// </summary>
        internal void DispatchCommand012(Dictionary<string, object> data)
        {
            CommandPayload01 payload = new CommandPayload01();
            // This payload takes its dictionary through RemoveMultisceneLayerArgs and runs
            // ExecuteRemoveMultisceneLayer, where most payload types here use Arguments and
            // Execute. The property set and the method posted must belong to the same type.
            payload.RemoveMultisceneLayerArgs = data;
            Dispatcher.UIThread.Post(payload.ExecuteRemoveMultisceneLayer);
        }

        internal void DispatchCommand022(Dictionary<string, object> data)
        {
            CommandPayload022 payload = new CommandPayload022();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand032(Dictionary<string, object> data)
        {
            CommandPayload032 payload = new CommandPayload032();
            payload.Arguments = data;
            // Here the posted method is SelectAnimPoint, not Execute.
            Dispatcher.UIThread.Post(payload.SelectAnimPoint);
        }

        internal void DispatchCommand042(Dictionary<string, object> data)
        {
            CommandPayload04 payload = new CommandPayload04();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand052(Dictionary<string, object> data)
        {
            CommandPayload052 payload = new CommandPayload052();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand062(Dictionary<string, object> data)
        {
            CommandPayload062 payload = new CommandPayload062();
            // The SD card scene payload also uses a dedicated argument property,
            // SelectSdCardSceneArgs, paired with ExecuteSelectSdCardScene.
            payload.SelectSdCardSceneArgs = data;
            Dispatcher.UIThread.Post(payload.ExecuteSelectSdCardScene);
        }

        internal void DispatchCommand072(Dictionary<string, object> data)
        {
            CommandPayload07 payload = new CommandPayload07();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand082(Dictionary<string, object> data)
        {
            CommandPayload082 payload = new CommandPayload082();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.ExecuteSelectSdCardBank);
        }

        internal void DispatchCommand092(Dictionary<string, object> data)
        {
            CommandPayload092 payload = new CommandPayload092();
            payload.ExportBankToSdCardArgs = data;
            Dispatcher.UIThread.Post(payload.ExecuteExportBankToSdCard);
        }

        /// <summary>
        /// Returns true for every scene that is not an OffScene, including a null scene, because a
        /// null reference never matches the type pattern.
        /// </summary>
        internal bool IsNotDigitalTimelineItem(Scene scene)
        {
            return !(scene is OffScene);
        }

        // format=clear_sd_card
        internal void PostClearSdCard(Dictionary<string, object> data)
        {
            // The delegate is created once and cached in ClearSdCardAction by ??=, so later posts
            // reuse it. It is bound to Instance rather than this. The data argument is ignored
            // because clearing takes no parameters.
            Dispatcher.UIThread.Post(ClearSdCardAction ??= new Action(Instance.ClearSdCard));
        }

        internal void ClearSdCard()
        {
            try
            {
                using (LockManager.Instance.WriteLock())
                {
                    // First SD card
                    ExportSettings firstCard = ApplicationHost.GetInstance().Context.WESDCards.FirstCard;

                    // Example: a first card with 8 file slots yields 9 commands,
                    // UnselectAllFilesAction and then SetSdCardFileAction for indexes 0 to 7, each
                    // set to SceneKey.Unset. A card with no slots gets only the unselect.
                    List<CommandBase2> commands = new List<CommandBase2>();
                    commands.Add(new UnselectAllFilesAction());
                    for (int i = 0; i < firstCard.Files.Length; i++)
                    {
                        commands.Add(new SetSdCardFileAction(i, SceneKey.Unset));
                    }

                    // All the commands go into one MultiCommand2 labelled "Clear SD card". It is
                    // executed while the write lock is still held.
                    ApplicationHost.GetInstance().ExecuteCommand(
                        new MultiCommand2(commands, true, "Clear SD card")
                        , ActionKind.None
                        , true
                        , false);
                }
            }
            catch (Exception ex)
            {
                // Errors are only written to the console. This method runs from the UI thread
                // queue, so the MCP request that posted it has already returned.
                Console.WriteLine("!!! MCP: clear_sd_card command error: " + ex.Message + " !!!");
            }
        }

        internal void DispatchCommand102(Dictionary<string, object> data)
        {
            CommandPayload10 payload = new CommandPayload10();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        // format=export_sd_card_ln2
        internal void PostExportSdCardLn2(Dictionary<string, object> data)
        {
            // Same caching as PostClearSdCard, with the delegate held in ExportSdCardLn2Action and
            // data ignored.
            Dispatcher.UIThread.Post(ExportSdCardLn2Action ??= new Action(Instance.ExportSdCardLn2));
        }

        internal void ExportSdCardLn2()
        {
            try
            {
                using (LockManager.Instance.WriteLock())
                {
                    // First SD card
                    ExportSettings firstCard = ApplicationHost.GetInstance().Context.WESDCards.FirstCard;

                    // The window receives the LN2 export format and the first card's
                    // ExportSettings. ExportSdCardLdm differs only in passing LDM.
                    ExportingToFilesWindow eWindow = new ExportingToFilesWindow(FileUploadJob.ExportFormat.LN2, firstCard);
                    // OpenDialog is called with the main window as owner while the write lock is
                    // held, because the using block closes only after this call returns.
                    eWindow.OpenDialog(ApplicationHost.GetInstance().Context.MainOpenedWindow, true);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: export_sd_card_ln2 command error: " + ex.Message + " !!!");
            }
        }

        // format=export_sd_card_ldm
        internal void PostExportSdCardLdm(Dictionary<string, object> data)
        {
            // Cached in ExportSdCardLdmAction, the same way as the LN2 export.
            Dispatcher.UIThread.Post(ExportSdCardLdmAction ??= new Action(Instance.ExportSdCardLdm));
        }

        internal void ExportSdCardLdm()
        {
            try
            {
                using (LockManager.Instance.WriteLock())
                {
                    // First SD card
                    ExportSettings firstCard = ApplicationHost.GetInstance().Context.WESDCards.FirstCard;

                    ExportingToFilesWindow eWindow = new ExportingToFilesWindow(FileUploadJob.ExportFormat.LDM, firstCard);
                    eWindow.OpenDialog(ApplicationHost.GetInstance().Context.MainOpenedWindow, true);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: export_sd_card_ldm command error: " + ex.Message + " !!!");
            }
        }

        // format=flip_x
        internal void PostFlipX(Dictionary<string, object> data)
        {
            // Cached in FlipXHandler and bound to Instance. The current selection is read when the
            // delegate runs on the UI thread, not when it is posted.
            Dispatcher.UIThread.Post(FlipXHandler ??= new Action(Instance.FlipX));
        }

        internal void FlipX()
        {
            try
            {
                using (LockManager.Instance.WriteLock())
                {
                    IAvaloniaReadOnlyList<BezierPointRef> selectedAddrs = ApplicationHost.GetInstance().Context.SelSegAddresses;
                    // With an empty selection nothing happens: no rectangle is computed and no
                    // command is executed.
                    if (selectedAddrs.Count > 0)
                    {
                        // flip around the horizontal center of the curves
                        Rect rect = SETool.GetRectOfCurves(ApplicationHost.GetInstance().Context.GetSelectedScene());
                        // The pivot is the horizontal midpoint of the rectangle. For example, X
                        // 100 and Width 50 give 100 + 25 = 125. It is computed in double and
                        // narrowed to float for FlipXCommand.
                        float flipValue = (float)(rect.X + rect.Width / 2.0);

                        ApplicationHost.GetInstance().ExecuteCommand(
                            new FlipXCommand(selectedAddrs, flipValue)
                            , ActionKind.None
                            , true
                            , false);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: flip_x command error: " + ex.Message + " !!!");
            }
        }

        // format=flip_y
        internal void PostFlipY(Dictionary<string, object> data)
        {
            // Unlike PostFlipX, the work is an inline lambda cached in FlipYHandler. It uses the
            // same empty-selection check and the same error logging.
            Dispatcher.UIThread.Post(FlipYHandler ??= new Action(() =>
            {
                try
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        IAvaloniaReadOnlyList<BezierPointRef> selectedAddrs = ApplicationHost.GetInstance().Context.SelSegAddresses;
                        if (selectedAddrs.Count > 0)
                        {
                            // flip around the vertical center of the curves
                            Rect rect = SETool.GetRectOfCurves(ApplicationHost.GetInstance().Context.GetSelectedScene());
                            // Example: Y 20 and Height 40 give a pivot of 20 + 20 = 40.
                            float flipValue = (float)(rect.Y + rect.Height / 2.0);

                            ApplicationHost.GetInstance().ExecuteCommand(
                                new FlipYAction(selectedAddrs, flipValue)
                                , ActionKind.None
                                , true
                                , false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("!!! MCP: flip_y command error: " + ex.Message + " !!!");
                }
            }));
        }

        // format=invert_direction
        internal void PostInvertDirection(Dictionary<string, object> data)
        {
            // A cached lambda like PostFlipY. No rectangle or pivot is needed, because
            // InvertDirectionCommand takes only the selected segment addresses.
            Dispatcher.UIThread.Post(InvertDirectionHandler ??= new Action(() =>
            {
                try
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        IAvaloniaReadOnlyList<BezierPointRef> selectedAddrs = ApplicationHost.GetInstance().Context.SelSegAddresses;
                        if (selectedAddrs.Count > 0)
                        {
                            ApplicationHost.GetInstance().ExecuteCommand(
                                new InvertDirectionCommand(selectedAddrs)
                                , ActionKind.None
                                , true
                                , false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("!!! MCP: invert_direction command error: " + ex.Message + " !!!");
                }
            }));
        }

        internal void DispatchCommand112(Dictionary<string, object> data)
        {
            CommandPayload11 payload = new CommandPayload11();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand122(Dictionary<string, object> data)
        {
            CommandPayload122 payload = new CommandPayload122();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.ExecuteInsertStripPoint);
        }

        internal void DispatchCommand132(Dictionary<string, object> data)
        {
            CommandPayload13 payload = new CommandPayload13();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand142(Dictionary<string, object> data)
        {
            CommandPayload142 payload = new CommandPayload142();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand152(Dictionary<string, object> data)
        {
            CommandPayload152 payload = new CommandPayload152();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand162(Dictionary<string, object> data)
        {
            CommandPayload162 payload = new CommandPayload162();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand172(Dictionary<string, object> data)
        {
            CommandPayload172 payload = new CommandPayload172();
            payload.InvertYVideoElementArgs = data;
            Dispatcher.UIThread.Post(payload.ExecuteInvertYVideoElement);
        }

        // format=new_workspace
        internal void PostNewWorkspace(Dictionary<string, object> data)
        {
            // Cached in NewWorkspaceHandler and bound to Instance. The data argument is ignored.
            Dispatcher.UIThread.Post(NewWorkspaceHandler ??= new Action(Instance.NewWorkspace));
        }

        internal void NewWorkspace()
        {
            try
            {
                // Runs without LockManager's write lock, unlike ClearSdCard and the flip handlers.
                ApplicationHost.GetInstance().ExecuteCommand(new NewWorkspaceCommand(), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: new_workspace command error: " + ex.Message + " !!!");
            }
        }

        internal void DispatchCommand182(Dictionary<string, object> data)
        {
            CommandPayload182 payload = new CommandPayload182();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand192(Dictionary<string, object> data)
        {
            CommandPayload19 payload = new CommandPayload19();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand202(Dictionary<string, object> data)
        {
            CommandPayload20 payload = new CommandPayload20();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        // format=stop_show_cmd
        internal void PostStopShow(Dictionary<string, object> data)
        {
            // Cached in StopShowHandler. The data argument is ignored.
            Dispatcher.UIThread.Post(StopShowHandler ??= new Action(Instance.StopShow));
        }

        internal void StopShow()
        {
            try
            {
                // StopShowAction is built with true and, like NewWorkspace, is executed outside
                // the write lock.
                ApplicationHost.GetInstance().ExecuteCommand(new StopShowAction(true), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: stop_show_cmd command error: " + ex.Message + " !!!");
            }
        }

        internal void DispatchCommand212(Dictionary<string, object> data)
        {
            CommandPayload21 payload = new CommandPayload21();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand222(Dictionary<string, object> data)
        {
            CommandPayload222 payload = new CommandPayload222();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand232(Dictionary<string, object> data)
        {
            CommandPayload23 payload = new CommandPayload23();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand242(Dictionary<string, object> data)
        {
            CommandPayload242 payload = new CommandPayload242();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand252(Dictionary<string, object> data)
        {
            // Named handler types such as AddStripHandler go the same route as the payload types:
            // a fresh object, the dictionary assigned, and its method posted.
            AddStripHandler payload = new AddStripHandler();
            payload.AddStripArgs = data;
            Dispatcher.UIThread.Post(payload.ExecuteAddStrip);
        }

        internal void DispatchCommand262(Dictionary<string, object> data)
        {
            CommandPayload262 payload = new CommandPayload262();
            payload.RemoveStripArgs = data;
            Dispatcher.UIThread.Post(payload.ExecuteRemoveStrip);
        }

        internal void DispatchCommand272(Dictionary<string, object> data)
        {
            CommandPayload27 payload = new CommandPayload27();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand282(Dictionary<string, object> data)
        {
            CommandPayload28 payload = new CommandPayload28();
            payload.SelectCbColorArgs = data;
            Dispatcher.UIThread.Post(payload.ExecuteSelectCbColor);
        }

        internal void DispatchCommand292(Dictionary<string, object> data)
        {
            BackgroundIntensityHandler payload = new BackgroundIntensityHandler();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand302(Dictionary<string, object> data)
        {
            ArgumentHolder payload = new ArgumentHolder();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        // format=close_background
        internal void PostCloseBackground(Dictionary<string, object> data)
        {
            // Cached in CloseBackgroundAction and bound to Instance. The data argument is ignored.
            Dispatcher.UIThread.Post(CloseBackgroundAction ??= new Action(Instance.CloseBackground));
        }

        internal void CloseBackground()
        {
            try
            {
                using (LockManager.Instance.WriteLock())
                {
                    // The third ExecuteCommand argument is false here, as it is for the mapping
                    // commands. Most other handlers in this class pass true.
                    ApplicationHost.GetInstance().ExecuteCommand(new OpenBackgroundAction(""), ActionKind.None, false, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: close_background command error: " + ex.Message + " !!!");
            }
        }

        internal void DispatchCommand312(Dictionary<string, object> data)
        {
            CommandPayload31 payload = new CommandPayload31();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand322(Dictionary<string, object> data)
        {
            CommandPayload32 payload = new CommandPayload32();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand332(Dictionary<string, object> data)
        {
            CommandPayload332 payload = new CommandPayload332();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand342(Dictionary<string, object> data)
        {
            CommandPayload34 payload = new CommandPayload34();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        // format=insert_mapping
        internal void PostInsertMapping(Dictionary<string, object> data)
        {
            // The lambda is cached in InsertMappingAction and ignores data. The inserted mapping
            // always uses a newly constructed default NetworkDevice.
            Dispatcher.UIThread.Post(InsertMappingAction ??= new Action(() =>
            {
                try
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        NetMappingManager netMapping = ApplicationHost.GetInstance().Context.WEMapping;

                        NetworkDevice scenesAddr = new NetworkDevice();

                        // NetMappings.Count is read once, while the commands are being built.
                        // InsertMappingCommand and the SelectMapping after it therefore both get
                        // the old count, which is the index of the appended mapping. For example,
                        // with 3 mappings the new one is inserted at 3 and index 3 is selected.
                        // Output, strip cell, command index and mapping selections are cleared
                        // first, and OrderMappingsAction runs last.
                        ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
                            new SelectOutputsAction(-1), new SelectMEOutputStripAction(GridCell.CreateEmpty()), new CommandIndex(-1), new SelectMapping(-1), new InsertMappingCommand(netMapping.NetMappings.Count, scenesAddr), new SelectMapping(netMapping.NetMappings.Count), new OrderMappingsAction()
                            , true, "Insert mapping")
                            , ActionKind.None
                            , false
                            , false);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("!!! MCP: insert_mapping command error: " + ex.Message + " !!!");
                }
            }));
        }

        // format=insert_me_output_strip
        /// <summary>
        /// Inserts a workspace strip at the front of an output of the selected mapping, as the
        /// mapping window's insert button does: mapping_index selects the mapping first (else the
        /// selected one), output_index is the output (else the first selected), strip_index the
        /// workspace strip (else the selected one). Nothing is inserted when one of them is missing.
        /// </summary>
        internal void HandleInsertMeOutputStrip(Dictionary<string, object> data)
        {
            // Not cached. Each call posts a new lambda that captures its own data dictionary,
            // because the handler reads per-call arguments.
            Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    var context = ApplicationHost.GetInstance().Context;
                    using (LockManager.Instance.WriteLock())
                    {
                        // The mapping is selected as its own command before the checks below, so
                        // context.SelectedMapping reflects mapping_index. That selection remains
                        // even when nothing is inserted afterwards.
                        if (data != null && data.ContainsKey("mapping_index"))
                        {
                            ApplicationHost.GetInstance().ExecuteCommand(new SelectMapping(Convert.ToInt32(data["mapping_index"].ToString())), ActionKind.None, false, false);
                        }

                        // Without output_index, the first selected output is used. If no output is
                        // selected the value is -1, which fails the check below.
                        int outputIndex = data != null && data.ContainsKey("output_index")
                            ? Convert.ToInt32(data["output_index"].ToString())
                            : (context.SelMEOutputIndexes.Count > 0 ? context.SelMEOutputIndexes[0] : -1);
                        // Without strip_index, the editor's SelectedStrip is used, and it may be
                        // null. When strip_index is given, it indexes LEDStrips with no range
                        // check in this method.
                        LedStrip strip = data != null && data.ContainsKey("strip_index")
                            ? context.WEStrips.LEDStrips[Convert.ToInt32(data["strip_index"].ToString())]
                            : context.SelectedStrip;

                        // When any piece is missing, the handler logs and returns without
                        // inserting. The using block still releases the write lock on return.
                        if (context.SelectedMapping == null || strip == null || outputIndex < 0)
                        {
                            Console.WriteLine("!!! MCP: insert_me_output_strip needs a selected mapping, an output and a strip !!!");
                            return;
                        }

                        // The output strip refers to the workspace strip only by Id. The GridCell
                        // sets just OutputIndex and leaves its other members as the GridCell
                        // constructor sets them.
                        var newStrip = new OutputStrip { StripID = strip.Id };
                        // The label includes the strip name; for example, a strip named "Strip 1"
                        // gives "Insert Strip 1 to mapping".
                        ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
                            new InsertStripCommand(new GridCell { OutputIndex = outputIndex }, newStrip),
                            true, "Insert " + strip.Name + " to mapping"), ActionKind.None, true, false);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("!!! MCP: insert_me_output_strip command error: " + ex.Message + " !!!");
                }
            });
        }

        internal void DispatchCommand352(Dictionary<string, object> data)
        {
            ChangeIpAddressCommand payload = new ChangeIpAddressCommand();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand362(Dictionary<string, object> data)
        {
            AddArtnetDeviceHandler payload = new AddArtnetDeviceHandler();
            payload.Arguments = data;
            // AddArtnetDeviceHandler has its AddArtnetDevice method posted, not Execute.
            Dispatcher.UIThread.Post(payload.AddArtnetDevice);
        }

        internal void DispatchCommand372(Dictionary<string, object> data)
        {
            ChangeArtNetDeviceIpHandler payload = new ChangeArtNetDeviceIpHandler();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }

        internal void DispatchCommand382(Dictionary<string, object> data)
        {
            ChangeMeOutputStripTypeHandler payload = new ChangeMeOutputStripTypeHandler();
            payload.Arguments = data;
            Dispatcher.UIThread.Post(payload.Execute);
        }
    }
}

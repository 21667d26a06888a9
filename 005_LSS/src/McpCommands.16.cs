/*
 * Turns incoming command requests, each with a string-keyed argument dictionary, into editing
 * operations on the shared ApplicationHost context. Most entry points create a handler object,
 * attach the arguments and post its execute method to the Avalonia UI dispatcher, so they return
 * before any work runs. The others either do the work directly on the calling thread, validating
 * first and throwing on bad state, or post a cached delegate whose body reports errors to the
 * console instead of throwing. Scene edits are sent through ExecuteCommand while holding the
 * LockManager write lock, and the close commands find a matching open window in the desktop
 * lifetime and invoke its save-and-close command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;

using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect;
using LSS.GUI;
using LSS.GUI.Mapping;
using LSS.GUI.MultiScenes;
using LSS.GUI.StripScenes;
using LSS.GUI.VideoScenes;
using FenbeRa.SystemUtils;
using FenbeRa.Video.FFMpeg;

public static partial class McpCommands
{
    private sealed partial class CommandDispatcher
    {
        /// <summary>
        /// A new handler is created for each call, and its arguments are set before posting, so the
        /// handler sees them when the UI thread runs it. The caller gets no result or exception
        /// from the handler; anything it throws happens later, on the UI thread.
        /// </summary>
        internal void DispatchPayloadPa(Dictionary<string, object> args)
        {
            var handler = new ChangeOutputChannelsHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.Execute);
        }

        /// <summary>
        /// This handler takes its arguments through AddLibGroupArgs and runs ExecuteAddLibGroup
        /// rather than Arguments and Execute, so check each handler's member names when adding a
        /// new entry to this pattern.
        /// </summary>
        internal void DispatchPayloadVq(Dictionary<string, object> args)
        {
            var handler = new AddLibGroupHandler();
            handler.AddLibGroupArgs = args;
            Dispatcher.UIThread.Post(handler.ExecuteAddLibGroup);
        }

        internal void DispatchPayloadUm(Dictionary<string, object> args)
        {
            var handler = new AddLibAnimHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.Execute);
        }

        /// <summary>
        /// Another handler with its own member names: LibraryImportArgs and ExecuteLibraryImport.
        /// </summary>
        internal void DispatchPayloadWe(Dictionary<string, object> args)
        {
            var handler = new LibraryImportHandler();
            handler.LibraryImportArgs = args;
            Dispatcher.UIThread.Post(handler.ExecuteLibraryImport);
        }

        /// <summary>
        /// Arguments are set as usual, but the posted method is LibraryExport rather than Execute.
        /// </summary>
        internal void DispatchPayloadUd(Dictionary<string, object> args)
        {
            var handler = new LibraryExportHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.LibraryExport);
        }

        /// <summary>
        /// Runs on the calling thread and throws on failure, unlike the posted commands. With a
        /// file_path it adds an IGMjpeg layer pointing at that file; without one it adds an empty
        /// IGImages layer.
        /// </summary>
        internal void AddVideoElement(Dictionary<string, object> args)
        {
            // A missing args dictionary or a missing key both leave the path empty, which selects
            // the image-sequence branch instead of failing.
            string filePath = "";
            if (args != null && args.ContainsKey("file_path"))
                filePath = args["file_path"].ToString();

            VideoScene scene = ApplicationHost.GetInstance().Context.VideoSceneForEdit;
            if (scene == null)
                throw new Exception("add_video_element: no video scene open for edit (open_video_scene_window first)");
            // Both checks run before any command is issued, so a missing scene or a bad path
            // leaves the scene unchanged.
            if (!string.IsNullOrEmpty(filePath) && !File.Exists(filePath))
                throw new Exception("add_video_element: file_path not found: " + filePath);

            VideoClip clip;
            if (!string.IsNullOrEmpty(filePath))
                clip = new IGMjpeg();
            else
                clip = new IGImages();

            var element = new SceneElement() { ImageGenerator = clip };
            // Taken before the add. The batch selects this index afterwards and the later steps
            // read scene.Elements[index], so the code relies on the new element being appended at
            // the end: with 3 existing layers, the new one is read back at index 3.
            int index = scene.Elements.Count;
            // The lock is held across every command below, including the MJPEG conversion, so the
            // lock stays taken for as long as the conversion runs.
            using (LockManager.Instance.WriteLock())
            {
                // One batch clears the animation point, frame, preview time and element selection,
                // then adds the element and selects it, all under the "Add layer" label.
                ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(new SelectAnimPointAction(-1), new SelectAnimFrameAction(StripFrameKey.Unassigned), new SetGlobalPreviewTimeAction(-1L), new SelectVideoElementAction(-1), new AddVideoElementAction(element), new SelectVideoElementAction(index), true, "Add layer"), ActionKind.None, true, false);
                if (!string.IsNullOrEmpty(filePath))
                {
                    // The original file is assigned first. Only if the generator then reports
                    // itself invalid is the file converted and the path replaced.
                    ApplicationHost.GetInstance().ExecuteCommand(new SetMjpegFilePathAction(index, filePath), ActionKind.None, true, false);
                    var mjpeg = scene.Elements[index].ImageGenerator as IGMjpeg;
                    if (mjpeg != null && !mjpeg.IsValid)
                    {
                        // The converted file sits beside the source with a fixed suffix, so
                        // /clips/show.mp4 becomes /clips/show.mjpeg.avi. A null directory falls
                        // back to "", which makes the result a relative file name.
                        string convertedPath = Path.Combine(Path.GetDirectoryName(filePath) ?? "", Path.GetFileNameWithoutExtension(filePath) + ".mjpeg.avi");
                        // Uses the caller's synchronization context, or a fresh one when the
                        // current thread has none.
                        var converter = new ConvertToMJpeg(SynchronizationContext.Current ?? new SynchronizationContext());
                        bool converted = converter.Convert(filePath, convertedPath, true);
                        // Both the return value and the file's existence must confirm success. On
                        // failure the element stays in the scene, still pointing at the original
                        // file.
                        if (!converted || !File.Exists(convertedPath))
                            throw new Exception("add_video_element: MJPEG conversion failed: " + converter.LastError);
                        // Repoints the same element, found by index, to the converted file.
                        ApplicationHost.GetInstance().ExecuteCommand(new SetMjpegFilePathAction(index, convertedPath), ActionKind.None, true, false);
                    }
                }
            }
        }

        /// <summary>
        /// The arguments are ignored. The delegate is created on the first call, cached in
        /// AddVideoSceneHandler, bound to Instance and reused on later calls.
        /// </summary>
        internal void TriggerAddVideoScene(Dictionary<string, object> args)
        {
            Dispatcher.UIThread.Post(AddVideoSceneHandler ??= new Action(Instance.AddVideoScene));
        }

        /// <summary>
        /// Runs on the UI thread through the trigger above. It returns silently when no bank is
        /// selected, and any exception is written to the console rather than thrown.
        /// </summary>
        internal void AddVideoScene()
        {
            try
            {
                using (LockManager.Instance.WriteLock())
                {
                    MainViewModel context = ApplicationHost.GetInstance().Context;
                    if (context.SelectedBank == null)
                        return;

                    var videoScene = new VideoScene();
                    // Named from the current scene count: a bank holding 4 scenes gets "Video
                    // Scene 5".
                    videoScene.Name = "Video Scene " + (context.SelectedBank.Scenes.Count + 1).ToString();
                    // Playback-stop commands run first in the batch. The scene is inserted at
                    // index Scenes.Count, which is the end of the selected bank, and then
                    // selected, all read before execution; with 4 scenes it inserts and selects
                    // index 4.
                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(SceneCommandFactory.CreateStopPlaybackCommands(), new InsertSceneAction(new SceneKey(context.SelectedBank.Scenes.Count, context.SelBankIndex), videoScene), new SelectSceneAction3(context.SelectedBank.Scenes.Count, 0, false, true, false), true, ""), ActionKind.None, true, false);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: add_video_scene command error: " + ex.Message + " !!!");
            }
        }

        internal void TriggerOpenVideoSceneWindow(Dictionary<string, object> args)
        {
            Dispatcher.UIThread.Post(OpenVideoSceneWindowHandler ??= new Action(Instance.OpenVideoSceneWindow));
        }

        /// <summary>
        /// Prefers the scene already open for edit and otherwise falls back to the selected scene
        /// if it is a VideoScene. With neither, or with no parent window, it returns without a
        /// message.
        /// </summary>
        internal void OpenVideoSceneWindow()
        {
            try
            {
                MainViewModel context = ApplicationHost.GetInstance().Context;
                VideoScene scene = context.VideoSceneForEdit ?? context.SelectedScene as VideoScene;
                if (scene == null)
                    return;

                // Parent resolution shared by the open-window commands: the most recently opened
                // window, otherwise the main window.
                LSSWindow parent = context.LastOpenedWindow ?? context.MainWindow;
                if (parent == null)
                    return;

                var window = new VideoSceneWindow(scene);
                window.OpenDialog(parent, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: open_video_scene_window error: " + ex.Message + " !!!");
            }
        }

        /// <summary>
        /// Runs on the calling thread and throws when no parent window exists. The window is opened
        /// while the write lock is held.
        /// </summary>
        internal void OpenMappingWindow(Dictionary<string, object> args)
        {
            MainViewModel context = ApplicationHost.GetInstance().Context;
            LSSWindow parent = context.LastOpenedWindow ?? context.MainWindow;
            if (parent == null)
                throw new Exception("open_mapping_window: no parent window");

            using (LockManager.Instance.WriteLock())
            {
                var window = new MappingWindow();
                window.OpenDialog(parent, true);
            }
        }

        /// <summary>
        /// Reads LastSelectedScene, not SelectedScene or VideoSceneForEdit, and requires it to be a
        /// StripScene2; any other scene type, or none, throws before a window is created.
        /// </summary>
        internal void OpenStripSceneWindow(Dictionary<string, object> args)
        {
            MainViewModel context = ApplicationHost.GetInstance().Context;
            Scene scene = context.LastSelectedScene;
            if (!(scene is StripScene2 stripScene))
                throw new Exception("open_strip_scene_window: last selected scene is not a strip scene");

            LSSWindow parent = context.LastOpenedWindow ?? context.MainWindow;
            if (parent == null)
                throw new Exception("open_strip_scene_window: no parent window");

            using (LockManager.Instance.WriteLock())
            {
                var window = new StripSceneWindow(stripScene);
                window.OpenDialog(parent, true);
            }
        }

        /// <summary>
        /// Posts a delegate cached in AddVideoColorEffectHandler. The lambda does not read args, so
        /// reusing the first-built instance works for every call. It returns silently when no video
        /// scene is open for edit and logs errors instead of throwing.
        /// </summary>
        internal void AddVideoColorEffect(Dictionary<string, object> args)
        {
            Dispatcher.UIThread.Post(AddVideoColorEffectHandler ??= () =>
            {
                try
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        VideoScene scene = ApplicationHost.GetInstance().Context.VideoSceneForEdit;
                        if (scene == null)
                            return;

                        var colorEffect = new IGColorEffect2D();
                        var element = new SceneElement() { ImageGenerator = colorEffect };
                        // Same selection-reset batch as AddVideoElement, with no file handling.
                        // Elements.Count is read while the batch is built, before the add runs, so
                        // it equals the appended element's index.
                        ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(new SelectAnimPointAction(-1), new SelectAnimFrameAction(StripFrameKey.Unassigned), new SetGlobalPreviewTimeAction(-1L), new SelectVideoElementAction(-1), new AddVideoElementAction(element), new SelectVideoElementAction(scene.Elements.Count), true, "Add layer"), ActionKind.None, true, false);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("!!! MCP: add_video_color_effect command error: " + ex.Message + " !!!");
                }
            });
        }

        /// <summary>
        /// Replaces the 2D effect of the currently selected color-effect layer. It needs a scene
        /// open for edit and a selected IGColorEffect2D element, and throws otherwise.
        /// </summary>
        internal void SetVideoEffectType(Dictionary<string, object> args)
        {
            string effectType = "";
            if (args != null && args.ContainsKey("effect_type"))
                effectType = args["effect_type"].ToString();

            if (string.IsNullOrEmpty(effectType))
                throw new Exception("set_video_effect_type: effect_type is required");

            MainViewModel context = ApplicationHost.GetInstance().Context;
            VideoScene scene = context.VideoSceneForEdit;
            if (scene == null)
                throw new Exception("set_video_effect_type: no video scene open for edit (open_video_scene_window first)");

            SceneElement element = context.SelVideoElement;
            if (element == null || !(element.ImageGenerator is IGColorEffect2D))
                throw new Exception("set_video_effect_type: no IGColorEffect2D element selected (select_video_element first)");

            var colorEffect = (IGColorEffect2D)element.ImageGenerator;
            I2DEffect effect;
            // Matching is case-insensitive and each effect has two aliases: "Radial" lowers to
            // "radial" and yields a CircleEffect. Any other value throws.
            switch (effectType.ToLower())
            {
                case "circle":
                case "radial":
                    effect = new CircleEffect();
                    break;
                case "cone":
                case "conical":
                    effect = new ConeEffect();
                    break;
                case "rect":
                case "rectangular":
                    effect = new RectEffect();
                    break;
                case "linear":
                case "line":
                    effect = new LineEffect();
                    break;
                default:
                    throw new Exception("set_video_effect_type: unsupported effect_type '" + effectType + "' (use linear/radial/conical/rectangular or line/circle/cone/rect)");
            }

            // No command is issued when the requested type is already current, for example "line"
            // while a LineEffect is set. The comparison uses the simple class name from
            // GetType().Name, so it only matches when TypeName is stored in that same form.
            if (effect.GetType().Name == colorEffect.CurrentEffect.TypeName)
                return;

            // The action addresses the element by its position, looked up from the selected
            // element object.
            int index = scene.Elements.IndexOf(element);
            using (LockManager.Instance.WriteLock())
            {
                // The action receives a clone, and the instance created in the switch is used only
                // for the type comparison above.
                ApplicationHost.GetInstance().ExecuteCommand(new SetColorEffect2DAction(index, effect.Clone()), ActionKind.None, true, false);
            }
        }

        /// <summary>
        /// Same lazy, cached-delegate pattern as the other triggers; the arguments are not used.
        /// </summary>
        internal void TriggerCloseMappingWindow(Dictionary<string, object> args)
        {
            Dispatcher.UIThread.Post(CloseMappingWindowHandler ??= new Action(Instance.CloseMappingWindow));
        }

        /// <summary>
        /// Save-closes the first open MappingWindow. With no desktop lifetime or no such window it
        /// does nothing, and errors go to the console.
        /// </summary>
        internal void CloseMappingWindow()
        {
            try
            {
                IClassicDesktopStyleApplicationLifetime desktop = ApplicationHost.GetInstance().Context.Desktop;
                if (desktop == null)
                    return;

                // The window list is copied before the loop, so a window closing during the loop
                // does not change the collection being walked.
                Window[] windows = desktop.Windows.ToArray();
                for (int i = 0; i < windows.Length; i++)
                {
                    if (windows[i] is MappingWindow mappingWindow)
                    {
                        mappingWindow.SaveAndCloseCommand.Execute(null);
                        Console.WriteLine("!!! MCP: close_mapping_window - SaveAndClose (MappingWindow) !!!");
                        // Only the first matching window is closed; any further mapping windows
                        // stay open.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: close_mapping_window error: " + ex.Message + " !!!");
            }
        }

        /// <summary>
        /// Same search-and-close loop for VideoSceneWindow, written as a cached lambda instead of a
        /// named method.
        /// </summary>
        internal void CloseVideoSceneWindow(Dictionary<string, object> args)
        {
            Dispatcher.UIThread.Post(CloseVideoSceneWindowHandler ??= () =>
            {
                try
                {
                    IClassicDesktopStyleApplicationLifetime desktop = ApplicationHost.GetInstance().Context.Desktop;
                    if (desktop == null)
                        return;

                    Window[] windows = desktop.Windows.ToArray();
                    for (int i = 0; i < windows.Length; i++)
                    {
                        if (windows[i] is VideoSceneWindow videoSceneWindow)
                        {
                            videoSceneWindow.SaveAndCloseCommand.Execute(null);
                            Console.WriteLine("!!! MCP: close_video_scene_window - SaveAndClose (VideoSceneWindow) !!!");
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("!!! MCP: close_video_scene_window error: " + ex.Message + " !!!");
                }
            });
        }

        /// <summary>
        /// Same search-and-close loop for StripSceneWindow; only the first match is closed.
        /// </summary>
        internal void CloseStripSceneWindow(Dictionary<string, object> args)
        {
            Dispatcher.UIThread.Post(CloseStripSceneWindowHandler ??= () =>
            {
                try
                {
                    IClassicDesktopStyleApplicationLifetime desktop = ApplicationHost.GetInstance().Context.Desktop;
                    if (desktop == null)
                        return;

                    Window[] windows = desktop.Windows.ToArray();
                    for (int i = 0; i < windows.Length; i++)
                    {
                        if (windows[i] is StripSceneWindow stripSceneWindow)
                        {
                            stripSceneWindow.SaveAndCloseCommand.Execute(null);
                            Console.WriteLine("!!! MCP: close_strip_scene_window - SaveAndClose (StripSceneWindow) !!!");
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("!!! MCP: close_strip_scene_window error: " + ex.Message + " !!!");
                }
            });
        }

        /// <summary>
        /// Posts CloseMultiSceneWindow, which applies the same first-match save-and-close to
        /// MultiSceneWindow.
        /// </summary>
        internal void TriggerCloseMultiSceneWindow(Dictionary<string, object> args)
        {
            Dispatcher.UIThread.Post(CloseMultiSceneWindowHandler ??= new Action(Instance.CloseMultiSceneWindow));
        }

        internal void CloseMultiSceneWindow()
        {
            try
            {
                IClassicDesktopStyleApplicationLifetime desktop = ApplicationHost.GetInstance().Context.Desktop;
                if (desktop == null)
                    return;

                Window[] windows = desktop.Windows.ToArray();
                for (int i = 0; i < windows.Length; i++)
                {
                    if (windows[i] is MultiSceneWindow multiSceneWindow)
                    {
                        multiSceneWindow.SaveAndCloseCommand.Execute(null);
                        Console.WriteLine("!!! MCP: close_multi_scene_window - SaveAndClose (MultiSceneWindow) !!!");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: close_multi_scene_window error: " + ex.Message + " !!!");
            }
        }

        /// <summary>
        /// The handler-per-call dispatch entries from here on follow the pattern described at
        /// DispatchPayloadPa, with any differing member names noted where they occur.
        /// </summary>
        internal void DispatchPayloadWo(Dictionary<string, object> args)
        {
            var handler = new AnswerDialogHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.Execute);
        }

        internal void DispatchPayloadNs(Dictionary<string, object> args)
        {
            var handler = new SelectAnimFrame();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.Execute);
        }

        internal void DispatchPayloadRv(Dictionary<string, object> args)
        {
            var handler = new TimelineMoveTrackHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.Execute);
        }

        internal void DispatchPayloadSt(Dictionary<string, object> args)
        {
            var handler = new TimelineInsertTrackHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.Execute);
        }

        /// <summary>
        /// Lazily caches the delegate in TabCommandHandler177 and posts it on every call; the
        /// arguments are ignored.
        /// </summary>
        internal void TriggerTimelineActivate(Dictionary<string, object> args)
        {
            Dispatcher.UIThread.Post(TabCommandHandler177 ??= new Action(Instance.TimelineActivate));
        }

        /// <summary>
        /// Activates the show selection of the selected show timeline. It returns silently when
        /// there is no timeline or TryGetShowSelection fails, and logs any exception.
        /// </summary>
        internal void TimelineActivate()
        {
            try
            {
                MainViewModel context = ApplicationHost.GetInstance().Context;
                Timeline timeline = McpCommands.GetSelectedShowTimeline(context);
                if (timeline == null)
                    return;

                if (!Timeline.TryGetShowSelection(out ShowSelection selection, timeline))
                    return;

                ApplicationHost.GetInstance().ExecuteCommand(new ActivateTimelineAction(selection), ActionKind.None, true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("!!! MCP: timeline_activate command error: " + ex.Message + " !!!");
            }
        }

        internal void DispatchPayloadTd(Dictionary<string, object> args)
        {
            var handler = new SelectTimeGraphHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.Execute);
        }

        internal void DispatchPayloadOo(Dictionary<string, object> args)
        {
            var handler = new TimelineMoveEventHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.Execute);
        }

        internal void DispatchPayloadUk(Dictionary<string, object> args)
        {
            var handler = new TimelineMoveResizeEventLineHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.Execute);
        }

        internal void DispatchPayloadRz(Dictionary<string, object> args)
        {
            var handler = new TimelineMoveResizeEventHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.Execute);
        }

        /// <summary>
        /// Posts TimelineInsertEffect instead of Execute.
        /// </summary>
        internal void DispatchPayloadVf(Dictionary<string, object> args)
        {
            var handler = new TimelineInsertEffectHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.TimelineInsertEffect);
        }

        internal void DispatchPayloadNt(Dictionary<string, object> args)
        {
            var handler = new TimelineRemoveEffect();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.Execute);
        }

        /// <summary>
        /// Posts ExecuteTimelineReplaceEffect.
        /// </summary>
        internal void DispatchPayloadPz(Dictionary<string, object> args)
        {
            var handler = new TimelineReplaceEffectHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.ExecuteTimelineReplaceEffect);
        }

        /// <summary>
        /// Posts GraphChangeBounds.
        /// </summary>
        internal void DispatchPayloadTz(Dictionary<string, object> args)
        {
            var handler = new GraphChangeBoundsHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.GraphChangeBounds);
        }

        /// <summary>
        /// Posts GraphChangePoints.
        /// </summary>
        internal void DispatchPayloadVl(Dictionary<string, object> args)
        {
            var handler = new GraphChangePointsHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.GraphChangePoints);
        }

        internal void DispatchPayloadQk(Dictionary<string, object> args)
        {
            var handler = new GraphPasteCommand();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.Execute);
        }

        internal void DispatchPayloadOt(Dictionary<string, object> args)
        {
            var handler = new OpenGraphWindowHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.Execute);
        }

        internal void DispatchPayloadOg(Dictionary<string, object> args)
        {
            var handler = new CloseGraphWindow();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.Execute);
        }

        /// <summary>
        /// Posts ExecuteSelectStartupCommand.
        /// </summary>
        internal void DispatchPayloadPr(Dictionary<string, object> args)
        {
            var handler = new SelectStartupCommandHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.ExecuteSelectStartupCommand);
        }

        /// <summary>
        /// Takes its arguments through RemoveStartupCommandArgs and posts
        /// ExecuteRemoveStartupCommand.
        /// </summary>
        internal void DispatchPayloadWi(Dictionary<string, object> args)
        {
            var handler = new RemoveStartupCommandHandler();
            handler.RemoveStartupCommandArgs = args;
            Dispatcher.UIThread.Post(handler.ExecuteRemoveStartupCommand);
        }

        internal void DispatchPayloadQp(Dictionary<string, object> args)
        {
            var handler = new RenameLibAnimCommand();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.Execute);
        }

        /// <summary>
        /// Posts ExecuteRemoveLibAnim.
        /// </summary>
        internal void DispatchPayloadPm(Dictionary<string, object> args)
        {
            var handler = new RemoveLibAnimHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.ExecuteRemoveLibAnim);
        }

        internal void DispatchPayloadQw(Dictionary<string, object> args)
        {
            var handler = new MoveLibAnimCommand();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.Execute);
        }

        /// <summary>
        /// ReservedHandler receives Arguments and is run through ExecuteSelectEffects.
        /// </summary>
        internal void DispatchPayloadVm(Dictionary<string, object> args)
        {
            var handler = new ReservedHandler();
            handler.Arguments = args;
            Dispatcher.UIThread.Post(handler.ExecuteSelectEffects);
        }
    }
}

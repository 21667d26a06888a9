/*
 * Handles the strip-scene editor's paste, close-and-save and animation-library commands. Each
 * handler reads or changes shared editor state only inside a LockManager write lock. Every lock is
 * released before a dialog is awaited and taken again afterwards, so no lock is held while the
 * user answers. Edits are applied as command objects run through WindowContext or ApplicationHost;
 * several edits are usually bundled in one MultiCommand2 with actions that reset the animation
 * point and frame selection.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using LSS.Data;
using LSS.Data.Scenes.StripScene;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using ReactiveUI;
using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace LSS.GUI.StripScenes
{
    public partial class StripSceneWindow : LSSWindow
    {
        /// <summary>
        /// Puts one animation on every selected strip. Under a lock it decides whether to ask about
        /// replacing and which split mode applies. With the lock released it shows the dialogs. It
        /// then builds one MultiCommand2 with one ChangeStripSceneAnimAction per selected strip and
        /// runs it.
        /// </summary>
        private async void AddAnimations(StripAnimation animation)
        {
            bool askToReplace = false;
            // This default stays when at most one strip is selected, because the configured split
            // mode is read only for a multi-strip selection.
            SplitAnimationMode2 splitAnimationMode = SplitAnimationMode2.PlayIndependentlyOnEachStrip;
            using (var l = LockManager.Instance.WriteLock())
            {
                var scene = AppContext.SceneForEditAddr;
                // The loop does not stop at the first match; askToReplace ends up true if any
                // selected strip already has an animation.
                if (ApplicationHost.GetInstance().Context.ReplacingAnimationMode == ReplacingAnimationMode2.Ask)
                {
                    //Find strip animations which would be replaced
                    foreach (var index in AppContext.SelStripIndexes)
                    {
                        var existing = ApplicationHost.GetInstance().Context.Workspace.GetLayerAnimation(new StripAddress(scene, index));
                        if (existing == null)
                            continue;

                        askToReplace = true;
                    }
                }

                if (AppContext.SelStripIndexes.Count > 1)
                {
                    splitAnimationMode = ApplicationHost.GetInstance().Context.SplitAnimationMode;
                }
            }

            // The lock scope ended above, so the modal dialog is awaited without holding the write
            // lock.
            if (askToReplace)
            {
                MsBox.Avalonia.Dto.MessageBoxStandardParams replaceMessageBoxDef = new MsBox.Avalonia.Dto.MessageBoxStandardParams()
                {
                    ContentTitle = "",
                    ContentMessage = "Do you want to replace animation(s)?",
                    ButtonDefinitions = MsBox.Avalonia.Enums.ButtonEnum.YesNo,
                    Icon = MsBox.Avalonia.Enums.Icon.None,
                    WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner,
                    WindowIcon =
                    new Avalonia.Controls.WindowIcon(Avalonia.Platform.AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico")))

                };

                var msgBox = MessageBoxManager.GetMessageBoxStandard(replaceMessageBoxDef);

                var result = await msgBox.ShowWindowDialogAsync(this);

                // No, or closing the box without an answer, aborts the whole paste and changes
                // nothing.
                if (result != MsBox.Avalonia.Enums.ButtonResult.Yes)
                {
                    return;
                }
            }

            // An Ask setting is turned into a concrete mode here: Yes splits, and any other answer
            // plays the animation independently.
            if (splitAnimationMode == SplitAnimationMode2.Ask)
            {
                MsBox.Avalonia.Dto.MessageBoxStandardParams splitMessageBoxDef = new MsBox.Avalonia.Dto.MessageBoxStandardParams()
                {
                    ContentTitle = "",
                    ContentMessage = "Do you want to split animation(s)?",
                    ButtonDefinitions = MsBox.Avalonia.Enums.ButtonEnum.YesNo,
                    Icon = MsBox.Avalonia.Enums.Icon.None,
                    WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner,
                    WindowIcon =
        new Avalonia.Controls.WindowIcon(Avalonia.Platform.AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico")))
                };

                var msgBox2 = MessageBoxManager.GetMessageBoxStandard(splitMessageBoxDef);

                var result2 = await msgBox2.ShowWindowDialogAsync(this);

                if (result2 == MsBox.Avalonia.Enums.ButtonResult.Yes)
                {
                    splitAnimationMode = SplitAnimationMode2.UsePartOfAnimationOnEachStrip;
                }
                else
                {
                    splitAnimationMode = SplitAnimationMode2.PlayIndependentlyOnEachStrip;
                }
            }

            if (splitAnimationMode == SplitAnimationMode2.PlayIndependentlyOnEachStrip)
            {
                using var l = LockManager.Instance.WriteLock();

                var sceneAddr = AppContext.SceneForEditAddr;
                var strips = AppContext.WEStrips;
                // All per-strip changes go into this one command, which is executed once after the
                // loop.
                var command = new MultiCommand2(new SelectAnimPointAction(-1), new SelectAnimFrameAction(StripFrameKey.Unassigned), true, "Paste animation for strip");

                foreach (var index in AppContext.SelStripIndexes)
                {
                    var strip = strips.LEDStrips[index];
                    StripAnimation newAnimation = null;

                    // An analog animation is converted for a digital strip. A digital animation on
                    // an analog strip returns from inside the loop before ExecuteCommand, so none
                    // of the selected strips receive the animation, including those already added.
                    if (animation.IsAnalog && strip.IsDigital)
                    {
                        newAnimation = (animation as AnalogAnim).ConvertToDigital();
                    }
                    else
                    {
                        //A digital animation can't be played on an analog strip
                        if (animation.IsDigital && strip.IsAnalog)
                            return;

                        // Each strip gets its own clone, so later edits on one strip do not reach
                        // the source animation or the other strips.
                        newAnimation = animation.Clone();
                    }

                    command.Commands.Add(new ChangeStripSceneAnimAction(new StripAddress(sceneAddr, index), newAnimation, ""));
                }

                WindowContext.ExecuteCommand(command, true);
            }
            else if (splitAnimationMode == SplitAnimationMode2.UsePartOfAnimationOnEachStrip)
            {
                using var l = LockManager.Instance.WriteLock();

                var sceneAddr = AppContext.SceneForEditAddr;
                var strips = AppContext.WEStrips;
                var command = new MultiCommand2(new SelectAnimPointAction(-1), new SelectAnimFrameAction(StripFrameKey.Unassigned), true, "Paste animation for strip");

                // Each strip's share of the animation is proportional to its LED count within the
                // whole selection.
                int totalLeds = 0;
                foreach (var index in AppContext.SelStripIndexes)
                {
                    totalLeds += strips.LEDStrips[index].NumOfLEDs;
                }

                int ledOffset = 0;
                foreach (var index in AppContext.SelStripIndexes)
                {
                    var strip = strips.LEDStrips[index];
                    // Example: strips of 30 and 10 LEDs give totalLeds 40. The first strip covers
                    // 0 to 0.75 and the second covers 0.75 to 1.
                    float partStart = (float)ledOffset / (float)totalLeds;
                    float partEnd = (float)(ledOffset + strip.NumOfLEDs) / (float)totalLeds;
                    StripAnimation newAnimation = null;

                    if (strip.IsDigital)
                    {
                        if (animation.IsDigital)
                        {
                            var digital = animation.Clone() as DigitalAnim;
                            newAnimation = digital;
                            // The strip's share is mapped into the palette range the animation
                            // already uses. With an existing range of 0.2 to 0.6, the 30-LED strip
                            // gets 0.2 to 0.5 and the 10-LED strip gets 0.5 to 0.6.
                            partStart = digital.UsePalettePartStart + (digital.UsePalettePartEnd - digital.UsePalettePartStart) * partStart;
                            partEnd = digital.UsePalettePartStart + (digital.UsePalettePartEnd - digital.UsePalettePartStart) * partEnd;
                            digital.UsePalettePartStart = partStart;
                            digital.UsePalettePartEnd = partEnd;
                        }
                        else if (animation.IsAnalog)
                        {
                            // The analog clone is shifted by the strip's start fraction before
                            // conversion; partEnd is not used on this path.
                            var analog = animation.Clone() as AnalogAnim;
                            analog.ApplyOffset(partStart);
                            newAnimation = analog.ConvertToDigital() as DigitalAnim;
                        }
                    }
                    else if (strip.IsAnalog)
                    {
                        //A digital animation can't be played on an analog strip
                        if (animation.IsDigital)
                            return;

                        // An analog strip receives an analog clone shifted by its start fraction,
                        // as on a digital strip, but without conversion.
                        if (animation.IsAnalog)
                            newAnimation = animation.Clone() as AnalogAnim;

                        (newAnimation as AnalogAnim).ApplyOffset(partStart);
                    }

                    // The offset advances in the order of SelStripIndexes, so that order decides
                    // which slice each strip receives.
                    ledOffset += strip.NumOfLEDs;
                    command.Commands.Add(new ChangeStripSceneAnimAction(new StripAddress(sceneAddr, index), newAnimation, ""));
                }

                WindowContext.ExecuteCommand(command, true);
            }

        }

        /// <summary>
        /// Prepares the edited scene for closing. It returns false only when the user cancels the
        /// changed-scene prompt. Otherwise it resets the selection and returns true, and on the
        /// saved path it also hands editing back and raises the save events.
        /// </summary>
        private async Task<bool> SaveSceneIfModifiedAsync()
        {
            bool changesDetected = false;

            //When a scene is combined with multi-scene and it is not modified
            //but combined scene has a preview image
            //in this case, scene preview image will be set whenever user selects it

            using (var l = LockManager.Instance.WriteLock())
            {
                var scene = this.AppContext.SceneForEdit;
                // Three cases apply. An already saved scene drops its preview image. Unsaved
                // changes need the prompt below. An unchanged scene takes its preview image from
                // origScene.
                if (this.saved)
                {
                    if (scene.PreviewImage != null)
                    {
                        scene.DisposePreviewImage();
                    }
                }
                else if (this.WindowContext.ChangesDetected)
                {
                    changesDetected = true;
                }
                else
                {
                    scene.CopyPreviewImageFrom(this.origScene);
                }
            }

            if (changesDetected)
            {
                // The prompt is awaited outside any lock, after the first lock scope has ended.
                var msgResult = await this.ShowMsgBoxOfSceneHasBeenChanged();

                //CanCelled
                if (msgResult == MsBox.Avalonia.Enums.ButtonResult.Cancel || msgResult == MsBox.Avalonia.Enums.ButtonResult.None)
                {
                    return false;
                }

                //Yes or Close
                if (msgResult == MsBox.Avalonia.Enums.ButtonResult.Yes)
                {
                    // Any other non-cancel answer leaves saved false, so the scene is closed with
                    // the reset below but without the save steps.
                    this.saved = true;
                }
            }

            // This lock covers the rest of the method, including the event invocations.
            using var l2 = LockManager.Instance.WriteLock();
            if (this.saved)
            {
                var scene = this.AppContext.SceneForEdit;
                if (scene.PreviewImage != null)
                    scene.DisposePreviewImage();

                //This call is necessary to show preview
                scene.UpdateScenePreview(true);

                // Clears the editor's selection: no animation point, unassigned frame, no strips,
                // no group and a preview time of -1.
                ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(new SelectAnimPointAction(-1),
                            new SelectAnimFrameAction(StripFrameKey.Unassigned),
                            new UnselectAllStripsAction(),
                            new GroupSelectAction(-1),
                            new SetGlobalPreviewTimeAction(-1L),
                            false, ""),
                            ActionKind.None, true, false);

                // Editing focus goes back to the multi-scene only when the previously opened
                // window was a MultiSceneWindow; otherwise it is cleared.
                if (this.AppContext.PrevLastOpenedWindow is MultiScenes.MultiSceneWindow multiSceneWindow)
                {
                    AppContext.SceneForEdit = multiSceneWindow.MultiScene;
                }
                else
                    AppContext.SceneForEdit = null;


                // Saved fires on every saved close, with or without changes.
                if (Saved != null)
                    Saved();

                if (SceneSaved != null)
                {
                    // The local scene is still used after SceneForEdit was reassigned above, so
                    // the address refers to the scene that was just edited.
                    var addr = this.AppContext.Workspace.GetSceneAddress(scene);
                    // SceneSaved is only called when there were changes. A save without
                    // changes does not notify it.
                    if (this.WindowContext.ChangesDetected)
                        SceneSaved(addr, this.origScene, scene);
                }
            }
            else
            {
                // On an unsaved close only the selection is reset; SceneForEdit is left unchanged.
                ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(new SelectAnimPointAction(-1),
                            new SelectAnimFrameAction(StripFrameKey.Unassigned),
                            new UnselectAllStripsAction(),
                            new GroupSelectAction(-1),
                            new SetGlobalPreviewTimeAction(-1L),
                            false, ""),
                            ActionKind.None, true, false);
            }

            return true;
        }

        /// <summary>
        /// Hides the temporary top panel under a lock. It then shows an open dialog with the lock
        /// released and imports the chosen library file through ImportLibraryAction.
        /// </summary>
        private async void OnLoadAnimationLibraryClick()
        {
            using (var l = LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();
            }

            var openFileDialog = new OpenFileDialog();

            openFileDialog.Filters.Add(new FileDialogFilter()
            {
                Name = "Led strip studio - Animation library",
                Extensions = { "ll2", "ini" }
            });


            // A null or empty result means nothing was chosen, and then no import runs; only the
            // first chosen file is imported.
            var filenames = await openFileDialog.ShowAsync(this);

            using var l2 = LockManager.Instance.WriteLock();

            if (filenames != null)
            {
                if (filenames.Length > 0)
                {
                    var filename = filenames[0];

                    ApplicationHost.GetInstance().ExecuteCommand(new ImportLibraryAction(filename), ActionKind.None, true, false);
                }
            }
        }
        /// <summary>
        /// Shows a save dialog limited to ll2 files and exports the library through
        /// ExportLibraryFileAction, holding the lock only before and after the dialog.
        /// </summary>
        private async void OnWriteToJsonFile()
        {
            using (var l = LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();
            }

            var dialog = new SaveFileDialog();

            dialog.Filters.Add(new FileDialogFilter()
            {
                Name = "Led strip studio - Animation library",
                Extensions = { "ll2" }
            });
            var filename = await dialog.ShowAsync(this);

            using var l2 = LockManager.Instance.WriteLock();

            //If user have chosen a file, then save it.
            if (filename != null)
            {
                ApplicationHost.GetInstance().ExecuteCommand(new ExportLibraryFileAction(filename), ActionKind.None, true, false);
            }
        }

        /// <summary>
        /// Chooses the paste target by pointer position. Over the settings panel it pastes into the
        /// strip-animation control, but only when some strip is selected, so otherwise nothing
        /// happens. Elsewhere the general paste handler runs.
        /// </summary>
        private async void PasteAnimationClick()
        {
            if (stripSceneSettingsDockWindow.UC.IsHovered)
            {
                if (AppContext.IsSomeStripSelected)
                {
                    stripSceneSettingsDockWindow.UC.stripAnimUC.OnPasteClick();
                }
            }
            else
            {
                OnPasteAnimationClick();
            }
        }
    }
}

/*
 * Event handlers for a strip-scene editing window: loading and saving animation libraries through
 * file dialogs, pasting an animation into the selected strips, and deciding what happens when the
 * window is asked to close. Each handler reads and changes shared application state only inside a
 * write lock from LockManager. The lock is released before every await on a file dialog or message
 * box, then taken again afterwards. Work is done by building command objects and executing them
 * through ApplicationController or WindowContext, not by editing the scene directly.
 */
using Avalonia.Platform;
using FenbeRa.SystemUtils;
using LSS.Data.Scenes.StripScene;
using LSS.GUI.MultiScenes;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using System.Threading.Tasks;
using Avalonia.Controls;
using System;

namespace LSS.GUI.StripScenes
{
    public partial class StripSceneWindow
    {
        #region Обработка событий вкладки

        #region Кнопки файл

        // Загрузка библиотеки анимаций из файла
        private async void OnLoadAnimClickFrmBtn()
        {
            // The top panel is hidden under the write lock and the lock is dropped before the
            // dialog opens, so the lock is not held while the user browses for a file.
            using( DisposableLock2 lck = LockManager.Instance.WriteLock() )
            {
                this.HideTemporaryTopPanel();
            }

            OpenFileDialog file = new OpenFileDialog();
            file.Filters.Add( new FileDialogFilter()
            {
                Name = "Led strip studio - Animation library",
                Extensions = { "ll2", "ini" }
            } );

            // ShowAsync returns null when the dialog is cancelled; otherwise this handler uses
            // only the first selected path.
            string[] filenames = await file.ShowAsync( this );

            // The lock is taken again because shared state may have changed while the dialog was
            // open.
            using( DisposableLock2 lck = LockManager.Instance.WriteLock() )
            {
                if( filenames != null && filenames.Length > 0 )
                {
                    ApplicationController.GetInstance().ExecuteCommand( new LibsLoader( filenames[0] ), ActionKind.None, true, false );
                }
            }
        }

        // Сохранение библиотеки анимаций в файл
        private async void OnSaveAnimLibraryClickFrmBtn()
        {
            using( DisposableLock2 lck = LockManager.Instance.WriteLock() )
            {
                this.HideTemporaryTopPanel();
            }

            Avalonia.Controls.SaveFileDialog savefile = new Avalonia.Controls.SaveFileDialog
            {
                Filters =
                {
                    new FileDialogFilter()
                    {
                        Name = "Led strip studio - Animation library",
                        Extensions = { "ll2" }
                    }
                }
            };

            // A null result means the user cancelled, and then no save command is created.
            string fname = await savefile.ShowAsync( this );

            using( DisposableLock2 lck = LockManager.Instance.WriteLock() )
            {
                if( fname != null )
                {
                    string FileName = fname;
                    ApplicationController.GetInstance().ExecuteCommand( new SaveLibraryCommand( FileName ), ActionKind.None, true, false );
                }
            }
        }

        #endregion Кнопки файл

        /// <summary>
        /// Загружает анимацию в выделенные полосы сцены<br/>
        /// Загрузка анимации в одну полосу или в множество выделенных полос
        /// </summary>
        /// <param name="animation"> - Анимация, которую нужно загрузить</param>
        public async void LoadAnimationIntoSelectedStrips( StripAnimation animation )
        {
            // Both flags are decided under the lock, but the questions they lead to are asked
            // after it is released, so no lock is held while a message box waits for the user.
            bool replaceAnim = false;
            SplitMode splitAnimationMode = SplitMode.NoSplit;

            using( DisposableLock2 lck = LockManager.Instance.WriteLock() )
            {
                //----------------
                // Начало replace animation в selected strips
                //----------------
                SceneAddress addr = AppContext.SceneForEditAddr;

                // The overwrite question is only possible in Automatically mode; any other mode
                // leaves replaceAnim false and skips the prompt. A non-null result of hia for any
                // selected strip is enough to set the flag.
                if( ApplicationController.GetInstance().Context.ReplacingAnimationMode == ReplaceMode.Automatically )
                {
                    // Проверяем, есть ли уже анимация в выделенных полосах
                    foreach( int index in AppContext.SelStripIndexes )
                    {
                        StripPosition stripAddr = new StripPosition( addr, index );

                        StripAnimation temp = ApplicationController.GetInstance().Context.Workspace.hia( stripAddr );
                        if( temp != null )
                        {
                            replaceAnim = true;
                        }
                    }
                }

                // Splitting only applies to a multi-strip selection, so a single selected strip
                // always keeps NoSplit.
                if( this.AppContext.SelStripIndexes.Count > 1 )
                {
                    splitAnimationMode = ApplicationController.GetInstance().Context.SplitAnimationMode;
                }
            }

            // Замена анимации в стрипе
            if( replaceAnim )
            {
                MsBox.Avalonia.Dto.MessageBoxStandardParams box = new MsBox.Avalonia.Dto.MessageBoxStandardParams()
                {
                    ContentTitle = "",
                    ContentMessage = "Do you want to replace animation(s)?",
                    ButtonDefinitions = MsBox.Avalonia.Enums.ButtonEnum.YesNo,
                    Icon = MsBox.Avalonia.Enums.Icon.None,
                    WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner,
                    WindowIcon = new Avalonia.Controls.WindowIcon( AssetLoader.Open( new Uri( "avares://LSS4/Assets/logo_icon.ico" ) ) )
                };

                MsBox.Avalonia.Base.IMsBox<MsBox.Avalonia.Enums.ButtonResult> message = MessageBoxManager
                   .GetMessageBoxStandard( box );

                ButtonResult msgRes = await message.ShowWindowDialogAsync( this );
                // Any answer other than Yes, including closing the box, abandons the whole paste.
                if( msgRes != MsBox.Avalonia.Enums.ButtonResult.Yes )
                {
                    return;
                }
            }

            // Ask mode becomes Split or NoSplit here, so the branches below only ever see one of
            // those two values.
            if( splitAnimationMode == SplitMode.Ask )
            {
                MessageBoxStandardParams box = new MessageBoxStandardParams()
                {
                    ContentTitle = "",
                    ContentMessage = "Do you want to split animation(s)?",
                    ButtonDefinitions = MsBox.Avalonia.Enums.ButtonEnum.YesNo,
                    Icon = MsBox.Avalonia.Enums.Icon.None,
                    WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner,
                    WindowIcon = new Avalonia.Controls.WindowIcon( AssetLoader.Open( new Uri( "avares://LSS4/Assets/logo_icon.ico" ) ) )
                };

                MsBox.Avalonia.Base.IMsBox<MsBox.Avalonia.Enums.ButtonResult> message = MessageBoxManager.GetMessageBoxStandard( box );
                ButtonResult msgRes = await message.ShowWindowDialogAsync( this );

                if( msgRes == MsBox.Avalonia.Enums.ButtonResult.Yes )
                    splitAnimationMode = SplitMode.Split;
                else
                    splitAnimationMode = SplitMode.NoSplit;
            }

            //----------------
            // Применение анимации (Replace animation)
            //----------------

            if( splitAnimationMode == SplitMode.NoSplit )
            {
                using DisposableLock2 lck = LockManager.Instance.WriteLock();

                // Address and strip collection are read again under the new lock instead of
                // reusing values from before the dialogs.
                SceneAddress addr = AppContext.SceneForEditAddr;
                StripCollection strips = AppContext.WEStrips;

                // Apply replacing animation to each selected strip
                CompositeCommand cmds = new CompositeCommand( new ChangeIndexCommand( -1 ), new CommandTarget( FrameAddress.ftu ), true, "Paste animation for strip" );
                foreach( int index in AppContext.SelStripIndexes )
                {
                    LedStrip strip = strips.LEDStrips[index];

                    StripAnimation anim = animation;
                    StripAnimation clonedAnim = null;
                    // An analog animation is converted to digital for a digital strip. A digital
                    // animation on an analog strip makes the method return before the composite
                    // command is executed, so none of the selected strips changes, including those
                    // already added.
                    if( anim.IsAnalog && strip.IsDigital )
                    {
                        AnalogAnim anim1 = anim as AnalogAnim;
                        clonedAnim = anim1.ConvertToDigital();
                    }
                    else if( anim.IsDigital && strip.IsAnalog )
                    {
                        // Цифровую анимацию нельзя применить к аналоговой полосе
                        return;
                    }
                    else
                        clonedAnim = anim.Clone();

                    cmds.Commands.Add( new AnimationChange( new StripPosition( addr, index ), clonedAnim, "" ) );
                }

                this.WindowContext.ExecuteCommand( cmds, true );
            }
            else if( splitAnimationMode == SplitMode.Split )
            {
                using DisposableLock2 lck = LockManager.Instance.WriteLock();

                SceneAddress addr = AppContext.SceneForEditAddr;
                StripCollection strips = AppContext.WEStrips;

                CompositeCommand cmds = new CompositeCommand( new ChangeIndexCommand( -1 ), new CommandTarget( FrameAddress.ftu ), true, "Paste animation for strip" );
                // The first pass sums the LED counts so that the second pass can express each
                // strip's start and end as fractions of that total.
                int totalNumLEDs = 0;
                foreach( int index in AppContext.SelStripIndexes )
                {
                    LedStrip strip = strips.LEDStrips[index];
                    totalNumLEDs += strip.NumOfLEDs;
                }

                int offset = 0;
                foreach( int index in AppContext.SelStripIndexes )
                {
                    LedStrip strip = strips.LEDStrips[index];

                    StripAnimation anim = animation;
                    // Each strip covers the slice [offset, offset + its LEDs) of the combined
                    // length. For example, with strips of 30, 50 and 20 LEDs the total is 100, and
                    // the second strip gets partStart 0.3 and partEnd 0.8.
                    float partStart = offset / (float)totalNumLEDs;
                    offset += strip.NumOfLEDs;
                    float partEnd = offset / (float)totalNumLEDs;

                    StripAnimation clone = null;
                    if( strip.IsDigital )
                    {
                        if( anim.IsDigital )
                        {
                            clone = anim.Clone() as DigitalAnim;
                            DigitalAnim zz = clone as DigitalAnim;
                            // The strip's fraction is mapped into the animation's existing palette
                            // window rather than the full 0..1 range. With UsePalettePartStart 0.2
                            // and UsePalettePartEnd 0.6, the fractions 0.3 and 0.8 become 0.2 +
                            // 0.4 × 0.3 = 0.32 and 0.2 + 0.4 × 0.8 = 0.52.
                            partStart = zz.UsePalettePartStart + ( zz.UsePalettePartEnd - zz.UsePalettePartStart ) * partStart;
                            partEnd = zz.UsePalettePartStart + ( zz.UsePalettePartEnd - zz.UsePalettePartStart ) * partEnd;
                            zz.UsePalettePartStart = partStart;
                            zz.UsePalettePartEnd = partEnd;
                        }
                        else if( anim.IsAnalog )
                        {
                            AnalogAnim clone1 = anim.Clone() as AnalogAnim;
                            // For a digital strip, an analog animation is shifted by the strip's
                            // start fraction before it is converted, so the conversion sees the
                            // already offset animation.
                            clone1.ApplyOffset( partStart );
                            clone = clone1.ConvertToDigital() as DigitalAnim;
                        }
                    }
                    else if( strip.IsAnalog )
                    {
                        // As in the no-split branch, this return leaves every selected strip
                        // unchanged because the collected commands are never executed.
                        if( anim.IsDigital )
                        {
                            // Цифровую анимацию нельзя применить к аналоговой полосе
                            return;
                        }
                        else if( anim.IsAnalog )
                            clone = anim.Clone() as AnalogAnim;

                        // Analog strips use only partStart; partEnd is not applied to analog
                        // animations.
                        AnalogAnim a = clone as AnalogAnim;
                        a.ApplyOffset( partStart );
                    }

                    cmds.Commands.Add( new AnimationChange( new StripPosition( addr, index ), clone, "" ) );
                }

                this.WindowContext.ExecuteCommand( cmds, true );
            }
        }

        /// <summary>
        /// Действия для событий нажатия кнопки Paste animation
        /// </summary>
        private async void OnPasteAnimationFrmBtn()
        {
            // The same paste button serves two targets. While the pointer is over the settings
            // dock panel, it pastes into that panel's animation control, and only when at least
            // one strip is selected. Otherwise the clipboard animation is applied through
            // OnPasteAnimationClick.
            if( this.stripSceneSettingsDockWindow.UC.IsHovered )
            {
                if( !this.AppContext.IsSomeStripSelected )
                {
                    return;
                }

                this.stripSceneSettingsDockWindow.UC.stripAnimUC.OnPasteClick();
            }
            else
            {
                // Применить анимацию из буфера обмена
                this.OnPasteAnimationClick();
            }
        }

        #endregion Обработка событий вкладки

        #region System

        /// <summary>
        /// Returns false to keep the window open and true to let it close. The first locked block
        /// sorts the state into three cases: already saved, changed and needing a question, or
        /// unchanged. The question is asked without the lock held, and the second locked block
        /// finishes the close.
        /// </summary>
        private async Task<bool> HandleCloseRequestAsync()
        {
            bool askSave = false;

            using( DisposableLock2 lck = LockManager.Instance.WriteLock() )
            {
                SceneItem scene = AppContext.SceneForEdit;

                // An already saved scene only has its previews cleared here; the fresh preview is
                // built in the second block.
                if( saved )
                {
                    // Отчищаем превью
                    if( scene.PreviewImage != null )
                        scene.ClearPreviews();
                }
                else if( WindowContext.ChangesDetected )
                {
                    // Если сцена была изменена то спрашиваем о сохранении
                    askSave = true;
                }
                else
                {
                    // Востанавливаем сцену до открытия окна
                    scene.CopyFrom( origScene );
                }
            }

            if( askSave )
            {
                ButtonResult msgRes = await this.ShowMsgBoxOfSceneHasBeenChanged();

                // Cancel, or None when no button was chosen, keeps the window open and skips the
                // second block entirely.
                if( msgRes == MsBox.Avalonia.Enums.ButtonResult.Cancel || msgRes == MsBox.Avalonia.Enums.ButtonResult.None )
                {
                    // Не закрываем окно
                    return false;
                }

                // Yes sets saved so that the second block takes the saving path. No leaves saved
                // false, so only the reset command in the else branch runs.
                if( msgRes == MsBox.Avalonia.Enums.ButtonResult.Yes )
                {
                    // Продолжаем закрытие и сохранение
                    saved = true;
                }
            }

            using( DisposableLock2 lck = LockManager.Instance.WriteLock() )
            {
                if( saved )
                {
                    SceneItem scene = AppContext.SceneForEdit;

                    // Отчищаем превью
                    if( scene.PreviewImage != null )
                        scene.ClearPreviews();

                    // Previews are cleared before UpdateScenePreview so the new preview is not
                    // built on top of the old one.
                    scene.UpdateScenePreview( true );

                    // The same composite command is executed on both paths of this block, whether
                    // or not the scene was saved.
                    ApplicationController.GetInstance().ExecuteCommand( new CompositeCommand( new ChangeIndexCommand( -1 ), new CommandTarget( FrameAddress.ftu ), new ClearSelectionCommand(), new SelectSelectionGroupAction( -1 ), new AddressEdit( -1L ), false, "" ), ActionKind.None, true, false );

                    // When the window opened before this one was a MultiSceneWindow, editing
                    // returns to its multi-scene; otherwise no scene is left set for editing.
                    if( AppContext.PrevLastOpenedWindow is MultiScenes.MultiSceneWindow )
                    {
                        MultiSceneWindow MSW = AppContext.PrevLastOpenedWindow as MultiSceneWindow;
                        AppContext.SceneForEdit = MSW.MultiScene;
                    }
                    else
                    {
                        AppContext.SceneForEdit = null;
                    }

                    onSceneClosed?.Invoke();

                    if( onSceneChanged != null )
                    {
                        // The scene's address is looked up with hhz before onSceneChanged, which
                        // is only raised when changes were detected and receives that address,
                        // origScene and the edited scene.
                        SceneAddress sca = this.AppContext.Workspace.hhz( scene );

                        if( WindowContext.ChangesDetected )
                        {
                            onSceneChanged( sca, origScene, scene );
                        }
                    }
                }
                else
                {
                    ApplicationController.GetInstance().ExecuteCommand( new CompositeCommand( new ChangeIndexCommand( -1 ), new CommandTarget( FrameAddress.ftu ), new ClearSelectionCommand(), new SelectSelectionGroupAction( -1 ), new AddressEdit( -1L ), false, "" ), ActionKind.None, true, false );
                }
            }

            return true;
        }

        #endregion System
    }
}

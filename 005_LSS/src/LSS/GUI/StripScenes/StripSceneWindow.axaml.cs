/*
 * Hosts the strip scene editor as a docked window whose toolbar and menu bind to the ICommand
 * properties, because the window is its own DataContext; each command wraps one private handler.
 * Most handlers take the LockManager write lock. When Ctrl is held, they hide the temporary top
 * panel instead of acting, except save, which hides it and still saves. The scene constructor
 * keeps a clone of the incoming scene and puts the scene itself into the host context as
 * SceneForEdit. On closing, a scene found changed has its child views saved, and Saved and
 * SceneSaved are raised with the opening clone and the edited scene.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;
using MsBox.Avalonia.Base;
using Newtonsoft.Json;
using NP.Ava.UniDock;
using NP.Utilities;
using System.Windows.Input;
using LSS.Data.Scenes.StripScene;

namespace LSS.GUI.StripScenes
{
    public partial class StripSceneWindow : LSSWindow
    {
        #region Public Events

        /// <summary>
        /// Both events are raised only from OnClosing, when the edited scene is found changed:
        /// Saved without arguments, and SceneSaved with the scene address, the clone taken at
        /// opening and the current edited scene.
        /// </summary>
        public override event DSaved Saved;
        public override event DSceneSaved SceneSaved;

        #endregion Public Events

        #region Public Properties

        public override string DefaultTitle => "Strip Scene";

        public override RootDockGroup RootDockGroup => rootDockGroup;
        
        /// <summary>
        /// Each of these command properties returns the instance built in the constructor, so every
        /// read gives the same object.
        /// </summary>
        public ICommand SaveAndCloseCommand => saveAndCloseCommand;
        
        public ICommand SaveCommand => saveCommand;
        
        public ICommand UndoCommand => undoCommand;
        
        public ICommand RedoCommand => redoCommand;
        
        public ICommand CutAnimationCommand => cutAnimationCommand;
        public ICommand CopyAnimationCommand => copyAnimationCommand;
        public ICommand PasteAnimationCommand => pasteAnimationCommand;
        public ICommand DeleteAnimationCommand => deleteAnimationCommand;
        
        public ICommand AddAnimationCommand => addAnimationCommand;
        
        public ICommand AlwaysSplitAnimationsCommand => alwaysSplitAnimationsCommand;
        
        public ICommand NeverSplitAnimationsCommand => neverSplitAnimationsCommand;
        
        public ICommand AlwaysAskForSplitAnimationCommand => alwaysAskForSplitAnimationCommand;
        
        public ICommand AlwaysReplacingAnimationsCommand => alwaysReplacingAnimationsCommand;
        
        public ICommand AlwaysAskForReplacingAnimationCommand => alwaysAskForReplacingAnimationCommand;

        public ICommand ImportCommand => importCommand;
        /// <summary>
        /// Unlike the other command properties, these two build a new RelayCommand on every read,
        /// so each evaluation gets its own instance wrapping OnLoadAnimationLibraryClick or
        /// OnWriteToJsonFile.
        /// </summary>
        public ICommand ImportLibraryCommand => new RelayCommand(OnLoadAnimationLibraryClick);
        public ICommand ExportLibraryCommand => new RelayCommand(OnWriteToJsonFile);
        public ICommand ExportCommand => exportCommand;
        
        public ICommand ResetCommand => resetCommand;
        
        public ICommand Layout1Command => layout1Command;
        
        public ICommand Layout2Command => layout2Command;
        
        public ICommand Layout3Command => layout3Command;
        
        public ICommand Layout4Command => layout4Command;
        
        public ICommand HelpCommand => helpCommand;
        
        public ICommand AboutCommand => aboutCommand;

        #endregion Public Properties

        #region Private Fields

        private readonly ICommand saveAndCloseCommand;
        private readonly ICommand saveCommand;
        private readonly ICommand undoCommand;
        private readonly ICommand redoCommand;
        private readonly ICommand cutAnimationCommand;
        private readonly ICommand copyAnimationCommand;
        private readonly ICommand pasteAnimationCommand;
        private readonly ICommand deleteAnimationCommand;
        private readonly ICommand addAnimationCommand;
        private readonly ICommand alwaysSplitAnimationsCommand;
        private readonly ICommand neverSplitAnimationsCommand;
        private readonly ICommand alwaysAskForSplitAnimationCommand;
        private readonly ICommand alwaysReplacingAnimationsCommand;
        private readonly ICommand alwaysAskForReplacingAnimationCommand;
        private readonly ICommand importCommand;
        private readonly ICommand exportCommand;
        private readonly ICommand resetCommand;
        private readonly ICommand layout1Command;
        private readonly ICommand layout2Command;
        private readonly ICommand layout3Command;
        private readonly ICommand layout4Command;
        private readonly ICommand helpCommand;
        private readonly ICommand aboutCommand;

        /// <summary>
        /// Holds the animation taken by copy or cut; UpdateControls enables the paste button only
        /// while this is non-null.
        /// </summary>
        private LSS.Data.Scenes.StripScene.StripAnimation copiedAnimation;
        /// <summary>
        /// Clone of the scene passed to the editing constructor; it stays null with the
        /// parameterless constructor, which is why the restore path in OnClosing checks it.
        /// </summary>
        private StripScene2 origScene;
        /// <summary>
        /// When set, OnClosing returns true at once, without comparing, saving or restoring
        /// anything.
        /// </summary>
        private bool saved;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Builds a window with no scene of its own: origScene stays null and the host context's
        /// SceneForEdit is left untouched.
        /// </summary>
        public StripSceneWindow()
        {
            this.Title = this.DefaultTitle;

            this.Init();

            // Top panel visibility is copied from the application-wide setting for this window
            // type.
            this.WindowContext.IsShownTopPanel =
                AppContext.IsTopPanelForStripSceneWindowShown;

            // Commands are created before DataContext is set and the XAML is loaded, because the
            // properties raise no change notification and a binding that first read a null field
            // would not pick up a later value.
            this.saveAndCloseCommand = new RelayCommand(OnSaveAndClose);
            this.saveCommand = new RelayCommand(OnSave);
            this.undoCommand = new RelayCommand(OnUndo);
            this.redoCommand = new RelayCommand(OnRedo);
            
            this.cutAnimationCommand = new RelayCommand(OnCut);
            this.copyAnimationCommand = new RelayCommand(OnCopy);
            this.pasteAnimationCommand = new RelayCommand(OnPaste);
            this.deleteAnimationCommand = new RelayCommand(OnDelete);
            
            this.addAnimationCommand = new RelayCommand(OnAddAnimation);
            
            this.alwaysSplitAnimationsCommand = new RelayCommand(OnAlwaysSplitAnimation);
            this.neverSplitAnimationsCommand = new RelayCommand(OnNeverSplitAnimation);
            this.alwaysAskForSplitAnimationCommand = new RelayCommand(OnAlwaysAskToSplitAnimation);

            this.alwaysReplacingAnimationsCommand = new RelayCommand(OnAlwaysReplaceAnimation);
            this.alwaysAskForReplacingAnimationCommand = new RelayCommand(OnAlwaysAskToReplaceAnimation);

            this.importCommand = new RelayCommand(OnImport);
            this.exportCommand = new RelayCommand(OnExport);
            
            this.resetCommand = new RelayCommand(OnReset);
            
            this.layout1Command = new RelayCommand(OnLayout1);
            this.layout2Command = new RelayCommand(OnLayout2);
            this.layout3Command = new RelayCommand(OnLayout3);
            this.layout4Command = new RelayCommand(OnLayout4);
            
            this.helpCommand = new RelayCommand(OnHelpClick);
            this.aboutCommand = new RelayCommand(OnAboutClick);

            this.DataContext = this;

            this.InitializeComponent();

            // InitTopPanel must run after InitializeComponent, because headerTabControl is a named
            // control assigned there.
            this.InitTopPanel(this.headerTabControl);
        }

        /// <summary>
        /// Same setup as the parameterless constructor, plus the scene bookkeeping that OnClosing
        /// relies on.
        /// </summary>
        public StripSceneWindow(StripScene2 scene)
        {
            this.Title = this.DefaultTitle;

            this.Init();

            this.WindowContext.IsShownTopPanel =
                AppContext.IsTopPanelForStripSceneWindowShown;

            // The clone is taken before the scene goes into SceneForEdit, so origScene is a
            // separate object from the one being edited; the cast yields null if Clone returns
            // some other type.
            this.origScene = scene.Clone() as StripScene2;

            // The passed instance itself, not a copy, is placed in the host context's
            // SceneForEdit.
            ApplicationHost.GetInstance().Context.SceneForEdit = scene;

            this.saveAndCloseCommand = new RelayCommand(OnSaveAndClose);
            this.saveCommand = new RelayCommand(OnSave);
            this.undoCommand = new RelayCommand(OnUndo);
            this.redoCommand = new RelayCommand(OnRedo);
            
            this.cutAnimationCommand = new RelayCommand(OnCut);
            this.copyAnimationCommand = new RelayCommand(OnCopy);
            this.pasteAnimationCommand = new RelayCommand(OnPaste);
            this.deleteAnimationCommand = new RelayCommand(OnDelete);
            
            this.addAnimationCommand = new RelayCommand(OnAddAnimation);
            
            this.alwaysSplitAnimationsCommand = new RelayCommand(OnAlwaysSplitAnimation);
            this.neverSplitAnimationsCommand = new RelayCommand(OnNeverSplitAnimation);
            this.alwaysAskForSplitAnimationCommand = new RelayCommand(OnAlwaysAskToSplitAnimation);

            this.alwaysReplacingAnimationsCommand = new RelayCommand(OnAlwaysReplaceAnimation);
            this.alwaysAskForReplacingAnimationCommand = new RelayCommand(OnAlwaysAskToReplaceAnimation);

            this.importCommand = new RelayCommand(OnImport);
            this.exportCommand = new RelayCommand(OnExport);
            this.resetCommand = new RelayCommand(OnReset);
            
            this.layout1Command = new RelayCommand(OnLayout1);
            this.layout2Command = new RelayCommand(OnLayout2);
            this.layout3Command = new RelayCommand(OnLayout3);
            this.layout4Command = new RelayCommand(OnLayout4);
            
            this.helpCommand = new RelayCommand(OnHelpClick);
            this.aboutCommand = new RelayCommand(OnAboutClick);

            this.DataContext = this;

            this.InitializeComponent();

            this.InitTopPanel(this.headerTabControl);
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Builds a new array on each read, listing the settings, library and selection groups dock
        /// windows; the editor dock window is not among them.
        /// </summary>
        public override ParentDockWindow[] ParentDockWindows =>
            new ParentDockWindow[] { 
                this.stripSceneSettingsDockWindow,
                this.animationLibraryDockWindow,
                this.selectionGroupsDockWindow
            };

        /// <summary>
        /// The whole close decision runs under the write lock, including the awaited message box.
        /// </summary>
        protected override async Task<bool> OnClosing()
        {
            LockManager lockManager = LockManager.Instance;

            using (lockManager.WriteLock())
            {
                if (this.saved)
                {
                    return true;
                }

                // With PromptOnSceneChange off, both flags stay false, and the method returns true
                // without saving or restoring.
                bool saveAndClose = this.AppContext.PromptOnSceneChange;

                bool restoreOrig = false;

                if (saveAndClose)
                {
                    // scene has been changed but not saved

                    var editSceneHasBeenChanged =
                        this.AppContext.SceneForEdit.IsDifferentFrom(
                            this.AppContext.ScenesForFile);

                    // IsDifferentFrom gives a nullable answer. Null shows the explanation box and
                    // returns false, the only path that returns false. True leads to the save
                    // branch. False skips both branches and returns true.
                    if (editSceneHasBeenChanged is not bool changed)
                    {
                        await this.ShowMsgBoxOfSceneHasBeenChanged();
                        return false;
                    }

                    saveAndClose = editSceneHasBeenChanged == true;

                    restoreOrig = editSceneHasBeenChanged == null;
                }

                if (saveAndClose)
                {
                    // The selection groups view saves before the editor control; the editor is
                    // reached by casting the dock window's UC, and ?. skips its save when that
                    // cast yields null.
                    this.selectionGroupsDockWindow.SelectionGroupsView.Save();

                    var stripSceneEditorDockWindowUC =
                        this.stripSceneEditorDockWindow.UC as
                            StripSceneEditorUserControl;

                    stripSceneEditorDockWindowUC?.Save();

                    var scene = this.AppContext.SceneForEdit;
                    // The events fire only after both views have saved; SceneSaved receives the
                    // address from the context, origScene and the current SceneForEdit.
                    this.Saved?.Invoke();
                    this.SceneSaved?.Invoke(this.AppContext.SceneForEditAddr, this.origScene, scene);
                }
                else if (restoreOrig)
                {
                    if (this.origScene != null)
                    {
                        // Each use gets its own clone, so origScene itself never goes into
                        // ScenesForFile; this first clone is handed to ReplaceSceneWithId.
                        var cloneForScenes =
                            this.origScene.Clone() as StripScene2;

                        if (cloneForScenes is not null)
                        {
                            this.AppContext.ScenesForFile
                                .ReplaceSceneWithId(cloneForScenes);
                        }

                        var cloneForEditForBehaviors =
                            this.origScene.Clone() as StripScene2;

                        // The second clone takes over the current SceneForEdit's behavior set, but
                        // only when both are non-null.
                        BehaviorSet? behaviorSet =
                            this.AppContext.SceneForEdit.BehaviorSet;

                        if (behaviorSet is not null &&
                            cloneForEditForBehaviors is not null)
                        {
                            cloneForEditForBehaviors.BehaviorSet =
                                behaviorSet;
                        }
                    }

                }

                return true;
            }
        }

        /// <summary>
        /// Shows an information box with a single OK button and reports which button ended it as a
        /// ButtonResult.
        /// </summary>
        async Task<ButtonResult>
            ShowMsgBoxOfSceneHasBeenChanged()
        {
            string msgSpan =
"""
Scene has been changed after it has been loaded from the lss file.
This can be caused by one or more changed mapping fields because they are 
not part of the text representation.
All scenes must be changed first or reloaded from the file.
Then another attempt of launching Strip Scene Animator can be done.
""";

            MsBoxCustomParams msgBoxParams = new MsBoxCustomParams()
            {
                ContentMessage = msgSpan.ToString(),
                ButtonDefinitions = new List<ButtonDefinition>()
                {
                    new ButtonDefinition()
                    {
                        // OK is both the default and the cancel button, so Enter and Escape end
                        // the box the same way a click does.
                        Name = "OK",
                        IsDefault = true,
                        CommandParameter = 1,
                        IsCancel = true,
                        ShowAsPrimary = true
                    }
                },
                Icon = MsBox.Avalonia.Enums.Icon.Info,
                ContentTitle = "Scene has been changed",
                WindowIcon = this.Icon
            };

            msgBoxParams.Parent = this;
            IMsBox<string> msgBox =
                MessageBoxManager.GetMessageBoxCustom(msgBoxParams);

            // The custom box answers with the name of the button pressed.
            string pressed = await msgBox.ShowAsync();
            // Parsing ignores case, so the name "OK" maps to ButtonResult.Ok; a null or
            // unrecognised name gives ButtonResult.None.
            return Enum.TryParse(pressed, true, out ButtonResult result) ? result : ButtonResult.None;
        }

        public override void UpdateControls()
        {
            // The null check covers calls made before InitializeComponent has assigned the named
            // controls; in that case nothing is refreshed.
            if (this.pasteButton == null)
            {
                return;
            }

            this.pasteButton.IsEnabled = this.copiedAnimation != null;

            // Child views are refreshed in this order: settings, editor, library, selection
            // groups; the editor is redrawn rather than updated.
            this.stripSceneSettingsDockWindow.UC.UpdateControls();
            this.stripSceneEditorDockWindow.UC.Redraw();
            this.animationLibraryDockWindow.LibraryView.UpdateControls();
            this.selectionGroupsDockWindow.SelectionGroupsView.UpdateControls();
        }

        /// <summary>
        /// Save runs to completion before Close is requested.
        /// </summary>
        private void OnSaveAndClose()
        {
            this.Save();
            this.Close();
        }

        #endregion Public Methods

        #region Handlers

        /// <summary>
        /// These click handlers forward to the same methods the commands wrap, so a button and its
        /// command behave alike.
        /// </summary>
        private void saveAndCloseButton_OnClick(
            object? sender,
            RoutedEventArgs args)
        {
            this.OnSaveAndClose();
        }

        private void OnSave()
        {
            LockManager lockManager = LockManager.Instance;

            using (lockManager.WriteLock())
            {
                // Ctrl held only hides the temporary top panel here and then falls through to
                // Save, whereas undo, redo and the menu button return after hiding it.
                if (this.IsCtrlPressed)
                {
                    this.HideTemporaryTopPanel();
                }
            }

            // Save runs after the using block has released the write lock.
            this.Save();
        }

        private void saveButton_OnClick(
            object? sender,
            RoutedEventArgs args)
        {
            this.OnSave();
        }

        private void OnUndo()
        {
            LockManager lockManager = LockManager.Instance;

            using (lockManager.WriteLock())
            {
                // Ctrl held hides the temporary top panel and skips the undo; the undo itself runs
                // after the lock is released.
                if (this.IsCtrlPressed)
                {
                    this.HideTemporaryTopPanel();
                    return;
                }
            }

            this.WindowContext.Undo();

        }

        private void undoButton_OnClick(
            object? sender,
            RoutedEventArgs args)
        {
            this.OnUndo();
        }

        private void OnRedo()
        {
            LockManager lockManager = LockManager.Instance;

            using (lockManager.WriteLock())
            {
                // Ctrl held hides the temporary top panel and skips the redo, which otherwise runs
                // outside the lock.
                if (this.IsCtrlPressed)
                {
                    this.HideTemporaryTopPanel();
                    return;
                }
            }

            this.WindowContext.Redo();
        }

        private void redoButton_OnClick(
            object? sender,
            RoutedEventArgs args)
        {
            this.OnRedo();
        }

        private void menuButton_OnClick(object? sender, RoutedEventArgs args)
        {
            LockManager lockManager = LockManager.Instance;

            // A relative path handed to GUIUtils.OpenUrl together with this window, but only when
            // Ctrl is not held.
            string path = "docs/stripscene/menu/index.html";

            using (lockManager.WriteLock())
            {
                if (this.IsCtrlPressed)
                {
                    this.HideTemporaryTopPanel();
                    return;
                }
            }

            GUIUtils.OpenUrl(path, this);
        }

        /// <summary>
        /// Each split handler stores one SplitAnimationMode2 value in the app context under the
        /// write lock: DoSplit here, DontSplit and AskUser in the next two.
        /// </summary>
        private void OnAlwaysSplitAnimation()
        {
            LockManager lockManager = LockManager.Instance;

            using (lockManager.WriteLock())
            {
                this.AppContext.SplitAnimationMode =
                    SplitAnimationMode2.DoSplit;
            }
        }

        private void OnNeverSplitAnimation()
        {
            LockManager lockManager = LockManager.Instance;

            using (lockManager.WriteLock())
            {
                this.AppContext.SplitAnimationMode =
                    SplitAnimationMode2.DontSplit;
            }
        }

        private void OnAlwaysAskToSplitAnimation()
        {
            LockManager lockManager = LockManager.Instance;

            using (lockManager.WriteLock())
            {
                this.AppContext.SplitAnimationMode =
                    SplitAnimationMode2.AskUser;
            }
        }

        /// <summary>
        /// Replacing has only two settings here, ReplaceAutomatically and AskUser, each stored
        /// under the write lock.
        /// </summary>
        private void OnAlwaysReplaceAnimation()
        {
            LockManager lockManager = LockManager.Instance;

            using (lockManager.WriteLock())
            {
                this.AppContext.ReplacingAnimationMode =
                    ReplacingAnimationMode2.ReplaceAutomatically;
            }
        }

        private void OnAlwaysAskToReplaceAnimation()
        {
            LockManager lockManager = LockManager.Instance;

            using (lockManager.WriteLock())
            {
                this.AppContext.ReplacingAnimationMode =
                    ReplacingAnimationMode2.AskUser;
            }
        }

        /// <summary>
        /// The Checked handlers of the split toggles call the same methods as the split commands,
        /// so either route stores the same mode.
        /// </summary>
        private void alwaysSplitAnimButton_Checked(
            object sender,
            RoutedEventArgs e)
        {
            this.OnAlwaysSplitAnimation();
        }

        private void neverSplitAnimButton_Checked(
            object sender, RoutedEventArgs e)
        {
            this.OnNeverSplitAnimation();
        }

        private void alwaysAskToSplitAnimButton_Checked(
            object sender, RoutedEventArgs e)
        {
            this.OnAlwaysAskToSplitAnimation();
        }

        #endregion Handlers
    }
}

/*
 * Imports an LSS2 XML workspace file into the running application as a task that advances step by
 * step. OnStarted checks and opens the file and posts a UI reset. Repeated CanStartCore calls then
 * load one workspace element type per call, tidy the built workspace, hand it to the context and
 * render scene previews in batches. OnFinished completes the import on the UI thread, while
 * OnConcluded rolls it back to a default workspace and reports any error. Parsing runs under
 * LockManager's write lock, and UI work is posted through UiDispatcher.Post2. The fields carry the
 * open file, the Workspace node, the workspace being built, the next element index and the scene
 * counters shared with those posted callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform;
using FenbeRa.LEDNET3;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;

    /// <summary>
    /// Runs as a RunnableTask whose hooks are overridden here. ImportState and the fields below
    /// carry progress between the separate calls to OnStarted, CanStartCore and OnFinished or
    /// OnConcluded, so each call acts on whatever state the previous call left behind.
    /// </summary>
    public sealed class ImportWorkspaceTask : RunnableTask
       {
          /// <summary>
          /// Path of the file being imported. Once the UI reset runs it is stored as
          /// ImportedWorkspacePath, and its folder becomes WorkspaceDirectoryPath.
          /// </summary>
          private string filePath;
          /// <summary>
          /// Fraction of the progress bar used for element loading; preview rendering fills the
          /// rest. With 0.5 and 8 element types, finishing the second type reports 0.5 * 2 / 8 =
          /// 0.125, and 30 of 60 rendered scenes report 0.5 + 0.5 * 30 / 60 = 0.75.
          /// </summary>
          private double loadingProgressShare;
          /// <summary>
          /// Number of scenes whose previews have been refreshed. Only the UI callback posted from
          /// CanStartCore raises it. It also serves as the index of the next scene to queue, and
          /// preview work ends once it equals totalSceneCount.
          /// </summary>
          private int renderedSceneCount;
          /// <summary>
          /// Number of scenes over all banks of the built workspace. It is taken once the last
          /// element type has loaded and before a default bank can be added.
          /// </summary>
          private int totalSceneCount;
          /// <summary>
          /// Scenes posted to the UI thread and not yet processed. While the list is non-empty,
          /// CanStartCore waits instead of queuing another batch; the UI callback clears it after
          /// rendering.
          /// </summary>
          private List<SceneItem> pendingScenes;
          private ProgressBar progressBar;
          /// <summary>
          /// Workspace built from the file. It stays apart from context.Workspace until every
          /// element type has loaded, and it is then passed to context.Workspace.Set; OnConcluded
          /// drops it.
          /// </summary>
          private Workspace2 workspace;
          /// <summary>
          /// The opened LSS2 file. Elements and plugins load through it, and LoadLSS2SceneSelect
          /// passes it to SceneAddress.Load.
          /// </summary>
          private FenbeRa.Xml.XmlLoadFile loadFile;
          /// <summary>
          /// First child of the root named Workspace. Element loaders, the LoadLSS2 helpers and
          /// ReportUnsupportedElements all read its children.
          /// </summary>
          private XmlNode workspaceNode;
          /// <summary>
          /// Index into elementTypes of the next type to load. It is raised before the load runs,
          /// so the posted progress counts the type just handled; OnConcluded sets it to -1.
          /// </summary>
          private int elementIndex;
          /// <summary>
          /// Current step of the import. CanStartCore reads and advances it under the write lock,
          /// but the change from Starting to Loading happens in the UI callback posted by
          /// OnStarted.
          /// </summary>
          private ImportState state;
          /// <summary>
          /// Every IModule type that reflection finds in the executing assembly, used in the order
          /// the finder returns them. The array length sets both the number of Loading steps and
          /// the denominator of the loading progress.
          /// </summary>
          private Type[] elementTypes;

          /// <summary>
          /// Imports the .ls2 workspace at the path: every workspace element type (the IModule
          /// types the workspace is made of, as Workspace2.InitializeElements finds them) is loaded
          /// in turn over the first half of the progress bar, then the scene previews are rendered.
          /// </summary>
          public ImportWorkspaceTask ( string filePath )
             {
                this.filePath = filePath;
                loadingProgressShare = 0.5;
                pendingScenes = new List<SceneItem> ();
                // The list is built once per task instance, so every run of the same instance
                // loads the same element types.
                elementTypes = InheritedFinder.FindInheritedFromInterface ( typeof ( IModule ), System.Reflection.Assembly.GetExecutingAssembly () );
             }

          /// <summary>
          /// Steps of the CanStartCore state machine. Idle does nothing and returns false. Starting
          /// waits for the UI reset, Loading handles one element type per call, and
          /// RenderingPreviews posts scene preview batches.
          /// </summary>
          private enum ImportState
             {
                Idle,
                Starting,
                Loading,
                RenderingPreviews
             }

          /// <summary>
          /// Checks and opens the file on the calling thread, then posts the UI reset that switches
          /// the state to Loading. A failure before that point sets error and calls OnConcluded,
          /// which resets the UI and shows the message.
          /// </summary>
          protected override void OnStarted ( ActionContext context )
             {
                // Playback and outputs are stopped before the workspace they run from is replaced.
                context.StopPlayback ();
                context.StopOutputs ();
                EZLogger.Info ( "Import LSS2 " + filePath );
                context.LastSelectedScene = null;
                // State, error and warnings are reset so that a reused task instance carries no
                // message or step over from an earlier run.
                state = ImportState.Idle;
                error = "";
                warnings = "";
                // A missing file ends the import before the live workspace is touched; only the
                // stopped playback and the cleared last scene remain.
                if ( ! File.Exists ( filePath ) )
                   {
                      error = "\"" + filePath + "\" doesn't exist.";
                      OnConcluded ( context );
                      return;
                   }
                // Open is given the expected format name LSS2, and a false result is reported as a
                // format error.
                loadFile = new FenbeRa.Xml.XmlLoadFile ();
                var loadingContext = new XmlLoadingContext ();
                if ( ! loadFile.Open ( filePath, "LSS2", loadingContext ) )
                   {
                      error = "The format is incorrect.";
                      OnConcluded ( context );
                      return;
                   }
                // The new workspace is built beside the live one; the live one is replaced only
                // after all element types have loaded.
                workspace = new Workspace2 ();
                workspace.InitialiseNew ();
                XmlNode root = loadFile.RootNode;
                // Only the first Workspace child is used; any later one is ignored.
                foreach ( XmlNode child in root.ChildNodes )
                   {
                      if ( child.Name == "Workspace" )
                         {
                            workspaceNode = child;
                            break;
                         }
                   }
                // A null node here ends the import with the same format error as a file that Open
                // rejected.
                if ( workspaceNode == null )
                   {
                      error = "The format is incorrect.";
                      OnConcluded ( context );
                      return;
                   }
                // In Starting, CanStartCore returns true without loading anything until the
                // callback below has begun and set Loading, so element loading waits for the UI
                // reset to start.
                state = ImportState.Starting;
                elementIndex = 0;
                // On the UI thread this clears selection and editors, marks the workspace as
                // loading, disables and clears commands, and empties the live workspace. It then
                // points the paths at the imported file with WorkspacePath left empty, and starts
                // the progress bar if it is not already running.
                UiDispatcher.Post2 ( delegate ( object arg )
                                        {
                                           state = ImportState.Loading;
                                           // Event selection and the active timeline are cleared
                                           // only when a show is selected and a main window
                                           // exists.
                                           if ( context.SelShowIndex != -1 && context.MainWindow != null )
                                              {
                                                 context.MainWindow.MainWindowModel.UnselectAllEvents ();
                                                 context.MainWindow.MainWindowModel.ActiveTimeline = null;
                                              }
                                           context.CloseEditors ();
                                           context.IsWorkspaceLoading = true;
                                           context.MainWindow.WindowContext.DisableCommands ();
                                           context.MainWindow.WindowContext.ClearCommands ();
                                           context.Workspace.Clear ();
                                           // The source path is kept only as
                                           // ImportedWorkspacePath, so WorkspacePath stays empty
                                           // for this workspace.
                                           context.Paths.WorkspacePath = "";
                                           context.Paths.ImportedWorkspacePath = filePath;
                                           context.Paths.WorkspaceDirectoryPath = Path.GetDirectoryName ( filePath );
                                           context.MainWindow.Title = context.MainWindow.DefaultTitle;
                                           context.ProgressBar.MainTitle = Path.GetFileName ( filePath );
                                           context.ProgressBar.Title = "Import LSS2 / Rendering previews";
                                           if ( ! context.ProgressBar.IsActive )
                                              context.ProgressBar.Start ();
                                        }, null );
             }
          /// <summary>
          /// Performs one import step per call and holds LockManager's write lock for the whole
          /// step. It returns false in Idle and true in Starting and Loading. In RenderingPreviews
          /// it returns true while rendered scenes are fewer than the total. Work it posts to the
          /// UI thread finishes later, so a counter a callback updates can lag behind the value
          /// returned here.
          /// </summary>
          protected override bool CanStartCore ( ActionContext context )
             {
                using ( LockManager.Instance.WriteLock () )
                   {
                      // Idle covers both no import running and an import that has already finished
                      // or failed.
                      if ( state == ImportState.Idle )
                         return false;
                      // Still waiting for the UI reset posted by OnStarted.
                      if ( state == ImportState.Starting )
                         return true;
                      if ( state == ImportState.Loading )
                         {
                            EZLogger.Info ( "Load workspace " + filePath );
                            // The index is read and then raised before loading. The posted
                            // progress therefore uses the count of types handled including this
                            // one: with 10 types, the first step reports 0.5 * 1 / 10 = 0.05.
                            Type activeElementType = elementTypes[ elementIndex ];
                            elementIndex++;
                            LoadWorkspaceElement ( workspace, loadFile, workspaceNode, activeElementType );
                            // Progress and window placement run on the UI thread. The main window
                            // takes its position and size from ViewSettings right after that
                            // element loads, and only when SaveWindowPosition is set.
                            UiDispatcher.Post2 ( delegate ( object arg )
                                                    {
                                                       context.ProgressBar.Next ( loadingProgressShare * ( (double)elementIndex / elementTypes.Length ) );
                                                       if ( activeElementType == typeof ( ViewSettings ) )
                                                          {
                                                             LSS.GUI.MainWindow.MainWindow mainWindow = context.MainWindow;
                                                             ViewSettings settings = workspace.WESettings;
                                                             if ( settings.SaveWindowPosition )
                                                                mainWindow.SetPositionAndSizeFromSettings ( settings );
                                                          }
                                                    }, null );
                            // Runs after the last element type. It counts scenes, adds default
                            // items, removes references to unknown strips, pads show timelines,
                            // swaps the workspace into the context and moves on to previews.
                            if ( elementTypes.Length <= elementIndex )
                               {
                                  renderedSceneCount = 0;
                                  totalSceneCount = 0;
                                  pendingScenes.Clear ();

                                  // The total is counted before a default bank may be added below.
                                  foreach ( SceneBank bank in workspace.WEBanks.Banks )
                                     totalSceneCount += bank.Scenes.Count;
                                  // A workspace with no banks gets one bank named Bank 1.
                                  if ( workspace.WEBanks.Count == 0 )
                                     workspace.WEBanks.Add ( new SceneBank ( "Bank 1" ) );
                                  // An SD card and an active FixedGrid are added here, and
                                  // FixWorkspaceStrips then keeps a FixedGrid only at index 0. If
                                  // Add appends, [A] becomes [A, F], then [F0, A, F] after the
                                  // front insert, and [F0, A] after the removal loop.
                                  workspace.WESDCards.Add ( new SdCard ( "SD card 1" ) );
                                  workspace.WEGrids.Add ( new FixedGrid () { IsActive = true } );
                                  FixWorkspaceStrips ( workspace );
                                  // The live workspace is cleared before Set receives the built
                                  // one. The preview step below reads its scenes from
                                  // context.Workspace after this call.
                                  context.Workspace.Clear ();
                                  context.Workspace.Set ( workspace );
                                  context.SelBankIndex = 0;
                                  // When the loaded workspace has shows, the rendering selection
                                  // is cleared and the first show is selected.
                                  if ( context.WEShows.Shows.Count != 0 )
                                     {
                                        if ( context.RenderingContext.GetSelection ().IsSelected () )
                                           context.RenderingContext.GetSelection ().Unselect ();
                                        context.RenderingContext.GetSelection ().Select ( null );
                                        context.SelShowIndex = 0;
                                     }
                                  // Commands disabled by the UI reset are enabled again once the
                                  // new workspace is in place.
                                  context.MainWindow.WindowContext.EnableCommands ();
                                  context.PreviewRenderer.UpdateCursors ();
                                  state = ImportState.RenderingPreviews;
                               }
                            return true;
                         }
                      // Preview rendering runs one batch of scenes per call, and each batch is
                      // rendered by a posted UI callback.
                      if ( state == ImportState.RenderingPreviews )
                         {
                            EZLogger.Info ( "Rendering previews" );
                            // A non-empty batch means the last callback has not run yet. The step
                            // returns true and waits rather than posting an overlapping batch.
                            if ( pendingScenes.Count != 0 )
                               return true;
                            // InitializeLoad runs with the built workspace on every preview step
                            // that posts a batch, before the batch is chosen.
                            WorkspaceImportLoader.InitializeLoad ( workspace );
                            // Batch size is 1 below 100 scenes, and otherwise the total divided by
                            // 100 using integer division. For example, 57 scenes give batches of 1
                            // and 57 steps, while 250 scenes give 250 / 100 = 2 per batch and 125
                            // steps.
                            int count = totalSceneCount < 100 ? 1 : totalSceneCount / 100;
                            // Scenes are flattened in bank order, so renderedSceneCount points at
                            // the next scene to queue.
                            var allScenes = new List<SceneItem> ();
                            foreach ( SceneBank bank in context.Workspace.WEBanks.Banks )
                               {
                                  foreach ( SceneItem item in bank.Scenes )
                                     allScenes.Add ( item );
                               }
                            // Takes the slice from renderedSceneCount up to renderedSceneCount +
                            // count, cut off at the list end. With 250 scenes and 40 rendered,
                            // scenes 40 and 41 are queued.
                            for ( int i = renderedSceneCount; i < allScenes.Count && i < renderedSceneCount + count; i++ )
                               pendingScenes.Add ( allScenes[ i ] );
                            // Shows are copied to a local list for the callback, which renders
                            // their previews only after the last scene batch.
                            var shows = new List<Show> ();
                            foreach ( Show show in context.Workspace.WEShows.Shows )
                               shows.Add ( show );
                            // When the slice is empty, nothing is posted.
                            if ( pendingScenes.Count != 0 )
                               UiDispatcher.Post2 ( delegate ( object arg )
                                                       {
                                                          // A scene that already has a preview has it cleared
                                                          // before the forced update.
                                                          foreach ( SceneItem scene in pendingScenes )
                                                             {
                                                                if ( scene.PreviewImage != null )
                                                                   scene.ClearPreviews ();
                                                                scene.UpdateScenePreview ( true );
                                                             }
                                                          // Counting the batch and clearing the list here
                                                          // releases the wait at the top of the
                                                          // RenderingPreviews step.
                                                          renderedSceneCount += pendingScenes.Count;
                                                          pendingScenes.Clear ();
                                                          // Show previews are rendered only by the callback
                                                          // that brings the count up to the total.
                                                          if ( renderedSceneCount == totalSceneCount )
                                                             {
                                                                foreach ( Show previewShow in shows )
                                                                   {
                                                                      if ( previewShow.PreviewImage != null )
                                                                         previewShow.ClearPreviewImage ();
                                                                      previewShow.RenderPreview ( true );
                                                                   }
                                                                shows.Clear ();
                                                             }
                                                          // The bar's second part is loadingProgressShare plus
                                                          // the rendered fraction of the remainder, for
                                                          // example 0.5 + 0.5 * 120 / 200 = 0.8.
                                                          context.ProgressBar.Next ( loadingProgressShare + ( 1d - loadingProgressShare ) * ( (double)renderedSceneCount / totalSceneCount ) );
                                                       }, null );
                            // The callback raises renderedSceneCount later, so this can still
                            // return true right after the final batch is posted. A following call
                            // then either waits on pendingScenes or returns false once the count
                            // matches.
                            return renderedSceneCount < totalSceneCount;
                         }
                   }
                return false;
             }
          /// <summary>
          /// Completes a successful import on the UI thread. State goes back to Idle at once while
          /// the posted work is still pending, and the workspace, file and Workspace node are kept
          /// so that ReportUnsupportedElements can read them.
          /// </summary>
          protected override void OnFinished ( ActionContext context )
             {
                EZLogger.Info ( "Importing workspace finished" );
                UiDispatcher.Post2 ( delegate ( object arg )
                                        {
                                           // Each show's timeline is prepared before the render
                                           // state is replaced and before startup commands run.
                                           foreach ( Show show in context.WEShows.Shows )
                                              context.PrepareTimeline ( show.Timeline );
                                           // The default render state is cloned, adjusted and
                                           // assigned back as a new object rather than edited in
                                           // place.
                                           RenderState2 renderState = context.RenderingMachine.DefaultRC.Clone ();
                                           renderState.FirstPixel = ActionContext.MinRenderingTime;
                                           renderState.LastPixel = ActionContext.MinRenderingTime;
                                           renderState.Repeat = ActionContext.MinOneScene;
                                           context.RenderingMachine.DefaultRC = renderState;
                                           // Unsupported element names are appended to warnings
                                           // before the check at the end of this callback, so they
                                           // appear in the same dialog as the other warnings.
                                           ReportUnsupportedElements ();
                                           if ( context.LastOpenedWindow != null )
                                              context.LastOpenedWindow.WindowContext.UpdateTitle ();
                                           context.ProgressBar.Stop ();
                                           // The loading flag is cleared before controls update
                                           // and before startup commands run.
                                           context.IsWorkspaceLoading = false;
                                           context.MainWindow.UpdateControls ();
                                           // Startup commands translated from the file run once,
                                           // in catalog order, after the UI is enabled again.
                                           foreach ( StartupCommandModel startupCommand in context.WEStartupCommands.Commands )
                                              startupCommand.Command.Execute ( context );
                                           MappingContext mapping = context.Workspace.WEMapping;
                                           mapping.UpdateConfigFiles ();
                                           // The warnings dialog opens only when some warning text
                                           // was collected.
                                           if ( warnings != "" )
                                              OnImportWarnings ( warnings );
                                        }, null );
                state = ImportState.Idle;
             }
          /// <summary>
          /// Rolls back a failed or stopped import. It drops the partial workspace, file and node
          /// and returns to Idle. On the UI thread it then rebuilds a default workspace with one
          /// bank, SD card and active FixedGrid, clears selection, re-enables commands and shows
          /// the error box when error is set.
          /// </summary>
          protected override void OnConcluded ( ActionContext context )
             {
                EZLogger.Info ( "Loading workspace stopped" );
                workspace = null;
                loadFile = null;
                workspaceNode = null;
                // -1 marks that no element type is pending.
                elementIndex = -1;
                state = ImportState.Idle;
                UiDispatcher.Post2 ( delegate ( object arg )
                                        {
                                           context.CloseEditors ();
                                           context.MainWindow.WindowContext.DisableCommands ();
                                           context.MainWindow.WindowContext.ClearCommands ();
                                           // The live workspace is cleared again here, whether or
                                           // not the reset posted by OnStarted has already run.
                                           context.Workspace.Clear ();
                                           context.Paths.WorkspacePath = "";
                                           context.Paths.ImportedWorkspacePath = "";
                                           context.Paths.WorkspaceDirectoryPath = "";
                                           context.MainWindow.Title = context.MainWindow.DefaultTitle;
                                           context.Workspace.WEBanks.Add ( new SceneBank ( "Bank 1" ) );
                                           context.Workspace.WESDCards.Add ( new SdCard ( "SD card 1" ) );
                                           context.Workspace.WEGrids.Add ( new FixedGrid () { IsActive = true } );
                                           context.SelBankIndex = 0;
                                           // Rendering and event selection are cleared only when a
                                           // show was selected and a main window exists;
                                           // SelShowIndex is then set to -1 in every case.
                                           if ( context.SelShowIndex != -1 && context.MainWindow != null )
                                              {
                                                 if ( context.RenderingContext.GetSelection ().IsSelected () )
                                                    context.RenderingContext.GetSelection ().Unselect ();
                                                 context.RenderingContext.GetSelection ().Select ( null );
                                                 context.MainWindow.MainWindowModel.UnselectAllEvents ();
                                                 context.MainWindow.MainWindowModel.ActiveTimeline = null;
                                              }
                                           context.SelShowIndex = -1;
                                           context.MainWindow.WindowContext.EnableCommands ();
                                           if ( context.LastOpenedWindow != null )
                                              context.LastOpenedWindow.WindowContext.UpdateTitle ();
                                           context.ProgressBar.Stop ();
                                           context.IsWorkspaceLoading = false;
                                           // Only a run that set error shows the message box, and
                                           // error starts empty in OnStarted.
                                           if ( error != "" )
                                              ImportWorkspaceAsyncAction ( "The workspace hasn't been imported!\n" + error );
                                        }, null );
             }
          /// <summary>
          /// Lists the children of the Workspace node that no element type claimed. For example,
          /// children Banks, Shows, CommandGenerators and Foo, checked against element names Banks,
          /// Shows and Controls, leave only Foo. That produces a heading followed by "   Foo".
          /// </summary>
          private void ReportUnsupportedElements ()
             {
                var names = new List<string> ();
                foreach ( XmlNode child in workspaceNode.ChildNodes )
                   {
                      // The CommandGenerators section is listed under the name Controls, the
                      // element that LoadWorkspaceElement routes it to.
                      if ( child.Name == "CommandGenerators" )
                         {
                            names.Add ( "Controls" );
                            continue;
                         }
                      names.Add ( child.Name );
                   }
                // Each element type removes its element's name once. List.Remove takes out only
                // the first match, so a section that appears twice in the file is still reported
                // once.
                foreach ( Type type in elementTypes )
                   names.Remove ( workspace.FindElementByType ( type ).Name );
                if ( names.Count == 0 )
                   return;
                // Each name is indented by three spaces, and names are joined with newlines with
                // no trailing one.
                string message = "Some workspace elements are not supported in current version:\n";
                for ( int i = 0; i < names.Count; i++ )
                   {
                      message = message + "   " + names[ i ];
                      if ( i != names.Count - 1 )
                         message += "\n";
                   }
                // When warnings already holds text, an empty AppendWarning call comes first, the
                // same pattern every warning in this class uses.
                if ( warnings != "" )
                   AppendWarning ( "" );
                AppendWarning ( message );
             }
          /// <summary>
          /// Builds the warning dialog from the collected text. The footer sentence depends on
          /// which of two groups of phrases the text contains, and the dialog is shown over the
          /// last opened window through ShowDialogWithGuard.
          /// </summary>
          private async Task<bool> OnImportWarnings ( string warning )
             {
                string title = "Import warnings";
                string header = "Workspace imported with warnings";
                string message = warning ?? "";
                bool hasMediaWarning = ContainsMediaLoadWarnings ( message );
                bool hasCompatibilityWarning = ContainsCompatibilityWarnings ( message );
                string footer = BuildImportWarningsFooter ( hasMediaWarning, hasCompatibilityWarning );
                var dialog = new LSS.GUI.Tools.ImportWarningsDialog ( title, header, footer, message );
                dialog.ShowDialogWithGuard ( ApplicationController.GetInstance ().Context.LastOpenedWindow );
                return true;
             }
          /// <summary>
          /// Case-insensitive search for any of four "Cannot open" phrases. Null, empty or
          /// whitespace text counts as no match.
          /// </summary>
          private bool ContainsMediaLoadWarnings ( string warning )
             {
                if ( String.IsNullOrWhiteSpace ( warning ) )
                   return false;
                return warning.Contains ( "Cannot open video", StringComparison.OrdinalIgnoreCase )
                      || warning.Contains ( "Cannot open image", StringComparison.OrdinalIgnoreCase )
                      || warning.Contains ( "Cannot open file", StringComparison.OrdinalIgnoreCase )
                      || warning.Contains ( "Cannot open music", StringComparison.OrdinalIgnoreCase );
             }
          /// <summary>
          /// Both phrases are parts of the heading that ReportUnsupportedElements writes, so text
          /// holding that block matches; either phrase alone is enough.
          /// </summary>
          private bool ContainsCompatibilityWarnings ( string warning )
             {
                if ( String.IsNullOrWhiteSpace ( warning ) )
                   return false;
                return warning.Contains ( "Some workspace elements are not supported", StringComparison.OrdinalIgnoreCase )
                      || warning.Contains ( "are not supported in current version", StringComparison.OrdinalIgnoreCase );
             }
          /// <summary>
          /// Chooses one of four sentences (both groups, media only, compatibility only, or a
          /// general one when neither matched) and appends the review hint. With only the
          /// compatibility flag the result is "Some parts of this project are not supported in this
          /// version. Please review the details if needed."
          /// </summary>
          private string BuildImportWarningsFooter ( bool hasMediaWarning, bool hasCompatibilityWarning )
             {
                string legacyNote = "";
                string bodyText;
                if ( hasMediaWarning && hasCompatibilityWarning )
                   bodyText = "Some media files could not be loaded, and parts of this project are not supported in this version.";
                else if ( hasMediaWarning )
                   bodyText = "Some media files could not be loaded.";
                else if ( hasCompatibilityWarning )
                   bodyText = "Some parts of this project are not supported in this version.";
                else
                   bodyText = "Some content could not be imported.";
                if ( !string.IsNullOrWhiteSpace ( legacyNote ) )
                   return legacyNote + "\n\n" + bodyText + " Please review the details if needed.";
                return bodyText + " Please review the details if needed.";
             }
          /// <summary>
          /// Adjusts the built workspace after loading. It keeps a single FixedGrid at index 0 and
          /// removes ethernet mapping strips and strip-scene animations whose strip ID has no strip
          /// in WEStrips. It also pads every show timeline with tracks.
          /// </summary>
          private void FixWorkspaceStrips ( Workspace2 workspace )
             {
                EthernetMapping mapping;
                int outputIndex, stripIndex;
                OutputStrip strip;
                GridCollection grids = workspace.WEGrids;
                StripCollection strips = workspace.WEStrips;
                MappingContext stripsMapping = workspace.WEMapping;
                BankCollection banks = workspace.WEBanks;
                // A FixedGrid is inserted at the front when the list is empty or starts with
                // another grid type.
                if ( grids.Grids.Count == 0 || !( grids.Grids[ 0 ] is FixedGrid ) )
                   grids.InsertGrid ( 0, new FixedGrid () { IsActive = true } );
                // Walking down from the end and stopping before index 0 removes every other
                // FixedGrid without skipping an item after a RemoveAt. For example, [F, A, F]
                // loses index 2 and becomes [F, A].
                for ( outputIndex = grids.Grids.Count - 1; outputIndex > 0; outputIndex-- )
                   {
                      if ( grids.Grids[ outputIndex ] is FixedGrid )
                         grids.Grids.RemoveAt ( outputIndex );
                   }
                LSS.Data.WEShows shows;
                // Each output's strips are scanned from the end, so removing by index does not
                // shift entries still to be checked. A strip is removed when GetStripByID finds
                // nothing for its StripID.
                foreach ( NetMapping item in stripsMapping.NetMappings )
                   {
                      mapping = item.Ethernet;
                      foreach ( EthernetOutput2 ethernetOutput in mapping.Outputs )
                         for ( stripIndex = ethernetOutput.Strips.Count - 1; stripIndex >= 0; stripIndex-- )
                            {
                               strip = ethernetOutput.Strips[ stripIndex ];
                               if ( strips.GetStripByID ( strip.StripID ) == null )
                                  ethernetOutput.RemoveStrip ( stripIndex );
                            }
                   }
                LSS.Data.Scenes.StripScene.StripAnimation animation;
                // Strip scenes held directly in a bank and strip scenes used as a MultiScene layer
                // get the same animation check. Other scene types and deeper nesting are not
                // visited.
                foreach ( SceneBank bank in banks.Banks )
                   foreach ( SceneItem scene in bank.Scenes )
                      if ( scene is LedStripScene stripScene )
                         for ( outputIndex = stripScene.Animations.Count - 1; outputIndex >= 0; outputIndex-- )
                            {
                               animation = stripScene.Animations[ outputIndex ];
                               if ( strips.GetStripByID ( animation.StripId ) == null )
                                  stripScene.RemoveAnimationAt ( outputIndex );
                            }
                      else if ( scene is LSS.Data.Scenes.MultiScenes.MultiScene multiScene )
                         foreach ( SceneLayer layer in multiScene.Layers )
                            if ( layer.Scene is LedStripScene layerScene )
                               for ( stripIndex = layerScene.Animations.Count - 1; stripIndex >= 0; stripIndex-- )
                                  {
                                     animation = layerScene.Animations[ stripIndex ];
                                     if ( strips.GetStripByID ( animation.StripId ) == null )
                                        layerScene.RemoveAnimationAt ( stripIndex );
                                  }
                // Each show timeline gets AppendTrack calls until its track count reaches the
                // value Timeline.GetMajorVersion returns. If that value is 4 and a show has 2
                // tracks, two are appended; a show that already has more is left as it is.
                shows = workspace.WEShows;
                foreach ( Show show in shows.Shows )
                   {
                      Timeline timeLine = show.Timeline;
                      while ( timeLine.GetTracks ().Count < Timeline.GetMajorVersion () )
                         timeLine.AppendTrack ();
                   }
             }
          /// <summary>
          /// Loads one element type from the Workspace node. Controls, StartupCommands, Mapping and
          /// Singletons are translated from LSS2 XML by the helpers below and return early. Every
          /// other element loads itself from the first child that carries its name, and Shows then
          /// also reads the LSS2 synchronisation data.
          /// </summary>
          public void LoadWorkspaceElement ( Workspace2 ws, FenbeRa.Xml.XmlLoadFile file, XmlNode node, Type loadedElementType )
             {
                EZLogger.Info ( "Loading workspace element " + loadedElementType );
                var element = ws.FindElementByType ( loadedElementType );
                // Only the first CommandGenerators child is translated. Without one, the Controls
                // element is not touched.
                if ( element.Name == "Controls" )
                   {
                      foreach ( XmlNode node2 in node.ChildNodes )
                         {
                            if ( node2.Name == "CommandGenerators" )
                               {
                                  LoadLSS2Controls ( ws, node2 );
                                  return;
                               }
                         }
                      return;
                   }
                // Only the first StartupCommands child is translated into the startup command
                // catalog.
                if ( element.Name == "StartupCommands" )
                   {
                      foreach ( XmlNode node3 in node.ChildNodes )
                         {
                            if ( node3.Name == "StartupCommands" )
                               {
                                  LoadLSS2StartupCommands ( ws, node3 );
                                  return;
                               }
                         }
                      return;
                   }
                // The mapping is cleared first. Every NetMapping inside every Mapping child then
                // adds one NetMapping, in file order.
                if ( element.Name == "Mapping" )
                   {
                      ws.WEMapping.Clear ();
                      foreach ( XmlNode node4 in node.ChildNodes )
                         {
                            if ( node4.Name == "Mapping" )
                               {
                                  foreach ( XmlNode node5 in node4.ChildNodes )
                                     if ( node5.Name == "NetMapping" )
                                        LoadLSS2Mapping ( ws.WEMapping, ws.WEStrips, node5 );
                               }
                         }
                      return;
                   }
                // Singletons are cleared and rebuilt from each Singleton node. The LSSSPISettings
                // type is translated field by field, any other Type goes to the plugin with the
                // same TypeName, and a Type with no plugin is skipped.
                if ( element.Name == "Singletons" )
                   {
                      ws.WESingletons.Clear ();
                      foreach ( XmlNode node6 in node.ChildNodes )
                         {
                            if ( node6.Name == "Singletons" )
                               {
                                  foreach ( XmlNode node7 in node6.ChildNodes )
                                     if ( node7.Name == "Singleton" )
                                        {
                                           string type;
                                           // Singleton nodes without a Type attribute are skipped.
                                           if ( XmlUtils.GetNodeAttribute ( node7, "Type", out type ) )
                                              {
                                                 if ( type == "LSSSPISettings" )
                                                    LoadLSS2Singletons ( ws.WESingletons.GetByTypeName ( "LSSSPISettings" ) as SettingsObject, node7 );
                                                 else
                                                    {
                                                       // FirstOrDefault gives null when no plugin has that
                                                       // TypeName, and the node is then skipped.
                                                       IPlugin plugin = ws.WESingletons.GetPlugins ().FirstOrDefault ( ( p ) => p.TypeName == type );
                                                       if ( plugin != null )
                                                          plugin.Load ( file, node7 );
                                                    }
                                              }
                                        }
                               }
                         }
                      return;
                   }
                // In the generic path, the first child whose name equals the element's name goes
                // to the element's own Load. When no child matches, Load is not called.
                foreach ( XmlNode node8 in node.ChildNodes )
                   {
                      if ( node8.Name == element.Name )
                         {
                            element.Load ( file, node8 );
                            break;
                         }
                   }
                // After Shows load, one MtcShowSettings is added per show, because
                // LoadLSS2ShowSynchronizationMTC indexes MTCShows by show position. Each Shows
                // child is then read again for LSS2 synchronisation settings.
                if ( element.Name == "Shows" )
                   {
                      foreach ( Show show in ws.WEShows.Shows )
                         ws.WEControls.MTC.AddShow ( new MtcShowSettings () );
                      foreach ( XmlNode node9 in node.ChildNodes )
                         {
                            if ( node9.Name == "Shows" )
                               LoadLSS2Shows ( ws.WEShows, ws.WEControls, node9 );
                         }
                   }
             }
          /// <summary>
          /// Builds one NetMapping from a NetMapping node. IP sets the low address byte (1 to 255)
          /// and IPFull sets the whole address. Mapping children of type MappingEthernet or
          /// DMXMapping fill the ethernet or DMX side. The result is added even when no child was
          /// recognised.
          /// </summary>
          private void LoadLSS2Mapping ( MappingContext root, StripCollection list, XmlNode node )
             {
                NetMapping net = new NetMapping ();
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      byte value = 0;
                      // A child read as IP moves on to the next child. Otherwise the same child is
                      // tried as IPFull and then, by name, as Mapping.
                      if ( XmlUtils.TryToLoadByte ( node2, "IP", 1, 255, ref value ) )
                         {
                            net.IPLowByteWithoutConnect = value;
                            continue;
                         }
                      byte[] numArray = null;
                      // IPAddress accepts a 4-byte or 16-byte array and throws ArgumentException
                      // for any other length.
                      if ( XmlUtils.TryToLoadByteArray ( node2, "IPFull", ref numArray ) )
                         net.IPWithoutConnect = new IPAddress ( numArray );
                      else if ( node2.Name == "Mapping" )
                         {
                            string type = "";
                            XmlUtils.GetNodeAttribute ( node2, "Type", out type );
                            // Mapping children of any other Type are skipped.
                            if ( type == "MappingEthernet" )
                               LoadLSS2MappingEthernet ( net.Ethernet, list, node2 );
                            else if ( type == "DMXMapping" )
                               LoadLSS2DMXMapping ( net.DMX, list, node2 );
                         }
                   }
                root.AddMapping ( net );
             }
          /// <summary>
          /// Only the distributor whose first readable Index is 0 is imported, and the others are
          /// ignored. With distributors indexed 1 and then 0, the second is chosen; a later Index
          /// child inside the same distributor is not read.
          /// </summary>
          private void LoadLSS2MappingEthernet ( EthernetMapping mapping, StripCollection list, XmlNode node )
             {
                XmlNode item = null;
                foreach ( XmlNode node3 in node.ChildNodes )
                   {
                      if ( node3.Name == "Distributor" )
                         {
                            foreach ( XmlNode node4 in node3.ChildNodes )
                               {
                                  int num = -1;
                                  if ( XmlUtils.TryToLoadInt ( node4, "Index", 0, int.MaxValue, ref num ) )
                                     {
                                        if ( num == 0 )
                                           item = node3;
                                        break;
                                     }
                               }
                            if ( item != null )
                               break;
                         }
                   }
                if ( item != null )
                   LoadLSS2DistributorMapping ( mapping, list, item );
             }
          /// <summary>
          /// For each ObjectOnDistributor, the 1-based Index becomes an output position: Index 3
          /// selects Outputs[2]. Index 0, a missing Index or an index past the output count adds a
          /// warning for a strip or group instead.
          /// </summary>
          private void LoadLSS2DistributorMapping ( EthernetMapping Ethernet_Item, StripCollection list, XmlNode node )
             {
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      if ( node2.Name != "ObjectOnDistributor" )
                         continue;
                      string item = "";
                      XmlUtils.GetNodeAttribute ( node2, "Type", out item );
                      int num2 = -1;
                      foreach ( XmlNode node4 in node2.ChildNodes )
                         {
                            if ( XmlUtils.TryToLoadInt ( node4, "Index", 0, int.MaxValue, ref num2 ) )
                               {
                                  // File indices start at 1. With no Index child the value stays
                                  // -1 and is not decremented.
                                  num2--;
                                  break;
                               }
                         }
                      // For example, with 4 outputs, Index 5 gives 4, which is out of range.
                      if ( ( num2 < 0 ) || ( Ethernet_Item.Outputs.Count <= num2 ) )
                         {
                            if ( item == "StripOnDistributor" )
                               {
                                  if ( warnings != "" )
                                     AppendWarning ( "" );
                                  AppendWarning ( "Not imported ethernet mapping strip" );
                               }
                            else if ( item == "GroupOnDistributor" )
                               {
                                  if ( warnings != "" )
                                     AppendWarning ( "" );
                                  AppendWarning ( "Not imported ethernet mapping group" );
                               }
                         }
                      else
                         {
                            EthernetOutput2 ethernetOutput = Ethernet_Item.Outputs[ num2 ];
                            // A single strip is read from the object node itself. The output's
                            // StripType is set from whatever type was read, even when the strip is
                            // rejected.
                            if ( item == "StripOnDistributor" )
                               {
                                  StripType type;
                                  OutputStrip strip = LoadLSS2Strip ( out type, list, node2 );
                                  ethernetOutput.StripType = type;
                                  if ( strip != null )
                                     ethernetOutput.AddStrip ( strip );
                               }
                            else if ( item == "GroupOnDistributor" )
                               {
                                  // The last Strips child is used because the search does not stop
                                  // at the first one. Each strip in it that loads is added, and
                                  // the output's StripType follows the last strip that loaded.
                                  XmlNode stripsList = null;
                                  foreach ( XmlNode node7 in node2.ChildNodes )
                                     {
                                        if ( node7.Name == "Strips" )
                                           stripsList = node7;
                                     }
                                  // A group without a Strips list adds the same warning as an
                                  // out-of-range group.
                                  if ( stripsList == null )
                                     {
                                        if ( warnings != "" )
                                           AppendWarning ( "" );
                                        AppendWarning ( "Not imported ethernet mapping group" );
                                     }
                                  else
                                     {
                                        foreach ( XmlNode node8 in stripsList.ChildNodes )
                                           {
                                              StripType type2;
                                              OutputStrip strip2 = LoadLSS2Strip ( out type2, list, node8 );
                                              if ( strip2 != null )
                                                 {
                                                    ethernetOutput.StripType = type2;
                                                    if ( strip2 != null )
                                                       ethernetOutput.AddStrip ( strip2 );
                                                 }
                                           }
                                     }
                               }
                         }
                   }
             }
          /// <summary>
          /// Each DmxMappingItem that LoadLSS2DMXMappingOutput accepts becomes one output of the
          /// DMX mapping, in file order. Rejected items are skipped without a warning.
          /// </summary>
          private void LoadLSS2DMXMapping ( DmxMapping mapping, StripCollection list, XmlNode node )
             {
                XmlNode item = null;
                bool value = false;
                foreach ( XmlNode node3 in node.ChildNodes )
                   {
                      item = node3;
                      if ( XmlUtils.TryToLoadBool ( item, "UseUsbDmxOut", ref value ) )
                         break;
                   }
                foreach ( XmlNode node4 in node.ChildNodes )
                   if ( node4.Name == "DmxMappingItem" )
                      {
                         DmxOutput mOutput = LoadLSS2DMXMappingOutput ( node4 );
                         if ( mOutput != null )
                            mapping.AddOutput ( mOutput );
                      }
             }
          /// <summary>
          /// Requires AnalogStripIndex and DmxPortIndex (0 or more), SelectedColorBalance (-1 or
          /// more), and an Items list under the node that LoadLSS2MappingColor accepts. If any of
          /// these fails, null is returned.
          /// </summary>
          private DmxOutput LoadLSS2DMXMappingOutput ( XmlNode node )
             {
                int value = -1;
                if ( !XmlUtils.GetInt32Attribute ( node, "AnalogStripIndex", 0, 0x7fffffff, out value ) )
                   return null;
                int port = -1;
                if ( !XmlUtils.GetInt32Attribute ( node, "DmxPortIndex", 0, 0x7fffffff, out port ) )
                   return null;
                int num3 = -1;
                if ( !XmlUtils.GetInt32Attribute ( node, "SelectedColorBalance", -1, 0x7fffffff, out num3 ) )
                   return null;
                DmxOutput output = new DmxOutput ( value, port );
                // Channels are initialised before the colour items from the file are added to
                // them.
                output.OutputChannels.InitializeNew ();
                if ( !LoadLSS2MappingColor ( output.OutputChannels, node ) )
                   return null;
                return output;
             }
          /// <summary>
          /// Reads a strip from a node's children: StripID, Inverted, Type (converted through
          /// StripType.GetStrip) and ColorMapping. Each successful read adds one to the count, and
          /// a count below four returns null; type is still set from any Type read in that case.
          /// </summary>
          private OutputStrip LoadLSS2Strip ( out StripType type, StripCollection list, XmlNode node )
             {
                type = StripType.NotSet;
                int loadedParams = 0;
                OutputStrip strip = new OutputStrip ();
                foreach ( XmlNode node3 in node.ChildNodes )
                   {
                      int id = -1;
                      if ( XmlUtils.TryToLoadInt ( node3, "StripID", 0, 0x7fffffff, ref id ) )
                         {
                            strip.StripID = id;
                            loadedParams++;
                         }
                      else
                         {
                            bool value = false;
                            if ( XmlUtils.TryToLoadBool ( node3, "Inverted", ref value ) )
                               {
                                  strip.IsInverted = value;
                                  loadedParams++;
                               }
                            else
                               {
                                  int num3 = -1;
                                  if ( XmlUtils.TryToLoadInt ( node3, "Type", 0, 0x7fffffff, ref num3 ) )
                                     {
                                        // The stored integer is cast to StripType.AvTypes before
                                        // GetStrip converts it.
                                        type = StripType.GetStrip ( (StripType.AvTypes)num3 );
                                        loadedParams++;
                                     }
                                  else if ( node3.Name == "ColorMapping" )
                                     if ( LoadLSS2MappingColor ( strip.OutputChannels, node3 ) )
                                        loadedParams++;
                               }
                         }
                   }
                if ( loadedParams < 4 )
                   return null;
                return strip;
             }
          /// <summary>
          /// showIndex counts only Show children, so the nth Show node applies to the nth show in
          /// showList. A Show node past the list's end is ignored by the range check further down.
          /// </summary>
          private void LoadLSS2Shows ( LSS.Data.WEShows showList, EditControls controls, XmlNode node )
             {
                int showIndex = 0;
                foreach ( XmlNode node3 in node.ChildNodes )
                   {
                      if ( node3.Name == "Show" )
                         LoadLSS2Show ( showList, showIndex++, controls, node3 );
                   }
             }
        /// <summary>
        /// Loop takes the last readable value and is passed to the loader of every Synchronization
        /// child.
        /// </summary>
        private void LoadLSS2Show ( LSS.Data.WEShows showList, int showIndex, EditControls controls, XmlNode node )
             {
                bool loop = false;
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      bool result = false;
                      if ( XmlUtils.TryToLoadBool ( node2, "Loop", ref result ) )
                         {
                            loop = result;
                            continue;
                         }
                      string value = "";
                      XmlUtils.TryToLoadString ( node2, "Name", ref value );
                   }
                foreach ( XmlNode node3 in node.ChildNodes )
                   {
                      if ( node3.Name == "Synchronization" )
                         LoadLSS2ShowSynchronizations ( showList, showIndex, loop, controls, node3 );
                   }
             }
          /// <summary>
          /// SelectedSynchronization is required. Without it, or for a show index outside showList,
          /// the show is left unchanged. Otherwise each Synchronization child gets its matching
          /// synchronizer, AsyncStart with the loop flag and, for audio or MTC, its extra settings.
          /// </summary>
          private void LoadLSS2ShowSynchronizations ( LSS.Data.WEShows showList, int showIndex, bool loop, EditControls controls, XmlNode node )
             {
                int synchIndex = -1;
                foreach ( XmlNode node3 in node.ChildNodes )
                   {
                      // The first readable SelectedSynchronization is used.
                      if ( XmlUtils.TryToLoadInt ( node3, "SelectedSynchronization", 0, 0x7fffffff, ref synchIndex ) )
                         break;
                   }
                if ( synchIndex == -1 )
                   return;
                if ( ( showIndex < 0 ) || ( showList.Count <= showIndex ) )
                   return;
                Show show = showList.Shows[ showIndex ];
                // i counts every Synchronization child, including unknown types, so it matches the
                // child's position in the file. For example, Clock, Audio and MTC children with
                // SelectedSynchronization 2 make the MTC entry active.
                int i = 0;
                foreach ( XmlNode node4 in node.ChildNodes )
                   {
                      if ( node4.Name == "Synchronization" )
                         {
                            string type = "";
                            XmlUtils.GetNodeAttribute ( node4, "Type", out type );
                            if ( type == "SynchronizerClock" )
                               {
                                  ClockSynchronizer synchronizer = show.Synchronization.GetSynchronizer ( typeof ( ClockSynchronizer ) ) as ClockSynchronizer;
                                  synchronizer.AsyncStart ( loop );
                               }
                            else if ( type == "SynchronizerAudio" )
                               {
                                  MusicSynchronizer synchronizer = show.Synchronization.GetSynchronizer ( typeof ( MusicSynchronizer ) ) as MusicSynchronizer;
                                  synchronizer.AsyncStart ( loop );
                                  LoadLSS2ShowSynchronizationAudio ( synchronizer, node4 );
                               }
                            else if ( type == "SynchronizerMTC" )
                               {
                                  MidiTimecodeSynchronizer synchronizer = show.Synchronization.GetSynchronizer ( typeof ( MidiTimecodeSynchronizer ) ) as MidiTimecodeSynchronizer;
                                  synchronizer.AsyncStart ( loop );
                                  LoadLSS2ShowSynchronizationMTC ( synchronizer, showIndex, controls, synchIndex == i, node4 );
                               }
                            i++;
                         }
                   }
                // The index from the file is stored unchanged, even when it points past the
                // children that were read.
                show.Synchronization.SelectedSynchronizerIndex = synchIndex;
             }
          /// <summary>
          /// The first AudioPath read is used; with none, the path is set to an empty string.
          /// </summary>
          private void LoadLSS2ShowSynchronizationAudio ( MusicSynchronizer synch, XmlNode node )
             {
                string value = "";
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      if ( XmlUtils.TryToLoadString ( node2, "AudioPath", ref value ) )
                         break;
                   }
                synch.SetSoundPath ( value );
             }
          /// <summary>
          /// TimeOffsetMs and MidiDevice each take the last value read. The MTC settings of the
          /// show at showIndex receive them and are marked active only for the selected
          /// synchronisation.
          /// </summary>
          private void LoadLSS2ShowSynchronizationMTC ( MidiTimecodeSynchronizer synch, int showIndex, EditControls controls, bool isEnable, XmlNode node )
             {
                long offsetMs = 0L;
                string activeDeviceName = "";
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      long num = 0L;
                      if ( XmlUtils.TryToLoadInt64 ( node2, "TimeOffsetMs", 0L, 0x7fffffffffffffffL, ref num ) )
                         {
                            offsetMs = num;
                            continue;
                         }
                      string str2 = "";
                      if ( XmlUtils.TryToLoadString ( node2, "MidiDevice", ref str2 ) )
                         activeDeviceName = str2;
                   }
                // Depends on the entries added per show in LoadWorkspaceElement before the show
                // nodes are read.
                MtcShowSettings show = controls.MTC.MTCShows[ showIndex ];
                show.TimeOffset = new LSS.Data.Controls.MTCTime () { TimeInt64 = offsetMs };
                show.DeviceName = activeDeviceName;
                show.IsActive = isEnable;
             }
          /// <summary>
          /// Every StartupCommand child that LoadLSS2Parameters turns into a command adds
          /// StartupCommandModel entries. A CompositeCommand is split into one entry per
          /// sub-command, each cloned, while a single command is added without cloning.
          /// </summary>
          private void LoadLSS2StartupCommands ( Workspace2 ws, XmlNode node )
             {
                StartupCommandCatalog list = ws.WEStartupCommands;
                foreach ( XmlNode node3 in node.ChildNodes )
                   {
                      if ( node3.Name == "StartupCommand" )
                         {
                            IEditCommand action = LoadLSS2Parameters ( ws, node3 );
                            if ( action != null )
                               {
                                  if ( action is CompositeCommand )
                                     {
                                        CompositeCommand change = action as CompositeCommand;
                                        foreach ( IEditCommand action2 in change.Commands )
                                           list.Add ( new StartupCommandModel ( true, action2.Clone () ) );
                                     }
                                  else
                                     list.Add ( new StartupCommandModel ( true, action ) );
                               }
                         }
                   }
             }
          /// <summary>
          /// Each child is tried against one field after another, and the first read that succeeds
          /// ends the checks for that child. Each numeric field is read with the minimum and
          /// maximum that SettingsObject gives for it.
          /// </summary>
          private void LoadLSS2Singletons ( SettingsObject item, XmlNode node )
             {
                foreach ( XmlNode node3 in node.ChildNodes )
                   {
                      if ( node3.Name == "ColorMapping" )
                         {
                            LoadLSS2MappingColor ( item.ColorMapping, node3 );
                            continue;
                         }
                      int value;
                      if ( XmlUtils.TryToLoadEnumAsInt ( node3, "Mode", typeof ( SettingsObject.SpiMode ), out value ) )
                         {
                            item.Mode = (SettingsObject.SpiMode)value;
                            continue;
                         }
                      if ( XmlUtils.TryToLoadEnumAsInt ( node3, "StripType", typeof ( StripType.AvTypes ), out value ) )
                         {
                            item.StripType = (StripType.AvTypes)value;
                            continue;
                         }
                      ushort dMXAdd = 0;
                      if ( XmlUtils.TryToLoadUInt16 ( node3, "DMXAdd", SettingsObject.GetDmxAddressMin (), SettingsObject.GetDmxAddressMax (), ref dMXAdd ) )
                         {
                            item.DmxAddr = dMXAdd;
                            continue;
                         }
                      ushort num2 = 0;
                      if ( XmlUtils.TryToLoadUInt16 ( node3, "FileToPlay", SettingsObject.GetFileToPlayMin (), SettingsObject.GetFileToPlayMax (), ref num2 ) )
                         {
                            item.FileToPlay = num2;
                            continue;
                         }
                      ushort num3 = 0;
                      if ( XmlUtils.TryToLoadUInt16 ( node3, "Brightness", SettingsObject.GetBrightnessMin (), SettingsObject.GetBrightnessMax (), ref num3 ) )
                         {
                            item.Brightness = num3;
                            continue;
                         }
                      ushort num4 = 0;
                      if ( XmlUtils.TryToLoadUInt16 ( node3, "Speed", SettingsObject.GetSpeedMin (), SettingsObject.GetSpeedMax (), ref num4 ) )
                         {
                            item.Speed = num4;
                            continue;
                         }
                      ushort num5 = 0;
                      if ( XmlUtils.TryToLoadUInt16 ( node3, "ForceLEDCount", SettingsObject.GetForceLedCountMin (), SettingsObject.GetForceLedCountMax (), ref num5 ) )
                         {
                            item.ForceLEDCount = num5;
                            continue;
                         }
                      ushort num6 = 0;
                      if ( XmlUtils.TryToLoadUInt16 ( node3, "DMXPixels", SettingsObject.GetDmxPixelsMin (), SettingsObject.GetDmxPixelsMax (), ref num6 ) )
                         {
                            item.DmxPixels = num6;
                            continue;
                         }
                      ushort num7 = 0;
                      if ( XmlUtils.TryToLoadUInt16 ( node3, "LEDsPerPixel", SettingsObject.GetLedsPerPixelMin (), SettingsObject.GetLedsPerPixelMax (), ref num7 ) )
                         {
                            item.LedsPerPixel = num7;
                            continue;
                         }
                      bool repeat = false;
                      if ( XmlUtils.TryToLoadBool ( node3, "Repeat", ref repeat ) )
                         {
                            item.Repeat = repeat;
                            continue;
                         }
                      bool playDMXFile = false;
                      if ( XmlUtils.TryToLoadBool ( node3, "PlayDMXFile", ref playDMXFile ) )
                         {
                            item.PlayDMXFile = playDMXFile;
                            continue;
                         }
                      string lastUsedExportPath = "";
                      if ( XmlUtils.TryToLoadString ( node3, "LastUsedExportPath", ref lastUsedExportPath ) )
                         item.LastUsedExportPath = lastUsedExportPath;
                   }
             }
          /// <summary>
          /// Adds colour channels named by the Title of each Item under the first Items child: r,
          /// g, b and w, with other titles skipped. A mapping left with fewer than three channels
          /// is rejected. Otherwise any of the four colours still missing is force-added, followed
          /// by an EditableColorChannel built with 0xff.
          /// </summary>
          private bool LoadLSS2MappingColor ( ChannelMapping mOutput, XmlNode node )
             {
                XmlNode node2 = null;
                foreach ( XmlNode node3 in node.ChildNodes )
                   {
                      if ( node3.Name == "Items" )
                         {
                            node2 = node3;
                            break;
                         }
                   }
                // A ColorMapping without an Items child is rejected before any channel is added.
                if ( node2 == null )
                   return false;
                foreach ( XmlNode node4 in node2.ChildNodes )
                   if ( node4.Name == "Item" )
                      {
                         string value = "";
                         foreach ( XmlNode node5 in node4.ChildNodes )
                            if ( XmlUtils.TryToLoadString ( node5, "Title", ref value ) )
                               break;
                         // An Item with no readable Title adds nothing.
                         if ( value != "" )
                            {
                               if ( value == "r" )
                                  mOutput.AddColor ( new RedChannel () );
                               else if ( value == "g" )
                                  mOutput.AddColor ( new GreenChannel () );
                               else if ( value == "b" )
                                  mOutput.AddColor ( new BlueSceneType () );
                               else if ( value == "w" )
                                  mOutput.AddColor ( new WhiteChannel () );
                            }
                      }
                // This check runs after the adds, so channels added above stay in mOutput even
                // when false is returned. On an empty mapping, items r and g give 2 channels and
                // fail, while r, g and b pass and white is force-added.
                if ( mOutput.Channels.Count < 3 )
                   return false;
                if ( !mOutput.ContainsColor ( typeof ( RedChannel ) ) )
                   mOutput.forcedAddColor ( new RedChannel () );
                if ( !mOutput.ContainsColor ( typeof ( GreenChannel ) ) )
                   mOutput.forcedAddColor ( new GreenChannel () );
                if ( !mOutput.ContainsColor ( typeof ( BlueSceneType ) ) )
                   mOutput.forcedAddColor ( new BlueSceneType () );
                if ( !mOutput.ContainsColor ( typeof ( WhiteChannel ) ) )
                   mOutput.forcedAddColor ( new WhiteChannel () );
                mOutput.forcedAddColor ( new EditableColorChannel ( 0xff ) );
                return true;
             }
          /// <summary>
          /// Makes two passes over the CommandGenerator children. Demo generators go first, so
          /// their demos are already in DemoControl when other generators build commands, and
          /// LoadLSS2DemoModeSelect can fall back to listing those demos. The second pass handles
          /// ArtNet, Midi, Keyboard and DMX In; other types are ignored.
          /// </summary>
          private void LoadLSS2Controls ( Workspace2 ws, XmlNode node )
             {
                foreach ( XmlNode node5 in node.ChildNodes )
                   {
                      if ( node5.Name == "CommandGenerator" )
                         {
                            string item = "";
                            XmlUtils.GetNodeAttribute ( node5, "Type", out item );
                            if ( item == "Demo" )
                               LoadLSS2DemoCG ( ws, node5 );
                         }
                   }
                foreach ( XmlNode node6 in node.ChildNodes )
                   {
                      if ( node6.Name == "CommandGenerator" )
                         {
                            string item = "";
                            XmlUtils.GetNodeAttribute ( node6, "Type", out item );
                            if ( item == "ArtNet" )
                               LoadLSS2ArtnetCG ( ws, node6 );
                            else if ( item == "Midi" )
                               LoadLSS2MidiCG ( ws, node6 );
                            else if ( item == "Keyboard" )
                               LoadLSS2KeyboardCG ( ws, node6 );
                            else if ( item == "DMX In" )
                               LoadLSS2DmxInCG ( ws, node6 );
                         }
                   }
             }
          /// <summary>
          /// DMXAddress is stored in artnet.Address.Net and DMXUniverse in Address.Universe.
          /// AllowChannels and SpecialCommand children are translated, while
          /// DefaultOverlaySceneSettings and any other children are skipped.
          /// </summary>
          private void LoadLSS2ArtnetCG ( Workspace2 ws, XmlNode node )
             {
                ArtnetControl artnet = ws.WEControls.Artnet;
                foreach ( XmlNode node3 in node.ChildNodes )
                   {
                      int value = -1;
                      if ( XmlUtils.TryToLoadInt ( node3, "DMXAddress", 0, 0x7fffffff, ref value ) )
                         {
                            artnet.Address.Net = value;
                            continue;
                         }
                      int num2 = -1;
                      if ( XmlUtils.TryToLoadInt ( node3, "DMXUniverse", 0, 0x7fffffff, ref num2 ) )
                         artnet.Address.Universe = num2;
                      else if ( node3.Name == "AllowChannels" )
                         LoadLSS2ChannelListAllow ( artnet, node3 );
                      else if ( node3.Name != "DefaultOverlaySceneSettings" && node3.Name == "SpecialCommand" )
                         LoadLSS2SpecialCommand ( ws, node3 );
                   }
             }
          private void LoadLSS2ChannelListAllow ( ArtnetControl codeGenerator, XmlNode node )
             {
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      if ( node2.Name == "Channel" )
                         LoadLSS2ChannelAllow ( codeGenerator, node2 );
                   }
             }
          /// <summary>
          /// Maps an LSS2 channel Name to the command type that AllowChGerator is asked for, and
          /// sets IsEnabled from IsAllow. For example, Name Red with IsAllow true enables the
          /// SetRedAction entry. An unknown name or a missing IsAllow returns false and changes
          /// nothing.
          /// </summary>
          private bool LoadLSS2ChannelAllow ( ArtnetControl codeGenerator, XmlNode node )
             {
                string value = "";
                if ( !XmlUtils.GetNodeAttribute ( node, "Name", out value ) )
                   return false;
                SceneCopy def = null;
                if ( value == "Brightness" )
                   def = codeGenerator.AllowChGerator ( typeof ( BrightnessAction ) );
                else if ( value == "FadeDuration" )
                   def = codeGenerator.AllowChGerator ( typeof ( FadeCommand ) );
                else if ( value == "Speed" )
                   def = codeGenerator.AllowChGerator ( typeof ( SpeedCommand ) );
                else if ( value == "Red" )
                   def = codeGenerator.AllowChGerator ( typeof ( SetRedAction ) );
                else if ( value == "Green" )
                   def = codeGenerator.AllowChGerator ( typeof ( SetGreenAction ) );
                else if ( value == "Blue" )
                   def = codeGenerator.AllowChGerator ( typeof ( SetBlueAction ) );
                else if ( value == "White" )
                   def = codeGenerator.AllowChGerator ( typeof ( WhiteCommand ) );
                else if ( value == "Bank" )
                   def = codeGenerator.AllowChGerator ( typeof ( LSS.Commands.Controls.SelectBank ) );
                else if ( value == "Scene" )
                   def = codeGenerator.AllowChGerator ( typeof ( SceneSelector ) );
                if ( def == null )
                   return false;
                bool value2 = false;
                if ( !XmlUtils.GetBoolAttribute ( node, "IsAllow", out value2 ) )
                   return false;
                def.IsEnabled = value2;
                return true;
             }
          /// <summary>
          /// Builds an enabled SpecialCommand from DMXChannel, CompareType (0 to 2, cast to
          /// ControlCondition), DMXValue and CommandToRun. Without a command, nothing is added.
          /// </summary>
          private void LoadLSS2SpecialCommand ( Workspace2 ws, XmlNode node )
             {
                ArtnetControl artnet = ws.WEControls.Artnet;
                SpecialCommand defaultCommand = new SpecialCommand ();
                defaultCommand.IsEnabled = true;
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      int value = -1;
                      if ( XmlUtils.TryToLoadInt ( node2, "DMXChannel", 0, 0x7fffffff, ref value ) )
                         {
                            defaultCommand.DMXAddress = value;
                            continue;
                         }
                      int num2 = -1;
                      if ( XmlUtils.TryToLoadInt ( node2, "CompareType", 0, 2, ref num2 ) )
                         {
                            defaultCommand.Condition = (LSS.Data.Controls.ControlCondition)num2;
                            continue;
                         }
                      int num3 = -1;
                      if ( XmlUtils.TryToLoadInt ( node2, "DMXValue", 0, 0x7fffffff, ref num3 ) )
                         {
                            defaultCommand.Parameter = num3;
                            continue;
                         }
                      if ( node2.Name == "CommandToRun" )
                         defaultCommand.Command = LoadLSS2Parameters ( ws, node2 );
                   }
                if ( defaultCommand.Command == null )
                   return;
                // A composite is split. The template's Command is cleared, then each sub-command
                // goes, cloned, into its own derivative from ConvertToEqualDerivative, which is
                // added as a separate special command.
                if ( defaultCommand.Command is CompositeCommand )
                   {
                      CompositeCommand change = defaultCommand.Command as CompositeCommand;
                      defaultCommand.Command = null;
                      foreach ( IEditCommand action in change.Commands )
                         {
                            SpecialCommand dd = defaultCommand.ConvertToEqualDerivative ();
                            dd.Command = action.Clone ();
                            artnet.AddSpecialCommand ( dd );
                         }
                   }
                else
                   artnet.AddSpecialCommand ( defaultCommand );
             }
          /// <summary>
          /// NoteEvent and ControlModeChangeEvent children are translated; other children are
          /// ignored.
          /// </summary>
          private void LoadLSS2MidiCG ( Workspace2 ws, XmlNode node )
             {
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      if ( node2.Name == "NoteEvent" )
                         LoadLSS2MidiNoteEvent ( ws, node2 );
                      else if ( node2.Name == "ControlModeChangeEvent" )
                         LoadLSS2MidiControlChangeEvent ( ws, node2 );
                   }
             }
          /// <summary>
          /// DeviceName, Note, Channel and IsOn attributes are all required. The command comes from
          /// the first child that LoadLSS2Parameters accepts. The note goes to the device with that
          /// name, which is created active when it does not yet exist.
          /// </summary>
          private void LoadLSS2MidiNoteEvent ( Workspace2 ws, XmlNode node )
             {
                MidiControlSet midi = ws.WEControls.MIDI;
                string deviceName;
                if ( !XmlUtils.GetNodeAttribute ( node, "DeviceName", out deviceName ) )
                   return;
                int noteIndex = -1;
                if ( !XmlUtils.GetInt32Attribute ( node, "Note", 0, 0x7fffffff, out noteIndex ) )
                   return;
                int channelIndex = -1;
                if ( !XmlUtils.GetInt32Attribute ( node, "Channel", 0, 0x7fffffff, out channelIndex ) )
                   return;
                bool isOn = false;
                if ( !XmlUtils.GetBoolAttribute ( node, "IsOn", out isOn ) )
                   return;
                IEditCommand command = null;
                foreach ( XmlNode node4 in node.ChildNodes )
                   {
                      command = LoadLSS2Parameters ( ws, node4 );
                      if ( command != null )
                         break;
                   }
                if ( command == null )
                   return;
                var noteEvent = new MidiNote ();
                // The file's channel is 0-based and ChannelAddress receives it plus one, so
                // Channel 0 with Note 60 becomes (1, 60).
                noteEvent.Address = new ChannelAddress ( channelIndex + 1, noteIndex );
                noteEvent.IsEnabled = true;
                noteEvent.IsOn = isOn;
                MidiDevice2 device = null;
                foreach ( MidiDevice2 device2 in midi.MidiDevices )
                   if ( device2.DeviceName == deviceName )
                      {
                         device = device2;
                         break;
                      }
                if ( device == null )
                   {
                      device = new MidiDevice2 ();
                      device.IsActive = true;
                      device.DeviceName = deviceName;
                      midi.AddMidiDevice ( device );
                   }
                // A composite gives one note per sub-command, each a derivative of the template
                // holding a cloned command.
                if ( command is CompositeCommand )
                   {
                      CompositeCommand change = command as CompositeCommand;
                      foreach ( IEditCommand action in change.Commands )
                         {
                            MidiNote se2 = noteEvent.ConvertToEqualDerivative ();
                            se2.Command = action.Clone ();
                            device.Add ( se2 );
                         }
                   }
                else
                   {
                      noteEvent.Command = command;
                      device.Add ( noteEvent );
                   }
             }
          /// <summary>
          /// Reads DeviceName, Control, Channel and the seven enable flags of the first
          /// LiveSettingsChange child. A missing flag ends the method before any device is looked
          /// up. Only the first enabled flag is mapped, checked in the order speed, brightness,
          /// fade duration, red, green, blue, white.
          /// </summary>
          private void LoadLSS2MidiControlChangeEvent ( Workspace2 ws, XmlNode node )
             {
                MidiControlSet midi = ws.WEControls.MIDI;
                string deviceName;
                if ( !XmlUtils.GetNodeAttribute ( node, "DeviceName", out deviceName ) )
                   return;
                int controlIndex = -1;
                if ( !XmlUtils.GetInt32Attribute ( node, "Control", 0, 0x7fffffff, out controlIndex ) )
                   return;
                int channelIndex = -1;
                if ( !XmlUtils.GetInt32Attribute ( node, "Channel", 0, 0x7fffffff, out channelIndex ) )
                   return;
                bool speedEnable = false;
                bool brightnessEnable = false;
                bool fadeDurationEnable = false;
                bool redEnable = false;
                bool greenEnable = false;
                bool blueEnable = false;
                bool whiteEnable = false;
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      // Without a LiveSettingsChange child all flags stay false, and no control
                      // change is configured.
                      if ( node2.Name == "LiveSettingsChange" )
                         {
                            if ( !XmlUtils.GetBoolAttribute ( node2, "AnimSpeedPercEnable", out speedEnable ) )
                               return;
                            if ( !XmlUtils.GetBoolAttribute ( node2, "BrightnessEnable", out brightnessEnable ) )
                               return;
                            if ( !XmlUtils.GetBoolAttribute ( node2, "FadeDurationEnable", out fadeDurationEnable ) )
                               return;
                            if ( !XmlUtils.GetBoolAttribute ( node2, "ColorREnable", out redEnable ) )
                               return;
                            if ( !XmlUtils.GetBoolAttribute ( node2, "ColorGEnable", out greenEnable ) )
                               return;
                            if ( !XmlUtils.GetBoolAttribute ( node2, "ColorBEnable", out blueEnable ) )
                               return;
                            if ( !XmlUtils.GetBoolAttribute ( node2, "ColorWEnable", out whiteEnable ) )
                               return;
                            break;
                         }
                   }
                MidiDevice2 device = null;
                foreach ( MidiDevice2 device2 in midi.MidiDevices )
                   if ( device2.DeviceName == deviceName )
                      {
                         device = device2;
                         break;
                      }
                // The device is found or created before the flags are checked, so a device can be
                // added even when no flag was enabled.
                if ( device == null )
                   {
                      device = new MidiDevice2 ();
                      device.IsActive = true;
                      device.DeviceName = deviceName;
                      midi.AddMidiDevice ( device );
                   }
                MidiControlChange controlChange = null;
                // For example, with BrightnessEnable and ColorREnable both true, only the
                // BrightnessAction control change is configured.
                if ( speedEnable )
                   controlChange = device.GetControlChange ( typeof ( SpeedCommand ) );
                else if ( brightnessEnable )
                   controlChange = device.GetControlChange ( typeof ( BrightnessAction ) );
                else if ( fadeDurationEnable )
                   controlChange = device.GetControlChange ( typeof ( FadeCommand ) );
                else if ( redEnable )
                   controlChange = device.GetControlChange ( typeof ( SetRedAction ) );
                else if ( greenEnable )
                   controlChange = device.GetControlChange ( typeof ( SetGreenAction ) );
                else if ( blueEnable )
                   controlChange = device.GetControlChange ( typeof ( SetBlueAction ) );
                else if ( whiteEnable )
                   controlChange = device.GetControlChange ( typeof ( WhiteCommand ) );
                if ( controlChange == null )
                   return;
                // Uses the same 1-based channel conversion as notes, so Channel 2 becomes 3.
                controlChange.Address = new ChannelAddress ( channelIndex + 1, controlIndex );
                controlChange.IsEnabled = true;
             }
          /// <summary>
          /// Every Cmd inside every KeyCommands child is loaded as one hotkey binding.
          /// </summary>
          private void LoadLSS2KeyboardCG ( Workspace2 ws, XmlNode node )
             {
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      if ( node2.Name == "KeyCommands" )
                         foreach ( XmlNode node3 in node2.ChildNodes )
                            if ( node3.Name == "Cmd" )
                               LoadLSS2KeyCommand ( ws, node3 );
                   }
             }
          /// <summary>
          /// The key comes from the first Hotkey child with a readable Key value, cast directly to
          /// Avalonia's Key enum. Key.None or a missing value skips the command; otherwise every
          /// Commands child is bound to that key.
          /// </summary>
          private void LoadLSS2KeyCommand ( Workspace2 ws, XmlNode node )
             {
                Key key = Key.None;
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      if ( node2.Name != "Hotkey" )
                         continue;
                      foreach ( XmlNode node3 in node2.ChildNodes )
                         {
                            int num = -1;
                            if ( XmlUtils.TryToLoadInt ( node3, "Key", -1, 0x7fffffff, ref num ) )
                               {
                                  // The read accepts values from -1 upward, and the number is used
                                  // as the enum value unchanged.
                                  key = (Key)num;
                                  break;
                               }
                         }
                      if ( key != Key.None )
                         break;
                   }
                if ( key == Key.None )
                   return;
                foreach ( XmlNode node4 in node.ChildNodes )
                   if ( node4.Name == "Commands" )
                      LoadLSS2KeyboardEvent ( key, ws, node4 );
             }
          /// <summary>
          /// Each Command child that parses adds a KeyboardCommand for the key. A composite is
          /// split into one KeyboardCommand per cloned sub-command.
          /// </summary>
          private void LoadLSS2KeyboardEvent ( Key key, Workspace2 ws, XmlNode node )
             {
                EditControls controls = ws.WEControls;
                foreach ( XmlNode node3 in node.ChildNodes )
                   {
                      if ( node3.Name == "Command" )
                         {
                            IEditCommand action = LoadLSS2Parameters ( ws, node3 );
                            if ( action != null )
                               {
                                  if ( action is CompositeCommand )
                                     {
                                        CompositeCommand change = action as CompositeCommand;
                                        foreach ( IEditCommand action2 in change.Commands )
                                           controls.Keyboard.AddKeyboardEvent ( new KeyboardCommand ( key, true, true, action2.Clone () ) );
                                     }
                                  else
                                     controls.Keyboard.AddKeyboardEvent ( new KeyboardCommand ( key, true, true, action ) );
                               }
                         }
                   }
             }
          /// <summary>
          /// Follows the ArtNet loader for the DMX In container. DMXAddress and UsedEthernet are
          /// stored directly, and AllowChannels and SpecialCommand children use the
          /// ControlChangeContainer overloads below.
          /// </summary>
          private void LoadLSS2DmxInCG ( Workspace2 ws, XmlNode node )
             {
                ControlChangeContainer dmxIn = ws.WEControls.DMXIn;
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      int value = -1;
                      if ( XmlUtils.TryToLoadInt ( node2, "DMXAddress", 0, 0x7fffffff, ref value ) )
                         {
                            dmxIn.DMXAddress = value;
                            continue;
                         }
                      int num2 = -1;
                      if ( XmlUtils.TryToLoadInt ( node2, "UsedEthernet", 0, 0x7fffffff, ref num2 ) )
                         dmxIn.UsedEthernet = num2;
                      else if ( node2.Name == "AllowChannels" )
                         LoadLSS2ChannelListAllow ( dmxIn, node2 );
                      else if ( node2.Name != "DefaultOverlaySceneSettings" && node2.Name == "SpecialCommand" )
                         LoadLSS2DmxInSpecialCommand ( ws, node2 );
                   }
             }
          private void LoadLSS2ChannelListAllow ( ControlChangeContainer codeGenerator, XmlNode node )
             {
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      if ( node2.Name == "Channel" )
                         LoadLSS2ChannelAllow ( codeGenerator, node2 );
                   }
             }
          /// <summary>
          /// Uses the same name-to-command table as the ArtNet overload; only the container and the
          /// returned type differ.
          /// </summary>
          private bool LoadLSS2ChannelAllow ( ControlChangeContainer codeGenerator, XmlNode node )
             {
                string value = "";
                if ( !XmlUtils.GetNodeAttribute ( node, "Name", out value ) )
                   return false;
                ClearCommandAction def = null;
                if ( value == "Brightness" )
                   def = codeGenerator.AllowChGerator ( typeof ( BrightnessAction ) );
                else if ( value == "FadeDuration" )
                   def = codeGenerator.AllowChGerator ( typeof ( FadeCommand ) );
                else if ( value == "Speed" )
                   def = codeGenerator.AllowChGerator ( typeof ( SpeedCommand ) );
                else if ( value == "Red" )
                   def = codeGenerator.AllowChGerator ( typeof ( SetRedAction ) );
                else if ( value == "Green" )
                   def = codeGenerator.AllowChGerator ( typeof ( SetGreenAction ) );
                else if ( value == "Blue" )
                   def = codeGenerator.AllowChGerator ( typeof ( SetBlueAction ) );
                else if ( value == "White" )
                   def = codeGenerator.AllowChGerator ( typeof ( WhiteCommand ) );
                else if ( value == "Bank" )
                   def = codeGenerator.AllowChGerator ( typeof ( LSS.Commands.Controls.SelectBank ) );
                else if ( value == "Scene" )
                   def = codeGenerator.AllowChGerator ( typeof ( SceneSelector ) );
                if ( def == null )
                   return false;
                bool value2 = false;
                if ( !XmlUtils.GetBoolAttribute ( node, "IsAllow", out value2 ) )
                   return false;
                def.IsEnabled = value2;
                return true;
             }
          /// <summary>
          /// Reads the same fields as LoadLSS2SpecialCommand but builds a ControlConditionItem. A
          /// composite is split by cloning the template once per sub-command after its Command is
          /// cleared.
          /// </summary>
          private void LoadLSS2DmxInSpecialCommand ( Workspace2 ws, XmlNode node )
             {
                ControlChangeContainer dmxIn = ws.WEControls.DMXIn;
                ControlConditionItem defaultCommand = new ControlConditionItem ();
                defaultCommand.IsEnabled = true;
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      int value = -1;
                      if ( XmlUtils.TryToLoadInt ( node2, "DMXChannel", 0, 0x7fffffff, ref value ) )
                         {
                            defaultCommand.DMXAddress = value;
                            continue;
                         }
                      int num2 = -1;
                      if ( XmlUtils.TryToLoadInt ( node2, "CompareType", 0, 2, ref num2 ) )
                         {
                            defaultCommand.Condition = (LSS.Data.Controls.ControlCondition)num2;
                            continue;
                         }
                      int num3 = -1;
                      if ( XmlUtils.TryToLoadInt ( node2, "DMXValue", 0, 0x7fffffff, ref num3 ) )
                         {
                            defaultCommand.Parameter = num3;
                            continue;
                         }
                      if ( node2.Name == "CommandToRun" )
                         defaultCommand.Command = LoadLSS2Parameters ( ws, node2 );
                   }
                if ( defaultCommand.Command == null )
                   return;
                if ( defaultCommand.Command is CompositeCommand )
                   {
                      CompositeCommand change = defaultCommand.Command as CompositeCommand;
                      defaultCommand.Command = null;
                      foreach ( IEditCommand action in change.Commands )
                         {
                            ControlConditionItem dd = defaultCommand.Clone ();
                            dd.Command = action.Clone ();
                            dmxIn.AddSpecialCommand ( dd );
                         }
                   }
                else
                   dmxIn.AddSpecialCommand ( defaultCommand );
             }
          /// <summary>
          /// Dispatches a command node by its Type attribute, or by the node name when there is no
          /// Type. For example, a node with Type SelectBank and BankIndex 2 becomes SelectBank(2).
          /// An unknown type returns null, which each caller treats as no command.
          /// </summary>
          private IEditCommand LoadLSS2Parameters ( Workspace2 ws, XmlNode node )
             {
                string value = "";
                if ( !XmlUtils.GetNodeAttribute ( node, "Type", out value ) )
                   value = node.Name;
                if ( value == "SelectScene" )
                   return LoadLSS2SceneSelect ( node );
                if ( value == "SelectBank" )
                   return LoadLSS2BankSelect ( node );
                if ( value == "ShowCommands" )
                   return LoadLSS2ShowCommandsChange ( node );
                if ( value == "PlaySound" )
                   return LoadLSS2PlaySound ( node );
                if ( value == "SelectDemoMode" )
                   return LoadLSS2DemoModeSelect ( ws.WEControls.DemoControl, node );
                if ( value == "ExecuteProgram" )
                   return LoadLSS2RunProgram ( node );
                return null;
             }
          /// <summary>
          /// Reads a scene address from the first SceneAddress child that loads, and falls back to
          /// SceneIndex and BankIndex attributes when that address has no scene index. With an
          /// address, an OverlaySceneSettings child makes the result a ShowOverlayScene with fade
          /// timings; otherwise it is a SceneSelector.
          /// </summary>
          private IEditCommand LoadLSS2SceneSelect ( XmlNode node )
             {
                int num;
                int num2;
                SceneAddress addr = new SceneAddress ();
                foreach ( XmlNode node3 in node.ChildNodes )
                   {
                      if ( node3.Name == "SceneAddress" )
                         {
                            // Each SceneAddress child starts from a new address, and the first one
                            // that Load accepts ends the search.
                            addr = new SceneAddress ();
                            if ( addr.Load ( loadFile, node3 ) )
                               break;
                         }
                   }
                // SceneIndex -1 selects the attribute form, which needs both attributes (-1
                // allowed). Bank only gives SelectBank, scene only gives SceneSelector(scene, 0,
                // false, ...), both give SceneSelector(scene, bank, true, ...), and neither gives
                // null. For example, SceneIndex 3 with BankIndex -1 selects scene 3 with bank 0.
                if ( addr.SceneIndex == -1 )
                   {
                      num = -1;
                      num2 = -1;
                      if ( !XmlUtils.GetInt32Attribute ( node, "SceneIndex", -1, 0x7fffffff, out num ) )
                         return null;
                      if ( !XmlUtils.GetInt32Attribute ( node, "BankIndex", -1, 0x7fffffff, out num2 ) )
                         return null;
                      if ( ( num == -1 ) && ( num2 != -1 ) )
                         return new LSS.Commands.Controls.SelectBank ( num2 );
                      if ( ( num != -1 ) && ( num2 == -1 ) )
                         return new SceneSelector ( num, 0, false, true, false );
                      if ( ( num != -1 ) && ( num2 != -1 ) )
                         return new SceneSelector ( num, num2, true, true, false );
                      return null;
                   }
                foreach ( XmlNode node4 in node.ChildNodes )
                   {
                      // Only the first OverlaySceneSettings child is used. A timing absent from
                      // the file is not set on FadeSettings, and the bank flag is true only when
                      // the address has a bank index.
                      if ( node4.Name == "OverlaySceneSettings" )
                         {
                            FadeSettings scene = new FadeSettings ();
                            foreach ( XmlNode node5 in node4.ChildNodes )
                               {
                                  int num3 = -1;
                                  if ( XmlUtils.TryToLoadInt ( node5, "FadeInDurationMs", 0, 0x7fffffff, ref num3 ) )
                                     {
                                        scene.FadeInDurationMs = num3;
                                        continue;
                                     }
                                  int num4 = -1;
                                  if ( XmlUtils.TryToLoadInt ( node5, "DurationMs", 0, 0x7fffffff, ref num4 ) )
                                     {
                                        scene.DurationMs = num4;
                                        continue;
                                     }
                                  int num5 = -1;
                                  if ( XmlUtils.TryToLoadInt ( node5, "FadeOutDurationMs", 0, 0x7fffffff, ref num5 ) )
                                     scene.FadeOutDurationMs = num5;
                               }
                            var scene2 = new LSS.Commands.Controls.ShowOverlayScene ( addr.SceneIndex, addr.BankIndex, addr.BankIndex != -1, scene );
                            return scene2;
                         }
                   }
                // IsUsedBank is set to true here even when BankIndex is -1.
                SceneSelector address = new SceneSelector ();
                address.SceneIndex = addr.SceneIndex;
                address.BankIndex = addr.BankIndex;
                address.IsUsedBank = true;
                return address;
             }
          /// <summary>
          /// BankIndex is required, and -1 returns null.
          /// </summary>
          private IEditCommand LoadLSS2BankSelect ( XmlNode node )
             {
                int value = -1;
                if ( !XmlUtils.GetInt32Attribute ( node, "BankIndex", -1, 0x7fffffff, out value ) )
                   return null;
                if ( value == -1 )
                   return null;
                return new LSS.Commands.Controls.SelectBank ( value );
             }
          /// <summary>
          /// Requires exactly three successful reads: ShowIndex, Action (cast to ShowControl.Type)
          /// and PlayFromMS, which is limited to 0 through 2147483647 despite the 64-bit read. For
          /// example, a node without PlayFromMS counts 2 and returns null.
          /// </summary>
          private LSS.Commands.Controls.ShowControl LoadLSS2ShowCommandsChange ( XmlNode node )
             {
                int loadedParams = 0;
                LSS.Commands.Controls.ShowControl item = new LSS.Commands.Controls.ShowControl ();
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      int num2 = -1;
                      if ( XmlUtils.TryToLoadInt ( node2, "ShowIndex", 0, 0x7fffffff, ref num2 ) )
                         {
                            item.ShowIndex = num2;
                            loadedParams++;
                            continue;
                         }
                      int value = 0;
                      if ( XmlUtils.TryToLoadInt ( node2, "Action", 0, 0x7fffffff, ref value ) )
                         {
                            item.ControlType = (LSS.Commands.Controls.ShowControl.Type)value;
                            loadedParams++;
                            continue;
                         }
                      long num3 = 0L;
                      if ( XmlUtils.TryToLoadInt64 ( node2, "PlayFromMS", 0L, 0x7fffffffL, ref num3 ) )
                         {
                            item.StartTime = num3;
                            loadedParams++;
                         }
                   }
                if ( loadedParams != 3 )
                   return null;
                return item;
             }
          /// <summary>
          /// Exactly one SoundFile read is accepted; none or two return null.
          /// </summary>
          private LSS.Commands.Controls.PlaySound LoadLSS2PlaySound ( XmlNode node )
             {
                int loadedParams = 0;
                LSS.Commands.Controls.PlaySound item = new LSS.Commands.Controls.PlaySound ();
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      string value = "";
                      if ( XmlUtils.TryToLoadString ( node2, "SoundFile", ref value ) )
                         {
                            item.SoundFilePath = value;
                            loadedParams++;
                         }
                   }
                if ( loadedParams != 1 )
                   return null;
                return item;
             }
          /// <summary>
          /// Needs the program path and Args, read exactly twice in total. For example, a node with
          /// only ExecuteProgram counts 1 and returns null.
          /// </summary>
          private LSS.Commands.Controls.ExecuteProgram LoadLSS2RunProgram ( XmlNode node )
             {
                int loadedParams = 0;
                LSS.Commands.Controls.ExecuteProgram item = new LSS.Commands.Controls.ExecuteProgram ();
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      string value = "";
                      if ( XmlUtils.TryToLoadString ( node2, "ExecuteProgram", ref value ) )
                         {
                            item.ProgramPath = value;
                            loadedParams++;
                         }
                      else
                         {
                            string str2 = "";
                            if ( XmlUtils.TryToLoadString ( node2, "Args", ref str2 ) )
                               {
                                  item.Arguments = str2;
                                  loadedParams++;
                               }
                         }
                   }
                if ( loadedParams != 2 )
                   return null;
                return item;
             }
          /// <summary>
          /// Each DemoToActivate value adds an ActivateDemo with Activate true. With no such value,
          /// one ActivateDemo with Activate false is added per demo already in demoControl, so 3
          /// demos give indices 0, 1 and 2. With no demos and no values, an empty composite is
          /// returned.
          /// </summary>
          private CompositeCommand LoadLSS2DemoModeSelect ( DemoListControl demoControl, XmlNode node )
             {
                LSS.Commands.Controls.ActivateDemo item;
                CompositeCommand change = new CompositeCommand ();
                foreach ( XmlNode node2 in node.ChildNodes )
                   {
                      int value = -1;
                      if ( XmlUtils.TryToLoadInt ( node2, "DemoToActivate", 0, 0x7fffffff, ref value ) )
                         {
                            item = new LSS.Commands.Controls.ActivateDemo ();
                            item.DemoIndex = value;
                            item.Activate = true;
                            change.Add ( item );
                         }
                   }
                if ( change.Commands.Count == 0 )
                   {
                      for ( int i = 0; i < demoControl.Demos.Count; i++ )
                         {
                            item = new LSS.Commands.Controls.ActivateDemo ();
                            item.DemoIndex = i;
                            item.Activate = false;
                            change.Add ( item );
                         }
                   }
                return change;
             }
          /// <summary>
          /// Uses the first Demos child. Each Demo in it that LoadLSS2DemoMode accepts is added to
          /// DemoControl in file order.
          /// </summary>
          private void LoadLSS2DemoCG ( Workspace2 ws, XmlNode node )
             {
                XmlNode node2 = null;
                EditControls controls = ws.WEControls;
                foreach ( XmlNode node3 in node.ChildNodes )
                   {
                      if ( node3.Name == "Demos" )
                         {
                            node2 = node3;
                            break;
                         }
                   }
                if ( node2 == null )
                   return;
                foreach ( XmlNode node4 in node2.ChildNodes )
                   {
                      if ( node4.Name == "Demo" )
                         {
                            DemoItem item = new DemoItem ();
                            if ( LoadLSS2DemoMode ( item, node4 ) )
                               controls.DemoControl.AddDemo ( item );
                         }
                   }
             }
          /// <summary>
          /// A Title sets the name, and a Properties child is required (the last one found is
          /// used). Properties set the durations, the ignored-scene count and the bank selection.
          /// UseCurrentBank picks CURRENT_BANK or UNIFIED_CONTENT, and a Banks node with UsedBank
          /// entries switches to SELECTED_BANKS, so whichever comes later in the file decides.
          /// </summary>
          private bool LoadLSS2DemoMode ( DemoItem demo, XmlNode node )
             {
                XmlNode item = null;
                foreach ( XmlNode node3 in node.ChildNodes )
                   {
                      string value = "";
                      if ( XmlUtils.TryToLoadString ( node3, "Title", ref value ) )
                         demo.Name = value;
                      if ( node3.Name == "Properties" )
                         item = node3;
                   }
                if ( item == null )
                   return false;
                foreach ( XmlNode node5 in item.ChildNodes )
                   {
                      long num = 0L;
                      if ( XmlUtils.TryToLoadInt64 ( node5, "ShortestDuration", 0L, 0x7fffffffffffffffL, ref num ) )
                         {
                            demo.DurationMin = num;
                            continue;
                         }
                      long num2 = 0L;
                      if ( XmlUtils.TryToLoadInt64 ( node5, "LongestDuration", 0L, 0x7fffffffffffffffL, ref num2 ) )
                         {
                            demo.DurationMax = num2;
                            continue;
                         }
                      int num3 = 0;
                      if ( XmlUtils.TryToLoadInt ( node5, "CountOfIgnoreLastScenes", 0, 0x7fffffff, ref num3 ) )
                         {
                            demo.CountOfIgnored = num3;
                            continue;
                         }
                      bool value = false;
                      if ( XmlUtils.TryToLoadBool ( node5, "UseCurrentBank", false, ref value ) )
                         {
                            demo.Banks.Selection = value ? LSS.Data.Controls.DemoBanksSelection.CURRENT_BANK : LSS.Data.Controls.DemoBanksSelection.UNIFIED_CONTENT;
                            continue;
                         }
                      bool playAsOverlay = false;
                      // A node read as PlayAsOverlay does not reach the bank branch. Only a node
                      // named Banks does, and each UsedBank in it needs a BankIndex of 0 or more.
                      if ( !XmlUtils.TryToLoadBool ( node5, "PlayAsOverlay", false, ref playAsOverlay ) && ( node5.Name == "Banks" ) )
                         {
                            foreach ( XmlNode node6 in node5.ChildNodes )
                               {
                                  int num5 = -1;
                                  if ( ( node6.Name == "UsedBank" ) && XmlUtils.GetInt32Attribute ( node6, "BankIndex", 0, 0x7fffffff, out num5 ) )
                                     demo.Banks.AddBankIndex ( num5 );
                               }
                            // When no bank index was collected, the selection stays as
                            // UseCurrentBank or the default left it.
                            if ( demo.Banks.BankIndexes.Count != 0 )
                               demo.Banks.Selection = LSS.Data.Controls.DemoBanksSelection.SELECTED_BANKS;
                         }
                   }
                return true;
             }
          /// <summary>
          /// Shows the failure text in an error box with an OK button, fixed at 440 by 150 and not
          /// resizable, centred on the last opened window. The method awaits the dialog before
          /// returning true.
          /// </summary>
          private async Task<bool> ImportWorkspaceAsyncAction ( string message )
             {
                string title = "Workspace hasn't been imported";
                var messageBox = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
                   {
                      ContentTitle = title,
                      ContentMessage = message,
                      ButtonDefinitions = ButtonEnum.Ok,
                      Icon = Icon.Error,
                      WindowStartupLocation = WindowStartupLocation.CenterOwner,
                      WindowIcon = new WindowIcon(AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico"))),
                      SizeToContent = SizeToContent.WidthAndHeight,
                      MinWidth = 440,
                      MaxWidth = 440,
                      MinHeight = 150,
                      MaxHeight = 150,
                      CanResize = false,
                      Topmost = false
                   });

                await messageBox.ShowWindowDialogAsync ( ApplicationController.GetInstance ().Context.LastOpenedWindow );
                return true;
             }
    }

/*
 * Handles the mapping window's confirm step and builds part of its deferred content. Yes decides
 * under a write lock whether unsaved changes need a prompt. It then asks the user through a modal
 * Yes/No/Cancel box, and the box discards changes itself when the user picks No. Unless the user
 * cancels, Yes resets the application's LED count and selection state through a series of
 * commands. The builder class creates the dock manager and the scroll viewer that hosts a
 * templated list's items.
 */
using Avalonia.Markup.Xaml;
using FenbeRa.GUIUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using System;
using LSS.GUI.StripEditor;
using Avalonia.Media;
using FenbeRa.Performance;
using Avalonia.Collections;
using FenbeRa.SystemUtils;
using NP.Ava.UniDock;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia;
using System.Threading.Tasks;
using FenbeRa;

namespace LSS.GUI.Mapping
{
    /// <summary>
    /// Lights configuration window.
    /// </summary>
    public partial class MappingWindow : LSSWindow
    {
        /// <summary>
        /// On open event handler.
        /// </summary>
        protected override async void OnOpened()
        {
            this.OnOpenBackground();
        }


        /// <summary>
        /// Click on the 'Yes' button.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Yes()
        {
            // doSave is decided inside the lock but acted on after it, so the dialog is awaited
            // while the write lock is not held.
            bool doSave = false;

            using (LockManager.Instance.WriteLock())
            {
                // If saved is already set, nothing is discarded or asked and the flow goes
                // straight to the reset; unsaved work with no detected changes is discarded
                // silently.
                if (!saved)
                {
                    if(WindowContext.ChangesDetected)
                    {
                        doSave = true;
                    }
                    else
                    {
                        DiscardChanges();
                    }
                }
            }

            if(doSave)
            {
                ButtonResult res = await ShowMsgBoxOfSceneHasBeenChanged();

                // None is handled like Cancel: Yes returns false and leaves the selection state
                // and LED count untouched.
                if (res == ButtonResult.Cancel || res == ButtonResult.None)
                {
                    return false;
                }

                // A No answer needs nothing here because the dialog method has already discarded
                // the changes; only Yes marks the mapping as saved.
                if (res == ButtonResult.Yes)
                {
                    saved = true;
                }
            }


            using (LockManager.Instance.WriteLock())
            {
                // The LED count reset and all the following commands run inside one write lock.
                // Each select command receives -1, an empty grid cell or an invalid point
                // reference, and the last command unselects all strips.
                ApplicationHost.GetInstance().Context.NumberOfLEDs = 60;
                ApplicationHost.GetInstance().
                    ExecuteCommand(
                    new SelectMEOutputStripAction(GridCell.CreateEmpty()),
                    ActionKind.None,
                    true,
                    false);

                ApplicationHost.GetInstance().
                    ExecuteCommand(
                    new SelectOutputsAction(-1),
                    ActionKind.None,
                    true,
                    false);
                ApplicationHost.GetInstance().
                    ExecuteCommand(
                    new CommandIndex(-1),
                    ActionKind.None,
                    true,
                    false);
                ApplicationHost.GetInstance().
                    ExecuteCommand(
                    new SelectMapping(-1),
                    ActionKind.None,
                    true,
                    false);

                ApplicationHost.GetInstance().
                    ExecuteCommand(
                    new SelectStripPointsAction(-1),
                    ActionKind.None,
                    true,
                    false);

                ApplicationHost.GetInstance().
                    ExecuteCommand(
                    new SelectStripSegmentAction(BezierPointRef.Invalid()),
                    ActionKind.None,
                    true,
                    false);

                ApplicationHost.GetInstance().
                    ExecuteCommand(
                    new UnselectAllStripsAction(),
                    ActionKind.None,
                    true,
                    false);
            }

            // True is returned whenever the reset ran; the only false path is a Cancel or None
            // answer.
            return true;
        }

        /// <summary>
        /// The first step of the asynchronous custom cancellation procedure to display 'Save' dialog.
        /// </summary>
        /// <returns>User's choice: 'Save'/'Cancel'/'Discard'.</returns>
        private async Task<ButtonResult> ShowMsgBoxOfSceneHasBeenChanged()
        {
            ButtonResult res;

            MessageBoxStandardParams prms = new MessageBoxStandardParams();

            prms.ContentTitle = "";
            // The box uses Yes/No/Cancel buttons, and the caller maps Yes to saving, No to
            // discarding and Cancel to aborting.
            prms.ContentMessage = "Mapping has been changed.\nDo you really want to save it?";
            prms.ButtonDefinitions = ButtonEnum.YesNoCancel;
            prms.Icon = MsBox.Avalonia.Enums.Icon.None;
            prms.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The avares URI loads the icon from the resources embedded in the LSS4 assembly, so
            // the path must match that assembly's asset layout.
            prms.WindowIcon =
                new WindowIcon(
                    Avalonia
                    .Platform.AssetLoader
                    .Open(new Uri("avares://LSS4/Assets/logo_icon.ico")));


            var messageBoxStandardWindow = MessageBoxManager.GetMessageBoxStandard(prms);

            // Passing this as the owner makes the box modal to this window, and CenterOwner
            // centres it over the window.
            res = await
                messageBoxStandardWindow
                    .ShowWindowDialogAsync(this);

            // The discard after a No answer takes the same write lock that Yes uses for its silent
            // discard.
            using (LockManager.Instance.WriteLock())
            {
                if (res == ButtonResult.No)
                {
                    this.DiscardChanges();
                }
            }

            return res;
        }

        /// <summary>
        /// Click on the 'Highlight color' picker button.
        /// </summary>
        private async void OnHighlightColorPickerButtonClick()
        {
            this.OnSelectHighlightColour();
        }

        /// <summary>
        /// Builders for the window's deferred content.
        /// </summary>
        private partial class WindowContentBuilder
        {
            /// <summary>
            /// Creates the dock manager of the window.
            /// </summary>
            public static object BuildDockManager(IServiceProvider serviceProvider)
            {
                // Each call creates a new, unconfigured DockManager, so no instance is shared
                // between builds.
                DockManager dockManager = new DockManager();
                return dockManager;
            }

            /// <summary>
            /// Creates the scroll viewer that hosts the items of a templated list.
            /// </summary>
            public static object BuildScrollViewer(IServiceProvider serviceProvider)
            {
                ScrollViewer scrollViewer = new ScrollViewer();
                // BeginInit and EndInit bracket the setup, and the presenter is attached before
                // the viewer's EndInit.
                scrollViewer.BeginInit();
                // Template priority lets local values or styles on the viewer override these
                // defaults.
                scrollViewer.SetValue(ScrollViewer.AllowAutoHideProperty, false, BindingPriority.Template);
                scrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto, BindingPriority.Template);
                // With horizontal scrolling disabled, the items are measured against the available
                // width instead of growing sideways, while vertical scrolling appears only when
                // needed.
                scrollViewer.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled, BindingPriority.Template);
                // The background follows the Background property of the templated parent.
                scrollViewer.Bind(TemplatedControl.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));

                // The ItemsPresenter becomes the scrolled content, and the list lays out its items
                // inside it.
                ItemsPresenter itemsPresenter = new ItemsPresenter();
                itemsPresenter.BeginInit();
                scrollViewer.Content = itemsPresenter;
                itemsPresenter.EndInit();

                scrollViewer.EndInit();
                return scrollViewer;
            }
        }
    }
}

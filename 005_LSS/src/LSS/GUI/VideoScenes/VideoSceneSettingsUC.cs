/*
 * Settings panel for the selected video scene element. At construction it creates one hidden
 * instance of every type in the executing assembly found as inheriting IGUC, and stacks them in
 * row 0 of contentPanel. UpdateControls refreshes the visible panel and, when the selection's IG
 * differs from that panel's Image, shows only the panel whose AcceptedIGType equals the IG's
 * runtime type. The invert checkboxes and the adjustments button turn user actions into edit
 * commands run through the window context under the write lock, and help opens a page chosen by
 * the IG's type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using LSS.Data;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;

namespace LSS.GUI.VideoScenes
{
    public partial class VideoSceneSettingsUC : DockWidget
    {
        public override bool IsHelpVisible
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the first child of contentPanel, not necessarily the visible one; null when the
        /// panel has no children or that child is not an IGUC.
        /// </summary>
        public IGUC? IGUC
        {
            get
            {
                if (contentPanel.Children.Count == 0)
                    return null;
                return contentPanel.Children[0] as IGUC;
            }
        }

        private object? pressedEventSender;

        private PointerPressedEventArgs? pressedEventArg;

        public VideoSceneSettingsUC()
        {
            InitializeComponent();

            Type[] allUCS = InheritedFinder.FindInheritedTypes(
    typeof(IGUC), System.Reflection.Assembly.GetExecutingAssembly()!);

            // Each type is created through Activator.CreateInstance with no arguments, so every
            // found type needs a public parameterless constructor or construction throws.
            foreach (var uc in allUCS)
            {
                IGUC? obj = (IGUC?)Activator.CreateInstance(uc);
                obj.IsVisible = false;
                contentPanel.Children.Add(obj);
                Grid.SetRow(obj, 0);
            }

            // Runs once here so the panel matching the selection at startup is shown.
            UpdateControls();
        }

        /// <summary>
        /// Chooses the page with ordered is checks on the IG's runtime type, so the first matching
        /// check wins for subclasses; nothing opens when no element or IG is selected or the type
        /// matches none of the six checks.
        /// </summary>
        public override void OnHelp()
        {
            var igvce = AppContext.SelVideoElement != null && AppContext.SelVideoElement.IG != null
    ? AppContext.SelVideoElement.IG
    : default(TimedSceneElement?);
            if (igvce == null)
                return;

            if (igvce is IGColorEffect2D)
            {
                var uri = $@"docs/videoscene/coloreffects/index.html";
                GUIUtils.OpenUrl(uri, this.ParentWindow);
                return;
            }
            if (igvce is IGImages)
            {
                var uri = $@"docs/videoscene/images/index.html";
                GUIUtils.OpenUrl(uri, this.ParentWindow);
                return;
            }
            if (igvce is IGText)
            {
                GUIUtils.OpenUrl($@"docs/videoscene/text/index.html",
                    this.ParentWindow);
                return;
            }
            if (igvce is MjpegImageGenerator)
            {
                GUIUtils.OpenUrl($@"docs/videoscene/video/index.html",
                    this.ParentWindow);
                return;
            }
            if (igvce is IGScreenGrabber)
            {
                GUIUtils.OpenUrl($@"docs/videoscene/screengrabber/index.html",
                    this.ParentWindow);
                return;
            }
            if (igvce is IGTextureShare)
            {
                GUIUtils.OpenUrl($@"docs/videoscene/textureshare/index.html",
                    this.ParentWindow);
                return;
            }
        }

        public override void UpdateControls()
        {
            // All work is skipped once the parent window is closing.
            if (ParentWindow.IsClosing)
                return;

            var igvce = AppContext.SelVideoElement != null && AppContext.SelVideoElement.IG != null
                ? AppContext.SelVideoElement.IG
                : default(TimedSceneElement?);

            IGUC? partialVisible = null;
            // regular visibles & updates
            foreach (IGUC ig in contentPanel.Children)
            {
                if (ig.IsVisible)
                {
                    partialVisible = ig;
                    ig.UpdateControls();
                    break;
                }
            }

            // Panels are reassigned when nothing is shown but something is selected, or when the
            // shown panel holds a different object than the selection. Deselecting therefore hides
            // every panel. Switching from an IGText element to an IGImages element hides the text
            // panel and shows the one whose AcceptedIGType is exactly IGImages; the match is on
            // exact type, so a subclass of an accepted type shows no panel.
            if ((partialVisible == null && igvce != null)
                || (partialVisible != null && partialVisible.Image != igvce))
            {
                foreach (IGUC ig in contentPanel.Children)
                {
                    if (igvce != null 
                        && ig.AcceptedIGType == igvce.GetType())
                    {
                        ig.Image = igvce;
                        ig.IsVisible = true;
                        // A newly shown panel is refreshed here because the loop above only
                        // refreshed the panel that was visible before.
                        ig.UpdateControls();
                    }
                    else
                    {
                        ig.Image = null;
                        ig.IsVisible = false;
                    }
                }
            }

            panelOfInverts.IsVisible = igvce != null;
        }

        /// <summary>
        /// The checked and unchecked handlers issue the same ChangeInvertXESCommand, which
        /// therefore acts as a toggle. Each returns early when the element already has the wanted
        /// state, so setting the checkbox to the current value issues no command.
        /// </summary>
        private void invertXCheckbox_Checked(object? sender, RoutedEventArgs e)
        {
            // The lock is taken before reading the selection, so the state check and the command
            // see the same element.
            using var lck = LockManager.Instance.WriteLock();

            if (AppContext.SelVideoElement == null)
                return;

            if (AppContext.SelVideoElement.InvertX)
                return;

            // The command receives the selection's index rather than the element object.
            int selElemIndex = AppContext.SelVideoElementIndex;
            var execCmd = new ChangeInvertXESCommand(selElemIndex);
            this.WindowContext.ExecuteCommand(execCmd, false);
        }

        private void invertXCheckbox_Unchecked(object? sender, RoutedEventArgs e)
        {
            using var lck = LockManager.Instance.WriteLock();

            if (AppContext.SelVideoElement == null)
                return;

            if (!AppContext.SelVideoElement.InvertX)
                return;

            int selElemIndex = AppContext.SelVideoElementIndex;
            var execCmd = new ChangeInvertXESCommand(selElemIndex);
            this.WindowContext.ExecuteCommand(execCmd, false);
        }

        /// <summary>
        /// Mirrors the X handlers for the Y axis with ChangeInvertYESCommand, with the same early
        /// return when the state already matches.
        /// </summary>
        private void invertYCheckbox_Checked(object? sender, RoutedEventArgs e)
        {
            using var lck = LockManager.Instance.WriteLock();

            if (AppContext.SelVideoElement == null)
                return;

            if (AppContext.SelVideoElement.InvertY)
                return;

            int selElemIndex = AppContext.SelVideoElementIndex;
            var execCmd = new ChangeInvertYESCommand(selElemIndex);
            this.WindowContext.ExecuteCommand(execCmd, false);
        }

        private void invertYCheckbox_Unchecked(object? sender, RoutedEventArgs e)
        {
            using var lck = LockManager.Instance.WriteLock();

            if (AppContext.SelVideoElement == null)
                return;

            if (!AppContext.SelVideoElement.InvertY)
                return;

            int selElemIndex = AppContext.SelVideoElementIndex;
            var execCmd = new ChangeInvertYESCommand(selElemIndex);
            this.WindowContext.ExecuteCommand(execCmd, false);
        }

        /// <summary>
        /// Opens the adjustments dialog on the selection's VCS. The edit it produces reaches the
        /// scene only when videoAdjustmentsWindow_Saved runs that command.
        /// </summary>
        private void vaButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using var lck = LockManager.Instance.WriteLock();

            VideoAdjustmentsDialog videoAdjustmentsWindow =
                new VideoAdjustmentsDialog(AppContext.SelVideoElement.VCS);
            videoAdjustmentsWindow.ShowDialog(ApplicationController.GetInstance().Context.PrevLastOpenedWindow);
            CenterDialogInParent(videoAdjustmentsWindow);
            videoAdjustmentsWindow.Saved += videoAdjustmentsWindow_Saved;
        }

        /// <summary>
        /// Runs the dialog's command with true as the second argument, whereas the checkbox
        /// handlers pass false.
        /// </summary>
        private void videoAdjustmentsWindow_Saved(IEditCommand cmd)
        {
            using var lck = LockManager.Instance.WriteLock();
            this.WindowContext.ExecuteCommand(cmd, true);
        }
    }
}

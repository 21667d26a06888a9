/*
 * Holds the selection-address type, the drag-mode enum and the button handlers that edit the
 * current strip animation. Each handler returns at once while refreshProcessing is set, sets the
 * flag, does its edit under LockManager's write lock, then clears the flag. Recolor and
 * repeat-for-all edit a clone of the animation and submit it through Execute as an
 * AnimationChange.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Converters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using LSS.Data.Scenes;
using LSS.GUI.Controls;
using LSS.GUI.StripScenes;
using FenbeRa.SystemUtils;
using NP.Utilities;
using StripScene = LSS.Data.Scenes.StripScene;

namespace LSS.GUI.Tools
{
    public partial class StripAnimationUC : ChildWidget
    {
        public enum SelInstType
        {
            None,
            Frame,
            Point
        }

        /// <summary>
        /// Pairs a selection kind with an index. The parameterless constructor gives type None and
        /// index -1, the same values as the static None.
        /// </summary>
        public struct SelInstance
        {
            public SelInstType type = SelInstType.None;
            public int index = -1;

            public SelInstance() {}

            public SelInstance(SelInstType type, int index)
            {
                (this.type, this.index) = (type, index);
            }

            public static SelInstance None =
                new (SelInstType.None, -1);

            /// <summary>
            /// Both fields must match, so (Frame, 2) and (Point, 2) are unequal.
            /// </summary>
            public static bool operator == (SelInstance addr1, SelInstance addr2)
            {
                if (addr1.type == addr2.type &&
                    addr1.index == addr2.index)
                    return true;

                return false;
            }

            public static bool operator != (SelInstance addr1, SelInstance addr2) => 
                addr1 == addr2 == false;

        }

        public enum MovingType
        {
            MT_NONE,
            MT_PALETTE,
            MT_GAMUT,
            MT_NEXT_FRAMES,
        }

        /// <summary>
        /// Copies origAnim, recolors the copy with the picker's color and submits the copy as an
        /// "Set color style" change.
        /// </summary>
        private async void RecolorAll_OnClick(object? sender, RoutedEventArgs e)
        {
            if (refreshProcessing)
                return;

            using var l1 = LockManager.Instance.WriteLock();

            // The flag is set only after the write lock is taken. It makes a second click return
            // early until this edit finishes.
            refreshProcessing = true;

            var color = new FenbeRa.Performance.ColorRGBW(recolorAllPickerButton.ColorRGBW);

            var newAnim = origAnim.Clone();
            newAnim.Recolor(color);

            Execute(new AnimationChange(animAddr, newAnim, "Set color style", "Color style"), false);
            refreshProcessing = false;
        }

        /// <summary>
        /// Asks for one repeat value and applies it to every keyframe of a cloned DigitalAnim.
        /// </summary>
        private async void RepeatForAll_OnClick(object? sender, RoutedEventArgs e)
        {
            if (refreshProcessing) return;

            refreshProcessing = true;

            int tAnimId = AppContext.WEStrips.GetAnimationTypeId(animation.StripId);

            float repeat = 1;
            LSS.Data.Scenes.StripScene.DigitalAnim? animCloned = null;

            // The lock is held only while cloning and reading the starting value. It is released
            // before the awaited dialog, so it is not held while the dialog is open.
            using (var l1 = LockManager.Instance.WriteLock())
            {
                var dAnim = animation as StripScene.DigitalAnim;

                animCloned = dAnim!.Clone() as StripScene.DigitalAnim;

                var frames = animCloned!.Keyframes;

                var selFrameAddr = AppContext.SelAnimFrameAddr;

                // The selected frame supplies the dialog's starting value only if its AnimId
                // matches this strip's animation type id. For example, with index 3 and a matching
                // id, the dialog opens with frames[3].Repeat; otherwise it opens with 1.
                if (selFrameAddr.Index != -1 && selFrameAddr.AnimId == tAnimId)
                    repeat = frames[selFrameAddr.Index].Repeat;
            }

            var dlg = new StripScenes.RepeatForAllDialog(animCloned!, repeat);

            var window = FindParentWindow()!;

            var point = stripAnimFramesCanvas.PointToScreen(new Point(0, 0));
            dlg.Position = point;

            await dlg.ShowDialog(window);

            using (var l1 = LockManager.Instance.WriteLock())
            {
                float newRepeat = dlg.Repeat;

                var frames = animCloned!.Keyframes;

                // Whatever dlg.Repeat holds after the dialog closes is written to every keyframe
                // of the clone.
                foreach (var frame in frames)
                {
                    frame.Repeat = newRepeat;
                }


                Execute(new AnimationChange(animAddr, (StripScene.StripAnimation) animCloned,
                    "Set repeat for all frames"), false);
            }

            refreshProcessing = false;
        }

        /// <summary>
        /// Same flag and lock pattern as the handlers above, wrapped around InvertDirection.
        /// </summary>
        private async void InvertDirection_OnClick(object? sender, RoutedEventArgs e)
        {
            if (refreshProcessing) return;

            refreshProcessing = true;

            using (var l1 = LockManager.Instance.WriteLock())
            {
                InvertDirection();
            }

            refreshProcessing = false;
        }

        /// <summary>
        /// Same flag and lock pattern as the handlers above, wrapped around InvertAnimation.
        /// </summary>
        private async void InvertAnimation_OnClick(object? sender, RoutedEventArgs e)
        {
            if (refreshProcessing) return;

            refreshProcessing = true;

            using (var l1 = LockManager.Instance.WriteLock())
            {
                InvertAnimation();
            }

            refreshProcessing = false;
        }

    } // StripAnimationUC
}

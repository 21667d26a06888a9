/*
 * Drags the selected palette point of the current strip animation along the palette canvas and
 * records the edit as a command. PaletteMove checks the selection held in AppContext, snapshots
 * the animation, turns mouse X into a position kept between the neighbouring points, moves the
 * point and updates the numeric field. It then hands an AnimationChange to Execute, wrapped with
 * an AddressEdit for analog animations.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using LSS.Data;
using LSS.Data.Scenes.StripScene;
using Avalonia.Media;
using FenbeRa.GUIUtils;
using System;
using System.Linq;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Tools
{
    public partial class StripAnimationUC : ChildWidget
    {
        //////////////////////////////////////////////////
        //PALETTE
        //////////////////////////////////////////////////
        void PaletteMove(int mouseX, int mouseY, bool isRelease)
        {
            int stripIndex = AppContext.WEStrips.IndexOf(animation.StripId);
            // Nothing happens when no frame is selected or when the selected frame belongs to a
            // different strip.
            if (AppContext.SelAnimFrameAddr.FrameIndex == -1 || AppContext.SelAnimFrameAddr.CueId != stripIndex)
                return;

            // The clone is taken before the point moves and is handed to AnimationChange as the
            // previous state.
            StripAnimation oldAnim = animation.Clone();

            ColorPalette oldPalette = null;
            if (oldAnim is DigitalAnim)
            {
                DigitalAnim da = (DigitalAnim)oldAnim;
                if (AppContext.SelAnimFrameAddr.FrameIndex == -1)
                    return;

                oldPalette = da.Keyframes[AppContext.SelAnimFrameAddr.FrameIndex].PaletteChange;
            }
            else
            {
                AnalogAnim an = oldAnim as AnalogAnim;
                if (an != null)
                    oldPalette = an.Palette;
            }

            float v;
            // This tiny margin keeps the point strictly between its neighbours, so two points
            // never share a position.
            float addToVal = 0.000001f;

            Rect bounds = stripAnimPaletteCanvas.Bounds;
            if (AppContext.SelAnimPointIndex == -1)
                return;

            // For example, mouseX 150 on a 300-wide canvas gives 0.5. Values past the right edge
            // are capped at 1, and the clamp below bounds the left side.
            v = (float)mouseX / ((float)bounds.Width);
            if (v > 1)
                v = 1;

            EnhancedList<PositionedColor> points = oldPalette.Points;
            int lastPoint = points.Count;
            PositionedColor currPoint = points[AppContext.SelAnimPointIndex];
            PositionedColor first = points[0];
            PositionedColor last = points[lastPoint - 1];

            // The first point is bounded by 0 and the last by 1. Inner points are bounded by the
            // positions of their neighbours.
            PositionValue left = ReferenceEquals(currPoint, first) ? (PositionValue)0f : points[AppContext.SelAnimPointIndex - 1].GetPosition();
            PositionValue right = ReferenceEquals(currPoint, last) ? (PositionValue)1f : points[AppContext.SelAnimPointIndex + 1].GetPosition();
            v = MathF.Max(left.ToFloat() + addToVal, MathF.Min(right.ToFloat() - addToVal, v));

            currPoint.SetPosition((PositionValue)v);

            // The position is shown as a percentage, so 0.456 displays as 46.
            colorPosNumericUpDown.Value = (decimal)MathF.Round(v*100);

            if (animation is AnalogAnim && animAddr.DimmerType == AddressKind.AnalogAnimation)
            {
                SceneItem currentScene = ApplicationController.GetInstance().Context.SceneForEdit;
                // This turns the palette fraction into scene time: 0.25 with a duration of 8000
                // gives 2000.
                long currTime = (long)MathF.Round(currPoint.GetPosition().ToFloat() * currentScene.Duration);
                CompositeCommand anims = new CompositeCommand(new AnimationChange(animAddr, oldAnim, "Move palette"), new AddressEdit(currTime), true, "Select animation palette point {bestIndex}");
                Execute(anims, false);
            }
            else Execute(new AnimationChange(animAddr, oldAnim, "Move palette"), isRelease);
        }

        private void Execute(IEditCommand cmd, bool remember)
        {
            // With history saving off, the command runs as EditLibrary with remember forced on.
            // Otherwise it uses the command's own action type and the caller's flag.
            if (!saveCommandsToHistory)
            {
                ApplicationController.GetInstance().ExecuteCommand(cmd, ActionKind.EditLibrary, true, false);
            }
            else
                ApplicationController.GetInstance().ExecuteCommand(cmd, cmd.ActionType, remember, false);
        }
    }
}

/*
 * Turns pointer and spin-box input on the frames canvas and the palette canvas into undoable
 * commands that edit a strip animation. Each value-changed handler follows the same steps: take
 * the write lock, clone the current animation, change the clone, compare it with the original, and
 * pass an AnimationChange to Execute only when something changed. The pointer handlers share
 * mouseX, mouseY, mousePressed, mouseMoving, startMouseOffsetX and highlightInstance: press
 * selects by hit-testing, move either highlights or drags, and release commits the drag. The
 * refreshProcessing flag is held around every Execute, so any of these handlers that runs again
 * during that call returns at once.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using LSS.Data.Scenes.StripScene;
using FenbeRa.GUIUtils;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using System.Numerics;
using System.Xml.Linq;

namespace LSS.GUI.Tools;

public partial class StripAnimationUC : ChildWidget
{
    /// <summary>
    /// Sets the palette position of the selected keyframe from the spin box, which shows the value
    /// as a percentage.
    /// </summary>
    private void palettePosNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
    {
        // refreshProcessing is true while Execute runs, so a value change caused by the resulting
        // refresh is ignored here instead of issuing a second command.
        if (animation == null || refreshProcessing)
            return;
        // The lock is held for the whole read, clone and execute sequence, so the animation
        // compared below is the one the command replaces.
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
                return;
            // A keyframe must be selected, and it must belong to this animation's strip; otherwise
            // the index would point into another strip's keyframe list.
            int stripIndex = AppContext.WEStrips.FindIndex(animation.StripId);
            int frameStripIndex = stripIndex;
            if (AppContext.SelAnimFrameAddr.GetIndex() == -1 || AppContext.SelAnimFrameAddr.GetStripIndex() != frameStripIndex)
                return;
            DigitalAnim anim = animation as DigitalAnim;
            // The edit is made on a clone so the live animation stays unchanged until Execute
            // applies the new one as an undoable change.
            StripAnimation newAnim = anim.Clone() as StripAnimation;
            DigitalAnim newDanim = newAnim as DigitalAnim;
            Keyframe oldKeyframe = anim.Keyframes[AppContext.SelAnimFrameAddr.GetIndex()];
            Keyframe newKeyframe = newDanim.Keyframes[AppContext.SelAnimFrameAddr.GetIndex()];
            // The spin box works in percent, so a value of 35 becomes a palette position of 0.35.
            newKeyframe.MovePaletteTo((float)((float)e.NewValue / 100.0f));
            // The comparison is made after the new value is applied, so a result equal to the
            // current position issues no command and adds no undo step.
            if (oldKeyframe.GetPalettePosition() == newKeyframe.GetPalettePosition())
                return;
            // The flag is raised only around Execute, so early returns above leave it unchanged.
            refreshProcessing = true;
            Execute(new AnimationChange(animAddr, newAnim, "Change palette position"), false);
            refreshProcessing = false;
        }
    }

    /// <summary>
    /// Sets the start of the used palette range for the whole animation, so no keyframe selection
    /// is needed; 20 in the spin box becomes 0.2.
    /// </summary>
    private void startPosNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
    {
        if (animation == null || refreshProcessing)
            return;
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
                return;
            DigitalAnim anim = animation as DigitalAnim;
            DigitalAnim newAnim = anim.Clone() as DigitalAnim;
            newAnim.UsePalettePartStart = (float)((float)e.NewValue / 100.0f);
            if (anim.UsePalettePartStart == newAnim.UsePalettePartStart)
                return;
            refreshProcessing = true;
            Execute(new AnimationChange(animAddr, newAnim, "Change start position"), false);
            refreshProcessing = false;
        }
    }

    /// <summary>
    /// Same steps as the start-position handler, but for the end of the used palette range.
    /// </summary>
    private void endPosNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
    {
        if (animation == null || refreshProcessing)
            return;
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
                return;
            DigitalAnim anim = animation as DigitalAnim;
            DigitalAnim newAnim = anim.Clone() as DigitalAnim;
            newAnim.UsePalettePartEnd = (float)((float)e.NewValue / 100.0f);
            if (anim.UsePalettePartEnd == newAnim.UsePalettePartEnd)
                return;
            refreshProcessing = true;
            Execute(new AnimationChange(animAddr, newAnim, "Change end position"), false);
            refreshProcessing = false;
        }
    }

    /// <summary>
    /// Sets the brightness of the selected keyframe; a spin box value of 80 becomes 0.8, and an
    /// unchanged brightness issues no command.
    /// </summary>
    private void brightnessNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
    {
        if (animation == null || refreshProcessing)
            return;
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
                return;
            int stripIndex = AppContext.WEStrips.FindIndex(animation.StripId);
            int frameStripIndex = stripIndex;
            if (AppContext.SelAnimFrameAddr.GetIndex() == -1 || AppContext.SelAnimFrameAddr.GetStripIndex() != frameStripIndex)
                return;
            DigitalAnim anim = animation as DigitalAnim;
            Keyframe oldKeyframe = anim.Keyframes[AppContext.SelAnimFrameAddr.GetIndex()];
            DigitalAnim newAnim = anim.Clone() as DigitalAnim;
            Keyframe newKeyframe = newAnim.Keyframes[AppContext.SelAnimFrameAddr.GetIndex()];
            newKeyframe.SetBrightness((float)((float)e.NewValue / 100.0f));
            if (oldKeyframe.GetBrightness() == newKeyframe.GetBrightness())
                return;
            refreshProcessing = true;
            Execute(new AnimationChange(animAddr, newAnim, "Change brightness"), false);
            refreshProcessing = false;
        }
    }


    /// <summary>
    /// Hit-tests the frames canvas. Keyframe positions are fractions of the canvas width, so the
    /// mouse x is turned into the same 0 to 1 scale before it is compared.
    /// </summary>
    public SelInstance GetSelFrameByMouse(int mouseX, int mouseY)
    {
        float width = (float)stripAnimFramesCanvas.Bounds.Width;
        // A tolerance of 5 pixels in that scale; on a 500-pixel canvas it is 0.01, so a click at
        // x=100 (0.2) hits a keyframe between 0.19 and 0.21.
        float accur = 5.0f / width;
        float mouse = (float)mouseX / (float)width;
        DigitalAnim anim = animation as DigitalAnim;
        List<Keyframe> keyframes = anim.Keyframes;
        int minI = -1;
        float minD = +1000000000.0f;
        for (int i = 0; i < keyframes.Count; i++)
        {
            Keyframe frame = keyframes[i];
            float pos = frame.GetPosition();
            // Only keyframes inside the tolerance window count, and the closest of them wins.
            if (mouse > pos - accur && mouse < pos + accur)
            {
                float df = MathF.Abs(mouse - pos);
                if (df < minD)
                {
                    minD = df;
                    minI = i;
                }
                else if (df == minD && mouse > pos)
                {
                    // Reached on an exact tie: the later keyframe takes the pick only when it lies
                    // to the left of the mouse.
                    minD = df;
                    minI = i;
                }
            }
        }
        // The type is Frame even when nothing was hit, with index -1; callers check the index to
        // tell a miss.
        return new SelInstance(SelInstType.Frame, minI);
    }

    /// <summary>
    /// Hit-tests the palette canvas in the same way, against the points of the palette being
    /// edited.
    /// </summary>
    public SelInstance GetSelPointByMouse(int mouseX, int mouseY)
    {
        float width = (float)stripAnimPaletteCanvas.Bounds.Width;
        float accur = 5.0f / width;
        float mouse = (float)mouseX / (float)width;
        ColorPalette palette = null;
        // A digital animation edits the palette of its selected keyframe; an analog animation has
        // one palette of its own.
        if (animation is DigitalAnim)
        {
            DigitalAnim anim = animation as DigitalAnim;
            // With no keyframe selected there is no palette to test, so a digital animation
            // reports no selection.
            if (AppContext.SelAnimFrameAddr.GetIndex() == -1)
                return SelInstance.None;
            palette = anim.Keyframes[AppContext.SelAnimFrameAddr.GetIndex()].GetPalette();
        }
        else if (animation is AnalogAnim)
        {
            AnalogAnim anim = animation as AnalogAnim;
            palette = anim.Palette;
        }
        int minI = -1;
        float minD = +1000000000.0f;
        for (int i = 0; i < palette.GetPoints().Count; i++)
        {
            PositionedColor point = palette.GetPoints()[i];
            float pos = point.GetPosition().ToFloat();
            if (mouse > pos - accur && mouse < pos + accur)
            {
                float df = MathF.Abs(mouse - pos);
                if (df < minD)
                {
                    minD = df;
                    minI = i;
                }
                else if (df == minD && mouse > pos)
                {
                    minD = df;
                    minI = i;
                }
            }
        }
        // As with frames, a miss gives type Point with index -1.
        return new SelInstance(SelInstType.Point, minI);
    }

    

    /// <summary>
    /// Handles a press on the frames canvas: a right click opens the context menu, a double click
    /// inserts a keyframe, and a single click selects the keyframe under the mouse and prepares a
    /// drag.
    /// </summary>
    public void OnFramesCanvasPointerPressed(PointerPressedEventArgs mouseEvent)
    {
        DigitalAnim anim = animation as DigitalAnim;
        int stripIndex = AppContext.WEStrips.FindIndex(anim.StripId);
        Int32 y = (Int32)mouseEvent.GetPosition(stripAnimFramesCanvas).Y;
        // The vertical offset is the click's y minus the canvas height.
        if (mouseEvent.GetCurrentPoint(this).Properties.IsRightButtonPressed)
        {
            stripAnimFramesCanvas.ContextMenu.VerticalOffset = y - stripAnimFramesCanvas.Bounds.Height;
            stripAnimFramesCanvas.ContextMenu.Open();
            return;
        }
        Int32 x = (Int32)mouseEvent.GetPosition(stripAnimFramesCanvas).X;
        // A double click is handed off before the drag state is set, so it never starts a drag.
        if (mouseEvent.ClickCount == 2)
        {
            OnFramesCanvasDoubleClickEvent(x, y);
            return;
        }

        // A press that arrives while a command is running is dropped, so no drag begins.
        if (refreshProcessing)
            return;
        refreshProcessing = true;
        mouseX = x;
        mouseY = y;


        // Resets the drag state; mouseMoving stays MT_NONE until FramesMove picks a mode on the
        // first move.
        startMouseOffsetX = 0;
        mousePressed = true;
        mouseMoving = MovingType.MT_NONE;

        // A miss still selects, with index -1, so clicking empty space targets frame index -1 in
        // this strip.
        SelInstance sel = GetSelFrameByMouse(x, y);
        if (sel.type == SelInstType.Frame)
        {
            if (animAddr.animType == AddressKind.ANIMTYPE_DIGITAL)
            {
                long tm = -1;
                SceneItem scene = ApplicationController.GetInstance().Context.SceneForEdit;
                if (sel.index != -1)
                {
                    Keyframe keyframe = anim.Keyframes[sel.index];
                    // For digital addressing the selected keyframe's position is turned into a
                    // time; a keyframe at 0.25 in a scene lasting 4000 gives 1000.
                    tm = (long)MathF.Round(keyframe.GetPosition() * scene.Duration);
                }
                else
                    tm = -1;
                // The description text contains {bestIndex} exactly as written.
                Execute(new CompositeCommand(new ChangeIndexCommand(-1),
                    new CommandTarget(new FrameAddress(stripIndex, sel.index)), new AddressEdit(tm), true, "Select animation frame {bestIndex}"), false);
            }
            else
                Execute(new CompositeCommand(new ChangeIndexCommand(-1),
                    new CommandTarget(new FrameAddress(stripIndex, sel.index)), true, "Select animation frame {bestIndex}"), false);
        }
        refreshProcessing = false;
    }

    /// <summary>
    /// Without a pressed button this only updates the hover highlight; with one it drags the
    /// selected keyframe.
    /// </summary>
    public void OnFramesCanvasPointerMoved(PointerEventArgs mouseEvent)
    {
        int x = (int)mouseEvent.GetPosition(stripAnimFramesCanvas).X;
        int y = (int)mouseEvent.GetPosition(stripAnimFramesCanvas).Y;
        mouseX = x;
        mouseY = y;
        SelInstance sel = GetSelFrameByMouse(x, y);
        if (!mousePressed)
        {
            // A miss is turned into a None selection so it compares equal to the cleared
            // highlight.
            if (sel.index == -1)
                sel.type = SelInstType.None;
            // The canvas is redrawn only when the highlighted item changes, not on every move.
            if (sel != highlightInstance)
            {
                highlightInstance = sel;
                stripAnimFramesCanvas.Render();
            }
        }
        else
        {
            if (refreshProcessing)
                return;
            refreshProcessing = true;
            // Each move during a drag applies the new position at once, with isRelease false.
            FramesMove(x - startMouseOffsetX, y, false);
            refreshProcessing = false;
        }
    }

    /// <summary>
    /// Ends a drag. mousePressed is cleared first, so later moves only highlight, even when the
    /// release itself does nothing else.
    /// </summary>
    public void OnFramesCanvasPointerReleased(PointerReleasedEventArgs mouseEvent)
    {
        int x = (int)mouseEvent.GetPosition(stripAnimFramesCanvas).X;
        int y = (int)mouseEvent.GetPosition(stripAnimFramesCanvas).Y;
        mousePressed = false;
        mouseX = x;
        mouseY = y;
        // A click with no drag leaves mouseMoving at MT_NONE, so there is nothing to commit.
        if (mouseMoving == MovingType.MT_NONE)
            return;
        if (refreshProcessing)
            return;
        refreshProcessing = true;
        // The last position is applied again with isRelease true, then the drag mode is reset for
        // the next press.
        FramesMove(x - startMouseOffsetX, y, true);
        mouseMoving = MovingType.MT_NONE;
        refreshProcessing = false;
    }

    /// <summary>
    /// Inserts a new keyframe, or a new point in the selected keyframe's palette, at the
    /// double-clicked x.
    /// </summary>
    public void OnFramesCanvasDoubleClickEvent(int mouseX, int mouseY)
    {
        // The insert is made on a clone that the composite command then applies as an
        // AnimationChange.
        DigitalAnim anim = animation.Clone() as DigitalAnim;
        int stripIndex = AppContext.WEStrips.FindIndex(animation.StripId);
        var bounds = stripAnimFramesCanvas.Bounds;
        startMouseOffsetX = 0;
        Size size = bounds.Size;
        float width = (float)size.Width;
        // The y coordinate against the canvas height picks which of the two inserts is made.
        if (mouseY < (int)(float)size.Height)
        {
            // frames
            float pos = (float)mouseX / width;
            // InsertNewPalette returns the index of the new keyframe, which becomes the selected
            // frame.
            int bestIndex = anim.InsertNewPalette(pos);
            SceneItem scene = ApplicationController.GetInstance().Context.SceneForEdit;
            // Clears the target, replaces the animation, targets the new keyframe and, for digital
            // addressing, moves the time to the keyframe's position.
            Execute(new CompositeCommand(
                new CommandTarget(FrameAddress.NONE), new AnimationChange(animAddr, anim, ""),
                new CommandTarget(new FrameAddress(animAddr.Position.GetStripIndex(), bestIndex)),
                animAddr.animType == AddressKind.ANIMTYPE_DIGITAL ? new AddressEdit((long)MathF.Round(pos * scene.Duration)) : (IEditCommand)new NoOpCommand(),
                true, "Insert animation frame"), true);
        }
        else
        {
            // palette
            if (AppContext.SelAnimFrameAddr.GetIndex() == -1)
                return;
            float pos = (float)mouseX / width;
            Keyframe keyframe = anim.Keyframes[AppContext.SelAnimFrameAddr.GetIndex()];
            ColorPalette palette = keyframe.GetPalette();
            // The new point takes the colour currently chosen in the colour picker button.
            int bestIndex = palette.InsertNewPoint(pos, new ColorRGBW(colorPickerButton.ColorRGBW));
            Execute(new CompositeCommand(new ChangeIndexCommand(-1),
                new AnimationChange(animAddr, anim, ""),
                new ChangeIndexCommand(bestIndex),
       true, "Insert animation frame"), true);
        }
    }

    /// <summary>
    /// Moves the selected keyframe to the dragged x, kept strictly between its neighbours so the
    /// keyframe order cannot change.
    /// </summary>
    void FramesMove(int mouseX, int mouseY, bool isRelease)
    {
        int stripIndex = AppContext.WEStrips.FindIndex(animation.StripId);
        int frameStripIndex = stripIndex;
        // Only a keyframe selected in this animation's strip can be dragged.
        if (AppContext.SelAnimFrameAddr.GetIndex() == -1 || AppContext.SelAnimFrameAddr.GetStripIndex() != frameStripIndex)
            return;
        SceneItem scene = ApplicationController.GetInstance().Context.SceneForEdit;
        // Keeps a gap between neighbours so two keyframes never share a position.
        float minDistance = 0.000001f;
        Size size = stripAnimFramesCanvas.Bounds.Size;
        // The drag mode is chosen once, on the first move of a drag, from the y of that move.
        if (mouseMoving == MovingType.MT_NONE)
            mouseMoving = mouseY < (int)(float)size.Height ? MovingType.MT_PALETTE : MovingType.MT_NEXT_FRAMES;
        // Only the MT_PALETTE mode makes any change here.
        if (mouseMoving == MovingType.MT_PALETTE)
        {
            // move palette
            float pos = (float)mouseX / (float)size.Width;
            if (pos > 1.0f)
                pos = 1.0f;
            DigitalAnim anim = animation.Clone() as DigitalAnim;
            int count = anim.Keyframes.Count;
            Keyframe keyframe = anim.Keyframes[AppContext.SelAnimFrameAddr.GetIndex()];
            int index = AppContext.SelAnimFrameAddr.GetIndex();
            float p0;
            // The first keyframe is bounded below by 0 and the last one above by 1; the others are
            // bounded by their neighbours.
            if (index == 0)
                p0 = 0.0f;
            else
            {
                PositionValue point = anim.Keyframes[index - 1].GetPosition();
                p0 = point.ToFloat();
            }
            float p1;
            if (index == count - 1)
                p1 = 1.0f;
            else
            {
                PositionValue point = anim.Keyframes[index + 1].GetPosition();
                p1 = point.ToFloat();
            }
            // With neighbours at 0.2 and 0.5, a drag to 0.6 stops at 0.499999 and a drag to 0.1
            // stops at 0.200001.
            pos = MathF.Max(p0 + minDistance, MathF.Min(p1 - minDistance, pos));
            keyframe.MoveTo((PositionValue)pos);
            // The frame position spin box is updated as a rounded percentage while the callers
            // hold refreshProcessing.
            framePosNumericUpDown.Value = (decimal)MathF.Round(pos * 100.0f);
            // Each drag step replaces the animation and, for digital addressing, moves the time to
            // the new position; isRelease tells Execute whether this is the final step.
            Execute(new CompositeCommand(
                new AnimationChange(animAddr, anim, "Move frame"),
                animAddr.animType == AddressKind.ANIMTYPE_DIGITAL ? new AddressEdit((long)MathF.Round(pos * scene.Duration)) : (IEditCommand)new NoOpCommand(), false, ""), isRelease);
        }
    }

    /// <summary>
    /// Handles a press on the palette canvas, following the frames canvas steps but selecting a
    /// palette point, all under the write lock.
    /// </summary>
    public void OnPaletteCanvasPointerPressed(PointerPressedEventArgs mouseEvent)
    {

        using (LockManager.Instance.WriteLock())
        {
            Int32 y = (Int32)mouseEvent.GetPosition(stripAnimPaletteCanvas).Y;
            if (mouseEvent.GetCurrentPoint(this).Properties.IsRightButtonPressed)
            {
                stripAnimPaletteCanvas.ContextMenu.VerticalOffset = y - stripAnimPaletteCanvas.Bounds.Height;
                stripAnimPaletteCanvas.ContextMenu.Open();
                return;
            }
            Int32 x = (Int32)mouseEvent.GetPosition(stripAnimPaletteCanvas).X;
            if (mouseEvent.ClickCount == 2)
            {
                OnPaletteCanvasDoubleClickEvent(x, y);
                return;
            }
            if (refreshProcessing)
                return;
            refreshProcessing = true;
            mouseX = x;
            mouseY = y;
            startMouseOffsetX = 0;
            mousePressed = true;
            mouseMoving = MovingType.MT_NONE;

            // A miss selects index -1.
            SelInstance sel = GetSelPointByMouse(x, y);
            if (sel.type == SelInstType.Point)
            {
                AnalogAnim anim = animation as AnalogAnim;

                // Only an analog animation under digital addressing also moves the time to the
                // point's position; all other cases just change the selected index.
                if (anim != null && animAddr.animType == AddressKind.ANIMTYPE_DIGITAL)
                {
                    long tw = -1;
                    SceneItem scene = ApplicationController.GetInstance().Context.SceneForEdit;
                    if (sel.index != -1)
                    {
                        PositionedColor point = anim.Palette.GetPoints()[sel.index];
                        // A point at 0.5 in a scene lasting 3000 gives time 1500.
                        tw = (long)MathF.Round(point.GetPosition().ToFloat() * scene.Duration);
                    }
                    else
                        tw = -1;
                    Execute(new CompositeCommand(
                        new ChangeIndexCommand(sel.index), new AddressEdit(tw), true, "Select animation palette point {bestIndex}"), false);
                }
                else
                    Execute(new ChangeIndexCommand(sel.index), false);
            }
            refreshProcessing = false;
        }
    }

    /// <summary>
    /// Highlights the palette point under the mouse, or drags the selected point with PaletteMove
    /// while a button is held.
    /// </summary>
    public void OnPaletteCanvasPointerMoved(PointerEventArgs mouseEvent)
    {
        using (LockManager.Instance.WriteLock())
        {
            int x = (int)mouseEvent.GetPosition(stripAnimPaletteCanvas).X;
            int y = (int)mouseEvent.GetPosition(stripAnimPaletteCanvas).Y;
            mouseX = x;
            mouseY = y;
            SelInstance sel = GetSelPointByMouse(x, y);
            if (!mousePressed)
            {
                // A miss becomes None so it matches the cleared highlight and no redraw happens.
                if (sel.index == -1)
                    sel.type = SelInstType.None;
                if (sel != highlightInstance)
                {
                    highlightInstance = sel;
                    stripAnimPaletteCanvas.Render();
                }
            }
            else
            {
                if (refreshProcessing)
                    return;
                refreshProcessing = true;
                // Drag steps are passed with isRelease false.
                PaletteMove(x - startMouseOffsetX, y, false);
                refreshProcessing = false;
            }
        }
    }

    /// <summary>
    /// Commits a palette drag; a press without movement leaves mouseMoving at MT_NONE and returns.
    /// </summary>
    public void OnPaletteCanvasPointerReleased(PointerReleasedEventArgs mouseEvent)
    {
        using (LockManager.Instance.WriteLock())
        {
            Int32 x = (Int32)mouseEvent.GetPosition(stripAnimPaletteCanvas).X;
            Int32 y = (Int32)mouseEvent.GetPosition(stripAnimPaletteCanvas).Y;
            mousePressed = false;
            mouseX = x;
            mouseY = y;
            if (mouseMoving == MovingType.MT_NONE)
                return;
            if (refreshProcessing)
                return;
            refreshProcessing = true;
            // The final position is applied with isRelease true, then the drag mode is reset.
            PaletteMove(x - startMouseOffsetX, y, true);
            mouseMoving = MovingType.MT_NONE;
            refreshProcessing = false;
        }
    }

    /// <summary>
    /// Records that the pointer is over the frames canvas and gives that canvas keyboard focus.
    /// </summary>
    private void OnFramesCanvasPointerEnter(object sender, PointerEventArgs e)
    {
        framesCanvasFocused = true;
        stripAnimFramesCanvas.Focus();
    }

    /// <summary>
    /// Leaving clears the highlight and redraws so no item stays highlighted.
    /// </summary>
    private void OnFramesCanvasPointerLeave(object sender, PointerEventArgs e)
    {
        framesCanvasFocused = false;
        highlightInstance = SelInstance.None;
        stripAnimFramesCanvas.Render();
    }

    /// <summary>
    /// Records that the pointer is over the palette canvas; focus is given to the frames canvas.
    /// </summary>
    private void OnPaletteCanvasPointerEnter(object sender, PointerEventArgs e)
    {
        paletteCanvasFocused = true;
        stripAnimFramesCanvas.Focus();
    }

    /// <summary>
    /// Same steps as leaving the frames canvas, for the palette canvas.
    /// </summary>
    private void OnPaletteCanvasPointerLeave(object sender, PointerEventArgs e)
    {
        paletteCanvasFocused = false;
        highlightInstance = SelInstance.None;
        stripAnimPaletteCanvas.Render();
    }

    /// <summary>
    /// Inserts a palette point at the double-clicked x, into the selected keyframe's palette for a
    /// digital animation or the single palette for an analog one.
    /// </summary>
    public void OnPaletteCanvasDoubleClickEvent(int mouseX, int mouseY)
    {
        int stripIndex = AppContext.WEStrips.FindIndex(animation.StripId);
        // The selection must belong to this animation's strip.
        if (AppContext.SelAnimFrameAddr.GetStripIndex() != stripIndex)
            return;
        // The palette is taken from the clone, so the insert changes only the copy that the
        // command applies.
        StripAnimation anim = animation.Clone();
        ColorPalette palette = null;
        DigitalAnim danim = anim as DigitalAnim;
        if (danim != null)
        {
            if (AppContext.SelAnimFrameAddr.GetIndex() == -1)
                return;
            else
                palette = danim.Keyframes[AppContext.SelAnimFrameAddr.GetIndex()].GetPalette();
        }
        else
        {
            AnalogAnim aanim = anim as AnalogAnim;
            if (aanim != null)
                palette = aanim.Palette;
        }
        var bounds1 = stripAnimPaletteCanvas.Bounds;
        startMouseOffsetX = 0;
        Size size1 = bounds1.Size;
        float width1 = (float)size1.Width;
        float pos = (float)mouseX / width1;
        // InsertNewPoint returns the new point's index, which becomes the selected point.
        int bestIndex = palette.InsertNewPoint(pos, new ColorRGBW(colorPickerButton.ColorRGBW));
        // As with a press, an analog animation under digital addressing also moves the time to the
        // new point.
        if (animation is AnalogAnim && animAddr.animType == AddressKind.ANIMTYPE_DIGITAL)
        {
            long tw = -1;
            SceneItem scene = ApplicationController.GetInstance().Context.SceneForEdit;
            if (bestIndex != -1)
            {
                PositionedColor point = palette.GetPoints()[bestIndex];
                // The time is the new point's position times the scene duration, rounded.
                tw = (long)MathF.Round(point.GetPosition().ToFloat() * scene.Duration);
            }
            else
                tw = -1;
            // Clears the selection, replaces the animation, selects the new point and sets the
            // time, all as one undoable step.
            Execute(new CompositeCommand(new ChangeIndexCommand(-1),
                new AnimationChange(animAddr, anim, ""),
                new ChangeIndexCommand(bestIndex),
                new AddressEdit(tw),
                true, "Insert animation palette point"), false);
        }
        else
            Execute(new CompositeCommand(new ChangeIndexCommand(-1),
                new AnimationChange(animAddr, anim, ""),
                new ChangeIndexCommand(bestIndex),
                true, "Insert animation palette point"), false);
    }
}

/*
 * Edits a strip animation from this control: cutting, copying, pasting and deleting palette
 * points, changing keyframe transition, repeat and position, the time offset and point colors, and
 * inverting the animation. Nearly every edit takes LockManager's write lock, clones the current
 * animation, changes the clone and submits it through Execute as an AnimationChange, often inside
 * a CompositeCommand that first clears the selected point with ChangeIndexCommand(-1). The
 * refreshProcessing flag is shared by all handlers: they return while it is set, and set it around
 * their own edits so that control updates caused by Execute do not produce new commands. Cut, copy
 * and paste share s_copiedPalettePoint, and the picker handlers share origAnim, which is captured
 * when a picker button is clicked and is used when its changes are discarded.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using LSS.Data.Scenes.StripScene;
using FenbeRa.GUIUtils;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using System;

namespace LSS.GUI.Tools
{
    public partial class StripAnimationUC : ChildWidget
    {
        /// <summary>
        /// Captures the selected palette point into s_copiedPalettePoint, then removes it from a
        /// clone of the animation and submits the clone. The palette comes from the active keyframe
        /// of a DigitalAnim, or from the single Palette of an AnalogAnim.
        /// </summary>
        public void OnCutPoint()
        {
            var wes = AppContext.WEStrips;

            // The selected frame address must have an active index and must belong to the strip
            // shown here. Otherwise the selection refers to another strip, and the indices used
            // below would point into the wrong animation.
            if (AppContext.SelAnimFrameAddr.GetActiveIndex() == -1 || AppContext.SelAnimFrameAddr.GetActiveStripIndex() != wes.IndexOfScene(animation.StripId))
                return;

            if(AppContext.SelAnimPointIndex == -1 )
                return;


                // The flag is set before the edit and cleared after it, so any handler triggered
                // while Execute refreshes the controls returns early instead of issuing a nested
                // command.
                if (refreshProcessing)
                    return;
            refreshProcessing = true;

            using (LockManager.Instance.WriteLock())
            {
                // The change is made on a clone, so the shown animation stays as it is until
                // AnimationChange replaces it through Execute.
                var newAnim = animation.Clone();

                ColorPalette pal = null;

                if (newAnim is DigitalAnim)
                {
                    var digitalAnim = newAnim as DigitalAnim;

                    pal = digitalAnim.Keyframes[AppContext.SelAnimFrameAddr.GetActiveIndex()].GetPalette();


                }
                else if (newAnim is AnalogAnim)
                {
                    var analogAnim = newAnim as AnalogAnim;

                    pal = analogAnim.Palette;
                }


                // The point's settings are taken before RemoveAt, because afterwards the selected
                // index no longer refers to this point.
                s_copiedPalettePoint = pal.GetPoints()[AppContext.SelAnimPointIndex].CloneSettings();

                // remove point
                pal.GetPoints().RemoveAt(AppContext.SelAnimPointIndex);

                // With the selected point gone the picker has nothing to edit, so it is disabled
                // and set to black.
                colorPickerButton.IsEnabled = false;

                    colorPickerButton.ColorRGBW = ColorRGBWs.Black;

                // ChangeIndexCommand(-1) runs before the animation change, which clears the
                // selected point index that would be stale after the removal.
                Execute(new CompositeCommand(
                    new ChangeIndexCommand(-1),
                    new AnimationChange(animAddr, newAnim, ""),
                    true, "Cut animation point"), true);




            }


            refreshProcessing = false;
        }

        public void OnCopyPointClick(object sender, RoutedEventArgs e)
        {
            OnCopyPoint();
        }

        /// <summary>
        /// Uses the same guards as cutting, but reads from the live animation rather than a clone,
        /// because nothing is changed and no command is issued.
        /// </summary>
        public void OnCopyPoint()
        {
            var wes = AppContext.WEStrips;

            if (AppContext.SelAnimFrameAddr.GetActiveIndex() == -1 || AppContext.SelAnimFrameAddr.GetActiveStripIndex() != wes.IndexOfScene(animation.StripId))
                return;

            if (AppContext.SelAnimPointIndex == -1)
                return;


            if (refreshProcessing)
                return;
            refreshProcessing = true;

            using (LockManager.Instance.WriteLock())
            {

                ColorPalette pal = null;

                if (animation is DigitalAnim)
                {
                    var digitalAnim = animation as DigitalAnim;

                    pal = digitalAnim.Keyframes[AppContext.SelAnimFrameAddr.GetActiveIndex()].GetPalette();
                }
                else if (animation is AnalogAnim)
                {
                    var analogAnim = animation as AnalogAnim;

                    pal = analogAnim.Palette;
                }


                s_copiedPalettePoint = pal.GetPoints()[AppContext.SelAnimPointIndex].CloneSettings();
            }


            refreshProcessing = false;
        }

        public void OnPastePointClick(object sender, RoutedEventArgs e)
        {
            OnPastePoint();
        }

        /// <summary>
        /// Inserts the copied point at the mouse's horizontal position over the palette canvas.
        /// Unlike cut and copy, it does not check the selected frame address; for a DigitalAnim the
        /// active keyframe index is used directly.
        /// </summary>
        public void OnPastePoint()
        {
            if (refreshProcessing)
                return;
            refreshProcessing = true;

            using (LockManager.Instance.WriteLock())
            {

                var bounds = stripAnimPaletteCanvas.Bounds;

                startMouseOffsetX = 0;

                var w = (int)bounds.Width;

                // Until a point has been cut or copied, nothing is pasted and the method only
                // releases the flag.
                if (s_copiedPalettePoint != null)
                {
                    var newAnim = animation.Clone();

                    // The position is the fraction of the canvas width, e.g. mouseX 150 on a
                    // canvas 600 wide gives 0.25.
                    float newPos = ((float)mouseX / w);

                    ColorPalette pal = null;

                    if (newAnim is DigitalAnim)
                    {
                        var digitalAnim = newAnim as DigitalAnim;

                        pal = digitalAnim.Keyframes[AppContext.SelAnimFrameAddr.GetActiveIndex()].GetPalette();
                    }
                    else if (newAnim is AnalogAnim)
                    {
                        var analogAnim = newAnim as AnalogAnim;

                        pal = analogAnim.Palette;
                    }

                    // The copied point is moved to the clicked position before it is inserted.
                    s_copiedPalettePoint.SetPosition((PositionValue)newPos);

                    // SafeInsert returns the index where the point landed, and the command later
                    // selects that index through ChangeIndexCommand(index).
                    int index = pal.SafeInsert(s_copiedPalettePoint);

                    // For an analog animation addressed by time, the address also moves to the
                    // time that matches the pasted point. For example, 0.25 with a scene Duration
                    // of 8000 gives 2000.
                    if (animation is AnalogAnim && animAddr.Kind == AddressKind.Time)
                    {
                        var scene = ApplicationController.GetInstance().Context.SceneForEdit;

                        var newTimeDouble = (long)MathF.Round(newPos * scene.Duration);

                        // Order of steps: clear the selection, replace the animation, select the
                        // inserted point, then move the time address.
                        Execute(new CompositeCommand(
                                new ChangeIndexCommand(-1),
                                new AnimationChange(animAddr, newAnim, ""),
                                new ChangeIndexCommand(index),
                                new AddressEdit(newTimeDouble),
                                true,
                                "Paste animation point"), true);


                    }
                    else
                    {

                        Execute(new CompositeCommand(
                                new ChangeIndexCommand(-1),
                                new AnimationChange(animAddr, newAnim, ""),
                                new ChangeIndexCommand(index),
                                true,
                                "Paste animation point"), true);
                    }
                }



            }

            refreshProcessing = false;
        }

        public void OnDeletePointClick(object sender, RoutedEventArgs e)
        {
            OnDeletePoint();
        }

        /// <summary>
        /// Same as cutting, except that the removed point is discarded and s_copiedPalettePoint is
        /// left unchanged.
        /// </summary>
        public void OnDeletePoint()
        {
            var wes = AppContext.WEStrips;

            if (AppContext.SelAnimFrameAddr.GetActiveIndex() == -1 || AppContext.SelAnimFrameAddr.GetActiveStripIndex() != wes.IndexOfScene(animation.StripId))
                return;

            if (AppContext.SelAnimPointIndex == -1)
                return;

            if (refreshProcessing)
                return;
            refreshProcessing = true;

            // The canvas highlight is reset before the point list changes.
            highlightInstance = SelInstance.None;


            using (LockManager.Instance.WriteLock())
            {
                var newAnim = animation.Clone();

                ColorPalette pal = null;

                if (newAnim is DigitalAnim)
                {
                    var digitalAnim = newAnim as DigitalAnim;

                    pal = digitalAnim.Keyframes[AppContext.SelAnimFrameAddr.GetActiveIndex()].GetPalette();
                }
                else if (newAnim is AnalogAnim)
                {
                    var analogAnim = newAnim as AnalogAnim;

                    pal = analogAnim.Palette;
                }

                // remove point

                pal.GetPoints().RemoveAt(AppContext.SelAnimPointIndex);

                colorPickerButton.IsEnabled = false;

                    colorPickerButton.ColorRGBW = ColorRGBWs.Black;


                Execute(new CompositeCommand(
                    new ChangeIndexCommand(-1),
                    new AnimationChange(animAddr, newAnim, ""),
                    true, "Delete animation point"), true);
            }


            refreshProcessing = false;
        }


        /// <summary>
        /// Works only on a DigitalAnim, since the animation is cast to one. The combo's
        /// SelectedIndex is compared with and cast to Keyframe.TransitionType, so the item order
        /// must match the enum values.
        /// </summary>
        private void transisionComboBox_SelectionChanged(object sender, Avalonia.Controls.SelectionChangedEventArgs e)
        {
            var wes = AppContext.WEStrips;

            if (AppContext.SelAnimFrameAddr.GetActiveIndex() == -1 || AppContext.SelAnimFrameAddr.GetActiveStripIndex() != wes.IndexOfScene(animation.StripId))
                return;

            if (refreshProcessing)
                return;
            refreshProcessing = true;

            highlightInstance = SelInstance.None;


            using (LockManager.Instance.WriteLock())
            {
                // If a command is already executing, for example during undo or redo replay, the
                // control change it causes is not turned into a new command.
                if(ApplicationController.GetInstance().CommandIsProcessing)
                {
                    refreshProcessing = false;
                    return;
                }

                var digitalAnim = animation as DigitalAnim;

                // A command is issued only when the transition actually differs, so selecting the
                // current value again produces nothing.
                if ((int)digitalAnim.Keyframes[AppContext.SelAnimFrameAddr.GetActiveIndex()].GetTransitionType() != transisionComboBox.SelectedIndex)
                {
                    var newAnim = animation.Clone() as DigitalAnim;

                    Keyframe a = newAnim.Keyframes[AppContext.SelAnimFrameAddr.GetActiveIndex()];

                    a.SetTransitionType((Keyframe.TransitionType)transisionComboBox.SelectedIndex);

                    // Transition types other than the three named ones get an empty command name.
                    string cmdName = "";

                    if (a.GetTransitionType() == Keyframe.TransitionType.Fade)
                        cmdName = "Set transition fade";
                    else
                    if (a.GetTransitionType() == Keyframe.TransitionType.Constant)
                        cmdName = "Set transition Constant";
                    else
                    if (a.GetTransitionType() == Keyframe.TransitionType.Morph)
                        cmdName = "Set transition Morph";

                    Execute(new AnimationChange(animAddr, newAnim, cmdName), false);
                }
            }


            refreshProcessing = false;
        }

        /// <summary>
        /// The spinner shows percent, so 25 becomes a TimeOffset of 0.25.
        /// </summary>
        private void timeOffsetNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            if (animation == null)
                return;

            if (refreshProcessing)
                return;

            using (LockManager.Instance.WriteLock())
            {
                if(ApplicationController.GetInstance().CommandIsProcessing)
                    return;
                
                StripAnimation anim = animation.Clone();

                anim.TimeOffset = (PositionValue)((double)e.NewValue.Value / 100.0);

                // Returns without a command when the converted offset equals the current one, e.g.
                // when the control is refreshed to the existing value.
                if (animation.TimeOffset == anim.TimeOffset)
                    return;

                                              
                refreshProcessing = true;

                Execute(new AnimationChange(animAddr, anim, "Set timeoffset"), false);

                
                refreshProcessing = false;
            }
        }

        /// <summary>
        /// Reverses the animation. The analog branch inverts the clone, then targets frame 0 of the
        /// strip before the time edit. The digital branch also inverts every keyframe palette. For
        /// time-addressed animations both branches add AddressEdit(-1L); otherwise a NoOpCommand
        /// takes its place in the composite.
        /// </summary>
        private void InvertDirection()
        {
            if (animation.IsAnalog)
            {
                var origAnim = ((StripAnimation)animation.Clone()) as AnalogAnim;

                origAnim.InvertAnimation();

                IEditCommand timeEdit;

                if (animAddr.Kind == AddressKind.Time)
                    timeEdit = new AddressEdit(-1L);
                else
                    timeEdit = new NoOpCommand();

                Execute(
                    new CompositeCommand(
                    new ChangeIndexCommand(-1),
                    new CommandTarget(FrameAddress.Empty),
                    new AnimationChange(animAddr, origAnim, ""),
                    new CommandTarget(new FrameAddress(animAddr.Position.GetStripIndex(), 0)),
                    timeEdit, true, "Invert animation"), true);

                // Returning here keeps the digital branch below from running for analog
                // animations.
                return;
            }

            var digital = ((StripAnimation)animation.Clone()) as DigitalAnim;

            digital.InvertAnimation();

            // Each keyframe's palette is inverted on top of the animation-level inversion.
            foreach (var keyFrame in digital.Keyframes)
                keyFrame.GetPalette().Invert();

            IEditCommand digitalTimeEdit;

            if (animAddr.Kind == AddressKind.Time)
                digitalTimeEdit = new AddressEdit(-1L);
            else
                digitalTimeEdit = new NoOpCommand();

            Execute(
                new CompositeCommand(
                new ChangeIndexCommand(-1),
                new CommandTarget(FrameAddress.Empty),
                new AnimationChange(animAddr, digital, ""),
                digitalTimeEdit, true, "Invert direction"), true);
        }


        /// <summary>
        /// Applies to a DigitalAnim only. Unlike the digital branch of InvertDirection, it leaves
        /// keyframe palettes and the address untouched.
        /// </summary>
        private void InvertAnimation()
        {

            var origAnim = animation as DigitalAnim;

            var digital = ((StripAnimation)origAnim.Clone()) as DigitalAnim;

            digital.InvertAnimation();

            Execute(
                new CompositeCommand(
                        new ChangeIndexCommand(-1),
                        new AnimationChange(animAddr, digital, ""),
                        true, "Invert animation"), true);
        }




        /// <summary>
        /// Keeps a clone of the animation taken when the picker opens, which discarding may copy
        /// back.
        /// </summary>
        private void colorPickerButton_OnClick(object? sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {

                origAnim = animation.Clone();
            }
        }

        /// <summary>
        /// Sets the picker's color on the selected point of a clone and submits it as "Set color".
        /// Each color change issues its own command.
        /// </summary>
        private void colorPickerButton_ColorChanged(object? sender, RoutedEventArgs e)
        {
            if (refreshProcessing)
                return;

            var wes = AppContext.WEStrips;

            if (AppContext.SelAnimFrameAddr.GetActiveIndex() == -1 || AppContext.SelAnimFrameAddr.GetActiveStripIndex() != wes.IndexOfScene(animation.StripId))
                return;

            if (AppContext.SelAnimPointIndex == -1)
                return;

            using (LockManager.Instance.WriteLock())
            {
                if(ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                // A new ColorRGBW is built from the picker's value, and that is the color stored
                // on the point.
                ColorRGBW col = new ColorRGBW(colorPickerButton.ColorRGBW);

                refreshProcessing = true;


                var newAnim = animation.Clone();

                ColorPalette pal = null;

                if (newAnim is DigitalAnim)
                {
                    var digitalAnim = newAnim as DigitalAnim;

                    pal = digitalAnim.Keyframes[AppContext.SelAnimFrameAddr.GetActiveIndex()].GetPalette();
                }
                else if (newAnim is AnalogAnim)
                {
                    var analogAnim = newAnim as AnalogAnim;

                    pal = analogAnim.Palette;
                }

                PositionedColor pt = pal.GetPoints()[AppContext.SelAnimPointIndex];

                pt.SetColor(col);

                
                Execute(new AnimationChange(animAddr, newAnim, "Set color"), false);


                refreshProcessing = false;
            }
        }

        /// <summary>
        /// When the address has a strip position or a video element, the most recent command is
        /// undone and removed from the history, so the discarded color leaves no redo entry.
        /// Otherwise, for animations not addressed by time, origAnim's data is copied straight
        /// back. UpdateControls then shows the result.
        /// </summary>
        private void colorPickerButton_DiscardChanges(object? sender, RoutedEventArgs e)
        {
            if (refreshProcessing)
                return;

            using (LockManager.Instance.WriteLock())
            {
                if(animAddr.Position != StripPosition.Empty || animAddr.VideoElement != VideoElementRef.Unset)
                {
                    WindowContext.Undo();
                    WindowContext.RemoveLastCommand();
                }
                
                else            
                if (animAddr.Kind != AddressKind.Time)
                {
                    animation.CopyDataFrom(origAnim);
                }
                UpdateControls();
            }
        }



        /// <summary>
        /// Moves the selected palette point while keeping it strictly between its neighbours, so
        /// the list order stays valid without re-sorting.
        /// </summary>
        private void colorPosNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            if (animation == null)
                return;

            if (refreshProcessing)
                return;


            using (LockManager.Instance.WriteLock())
            {
                if(ApplicationController.GetInstance().CommandIsProcessing)
                    return;


                // set color position and re-sort list
                var wes = AppContext.WEStrips;

                int animIndex = wes.IndexOfScene(animation.StripId);


                if (AppContext.SelAnimFrameAddr.GetActiveIndex() == -1 || AppContext.SelAnimFrameAddr.GetActiveStripIndex() != animIndex)
                    return;

                refreshProcessing = true;


                var newAnim = animation.Clone();

                ColorPalette pal = null;

                if (newAnim is DigitalAnim)
                {
                    var digitalAnim = newAnim as DigitalAnim;

                    pal = digitalAnim.Keyframes[AppContext.SelAnimFrameAddr.GetActiveIndex()].GetPalette();
                }
                else if (newAnim is AnalogAnim)
                {
                    var analogAnim = newAnim as AnalogAnim;

                    pal = analogAnim.Palette;
                }


                float epsilon = 0.000001f;

                float pos = ((float)colorPosNumericUpDown.Value.Value / 100.0f);

                var pts = pal.GetPoints();

                // clamp
                int colorCount = pts.Count;

                var selPt = pts[AppContext.SelAnimPointIndex];

                var firstPt = pts[0];
                var lastPt = pts[colorCount - 1];


                // The neighbour bounds are 0 for the first point and 1 for the last; the checks
                // compare object identity with the list ends.
                var pt1 = (object)selPt == (object)firstPt ? (PositionValue)0.0f : pts[AppContext.SelAnimPointIndex - 1].GetPosition();
                var pt2 = (object)selPt == (object)lastPt ? (PositionValue)1.0f : pts[AppContext.SelAnimPointIndex + 1].GetPosition();


                // Clamp example: with neighbours at 0.2 and 0.5, an input of 60 gives 0.6, then
                // min(0.499999, 0.6) = 0.499999, and max(0.200001, 0.499999) keeps 0.499999.
                pos = MathF.Max(pt1.ToFloat() + epsilon, MathF.Min(pt2.ToFloat() - epsilon, pos));

                selPt.SetPosition((PositionValue)pos);


                Execute(new AnimationChange(animAddr, newAnim, "Set palette position"), false);
                
                refreshProcessing = false;
            }
        }

        /// <summary>
        /// Sets the repeat count of the active keyframe of a DigitalAnim from the spinner value.
        /// </summary>
        private void repeatNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            if (animation == null)
                return;

            if (refreshProcessing)
                return;


            using (LockManager.Instance.WriteLock())
            {
                if(ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                var wes = AppContext.WEStrips;

                int animIndex = wes.IndexOfScene(animation.StripId);


                if (AppContext.SelAnimFrameAddr.GetActiveIndex() == -1 || AppContext.SelAnimFrameAddr.GetActiveStripIndex() != animIndex)
                    return;

                var digitalAnim = animation as DigitalAnim;

                var originalFrame = digitalAnim.Keyframes[AppContext.SelAnimFrameAddr.GetActiveIndex()];

                var newAnim = animation.Clone() as DigitalAnim;

                Keyframe frame = newAnim.Keyframes[AppContext.SelAnimFrameAddr.GetActiveIndex()];

                
                float repeatValue = (float)e.NewValue.Value;

                frame.SetRepeatCount(repeatValue);

                // The comparison uses what the frame reports after SetRepeatCount rather than the
                // raw input. An unchanged value issues no command.
                if(originalFrame.GetRepeatCount() == frame.GetRepeatCount())
                    return;

                refreshProcessing = true;

    


                Execute(new AnimationChange(animAddr, newAnim, "Set repeat"), false);

                refreshProcessing = false;
            }

        }

        /// <summary>
        /// Captures origAnim for the recolor-all picker, in the same way as the single color
        /// picker.
        /// </summary>
        private void recolorAllPickerButton_OnClick(object? sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {

                origAnim = animation.Clone();
            }
        }

        /// <summary>
        /// Follows the same rules as discarding the single picker: undo and remove the last command
        /// when the address has a position or video element, otherwise restore from origAnim unless
        /// the address is time-based.
        /// </summary>
        private void recolorAllPickerButton_DiscardChanges(object? sender, RoutedEventArgs e)
        {
            if (refreshProcessing)
                return;

            using (LockManager.Instance.WriteLock())
            {
                if(animAddr.Position != StripPosition.Empty || animAddr.VideoElement != VideoElementRef.Unset)
                {
                    WindowContext.Undo();
                    WindowContext.RemoveLastCommand();
                }
                else                
                if (animAddr.Kind != AddressKind.Time)
                {
                    animation.CopyDataFrom(origAnim);
                }

                UpdateControls();
            }

        }

        /// <summary>
        /// Moves the active keyframe's time code, clamped strictly between the neighbouring
        /// keyframes by index. The first keyframe is bounded by 0 and the last by 1.
        /// </summary>
        private void framePosNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            if (animation == null)
                return;

            if (refreshProcessing)
                return;


            using (LockManager.Instance.WriteLock())
            {
                if(ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                // set position and re-sort list
                var wes = AppContext.WEStrips;

                int animIndex = wes.IndexOfScene(animation.StripId);


                if (AppContext.SelAnimFrameAddr.GetActiveIndex() == -1 || AppContext.SelAnimFrameAddr.GetActiveStripIndex() != animIndex)
                    return;

                var digitalAnim = animation as DigitalAnim;

                var originalFrame = digitalAnim.Keyframes[AppContext.SelAnimFrameAddr.GetActiveIndex()];

                var newAnim = digitalAnim.Clone() as DigitalAnim;
                EnhancedList<Keyframe> frames = newAnim.Keyframes;                

                Keyframe frame = frames[AppContext.SelAnimFrameAddr.GetActiveIndex()];


                float epsilon = 0.000001f;

                float pos = (float)e.NewValue.Value / 100.0f;

                int keyframeCount = frames.Count;

                int selectedIndex = AppContext.SelAnimFrameAddr.GetActiveIndex();

                // clamp
                var f1 = selectedIndex == 0 ? 0.0f : frames[selectedIndex - 1].GetTimeCode().ToFloat();
                // Example: with neighbours at 0.3 and 0.7, an input of 10 gives 0.1 and is raised
                // to 0.300001.
                var f2 = selectedIndex == keyframeCount - 1 ? 1.0f : frames[selectedIndex + 1].GetTimeCode().ToFloat();

                pos = MathF.Max(f1 + epsilon, MathF.Min(f2 - epsilon, pos));

                frame.SetTimeCode((PositionValue)pos);

                // Compared after clamping, so an input clamped back to the current time code
                // issues no command.
                if(originalFrame.GetTimeCode() == frame.GetTimeCode())
                    return;



                refreshProcessing = true;

                Execute(new AnimationChange(animAddr, newAnim, "Change frame position"), false);

                refreshProcessing = false;
            }
        }
    }
}

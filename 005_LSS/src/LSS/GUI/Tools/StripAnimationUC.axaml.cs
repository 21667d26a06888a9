/*
 * Edits a strip animation: it holds the current animation, copies its values into numeric inputs,
 * a transition selector and colour buttons, and repaints a frames canvas and a palette canvas.
 * Setting Animation under the write lock records the animation's address, makes it the DataContext
 * and calls UpdateControls, which picks an analog or digital path by the animation's runtime type.
 * Both paths enable per-frame and per-point inputs only when the shared selection
 * (SelAnimFrameAddr, SelAnimPointIndex) points into this animation's strip. They show stored 0–1
 * fractions as percentages and finish by rendering the canvases. Both canvases get this control as
 * ParentUC in the constructor, and DrawFrames paints the frames background before drawing the
 * animation.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using LSS.Data.Scenes.StripScene;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using SkiaSharp;
using System;
using System.Linq;
using System.Numerics;

namespace LSS.GUI.Tools
{
	public partial class StripAnimationUC : ChildWidget
	{
		/// <summary>
		/// Height of the band left above the frames background: DrawFrames starts its black
		/// rectangle at y = arrowH, so with 10 the top 10 units stay unpainted.
		/// </summary>
		public float arrowH = 10.0f;
		StripAnimation? origAnim = null;
		/// <summary>
		/// Focus flags for the two canvases; IsAnyFrameFocused is true when either one is set.
		/// </summary>
		bool framesCanvasFocused = false;
		bool paletteCanvasFocused = false;
		bool mousePressed = false;
		/// <summary>
		/// Current drag kind; Init and Uninit reset it to MT_NONE together with mousePressed.
		/// </summary>
		MovingType mouseMoving = MovingType.MT_NONE;
		int startMouseOffsetX = 0;
		int mouseX = 0;
		int mouseY = 0;
		bool refreshProcessing = false;

		SelInstance highlightInstance = SelInstance.None;

		bool saveCommandsToHistory = false;
		float pointControlWidth = 10.0f;

        SKColor NotSelColor = SKColors.Gray;
		SKColor SelColor = SKColors.Red;
		SKColor HighlightColor = new SKColor(255, 64, 64);

		static Action<object>? NavigationHandler;

		/// <summary>
		/// The setter goes through Animation under the write lock, so a binding gets the same
		/// address lookup, DataContext swap and control refresh as code that sets Animation
		/// directly.
		/// </summary>
		public static readonly DirectProperty<StripAnimationUC, StripAnimation?> AnimationProperty =
			AvaloniaProperty.RegisterDirect<StripAnimationUC, StripAnimation?>(nameof(StripAnimation),
				o => o.Animation,
				(o, v) =>
				{
					using (LockManager.Instance.WriteLock())
					{
						o.Animation = v;
					}
				},
				defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

		/// <summary>
		/// The setter takes the write lock and then assigns SaveCommandsToHistory, which raises the
		/// change.
		/// </summary>
		public static readonly DirectProperty<StripAnimationUC, bool> SaveCommandsToHistoryProperty =
			AvaloniaProperty.RegisterDirect<StripAnimationUC, bool>(nameof(Boolean),
				o => o.SaveCommandsToHistory,
				(o, v) =>
				{
					using (LockManager.Instance.WriteLock())
					{
						o.SaveCommandsToHistory = v;
					}
				},
				defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        StripAnimation? animation;
        public StripAnimation? Animation
		{
			get => animation;
			set
			{
				// The address lookup, the raise and the control refresh all run inside one write
				// lock, so they work on the same animation.
				using (LockManager.Instance.WriteLock())
				{
					// The address is taken from the incoming value before that value is stored.
					animAddr = ApplicationController.GetInstance().Context.GetAddress(value);

                    SetAndRaise(AnimationProperty, ref animation, value);

					// Makes the animation the DataContext so the control's bindings resolve
					// against it.
					DataContext = animation;

					UpdateControls();
                }
            }
		}

        /// <summary>
        /// Address of the current animation, recomputed on every Animation assignment; it stays
        /// Empty until the first one.
        /// </summary>
        AnimationAddress animAddr = AnimationAddress.Empty;
		public bool SaveCommandsToHistory
		{
			get => saveCommandsToHistory;
			set => SetAndRaise(SaveCommandsToHistoryProperty, ref saveCommandsToHistory, value);
		}
		public bool IsAnyFrameFocused
		{
			get
			{
				if (framesCanvasFocused)
					return true;
				return paletteCanvasFocused;
			}
		}
		/// <summary>
		/// ParentUC is set on both canvases before UpdateControls triggers their first Render. With
		/// no animation yet, UpdateControls takes its null path and disables every input.
		/// </summary>
		public StripAnimationUC()
		{
			InitializeComponent(true);
			stripAnimFramesCanvas.ParentUC = this;
			stripAnimPaletteCanvas.ParentUC = this;
			Init();
			UpdateControls();
		}
		/// <summary>
		/// Resets pointer and highlight state and disables four inputs; UpdateControls then sets
		/// their final state.
		/// </summary>
		void Init()
		{
			startMouseOffsetX = 0;

			mousePressed = false;
			mouseMoving = MovingType.MT_NONE;
			refreshProcessing = false;

			mouseX = 0;
			mouseY = 0;

			highlightInstance = SelInstance.None;

			colorPickerButton.IsEnabled = false;
			repeatNumericUpDown.IsEnabled = false;
			palettePosNumericUpDown.IsEnabled = false;
			brightnessNumericUpDown.IsEnabled = false;
		}
		/// <summary>
		/// Clears only pointer state; control enablement and the highlight are left as they are.
		/// </summary>
		void Uninit()
		{
			mousePressed = false;
			mouseMoving = MovingType.MT_NONE;
			refreshProcessing = false;

			mouseX = 0;
			mouseY = 0;
		}
		
		/// <summary>
		/// These are static, so a copied keyframe or palette point is shared by every instance of
		/// this control until StaticInit clears it.
		/// </summary>
		static Keyframe? s_copiedPalette = null;
        static PositionedColor? s_copiedPalettePoint = null;

        /// <summary>
        /// This is an instance method, but it clears the static copy buffers for all instances.
        /// </summary>
        public void StaticInit()
		{
            s_copiedPalette = null;
            s_copiedPalettePoint = null;
        }
		void OnContextMenuOpening(object sender, RoutedEventArgs e)
		{
		}
		/// <summary>
		/// Dispatches on runtime type. An animation that is neither AnalogAnim nor DigitalAnim
		/// leaves the inputs untouched and triggers no render.
		/// </summary>
		public void UpdateControls()
		{
			// With nothing loaded, every input is disabled and both canvases are still rendered.
			if (animation == null)
			{
				startPosNumericUpDown.IsEnabled = false;
				endPosNumericUpDown.IsEnabled = false;
				framePosNumericUpDown.IsEnabled = false;
				colorPosNumericUpDown.IsEnabled = false;
				colorPickerButton.IsEnabled = false;
				transisionComboBox.IsEnabled = false;
				repeatNumericUpDown.IsEnabled = false;
				palettePosNumericUpDown.IsEnabled = false;
				brightnessNumericUpDown.IsEnabled = false;
				timeOffsetNumericUpDown.IsEnabled = false;
				recolorAllPickerButton.IsEnabled = false;

				stripAnimFramesCanvas.Render();
				stripAnimPaletteCanvas.Render();
				return;
			}

			if (animation is AnalogAnim)
				UpdateAnalogControls();
			else if (animation is DigitalAnim)
				UpdateDigitalControls();
		}
		/// <summary>
		/// For analog animations, start/end, frame position, repeat, brightness and transition are
		/// always disabled. Recolor-all and time offset follow the animation alone, while the
		/// palette and point inputs also need a frame selection.
		/// </summary>
		public void UpdateAnalogControls()
		{
			startPosNumericUpDown.IsEnabled = false;
			endPosNumericUpDown.IsEnabled = false;
			framePosNumericUpDown.IsEnabled = false;
			repeatNumericUpDown.IsEnabled = false;
			brightnessNumericUpDown.IsEnabled = false;
			transisionComboBox.IsEnabled = false;

			if (animation == null)
			{
				colorPosNumericUpDown.IsEnabled = false;
				colorPickerButton.IsEnabled = false;
				palettePosNumericUpDown.IsEnabled = false;
				timeOffsetNumericUpDown.IsEnabled = false;
				recolorAllPickerButton.IsEnabled = false;

				stripAnimFramesCanvas.Render();
				stripAnimPaletteCanvas.Render();
				return;
			}

			AnalogAnim? analogAnim = animation as AnalogAnim;
			recolorAllPickerButton.IsEnabled = true;
			timeOffsetNumericUpDown.IsEnabled = true;
			// Strip address of this animation, compared with the selection's StripIndex. A
			// FrameIndex of -1, or a selection on another strip, counts as no selection.
			int stripId = (int)AppContext.WEStrips.GetAddress(animation!.StripId);
			if (AppContext.SelAnimFrameAddr.FrameIndex == -1 ||
				AppContext.SelAnimFrameAddr.StripIndex != stripId)
			{
				palettePosNumericUpDown.IsEnabled = false;
				colorPosNumericUpDown.IsEnabled = false;
				colorPickerButton.IsEnabled = false;

				// Only the palette canvas is repainted on this early return.
				stripAnimPaletteCanvas.Render();
				return;
			}
			palettePosNumericUpDown.IsEnabled = true;
			colorPosNumericUpDown.IsEnabled = true;
			colorPickerButton.IsEnabled = true;

			int colorPos = 0;
			FenbeRa.Performance.ColorRGBW color = FenbeRa.Performance.ColorRGBWs.White;

			if (AppContext.SelAnimPointIndex == -1)
			{
				colorPosNumericUpDown.IsEnabled = false;
			}
			else
			{
				colorPosNumericUpDown.IsEnabled = true;
				// Positions are fractions shown as whole percents, so 0.426 becomes 42.6 and then
				// 43.
				colorPos = (int)MathF.Round(analogAnim!.Palette.ToList()[AppContext.SelAnimPointIndex].GetPosition().Value * 100.0f);
				if ((decimal)colorPos != colorPosNumericUpDown.Value)
					colorPosNumericUpDown.Value = colorPos;

				var paletteList = analogAnim.Palette.ToList();
				int paletteCount = paletteList.Count;
				var point = paletteList[AppContext.SelAnimPointIndex];
				var point1 = paletteList[0];
				var point2 = paletteList[paletteCount - 1];

				// The bounds keep the point between its neighbours. With points at 0.2, 0.5 and
				// 0.9 and index 1 selected, Minimum is 20 and Maximum is 90; the first point gets
				// 0 and the last gets 100 instead of a neighbour's position.
				colorPosNumericUpDown.Minimum = (decimal)(int)MathF.Round((point == point1) ? 0.0f :
					(paletteList[AppContext.SelAnimPointIndex - 1].GetPosition().Value * 100.0f));
				colorPosNumericUpDown.Maximum = (decimal)(int)MathF.Round((point == point2) ? 100.0f :
					(paletteList[AppContext.SelAnimPointIndex + 1].GetPosition().Value * 100.0f));

				color = analogAnim.Palette.ToList()[AppContext.SelAnimPointIndex].GetColor();
				// The colour is written only when it differs from the button's current colour.
				if(color != colorPickerButton.ColorRGBW)
					colorPickerButton.ColorRGBW = color;
			}

			stripAnimFramesCanvas.Render();
			stripAnimPaletteCanvas.Render();
		}
		/// <summary>
		/// Copies the animation-wide values (palette part start and end, time offset) first. It
		/// adds the selected keyframe's values only when the frame selection is on this animation's
		/// strip.
		/// </summary>
		public void UpdateDigitalControls()
		{
			DigitalAnim? digitalAnim = animation as DigitalAnim;
			if (digitalAnim == null)
			{
				startPosNumericUpDown.IsEnabled = false;
				endPosNumericUpDown.IsEnabled = false;
				framePosNumericUpDown.IsEnabled = false;
				colorPosNumericUpDown.IsEnabled = false;
				colorPickerButton.IsEnabled = false;
				transisionComboBox.IsEnabled = false;
				repeatNumericUpDown.IsEnabled = false;
				palettePosNumericUpDown.IsEnabled = false;
				brightnessNumericUpDown.IsEnabled = false;
				timeOffsetNumericUpDown.IsEnabled = false;
				recolorAllPickerButton.IsEnabled = false;

				stripAnimFramesCanvas.Render();
				stripAnimPaletteCanvas.Render();
				return;
			}
			else
			{
				startPosNumericUpDown.IsEnabled = true;
				endPosNumericUpDown.IsEnabled = true;

				// Start and end are stored as fractions and compared as percents. They are
				// assigned only on a difference, so an unchanged value is not written back.
				if ((float)startPosNumericUpDown.Value != (digitalAnim.UsePalettePartStart * 100.0f))
					startPosNumericUpDown.Value = (decimal)(digitalAnim.UsePalettePartStart * 100.0f);
				if ((float)endPosNumericUpDown.Value != (digitalAnim.UsePalettePartEnd * 100.0f))
					endPosNumericUpDown.Value = (decimal)(digitalAnim.UsePalettePartEnd * 100.0f);
		
				float offFactor = (digitalAnim.TimeOffset.Value * 100.0f);
				if ((float)timeOffsetNumericUpDown.Value != offFactor)
					timeOffsetNumericUpDown.Value = (decimal)(offFactor);

				recolorAllPickerButton.IsEnabled = true;
				timeOffsetNumericUpDown.IsEnabled = true;
			}

			int stripId = (int)AppContext.WEStrips.GetAddress(animation!.StripId);
			if (AppContext.SelAnimFrameAddr.FrameIndex == -1 ||
				AppContext.SelAnimFrameAddr.StripIndex != stripId)
			{
				palettePosNumericUpDown.IsEnabled = false;
				framePosNumericUpDown.IsEnabled = false;
				colorPosNumericUpDown.IsEnabled = false;
				colorPickerButton.IsEnabled = false;
				transisionComboBox.IsEnabled = false;
				repeatNumericUpDown.IsEnabled = false;
				brightnessNumericUpDown.IsEnabled = false;

				stripAnimFramesCanvas.Render();
				stripAnimPaletteCanvas.Render();
				return;
			}
			palettePosNumericUpDown.IsEnabled = true;
			framePosNumericUpDown.IsEnabled = true;
			colorPosNumericUpDown.IsEnabled = true;
			colorPickerButton.IsEnabled = true;
			transisionComboBox.IsEnabled = true;
			repeatNumericUpDown.IsEnabled = true;
			brightnessNumericUpDown.IsEnabled = true;

			// FrameIndex indexes Keyframes directly; keyframe and selKeyframe are the same entry.
			var keyframe = digitalAnim.Keyframes[AppContext.SelAnimFrameAddr.FrameIndex];
			int colorPos = 0;
			var selKeyframe = digitalAnim.Keyframes[AppContext.SelAnimFrameAddr.FrameIndex];
			var keyframe1 = digitalAnim.Keyframes[0];
			var keyframe2 = digitalAnim.Keyframes[digitalAnim.Keyframes.Count - 1];

			// The combo's item order follows the numeric values of the Transition enum.
			transisionComboBox.SelectedIndex = (int)keyframe.Transition;
			// Frame position is bounded by its neighbours, like colour points. With keyframes at
			// 0.0, 0.3 and 0.8 and index 1 selected, the range is 0 to 80.
			framePosNumericUpDown.Minimum = (decimal)(int)MathF.Round((selKeyframe == keyframe1) ? 0.0f :
				(digitalAnim.Keyframes[AppContext.SelAnimFrameAddr.FrameIndex - 1].FramePosition.Value * 100.0f));
			framePosNumericUpDown.Maximum = (decimal)(int)MathF.Round((selKeyframe == keyframe2) ? 100.0f :
				(digitalAnim.Keyframes[AppContext.SelAnimFrameAddr.FrameIndex + 1].FramePosition.Value * 100.0f));

			FenbeRa.Performance.ColorRGBW color = FenbeRa.Performance.ColorRGBWs.White;

			if (AppContext.SelAnimPointIndex == -1)
			{
				colorPosNumericUpDown.IsEnabled = false;
			}
			else
			{
				colorPosNumericUpDown.IsEnabled = true;
				// Here the point index refers to the selected keyframe's KeyColors, not to an
				// animation-wide palette.
				colorPos = (int)MathF.Round(keyframe.KeyColors.ToList()[AppContext.SelAnimPointIndex].GetPosition().Value * 100.0f);
				if ((decimal)colorPos != colorPosNumericUpDown.Value)
					colorPosNumericUpDown.Value = colorPos;

				var paletteList = keyframe.KeyColors.ToList();
				int paletteCount = paletteList.Count;
				var point = paletteList[AppContext.SelAnimPointIndex];
				var point1 = paletteList[0];
				var point2 = paletteList[paletteCount - 1];

				colorPosNumericUpDown.Minimum = (decimal)(int)MathF.Round((point == point1) ? 0.0f :
					(paletteList[AppContext.SelAnimPointIndex - 1].GetPosition().Value * 100.0f));
				colorPosNumericUpDown.Maximum = (decimal)(int)MathF.Round((point == point2) ? 100.0f :
					(paletteList[AppContext.SelAnimPointIndex + 1].GetPosition().Value * 100.0f));

				color = keyframe.KeyColors.ToList()[AppContext.SelAnimPointIndex].GetColor();
				if (colorPickerButton.ColorRGBW != color)
					colorPickerButton.ColorRGBW = color;
			}

			// The position is rounded to a whole percent before comparing, so 0.333 shows as 33.
			if ((decimal)(int)MathF.Round(keyframe.FramePosition.Value * 100.0f) != framePosNumericUpDown.Value)
				framePosNumericUpDown.Value = (decimal)(int)MathF.Round(keyframe.FramePosition.Value * 100.0f);

			// The repeat count is copied unscaled; unlike the neighbouring values, it is not a
			// percentage.
			if (keyframe.NumColorRepeats != (float)repeatNumericUpDown.Value)
				repeatNumericUpDown.Value = (decimal)keyframe.NumColorRepeats;

			// Palette position and brightness are scaled by 100 without rounding.
			if ((float)palettePosNumericUpDown.Value != keyframe.PalettePosition * 100.0f)
				palettePosNumericUpDown.Value = (decimal)(keyframe.PalettePosition * 100.0f);

			if ((float)brightnessNumericUpDown.Value != keyframe.Brightness * 100.0f)
				brightnessNumericUpDown.Value = (decimal)(keyframe.Brightness * 100.0f);

			stripAnimFramesCanvas.Render();
			stripAnimPaletteCanvas.Render();
		}
		/// <summary>
		/// Paints the black background even when no animation is set, then hands the animation to
		/// the three-argument overload.
		/// </summary>
		public void DrawFrames(SKCanvas canvas, Rect bounds)
		{
			var r = bounds;
			var p = new SKPaint
			{
				IsAntialias = true,
				Color = SKColors.Black
			};

			// SKRect takes left, top, right and bottom, so a 200×60 canvas gets black from y = 10
			// to 60 across its full width.
			canvas.DrawRect(new SKRect(0, arrowH, (float)r.Width, (float)r.Height), p);

			if (animation == null)
				return;

			DrawFrames(canvas, animation, r);
            return;
		}
	}
}

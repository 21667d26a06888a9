/*
 * Renders the timeline view onto a Skia canvas and provides geometry and clipboard helpers for the
 * same control. Draw paints the top and left panels from one saved matrix, then clips to the
 * content area and draws track stripes, optional grid lines, the player background, a fade at the
 * range end, each visible event with its graph and label, the editor overlay and the cursor lines.
 * Time maps to pixels as (time - (StartPosition + startVisibleTime)) / Duration, so Duration works
 * as time units per pixel. GetVisibleEventBounds and GetTimelineViewport reuse that mapping to
 * report event rectangles and panel positions. scenesPreviews keeps scene preview bitmaps between
 * DrawEffect calls until ResetPreview removes an entry, and Copy, Cut, PastePreview and
 * StopPasting pass selection and paste state to timelineEditor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using global::Avalonia;
using global::Avalonia.Collections;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Shapes;
using global::Avalonia.Interactivity;
using global::Avalonia.Markup.Xaml;
using global::Avalonia.Media;
using global::Avalonia.Media.Imaging;
using global::Avalonia.Input;
using Avalonia.Threading;
using SkiaSharp;

using LSS.Data.Timelines;
using LSS.GUI;
using LSS.GUI.Timelines;
using LSS.GUI.Timelines.Editor;

using FenbeRa.Performance;

using LSS.GUI.MainWindow;
using System.Xml.Linq;

namespace LSS.GUI.MainWindow
{
	public partial class TimelineUC : ChildWidget
	{
		public bool Draw(ChildGLWidget glWidget, SKCanvas canvas, Timeline timeline, MainWindowModel windowModel)
		{
			// With no editor nothing is painted and false is returned; every other path returns
			// true.
			if (timelineEditor == null)
				return false;

			// The starting matrix lets each panel be placed from the same origin: SetMatrix drops
			// the previous translation before the next one is applied.
			var matrix = canvas.TotalMatrix;

			int trackHeight = AppContext.WESettings.TrackHeight;

			// The top panel is shifted right by the left panel width, so it sits directly above
			// the content area.
			canvas.Translate((float)LeftPanelWidth, 0);
			topPanel.Draw(canvas, timeline, windowModel);

			canvas.SetMatrix(matrix);
			canvas.Translate(0, (float)TopPanelHeight);
			leftPanel.Draw(canvas, timeline, windowModel);

			canvas.SetMatrix(matrix);
			canvas.Translate((float)LeftPanelWidth, (float)TopPanelHeight);

			var old = glWidget.Bounds;
			// The clip is the widget size minus both panels, in content coordinates. For example,
			// an 800x600 widget with LeftPanelWidth 150 and TopPanelHeight 40 gives a 650x560 clip
			// starting at the content origin.
			canvas.ClipRect(new SKRect(0, 0, (float)(old.Width - LeftPanelWidth), (float)(old.Height - TopPanelHeight)), SKClipOperation.Intersect, false);

			var windowContext = this.WindowContext;

			var origRect = ContentRect;

			// The drawing point size is used below to inset the label and preview rectangle inside
			// a track.
			float unit = this.WindowContext.DrawingPointSize;

			SKColor bkgColor = new SKColor(0, 0, 0);
			SKColor line0Color = new SKColor(48, 48, 48);
			SKColor line1Color = new SKColor(64, 64, 64);

			using (SKPaint paint = new SKPaint())
			{
				paint.Style = SKPaintStyle.Fill;

				paint.Color = bkgColor;
				// The black background covers the whole content rect, so an empty or missing
				// timeline still shows a cleared area.
				canvas.DrawRect(new SKRect(0, 0, (float)origRect.Width, (float)origRect.Height), paint);
			}

			// Without a timeline only the panels and background are drawn.
			if (timeline == null)
			{
				canvas.Restore();

				return true;
			}

			int tracksCount = timeline.GetTracks().Count;

			using (SKPaint paint = new SKPaint { Style = SKPaintStyle.Fill, Color = line1Color })
			{
				// Even tracks get the lighter line1Color here and odd tracks get line0Color in the
				// next loop, giving alternating stripes. ConvertY may flip the order, so Min and
				// Max normalise the edges. With trackHeight 20, track 2 covers model y 40 to 60
				// before conversion.
				for (int i = 0; i < tracksCount; i++)
				{
					if (i % 2 != 0)
						continue;

					var y1 = Editor.ConvertY(i * trackHeight);
					var y2 = Editor.ConvertY((i + 1) * trackHeight);

					if (Math.Min(y1, y2) >= origRect.Height)
						continue;

					canvas.DrawRect(new SKRect(0, Math.Min(y1, y2), (float)origRect.Width, Math.Max(y1, y2)), paint);
				}
			}

			using (SKPaint paint = new SKPaint { Style = SKPaintStyle.Fill, Color = line0Color })
			{
				for (int i = 0; i < tracksCount; i++)
				{
					if (i % 2 != 1)
						continue;

					var y1 = Editor.ConvertY(i * trackHeight);
					var y2 = Editor.ConvertY((i + 1) * trackHeight);

					if (Math.Min(y1, y2) >= origRect.Height)
						continue;

					canvas.DrawRect(new SKRect(0, Math.Min(y1, y2), (float)origRect.Width, Math.Max(y1, y2)), paint);
				}
			}

			if (ApplicationController.GetInstance().Context.IsUsedGridInTimeline)
			{
				// Grid lines are spaced by the snap resolution in time units and drawn in
				// line0Color at half alpha, placed with the same time-to-pixel mapping as events.
				long gridResolution = GetSnapResolution();

				using (SKPaint p = new SKPaint { Style = SKPaintStyle.Stroke, Color = new SKColor(line0Color.Red, line0Color.Green, line0Color.Blue, 127) })
				{
					for (long time = timeline.GetState().StartPosition; time < visibleDuration; time += gridResolution)
					{
						double x = (float)((time - (timeline.GetState().StartPosition + startVisibleTime)) / timeline.GetState().Duration);

						canvas.DrawLine(new SKPoint((float)x, 0), new SKPoint((float)x, (float)origRect.Height), p);
					}
				}
			}

			// The player is looked up for the show's timeline; when there is none, the background
			// and the preview-time line are both skipped.
			var player = AppContext.GetTimelinePlayer(timeline.GetShow().Timeline);
			player?.DrawBackground(canvas, 0, 0, (int)origRect.Width, (int)origRect.Height, VisibleTime);

			// playbarX is the range end in pixels. The shader runs from alpha 70 at playbarX to
			// fully clear 50 pixels to its left.
			float playbarX = (timeline.GetRangeEnd() - (timeline.GetState().StartPosition + startVisibleTime)) / timeline.GetState().Duration;
			using (var backPaint = new SKPaint())
			{
				SKRect rect = new SKRect(playbarX, 0, playbarX - 50, (float)origRect.Height);
				var gradientShader = SKShader.CreateLinearGradient(
					new SKPoint(rect.Left, rect.Top),
					new SKPoint(rect.Right, rect.Top), 
					new[] { new SKColor(0, 0, 0, 70), new SKColor(0, 0, 0, 0) },
					null,
					SKShaderTileMode.Clamp);

				backPaint.Shader = gradientShader;
				canvas.DrawRect(rect, backPaint);
			}

			FenbeRa.Performance.ColorRGBW effColorFore = AppContext.EffectForegroundColor;
			FenbeRa.Performance.ColorRGBW effColorBack = AppContext.EffectBackgroundColor;
			FenbeRa.Performance.ColorRGBW effColorSelected = AppContext.SelectedEffectColor;

			SKColor skColorFore = effColorFore.ToSKColor();
			SKColor skColorBack = effColorBack.ToSKColor();
			SKColor skColorSelected = effColorSelected.ToSKColor();

			// Opaque copy of the foreground colour, used for the outline stroke of an event graph.
			var effectColorFore = new SKColor(effColorFore.R, effColorFore.G, effColorFore.B, 255);

			// The selected fill keeps the selected colour's RGB but takes the foreground alpha and
			// clears W; the selected background is built from the selected colour with the normal
			// background alpha.
			var effectColorSel = new FenbeRa.Performance.ColorRGBW(effColorSelected);
			effectColorSel.A = effColorFore.A;
			effectColorSel.W = 0;
			var effectColorSelBack = MakeSelectedBackgroundColor(effColorSelected, effColorBack.A);

			var skColorSel = effectColorSel.ToSKColor();
			var skColorSelBack = effectColorSelBack.ToSKColor();
			var effectColorSelected1 = new SKColor(effColorSelected.R, effColorSelected.G, effColorSelected.B, 255);

			var displayPreview = AppContext.DisplayScenePreviewInShow;

			for (int i = 0; i < tracksCount; i++)
			{
				float y1 = Editor.ConvertY((i + 0) * trackHeight);
				float y2 = Editor.ConvertY((i + 1) * trackHeight);

				// Swaps the edges so y1 is always the upper edge of the track, whichever way
				// ConvertY runs.
				if (y2 < y1)
				{
					var old1 = y1;
					y1 = y2;
					y2 = old1;
				}

				if (timeline.GetTracks().Count > i)
				{
					EventTrack line = timeline.GetTracks()[i];
					if (line.GetEvents().Count == 0)
						continue;

					foreach (TimelineEvent ev in line.GetEvents())
					{
						// Example: StartPosition 0, startVisibleTime 1000, Duration 10, an event
						// at 1500 lasting 300 gives x1 = 50 and x2 = 80. Events ending left of 0
						// or starting past the content width are skipped.
						float x1 = (ev.Time - (timeline.GetState().StartPosition + startVisibleTime)) / timeline.GetState().Duration;
						float x2 = (ev.Time + ev.Duration - (timeline.GetState().StartPosition + startVisibleTime)) / timeline.GetState().Duration;

						if (x2 < 0 || origRect.Width < x1)
							continue;

						// Trimming one pixel from the right edge leaves a visible gap between
						// adjacent events.
						x2 -= 1;

						var color1 = skColorFore;
						var color2 = skColorBack;
						var color3 = effectColorFore;

						// Selected colours replace all three normal ones only when a window
						// context exists and the event is in the selection.
						if (windowContext != null)
							if (MainWindowModel.IsSelected(ev))
							{
								color1 = skColorSel;
								color2 = skColorSelBack;
								color3 = effectColorSelected1;
							}

						// The fill starts one pixel below the track top, so stacked tracks stay
						// separated.
						using (SKPaint paint = new SKPaint { Style = SKPaintStyle.Fill, Color = color2 })
							canvas.DrawRect(new SKRect(x1, Math.Min(y1, y2) + 1, x2, Math.Max(y1, y2)), paint);



						// The graph is drawn from a snapshot of the selected graph. drawLoops is
						// chosen when that snapshot compares equal to the effect's PhaseGraph with
						// type Original, and then a sawtooth of scene phase is drawn instead of
						// the graph values.
						if (ev.Effect.SelectedGraph != null)
						{
							SceneEffect ef = ev.Effect as SceneEffect;

							var graph = ev.Effect.SelectedGraph.CreateSnapshot();
							var originalGraph = ef.PhaseGraph;

							bool drawLoops = graph == originalGraph && graph.Type == TimeGraphOutsideType.Original;

							using (SKPaint paint = new SKPaint() { IsAntialias = true })
							{ 
								// The vertical range is at least 0 to 1 and widens to the graph's
								// extremes; each value is normalised into it and scaled to
								// trackHeight - 2 pixels.
								float minY = Math.Min(0, (float)graph.GetMinimum());
								float maxY = Math.Max(1, (float)graph.GetMaximum());

								if (graph.IsAllowedY)
								{
									// One sample per pixel column across the event, minus one: an
									// event of 300 units at Duration 10 gives 29 columns.
									int pixels = (int)(ev.Duration / timeline.GetState().Duration - 1);

									var path = new SKPath();

									if (drawLoops)
									{
										var sceneDuration = ef.Scene.Duration;
										var effectDuration = ef.Duration;

										// A non-positive scene duration skips the loop, so the
										// modulo below never divides by zero and the path stays
										// empty.
										if (0 < sceneDuration)
										{
											// Starting and ending on the track bottom closes the
											// filled shape along the baseline.
											path.MoveTo(x1, y2);

											for (int i1 = 0; i1 < pixels; i1++)
											{
												var k = (double)i1 / pixels;
												var d1 = k * effectDuration;

												// Phase of the scene at this column: with effect
												// duration 1000, scene duration 400 and 10 columns,
												// column 5 gives d1 = 500, 500 % 400 = 100, so j1 =
												// 0.25.
												var j1 = (float)((long)d1 % sceneDuration) / sceneDuration;

												j1 = (j1 - minY) / (maxY - minY);
												j1 *= trackHeight - 2;

												path.LineTo(x1 + i1, y2 - j1);
											}

											path.LineTo(x1 + pixels, y2);
										}
									}
									else
									{
										path.MoveTo(x1, y2);

										for (int i1 = 0; i1 < pixels; i1++)
										{
											var k = (float)i1 / pixels;

											var y3 = (float)graph.GetDisplayValue(k);
											y3 = (y3 - minY) / (maxY - minY);
											y3 *= trackHeight - 2;

											path.LineTo(x1 + i1, y2 - y3);
										}

										path.LineTo(x1 + pixels, y2);
									}

									paint.Color = color1;
									paint.Style = SKPaintStyle.Fill;

									canvas.DrawPath(path, paint);
								}

								// This second pass builds the same curve as an open line without
								// the baseline points and strokes it at 1.5 pixels in the outline
								// colour.
								minY = Math.Min(0, (float)graph.GetMinimum());
								maxY = Math.Max(1, (float)graph.GetMaximum());

								if (graph.IsAllowedY)
								{
									int pixels = (int)(ev.Duration / timeline.GetState().Duration - 1);

									var path = new SKPath();

									if (drawLoops)
									{
										var sceneDuration = ef.Scene.Duration;
										var effectDuration = ef.Duration;

										if (0 < sceneDuration)
										{
											for (int i1 = 0; i1 < pixels; i1++)
											{
												var k = (double)i1 / pixels;
												var d1 = k * effectDuration;

												var j1 = (float)((long)d1 % sceneDuration) / sceneDuration;

												j1 = (j1 - minY) / (maxY - minY);
												j1 *= trackHeight - 2;

												// The first sample uses MoveTo so the stroke does
												// not rise from the baseline.
												if (i1 == 0)
													path.MoveTo(x1 + i1, y2 - j1);
												else
													path.LineTo(x1 + i1, y2 - j1);
											}
										}
									}
									else
									{
										for (int i1 = 0; i1 < pixels; i1++)
										{
											var k = (float)i1 / pixels;

											var y3 = (float)graph.GetDisplayValue(k);
											y3 = (y3 - minY) / (maxY - minY);
											y3 *= trackHeight - 2;

											if (i1 == 0)
												path.MoveTo(x1 + i1, y2 - y3);
											else
												path.LineTo(x1 + i1, y2 - y3);
										}
									}

									paint.Color = color3;
									paint.StrokeWidth = 1.5f;
									paint.Style = SKPaintStyle.Stroke;

									canvas.DrawPath(path, paint);
								}
							}
						}

						// Label area: it starts a quarter unit inside the event, is inset half a
						// unit top and bottom, and is trackHeight - unit/2 wide. DrawEffect fills
						// it with the preview image.
						var textRect = new SKRect(
							x1 + unit / 4, 
							y1 + 1 + unit / 2, 
							x1 + unit / 4 + trackHeight - unit / 2,
							y2 + 1 - unit / 2);

						// In preview mode the image is drawn only when its rectangle ends before
						// the event's right edge; otherwise only the scene name is drawn.
						if (displayPreview)
						{
							if (textRect.Right < x2)
								DrawEffect(ev, canvas, textRect, x2);
						}
						else
						{
							DrawSceneName(ev, canvas, textRect, x2);
						}
					}
				}
			}

			// The editor overlay is drawn after the events so selections and drag feedback appear
			// on top.
			timelineEditor.Draw(canvas, timeline, windowModel);

			// The cursor follows HighlightTime but is clamped to the visible start when the
			// highlight is earlier. Its x is at least 1, so it stays visible at the left edge.
			var minVisibleTime = (startVisibleTime <= timeline.GetState().HighlightTime ? timeline.GetState().HighlightTime : startVisibleTime);
			float cursorX = (float)Math.Max(1, ((minVisibleTime - (timeline.GetState().StartPosition + startVisibleTime)) / timeline.GetState().Duration));

			// In full range mode, or for a scene event timeline, dark blue rectangles are built
			// from the converted visible start, range start, range end and visible duration, each
			// pair only when its first value is smaller.
			if (timeline.GetRangeMode() == IntervalMode.Full || IsTimelineOfSceneEvent())
			{
				var start = startVisibleTime;
				var end = timeline.GetRangeStart();
				var playbar = timeline.GetRangeEnd();
				var duration = VisibleDuration;

				float start1 = (float)((start - (timeline.GetState().StartPosition + startVisibleTime)) / timeline.GetState().Duration);
				float end1 = (float)((end - (timeline.GetState().StartPosition + startVisibleTime)) / timeline.GetState().Duration);
				float playbar1 = (float)((playbar - (timeline.GetState().StartPosition + startVisibleTime)) / timeline.GetState().Duration);
				float duration1 = (float)(duration / timeline.GetState().Duration);

				using (SKPaint paint = new SKPaint { Style = SKPaintStyle.Fill, Color = new SKColor( 0, 0, 100 ) })
				{
					if (start1 < end1)
					{
						canvas.DrawRect(new SKRect(start1, end1, start1 + tracksCount * trackHeight, start1 + tracksCount * trackHeight), paint);
					}

					if (playbar1 < duration1)
					{
						canvas.DrawRect(new SKRect(playbar1, duration1, playbar1 + tracksCount * trackHeight, duration1 + tracksCount * trackHeight), paint);
					}
				}

			}

			// With a player, the grey preview-time line is drawn before the red cursor so the
			// cursor stays on top, and the method returns from inside this branch.
			if (player != null)
			{
				var time = Math.Max(1, this.MainWindowModel.PreviewTime);
				var timeX = (time - (timeline.GetState().StartPosition + startVisibleTime)) / timeline.GetState().Duration;

				using (var paint = new SKPaint { Style = SKPaintStyle.Stroke, Color = new SKColor(190, 190, 190), StrokeWidth = 1.0f })
				{
					canvas.DrawLine(new SKPoint(timeX, 0), new SKPoint(timeX, (float)origRect.Height), paint);
				}

				using (var paint = new SKPaint { Style = SKPaintStyle.Stroke, Color = new SKColor(255, 0, 0), StrokeWidth = 1.0f })
				{
					canvas.DrawLine(new SKPoint(cursorX, 0), new SKPoint(cursorX, (float)origRect.Height), paint);
				}

				canvas.Restore();
				return true;
			}

			using (var paint = new SKPaint { Style = SKPaintStyle.Stroke, Color = new SKColor(255, 0, 0), StrokeWidth = 1.0f })
			{
				canvas.DrawLine(new SKPoint(cursorX, 0), new SKPoint(cursorX, (float)origRect.Height), paint);
			}
			canvas.Restore();

			return true;
		}

		/// <summary>
		/// Dropping the cached bitmap for the event's scene makes the next DrawEffect read
		/// SmallPreviewImage again.
		/// </summary>
		public void ResetPreview(TimelineEvent ev)
		{
			if (scenesPreviews.ContainsKey(ev.Effect.Scene))
				scenesPreviews.Remove(ev.Effect.Scene);
		}

		private void DrawEffect(TimelineEvent ev, SKCanvas canvas, SKRect rect, float eventWidth)
		{
			int trackHeight = AppContext.WESettings.TrackHeight;

			SKBitmap preview = null;

			// Only scene effects supply a preview. When it is null nothing is cached or drawn, so
			// the lookup is repeated on the next frame.
			if (!scenesPreviews.ContainsKey(ev.Effect.Scene))
			{
				if (ev.Effect is SceneEffect)
				{
					SceneEffect eeff = (SceneEffect)ev.Effect;
					preview = eeff.Scene.SmallPreviewImage;
				}

				if (preview == null)
					return;

				scenesPreviews.Add(ev.Effect.Scene, preview);
			}

			preview = scenesPreviews[ev.Effect.Scene];

			// The cached bitmap is scaled to fill the label rectangle.
			using (SKPaint paint = new SKPaint { Style = SKPaintStyle.Fill, Color = new SKColor(255, 0, 0) })
				canvas.DrawBitmap(preview, rect, paint);

			if (ev.Effect is SceneEffect)
			{
				SceneEffect skcef = ev.Effect as SceneEffect;

				using (SKPaint paint = new SKPaint())
				{
					paint.TextSize = 11f;
					paint.IsAntialias = true;
					paint.Color = new SKColor(255, 255, 255, 255);
					paint.Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);

					string text = skcef.Name;

					SKRect textBounds = new SKRect();
					paint.MeasureText(text, ref textBounds);

					// The name sits 2 pixels right of the image with its baseline half a track
					// below the rectangle top. It is drawn only when its measured width ends
					// before eventWidth, the event's right edge.
					float x = (float)(rect.Right + 2);
					float y = (float)(rect.Top + trackHeight / 2f);

					if (x + textBounds.Width < eventWidth)
						canvas.DrawText(text, x, y, paint);
				}
			}
		}

		/// <summary>
		/// Draws the scene name 7 pixels inside the label rectangle, using the same fit test as
		/// DrawEffect; effects that are not scene effects draw nothing.
		/// </summary>
		private void DrawSceneName(TimelineEvent ev, SKCanvas canvas, SKRect rect, float eventWidth)
		{
			int trackHeight = AppContext.WESettings.TrackHeight;

			using (SKPaint paint = new SKPaint { Style = SKPaintStyle.Fill, Color = new SKColor(255, 0, 0) })
			{
				if (ev.Effect is SceneEffect)
				{
					SceneEffect skcef = ev.Effect as SceneEffect;

					paint.TextSize = 11f;
					paint.IsAntialias = true;
					paint.Color = new SKColor(255, 255, 255, 255);
					paint.Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);

					string name = skcef.Name;

					SKRect textBounds = new SKRect();
					paint.MeasureText(name, ref textBounds);

					float x = (float)(rect.Left + 7);
					float y = (float)(rect.Top + trackHeight / 2f);

					if (x + textBounds.Width < eventWidth)
						canvas.DrawText(name, x, y, paint);
				}
			}
		}

		/// <summary>
		/// Uses the same mapping as Draw but without the one-pixel trim, and culls by ContentRect
		/// width. Each event is a key, so it appears once; a null timeline or editor gives an empty
		/// result.
		/// </summary>
		public Dictionary<TimelineEvent, SKRect> GetVisibleEventBounds(Timeline timeline)
		{
			var visibleScope = new Dictionary<TimelineEvent, SKRect>();

			if (timeline == null || timelineEditor == null)
				return visibleScope;

			int trackHeight = AppContext.WESettings.TrackHeight;

			long timePos = timeline.GetState().StartPosition + startVisibleTime;
			int zoom = timeline.GetState().Duration;

			int tracksCount = timeline.GetTracks().Count;

			for (int i = 0; i < tracksCount; i++)
			{
				if (timeline.GetTracks().Count <= i)
					continue;

				EventTrack line = timeline.GetTracks()[i];
				if (line.GetEvents().Count == 0)
					continue;

				float y1 = Editor.ConvertY(i * trackHeight);
				float y2 = Editor.ConvertY((i + 1) * trackHeight);

				foreach (TimelineEvent ev in line.GetEvents())
				{
					float x1 = (ev.Time - timePos) / zoom;
					float x2 = ((ev.Time + ev.Duration) - timePos) / zoom;

					var rect = ContentRect;

					if (x2 < 0 || rect.Width < x1)
						continue;

					float ny1 = Math.Min(y1, y2);
					float ny2 = Math.Max(y1, y2);

					visibleScope[ev] = new SKRect(x1, ny1, x2, ny2);
				}
			}

			return visibleScope;
		}

		/// <summary>
		/// Возвращает информацию о положении и размерах основных областей окна
		/// </summary>
		/// <param name="timeline">Таймлайн</param>
		/// <returns>Словарь с информацией о вьюпорте</returns>
		public Dictionary<string, object> GetTimelineViewport(Timeline timeline)

		{
			// Builds a nested dictionary of panel rectangles in window coordinates, plus per-track
			// rows, visible events and metadata. The control's origin is mapped into MainWindow,
			// falling back to 0,0 when TranslatePoint returns null.
			var viewport = new Dictionary<string, object>();
			if (timeline == null || timelineEditor == null)
				return viewport;

			var win = this.MainWindow;
			if (win == null)
				return viewport;

			Avalonia.Point point = this.TranslatePoint(new Avalonia.Point(0, 0), win) ?? new Avalonia.Point(0, 0);
			float winX = (float)point.X;
			float winY = (float)point.Y;

			int trackHeight = AppContext.WESettings.TrackHeight;
			long timePos = timeline.GetState().StartPosition + startVisibleTime;
			int zoom = timeline.GetState().Duration;
			int tracksCount = timeline.GetTracks().Count;

			var bounds_main = MainPanel.Bounds;
			var bounds_top = TopPanel.Bounds;
			var bounds_left = LeftPanel.Bounds;

			// Panel positions are the window offset plus each panel's bounds, truncated to int.
			viewport["viewport"] = new Dictionary<string, object>
			{
				["main_panel"] = new Dictionary<string, object>
				{
					["x"] = (int)(winX + bounds_main.X),
					["y"] = (int)(winY + bounds_main.Y),
					["width"] = (int)bounds_main.Width,
					["height"] = (int)bounds_main.Height
				},
				["top_panel"] = new Dictionary<string, object>
				{
					["x"] = (int)(winX + bounds_top.Left),
					["y"] = (int)(winY + bounds_top.Top),
					["width"] = (int)bounds_top.Width,
					["height"] = (int)bounds_top.Height
				},
				["left_panel"] = new Dictionary<string, object>
				{
					["x"] = (int)(winX + bounds_left.Left),
					["y"] = (int)(winY + bounds_left.Top),
					["width"] = (int)bounds_left.Width,
					["height"] = (int)bounds_left.Height
				},
				["time_pos"] = timePos,
				["visible_start_time"] = startVisibleTime,
				["zoom"] = zoom
			};

			var tracks = new List<Dictionary<string, object>>();
			for (int i = 0; i < tracksCount; i++)
			{
				if (timeline.GetTracks().Count <= i)
					continue;
				EventTrack line = timeline.GetTracks()[i];
				// Track rows report raw ConvertY values, which may run in either direction, so
				// height uses the absolute difference.
				float y1 = Editor.ConvertY(i * trackHeight);
				float y2 = Editor.ConvertY((i + 1) * trackHeight);
				var trackInfo = new Dictionary<string, object>
				{
					["index"] = i,
					["y_start"] = (float)y1,
					["y_end"] = (float)y2,
					["height"] = Math.Abs(y2 - y1),
					["event_count"] = line.GetEvents().Count
				};
				tracks.Add(trackInfo);
			}
			viewport["tracks"] = tracks;

			// Events are keyed by scene and bank index, so two visible events using the same scene
			// address share one entry and the later one wins. Their coordinates stay relative to
			// the content area, not the window. Events that are not scene effects are left out.
			var events = new Dictionary<string, object>();
			foreach (var kvp in GetVisibleEventBounds(timeline))
			{
				var ev = kvp.Key;
				var rect = kvp.Value;
				SceneEffect? eff = ev.Effect as SceneEffect;
				if (eff == null)
					continue;
				var addr = eff.SceneAddress;
				string key = $"scene:{addr.SceneIndex},bank:{addr.BankIndex}";
				events[key] = new Dictionary<string, object>
				{
					["x"] = rect.Left,
					["y"] = rect.Top,
					["width"] = rect.Right - rect.Left,
					["height"] = rect.Bottom - rect.Top
				};
			}
			viewport["events"] = events;

			// "duration" is the range end and "total_events" counts clips, not only the visible
			// events listed above.
			var metadata = new Dictionary<string, object>
			{
				["duration"] = timeline.GetRangeEnd(),
				["markers_count"] = timeline.GetMarkers().Count,
				["lines_count"] = timeline.GetTracks().Count,
				["total_events"] = timeline.GetClips().Count,
				["highlight_time"] = timeline.GetState().HighlightTime,
				["line_pos_y"] = timeline.GetState().LinePositionY
			};
			viewport["metadata"] = metadata;

			return viewport;
		}

		/// <summary>
		/// Moves a candidate start time on line newLineIndex past any event that strictly contains
		/// it, then checks the result again. Order matters: with events 100–200 then 150–300, a
		/// time of 120 becomes 200, then 300, and true is returned. In the reverse order it becomes
		/// only 200, which is still inside 150–300, so false is returned and refNewTime is left
		/// unchanged.
		/// </summary>
		bool ProcessCollision(ref long refNewTime, int newDuration, int newLineIndex)
		{
			var newTime = refNewTime;

			for (int i = 0; i < timeline.GetTracks().Count; i++)
			{
				var line = timeline.GetTracks()[i];

				foreach (var ev in line.GetEvents())
				{
					var time = ev.Time;
					var duration = ev.Duration;

					if (i != newLineIndex)
						continue;

					// The bounds are strict, so a start exactly at an event's end or start counts
					// as free.
					if (time < newTime && newTime < time + duration)
						newTime = time + duration;
				}
			}

			for (int i = 0; i < timeline.GetTracks().Count; i++)
			{
				var line = timeline.GetTracks()[i];

				foreach (var ev in line.GetEvents())
				{
					var time = ev.Time;
					var duration = ev.Duration;

					if (i != newLineIndex)
						continue;

					if (time < newTime && newTime < time + duration)
						return false;
				}
			}

			refNewTime = newTime;

			return true;
		}

		/// <summary>
		/// The effects are collected in SelectedEvents order and handed to the editor's clipboard
		/// logic.
		/// </summary>
		public void Copy()
		{
			List<Effect> list = new List<Effect>();

			foreach (TimelineEvent ev in this.MainWindowModel.SelectedEvents)
			{
				list.Add(ev.Effect);
			}

			timelineEditor.Copy(list);
		}

		public void Cut()
		{
			List<Effect> list = new List<Effect>();

			foreach (TimelineEvent ev in this.MainWindowModel.SelectedEvents)
			{
				list.Add(ev.Effect);
			}

			timelineEditor.Cut(list);
		}

		/// <summary>
		/// Resets the clipboard and tags it with the active timeline and its highlight time as the
		/// paste origin. The mouse offsets are zeroed before paste mode starts.
		/// </summary>
		public void PastePreview()
		{
			var timeline = this.MainWindowModel.ActiveTimeline;
			var windowContext = ApplicationController.GetInstance().Context;

			long offsetTime = timeline.GetState().HighlightTime;

			windowContext.RenderingContext.GetClipboard().Clear();
			windowContext.RenderingContext.GetClipboard().SetCopySourceActiveTimeline(timeline);
			windowContext.RenderingContext.GetClipboard().SetCopyTime(offsetTime);

			mouseOffsetTime = 0;
			mouseOffsetLine = 0;

			this.timelineEditor.StartPasting("Paste effect", ParentWindow.IsCtrlPressed, ParentWindow.IsShiftPressed);
			UpdateButtons();
			Redraw();

			// An immediate MouseMove at the current pointer places the paste preview at once,
			// without waiting for the mouse to move; with zero offsets it uses mouseX and mouseY
			// as they are.
			this.timelineEditor.MouseMove(mouseX + (int)this.mouseOffsetTime / timeline.GetState().Duration, mouseY + mouseOffsetLine, false, ParentWindow.IsCtrlPressed, ParentWindow.IsShiftPressed);
		}

		/// <summary>
		/// Ends the editor's paste mode started by PastePreview.
		/// </summary>
		void StopPasting()
		{
			this.timelineEditor.StopPasting();
		}
	}
}

/*
 * Reads the running application's state through ApplicationHost.GetInstance().Context and turns it
 * into plain dictionaries: timeline layout for every show, or base64 PNG renderings of scenes,
 * shows, strip animations, library animations and the main window. Each handler reads optional
 * entries from an arguments dictionary, falls back to built-in defaults, and usually reports a
 * missing selection or a render failure as an "error" entry rather than throwing. Helpers encode
 * bitmaps, find the selected show timeline and event effect, parse number lists, match controls
 * and read tab headers. Other members close dialog windows one at a time, and small payload
 * classes parse their arguments and dispatch a single action through
 * ApplicationHost.ExecuteCommand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using Avalonia.VisualTree;

using MsBox.Avalonia.Base;
using MsBox.Avalonia.Enums;

using SkiaSharp;

using LSS.Data;
using LSS.GUI.MainWindow;

public static partial class McpCommands
{
	/// <summary>
	/// Builds one entry per show that has a timeline, carrying its index, name and, when the show
	/// has an open TimelineUC, metadata plus optional track and event lists taken from
	/// GetTimelineViewport; the result also holds the selected show index.
	/// </summary>
	private static Dictionary<string, object> BuildTimelineState(Dictionary<string, object> arguments)
	{
		MainViewModel context = ApplicationHost.GetInstance().Context;
		WEShows shows = context.WEShows;
		int selectedShowIndex = context.SelShowIndex;
		List<object> showStates = new List<object>();

		// Width of the MainPanel in the first TimelineUC found in the main window's visual tree;
		// it stays 0 when there is no window, no TimelineUC or no MainPanel, and is reused as the
		// width of every track in every show.
		int mainPanelWidth = 0;
		if (context.MainOpenedWindow != null)
		{
			List<TimelineUC> timelineControls = context.MainOpenedWindow.GetVisualDescendants().OfType<TimelineUC>().ToList();
			if (timelineControls.Count > 0)
			{
				TimelineUC firstControl = timelineControls[0];
				if (firstControl.MainPanel != null)
				{
					mainPanelWidth = (int)firstControl.MainPanel.Bounds.Width;
				}
			}
		}

		IReadOnlyList<ScenePreview> showList = shows.Shows;
		// Shows that are null or have no timeline are skipped, but the others keep their position
		// in shows.Shows as "index", so the indices in the output can have gaps.
		for (int index = 0; index < shows.Count; index++)
		{
			ScenePreview show = showList[index];
			if (show == null || show.Timeline == null)
			{
				continue;
			}

			Timeline timeline = show.Timeline;
			TimelineUC timelineControl = context.GetMainWindowTimeline(timeline);

			// The "bounds" flag is re-read for each show but gives the same value each time; when
			// it is absent or false, every bounds, top_panel and left_panel entry is left out.
			bool includeBounds = false;
			if (arguments != null && arguments.ContainsKey("bounds"))
			{
				includeBounds = ParseBoolean(arguments["bounds"]);
			}

			Dictionary<string, object> showState = new Dictionary<string, object>
			{
				{ "index", index },
				{ "name", show.Name }
			};

			if (timelineControl != null)
			{
				Dictionary<string, object> viewportInfo = timelineControl.GetTimelineViewport(timeline);

				if (viewportInfo.ContainsKey("viewport"))
				{
					Dictionary<string, object> viewport = viewportInfo["viewport"] as Dictionary<string, object>;
					if (viewport != null && includeBounds)
					{
						// Each panel entry is copied only when it is a Dictionary<string, object>;
						// main_panel becomes the show's own bounds, while the top and left panels
						// are wrapped as { bounds: ... }.
						if (viewport["main_panel"] is Dictionary<string, object> mainPanelBounds)
						{
							showState["bounds"] = mainPanelBounds;
						}
						if (viewport["top_panel"] is Dictionary<string, object> topPanelBounds)
						{
							showState["top_panel"] = new Dictionary<string, object> { { "bounds", topPanelBounds } };
						}
						if (viewport["left_panel"] is Dictionary<string, object> leftPanelBounds)
						{
							showState["left_panel"] = new Dictionary<string, object> { { "bounds", leftPanelBounds } };
						}
					}

					// Only time_pos, visible_start_time and zoom are copied from the viewport, and
					// a key the viewport lacks is simply not present in metadata.
					Dictionary<string, object> metadata = new Dictionary<string, object>();
					foreach (string key in new[] { "time_pos", "visible_start_time", "zoom" })
					{
						if (viewport.ContainsKey(key))
						{
							metadata[key] = viewport[key];
						}
					}
					showState["metadata"] = metadata;
				}

				if (viewportInfo.ContainsKey("tracks"))
				{
					object tracksValue = viewportInfo["tracks"];
					List<object> tracks;
					// Tracks may come back as List<object>, List<Dictionary<string, object>> or
					// any other IEnumerable; all three are normalised to List<object>, and items
					// that are not dictionaries are skipped below.
					if (tracksValue is List<object> trackList)
					{
						tracks = trackList;
					}
					else if (tracksValue is List<Dictionary<string, object>> trackDictionaries)
					{
						tracks = trackDictionaries.Cast<object>().ToList();
					}
					else if (tracksValue is IEnumerable trackItems)
					{
						tracks = trackItems.Cast<object>().ToList();
					}
					else
					{
						tracks = null;
					}

					if (tracks != null)
					{
						List<object> trackStates = new List<object>();
						foreach (object item in tracks)
						{
							Dictionary<string, object> track = item as Dictionary<string, object>;
							if (track == null)
							{
								continue;
							}

							Dictionary<string, object> trackState = new Dictionary<string, object>();
							if (includeBounds)
							{
								Dictionary<string, object> trackBounds = new Dictionary<string, object>();
								// Track bounds always start at x = 0; y and height come from the
								// track's y_start and height, and width is added only when
								// mainPanelWidth is positive.
								trackBounds["x"] = 0;
								if (track.ContainsKey("y_start"))
								{
									trackBounds["y"] = track["y_start"];
								}
								if (mainPanelWidth > 0)
								{
									trackBounds["width"] = mainPanelWidth;
								}
								if (track.ContainsKey("height"))
								{
									trackBounds["height"] = track["height"];
								}
								trackState["bounds"] = trackBounds;
							}
							foreach (string key in new[] { "index", "event_count" })
							{
								if (track.ContainsKey(key))
								{
									trackState[key] = track[key];
								}
							}
							trackStates.Add(trackState);
						}
						showState["tracks"] = trackStates;
					}
				}

				if (viewportInfo.ContainsKey("events"))
				{
					if (viewportInfo["events"] is Dictionary<string, object> events)
					{
						List<object> eventStates = new List<object>();
						foreach (KeyValuePair<string, object> entry in events)
						{
							Dictionary<string, object> eventInfo = entry.Value as Dictionary<string, object>;
							if (eventInfo == null)
							{
								continue;
							}

							Dictionary<string, object> eventState = new Dictionary<string, object>();
							string eventKey = entry.Key;
							// Event keys shaped like "scene:3,bank:1" are split at ",bank:":
							// IndexOf gives 7, Substring(6, 1) yields "3" and Substring(13) yields
							// "1". A part that does not parse as an int is left out, and any other
							// key shape gives neither index.
							if (eventKey.StartsWith("scene:") && eventKey.Contains(",bank:"))
							{
								int bankMarker = eventKey.IndexOf(",bank:");
								string sceneText = eventKey.Substring(6, bankMarker - 6);
								string bankText = eventKey.Substring(bankMarker + 6);
								if (int.TryParse(sceneText, out int sceneIndex))
								{
									eventState["scene_index"] = sceneIndex;
								}
								if (int.TryParse(bankText, out int bankIndex))
								{
									eventState["bank_index"] = bankIndex;
								}
							}

							if (includeBounds)
							{
								Dictionary<string, object> eventBounds = new Dictionary<string, object>();
								foreach (string key in new[] { "x", "y", "width", "height" })
								{
									if (eventInfo.ContainsKey(key))
									{
										eventBounds[key] = eventInfo[key];
									}
								}
								// An event gets a bounds entry only when it has at least one of x,
								// y, width or height.
								if (eventBounds.Count > 0)
								{
									eventState["bounds"] = eventBounds;
								}
							}
							eventStates.Add(eventState);
						}
						showState["events"] = eventStates;
					}
				}

				// Keys from the viewport info's own metadata are merged into the show's metadata
				// afterwards, so a key present in both ends up with the viewport info's value.
				if (viewportInfo.ContainsKey("metadata"))
				{
					if (viewportInfo["metadata"] is Dictionary<string, object> extraMetadata)
					{
						Dictionary<string, object> merged = showState["metadata"] as Dictionary<string, object> ?? new Dictionary<string, object>();
						foreach (KeyValuePair<string, object> pair in extraMetadata)
						{
							merged[pair.Key] = pair.Value;
						}
						showState["metadata"] = merged;
					}
				}
			}

			showStates.Add(showState);
		}

		return new Dictionary<string, object>
		{
			{ "selected_show_index", selectedShowIndex },
			{ "shows", showStates }
		};
	}

	/// <summary>
	/// Renders a run of frames from start to end (inclusive) in step increments, either of one
	/// scene or of a whole show, and returns each frame as base64 PNG or as an error tied to its
	/// time.
	/// </summary>
	private static Dictionary<string, object> RenderScenePreviewFrames(Dictionary<string, object> arguments)
	{
		MainViewModel context = ApplicationHost.GetInstance().Context;
		if (context == null)
		{
			return new Dictionary<string, object> { { "error", "no context" } };
		}

		// Defaults are 0 to 1000 ms by 100 at 320x180 against the scene target. The numbers are
		// parsed from their string form outside any try, so a non-numeric argument throws out of
		// this method.
		long start = 0L;
		long end = 1000L;
		long step = 100L;
		int width = 320;
		int height = 180;
		string target = "scene";
		int sceneIndex = -1;
		int bankIndex = -1;
		int showIndex = -1;

		if (arguments != null)
		{
			if (arguments.ContainsKey("start"))
				start = Convert.ToInt64(arguments["start"].ToString());
			if (arguments.ContainsKey("end"))
				end = Convert.ToInt64(arguments["end"].ToString());
			if (arguments.ContainsKey("step"))
				step = Convert.ToInt64(arguments["step"].ToString());
			if (arguments.ContainsKey("width"))
				width = Convert.ToInt32(arguments["width"].ToString());
			if (arguments.ContainsKey("height"))
				height = Convert.ToInt32(arguments["height"].ToString());
			if (arguments.ContainsKey("target"))
				target = arguments["target"].ToString().ToLower();
			if (arguments.ContainsKey("scene_index"))
				sceneIndex = Convert.ToInt32(arguments["scene_index"].ToString());
			if (arguments.ContainsKey("bank_index"))
				bankIndex = Convert.ToInt32(arguments["bank_index"].ToString());
			if (arguments.ContainsKey("show_index"))
				showIndex = Convert.ToInt32(arguments["show_index"].ToString());
		}

		// A step of zero or less is reset to 100, and an end before start is raised to start, so
		// the loop always ends and yields at least one frame.
		if (step <= 0L)
		{
			step = 100L;
		}
		if (end < start)
		{
			end = start;
		}

		Scene scene = null;
		ScenePreview show = null;
		// With target "show", show_index defaults to the selected show and an out-of-range index
		// leaves show null. Any other target uses scene_index and bank_index together (both
		// non-negative) for a WEBanks.kbc lookup, and otherwise falls back to the editing,
		// selected or highlighted scene, in that order.
		if (target == "show")
		{
			if (showIndex < 0)
			{
				showIndex = context.SelShowIndex;
			}
			IReadOnlyList<ScenePreview> showList = context.WEShows.Shows;
			if (0 <= showIndex && showIndex < showList.Count)
			{
				show = showList[showIndex];
			}
		}
		else if (sceneIndex >= 0 && bankIndex >= 0)
		{
			scene = context.WEBanks.kbc(new SceneKey(sceneIndex, bankIndex));
		}
		else
		{
			scene = context.SceneForEdit ?? context.SelectedScene ?? context.HighlightedOrSelectedScene;
		}

		if (scene == null && show == null)
		{
			return new Dictionary<string, object> { { "error", "no scene/show selected" } };
		}

		List<object> frames = new List<object>();
		// For example, start 0, end 1000 and step 100 render 11 frames at 0, 100, ..., 1000; when
		// end was clamped to start there is exactly one.
		for (long time = start; time <= end; time += step)
		{
			SKBitmap bitmap = null;
			try
			{
				if (scene != null)
				{
					bitmap = scene.GeneratePreview(time, width, height, -1f, ClipState.BlendMode.Normal, null);
				}
				else if (show != null)
				{
					bitmap = show.RenderFrame(time, width, height, -1, ClipState.BlendMode.Normal, null);
				}
			}
			catch (Exception ex)
			{
				// A failing frame is recorded with its message and the loop carries on, so one bad
				// time does not stop the remaining frames.
				frames.Add(new Dictionary<string, object> { { "time", time }, { "error", ex.Message } });
				continue;
			}

			if (bitmap == null)
			{
				frames.Add(new Dictionary<string, object> { { "time", time }, { "error", "null preview" } });
			}
			else
			{
				frames.Add(new Dictionary<string, object> { { "time", time }, { "png", EncodePngBase64(bitmap) } });
			}
		}

		// The returned start, end and step are the values after clamping, and count matches the
		// number of frame entries, error frames included.
		return new Dictionary<string, object>
		{
			{ "start", start },
			{ "end", end },
			{ "step", step },
			{ "count", frames.Count },
			{ "frames", frames }
		};
	}

	/// <summary>
	/// Renders a single frame of the editing, selected or highlighted scene at the given time,
	/// 640x360 by default. The window argument does not affect rendering; it is lowercased and
	/// returned with the scene's runtime type name.
	/// </summary>
	private static Dictionary<string, object> RenderScenePreview(Dictionary<string, object> arguments)
	{
		MainViewModel context = ApplicationHost.GetInstance().Context;
		if (context == null)
		{
			return new Dictionary<string, object> { { "error", "no context" } };
		}

		string window = "preview";
		int width = 640;
		int height = 360;
		long time = 0L;

		if (arguments != null)
		{
			if (arguments.ContainsKey("window"))
				window = arguments["window"].ToString().ToLower();
			if (arguments.ContainsKey("width"))
				width = Convert.ToInt32(arguments["width"].ToString());
			if (arguments.ContainsKey("height"))
				height = Convert.ToInt32(arguments["height"].ToString());
			if (arguments.ContainsKey("time"))
				time = Convert.ToInt64(arguments["time"].ToString());
		}

		Scene scene = context.SceneForEdit ?? context.SelectedScene ?? context.HighlightedOrSelectedScene;
		if (scene == null)
		{
			return new Dictionary<string, object> { { "error", "no scene selected" } };
		}

		SKBitmap bitmap;
		try
		{
			bitmap = scene.GeneratePreview(time, width, height, -1f, ClipState.BlendMode.Normal, null);
		}
		catch (Exception ex)
		{
			return new Dictionary<string, object> { { "error", ex.Message } };
		}

		if (bitmap == null)
		{
			return new Dictionary<string, object> { { "error", "null preview" } };
		}

		return new Dictionary<string, object>
		{
			{ "window", window },
			{ "scene_type", scene.GetType().Name },
			{ "time", time },
			{ "png", EncodePngBase64(bitmap) }
		};
	}

	/// <summary>
	/// Renders a strip animation's GUI control preview, 400x100 by default.
	/// </summary>
	private static Dictionary<string, object> RenderStripPreview(Dictionary<string, object> arguments)
	{
		MainViewModel context = ApplicationHost.GetInstance().Context;
		if (context == null)
		{
			return new Dictionary<string, object> { { "error", "no context" } };
		}

		int stripId = -1;
		int width = 400;
		int height = 100;
		double relTime = 0.5;

		if (arguments != null)
		{
			if (arguments.ContainsKey("strip_id"))
				stripId = Convert.ToInt32(arguments["strip_id"].ToString());
			if (arguments.ContainsKey("width"))
				width = Convert.ToInt32(arguments["width"].ToString());
			if (arguments.ContainsKey("height"))
				height = Convert.ToInt32(arguments["height"].ToString());
			if (arguments.ContainsKey("rel_time"))
				relTime = Convert.ToDouble(arguments["rel_time"].ToString());
		}

		LSS.Data.Scenes.StripScene.StripAnimation animation;
		// strip_id is honoured only when a StripScene2 is being edited; in any other case, a
		// negative id included, the selected strip animation (SelStripAnim) is used instead.
		if (stripId >= 0 && context.SceneForEdit is StripScene2 stripScene)
		{
			animation = stripScene.GetAnimationForStrip(stripId);
		}
		else
		{
			animation = context.SelStripAnim;
		}

		if (animation == null)
		{
			return new Dictionary<string, object> { { "error", "no strip animation selected" } };
		}

		SKBitmap bitmap;
		try
		{
			bitmap = animation.GenerateGuiControlPreview(width, height);
		}
		catch (Exception ex)
		{
			return new Dictionary<string, object> { { "error", ex.Message } };
		}

		if (bitmap == null)
		{
			return new Dictionary<string, object> { { "error", "null preview" } };
		}

		// The returned strip_id is the animation's own StripId, which can differ from the
		// requested one when the fallback was taken.
		return new Dictionary<string, object>
		{
			{ "strip_id", animation.StripId },
			{ "is_analog", animation.IsAnalog },
			{ "rel_time", relTime },
			{ "png", EncodePngBase64(bitmap) }
		};
	}

	/// <summary>
	/// Renders the preview of one animation in the library, chosen by group and position; both
	/// indices default to 0 and each is range-checked, so a bad value returns an error instead of
	/// throwing.
	/// </summary>
	private static Dictionary<string, object> RenderAnimationPreview(Dictionary<string, object> arguments)
	{
		MainViewModel context = ApplicationHost.GetInstance().Context;
		if (context == null)
		{
			return new Dictionary<string, object> { { "error", "no context" } };
		}

		int groupIndex = 0;
		int animIndex = 0;
		int width = 400;
		int height = 100;

		if (arguments != null)
		{
			if (arguments.ContainsKey("group_index"))
				groupIndex = Convert.ToInt32(arguments["group_index"].ToString());
			if (arguments.ContainsKey("anim_index"))
				animIndex = Convert.ToInt32(arguments["anim_index"].ToString());
			if (arguments.ContainsKey("width"))
				width = Convert.ToInt32(arguments["width"].ToString());
			if (arguments.ContainsKey("height"))
				height = Convert.ToInt32(arguments["height"].ToString());
		}

		AnimationLibrary2 library = context.Library;
		if (library == null || groupIndex < 0 || groupIndex >= library.Groups.Count)
		{
			return new Dictionary<string, object> { { "error", "bad group_index" } };
		}

		EffectGroup group = library.Groups[groupIndex];
		if (animIndex < 0 || animIndex >= group.Animations.Count)
		{
			return new Dictionary<string, object> { { "error", "bad anim_index" } };
		}

		StripSceneEntry entry = group.Animations[animIndex];
		if (entry == null || entry.Animation == null)
		{
			return new Dictionary<string, object> { { "error", "null animation" } };
		}

		SKBitmap bitmap;
		try
		{
			bitmap = entry.Animation.GenerateGuiControlPreview(width, height);
		}
		catch (Exception ex)
		{
			return new Dictionary<string, object> { { "error", ex.Message } };
		}

		if (bitmap == null)
		{
			return new Dictionary<string, object> { { "error", "null preview" } };
		}

		return new Dictionary<string, object>
		{
			{ "group_index", groupIndex },
			{ "anim_index", animIndex },
			{ "name", entry.Name },
			{ "png", EncodePngBase64(bitmap) }
		};
	}

	/// <summary>
	/// With window "main" (the default) the whole main window is rendered. Any other value renders
	/// the current scene instead, at 640x360 unless width or height is positive.
	/// </summary>
	private static Dictionary<string, object> CaptureWindowPreview(Dictionary<string, object> arguments)
	{
		MainViewModel context = ApplicationHost.GetInstance().Context;
		if (context == null)
		{
			return new Dictionary<string, object> { { "error", "no context" } };
		}

		string window = "main";
		int width = 0;
		int height = 0;
		long time = 0L;

		if (arguments != null)
		{
			if (arguments.ContainsKey("window"))
				window = arguments["window"].ToString().ToLower();
			if (arguments.ContainsKey("width"))
				width = Convert.ToInt32(arguments["width"].ToString());
			if (arguments.ContainsKey("height"))
				height = Convert.ToInt32(arguments["height"].ToString());
			if (arguments.ContainsKey("time"))
				time = Convert.ToInt64(arguments["time"].ToString());
		}

		if (window != "main")
		{
			Scene scene = context.SceneForEdit ?? context.SelectedScene ?? context.HighlightedOrSelectedScene;
			if (scene == null)
			{
				return new Dictionary<string, object> { { "error", "no scene selected" } };
			}

			int previewWidth = width > 0 ? width : 640;
			int previewHeight = height > 0 ? height : 360;
			SKBitmap bitmap;
			try
			{
				bitmap = scene.GeneratePreview(time, previewWidth, previewHeight, -1f, ClipState.BlendMode.Normal, null);
			}
			catch (Exception ex)
			{
				return new Dictionary<string, object> { { "error", ex.Message } };
			}

			if (bitmap == null)
			{
				return new Dictionary<string, object> { { "error", "null preview" } };
			}

			return new Dictionary<string, object> { { "window", window }, { "png", EncodePngBase64(bitmap) } };
		}

		LSS.GUI.MainWindow.MainWindow mainWindow = context.MainOpenedWindow;
		if (mainWindow == null)
		{
			return new Dictionary<string, object> { { "error", "no main window" } };
		}

		try
		{
			Rect bounds = mainWindow.Bounds;
			// A width or height of zero or less takes the window's own bounds, truncated to int;
			// if that still gives zero, for example a window not yet laid out, "bad size" is
			// returned.
			int captureWidth = width > 0 ? width : (int)bounds.Width;
			int captureHeight = height > 0 ? height : (int)bounds.Height;
			if (captureWidth <= 0 || captureHeight <= 0)
			{
				return new Dictionary<string, object> { { "error", "bad size" } };
			}

			// At 96 DPI one device-independent unit maps to one pixel, so the pixel size requested
			// equals the size in window units.
			RenderTargetBitmap renderTarget = new RenderTargetBitmap(new PixelSize(captureWidth, captureHeight), new Vector(96d, 96d));
			renderTarget.Render(mainWindow);
			using (MemoryStream stream = new MemoryStream())
			{
				renderTarget.Save(stream);
				string png = Convert.ToBase64String(stream.ToArray());
				return new Dictionary<string, object>
				{
					{ "window", window },
					{ "width", captureWidth },
					{ "height", captureHeight },
					{ "png", png }
				};
			}
		}
		catch (Exception ex)
		{
			return new Dictionary<string, object> { { "error", ex.Message } };
		}
	}

	/// <summary>
	/// Wraps the bitmap in an SKImage, encodes it as PNG and returns the bytes as base64; both the
	/// image and the encoded data are disposed before returning.
	/// </summary>
	private static string EncodePngBase64(SKBitmap bitmap)
	{
		using (SKImage image = SKImage.FromBitmap(bitmap))
		using (SKData data = image.Encode(SKEncodedImageFormat.Png, 100))
		{
			return Convert.ToBase64String(data.ToArray());
		}
	}

	/// <summary>
	/// Returns the timeline of the selected show, or null when there are no shows, the selected
	/// index is out of range (for example -1) or that entry is null.
	/// </summary>
	private static Timeline GetSelectedShowTimeline(MainViewModel context)
	{
		if (context == null || context.WEShows == null)
		{
			return null;
		}

		int showIndex = context.SelShowIndex;
		IReadOnlyList<ScenePreview> showList = context.WEShows.Shows;
		if (showIndex < 0 || showIndex >= showList.Count)
		{
			return null;
		}

		return showList[showIndex]?.Timeline;
	}

	/// <summary>
	/// Returns the effect of the first event selected in the show's timeline control; any missing
	/// link (context, timeline, control, model or selection) yields null.
	/// </summary>
	private static EffectBase GetSelectedEventEffect(MainViewModel context, Timeline timeline)
	{
		if (context == null || timeline == null)
		{
			return null;
		}

		TimelineUC timelineControl = context.GetMainWindowTimeline(timeline);
		if (timelineControl == null)
		{
			return null;
		}

		MainWindowModel model = timelineControl.MainWindowModel;
		if (model == null)
		{
			return null;
		}

		IAvaloniaReadOnlyList<TimelineEvent> selectedEvents = model.SelectedEvents;
		if (selectedEvents == null || selectedEvents.Count == 0)
		{
			return null;
		}

		return selectedEvents[0].Effect;
	}

	/// <summary>
	/// Splits text on commas or semicolons and keeps every part that parses as an invariant-culture
	/// double, silently dropping the rest. For example, "1.5; 2,x ,3" gives [1.5, 2, 3], while
	/// "1,5" gives [1, 5] because the comma always separates.
	/// </summary>
	private static List<double> ParseNumberList(object value)
	{
		List<double> numbers = new List<double>();
		if (value == null)
		{
			return numbers;
		}

		string text = value.ToString();
		if (string.IsNullOrEmpty(text))
		{
			return numbers;
		}

		text = text.Replace(';', ',');
		foreach (string part in text.Split(','))
		{
			if (double.TryParse(part.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
			{
				numbers.Add(number);
			}
		}
		return numbers;
	}

	/// <summary>
	/// A null pattern applies no filter. The type pattern is tested against the short type name and
	/// the name pattern against the control's Name, with a null Name tested as the empty string.
	/// </summary>
	private static bool MatchControl(Control control, Regex typePattern, Regex namePattern)
	{
		if (typePattern != null && !typePattern.IsMatch(control.GetType().Name))
		{
			return false;
		}
		if (namePattern != null && !namePattern.IsMatch(control.Name ?? ""))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Reads the header as TextBlock text first, then as a plain string, then through ToString,
	/// giving the empty string for a null header or null text.
	/// </summary>
	private static string GetTabHeaderText(TabItem tab)
	{
		if (tab.Header is TextBlock textBlock)
		{
			return textBlock.Text ?? "";
		}
		if (tab.Header is string headerText)
		{
			return headerText;
		}
		return tab.Header?.ToString() ?? "";
	}

	/// <summary>
	/// Closes at most one message box per call: the first window whose full type name contains
	/// "MsBox" (case-insensitive) or whose title is exactly "Application crashed".
	/// </summary>
	internal static void CloseMessageBoxes()
	{
		IClassicDesktopStyleApplicationLifetime desktop = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
		if (desktop == null)
		{
			return;
		}

		// ToArray takes a snapshot, so closing a window does not change the collection being
		// enumerated.
		foreach (Window window in desktop.Windows.ToArray())
		{
			string typeName = window.GetType().FullName ?? string.Empty;
			string title = window.Title ?? string.Empty;
			bool isMessageBox = typeName.Contains("MsBox", StringComparison.OrdinalIgnoreCase) || title == "Application crashed";
			if (isMessageBox)
			{
				// When the content exposes the message-box API, the result is set to No before
				// closing through IClose, so whoever awaits the box receives No; any other match
				// is closed as a plain window.
				if (window.Content is IFullApi<ButtonResult> messageBox)
				{
					messageBox.SetButtonResult(ButtonResult.No);
					((IClose)messageBox).Close();
					return;
				}
				window.Close();
				return;
			}
		}
	}

	/// <summary>
	/// Closes only the first window whose short type name is not "MainWindow" and logs its type, so
	/// each call removes at most one dialog.
	/// </summary>
	internal static void CloseNonMainWindows()
	{
		IClassicDesktopStyleApplicationLifetime desktop = ApplicationHost.GetInstance().Context.Desktop;
		if (desktop == null)
		{
			return;
		}

		foreach (Window window in desktop.Windows.ToArray())
		{
			string typeName = window.GetType().Name;
			if (typeName != "MainWindow")
			{
				window.Close();
				Console.WriteLine("!!! MCP: close_dialog - closed " + typeName + " !!!");
				return;
			}
		}
	}

	/// <summary>
	/// Holds the raw arguments for a video element rectangle change and turns them into a single
	/// SetVideoElementRectAction.
	/// </summary>
	private sealed class SetVideoElementRectCommand
	{
		public Dictionary<string, object> Arguments;

		internal void ApplyElementRect()
		{
			try
			{
				int videoElementIndex = 0;
				// Any missing key leaves its value at 0, so an empty argument set targets element
				// 0 with a zero-sized rectangle at the origin. Convert.ToSingle on a string
				// follows the current culture.
				float x = 0, y = 0, width = 0, height = 0;

				if (Arguments is not null)
				{
					if (Arguments.ContainsKey("element_index"))
						videoElementIndex = Convert.ToInt32(Arguments["element_index"].ToString());
					if (Arguments.ContainsKey("x"))
						x = Convert.ToSingle(Arguments["x"].ToString());
					if (Arguments.ContainsKey("y"))
						y = Convert.ToSingle(Arguments["y"].ToString());
					if (Arguments.ContainsKey("width"))
						width = Convert.ToSingle(Arguments["width"].ToString());
					if (Arguments.ContainsKey("height"))
						height = Convert.ToSingle(Arguments["height"].ToString());
				}

				ApplicationHost.GetInstance().ExecuteCommand(new SetVideoElementRectAction(videoElementIndex, new Avalonia.Rect(x, y, width, height)), ActionKind.None, true, false);
			}
			catch (Exception ex)
			{
				Console.WriteLine("!!! MCP: set_video_element_rect command error: " + ex.Message + " !!!");
			}
		}
	}

	/// <summary>
	/// Holds the raw arguments for a bank rename and dispatches a RenameBankAction; a missing
	/// bank_index means bank 0 and a missing name means the empty string, and errors are logged to
	/// the console, not thrown.
	/// </summary>
	private sealed class CommandPayload71
	{
		public Dictionary<string, object> Arguments;

		internal void ApplyBankRename()
		{
			try
			{
				int bankIndex = 0;
				string name = "";

				if (Arguments is not null)
				{
					if (Arguments.ContainsKey("bank_index"))
						bankIndex = Convert.ToInt32(Arguments["bank_index"].ToString());
					if (Arguments.ContainsKey("name"))
						name = Arguments["name"].ToString();
				}

				ApplicationHost.GetInstance().ExecuteCommand(new RenameBankAction(bankIndex, name), ActionKind.None, true, false);
			}
			catch (Exception ex)
			{
				Console.WriteLine("!!! MCP: rename_bank command error: " + ex.Message + " !!!");
			}
		}
	}

	private sealed partial class AddShowControlEvent
	{
		public Dictionary<string, object> Arguments;
	}
}

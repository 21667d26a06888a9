/*
 * Carries the parameters of one render pass as public fields: the time position, pixel range,
 * bounds and scale, brightness, quality mode, and the sample and weight lists. Reset returns every
 * field to a fixed start value. CopyFrom resets and then copies a source field by field, and Clone
 * and CloneState build on it. The lower-case properties are second names that read and write these
 * same fields, so writing through either name changes both.
 */
global using ClipState = RenderState2;
global using PreviewQuality = RenderState2.PreviewQuality;
using System.Collections.Generic;
using SkiaSharp;


public sealed partial class RenderState2
{
  /// <summary>
  /// What a render pass is for (a live preview, a still preview, an export ...); the values are
  /// in plain order, nothing saved fixes them.
  /// </summary>
  public enum PreviewQuality
  {
    Preview,
    REALTIME_P,
    High,
    Full,
    Final,
    All,
    VideoScene,
    VideoExport,
    Perspective,
  }

  /// <summary>
  /// The other name set's names (ClipState.BlendMode) for the PreviewQuality values.
  /// </summary>
  public static class BlendMode
  {
    /// <summary>
    /// Each constant is an existing PreviewQuality value, so comparing Mode against either name
    /// gives the same result.
    /// </summary>
    public const PreviewQuality Universes = PreviewQuality.REALTIME_P;
    public const PreviewQuality Normal = PreviewQuality.Full;
    public const PreviewQuality MaintainAndFill = PreviewQuality.All;
    public const PreviewQuality VideoScene = PreviewQuality.VideoScene;
    public const PreviewQuality VideoExport = PreviewQuality.VideoExport;
    public const PreviewQuality Perspective = PreviewQuality.Perspective;
  }

  public FrameTransform ColorSource;
  public int FirstPixel;
  public int LastPixel;
  public SKRect Bounds;
  public AnimationTimer Timeline;
  public bool IsInverted;
  public ILedStripProvider Source;
  public LedStrip Mapping;
  public long StartTime;
  public long CurrentTime;
  public long Position;
  public double Progress;
  public long Time;
  public long Delta;
  public long Offset;
  public long Duration;
  public bool IsComplete;
  public int Index;
  public bool IsVisible;
  public byte Brightness;
  public PreviewQuality Mode;
  public bool IsFrozen;
  public bool IsHidden;
  public float ScaleX = 1f;
  public float ScaleY = 1f;
  public int Repeat = 1;
  public List<double> Samples = new List<double>();
  public List<long> Times = new List<long>();
  public long Step = 1;
  public Dictionary<TimeGraphChannel, double> Weights = new Dictionary<TimeGraphChannel, double>();
  /// <summary>
  /// This starts true, but Reset sets it false, so a new state and a reset one differ in this
  /// field.
  /// </summary>
  public bool IsActive = true;

  public RenderState2()
  {
  }

  /// <summary>
  /// Clears the lists in place rather than replacing them, so any other holder of those lists sees
  /// them emptied too.
  /// </summary>
  public void Reset()
  {
    ColorSource = null;
    FirstPixel = 0;
    LastPixel = 0;
    Bounds = default(SKRect);
    ScaleX = 1f;
    ScaleY = 1f;
    Repeat = 1;
    Timeline = null;
    IsInverted = false;
    Mapping = null;
    Source = null;
    StartTime = 0;
    CurrentTime = 0;
    Position = 0;
    Time = 0;
    Delta = 0;
    Step = 1;
    Progress = 0;
    Index = 0;
    Offset = 0;
    Duration = 0;
    IsComplete = false;
    Samples.Clear();
    Times.Clear();
    IsVisible = false;
    Weights.Clear();
    IsActive = false;
    Brightness = 0;
    Mode = PreviewQuality.Preview;
    IsFrozen = false;
    IsHidden = false;
  }

  public RenderState2 Clone()
  {
    RenderState2 state = new RenderState2();
    state.CopyFrom(this);
    return state;
  }

  public void CopyFrom(RenderState2 aSource)
  {
    // Resetting first matters because Samples and Weights are appended to. Without it a reused
    // state would keep its old samples, and Weights.Add would throw on a key it already holds.
    Reset();

    // Object fields such as ColorSource, Timeline, Mapping and Source are copied by reference, so
    // the copy shares those objects with the source.
    ColorSource = aSource.ColorSource;
    FirstPixel = aSource.FirstPixel;
    LastPixel = aSource.LastPixel;
    Bounds = aSource.Bounds;
    ScaleX = aSource.ScaleX;
    ScaleY = aSource.ScaleY;
    Repeat = aSource.Repeat;
    Timeline = aSource.Timeline;
    IsInverted = aSource.IsInverted;
    Mapping = aSource.Mapping;
    Source = aSource.Source;
    StartTime = aSource.StartTime;
    Duration = aSource.Duration;
    CurrentTime = aSource.CurrentTime;
    Position = aSource.Position;

    foreach (double sample in aSource.Samples)
    {
      float value = (float)sample;
      Samples.Add(value);
    }

    Time = aSource.Time;
    Delta = aSource.Delta;
    Step = aSource.Step;
    Progress = aSource.Progress;
    Index = aSource.Index;
    Offset = aSource.Offset;
    IsVisible = aSource.IsVisible;
    IsComplete = aSource.IsComplete;

    // Weights gets its own dictionary entries, so later changes to either state's weights leave
    // the other state alone.
    foreach (TimeGraphChannel channel in aSource.Weights.Keys)
    {
      Weights.Add(channel, aSource.Weights[channel]);
    }

    IsActive = aSource.IsActive;
    Brightness = aSource.Brightness;
    Mode = aSource.Mode;
    IsFrozen = aSource.IsFrozen;
    IsHidden = aSource.IsHidden;
  }

  // The names ClipState's callers use (ClipState repeats this class under another name, issue 6).
  public FrameTransform sourceMedia { get => ColorSource; set => ColorSource = value; }
  public int sourceIndex { get => FirstPixel; set => FirstPixel = value; }
  public int sourceSubIndex { get => LastPixel; set => LastPixel = value; }
  public int zoomLevel { get => Repeat; set => Repeat = value; }
  public AnimationTimer effect { get => Timeline; set => Timeline = value; }
  public bool isLocked { get => IsInverted; set => IsInverted = value; }
  public ILedStripProvider mask { get => Source; set => Source = value; }
  public long startTimeMs { get => StartTime; set => StartTime = value; }
  /// <summary>
  /// This is read-only and hands out the Times list itself, so callers can change its contents but
  /// cannot replace the list.
  /// </summary>
  public List<long> keyframeTimes => Times;
  public double fadeLevel { get => Progress; set => Progress = value; }
  public long inPointMs { get => Time; set => Time = value; }
  public long loopEndMs { get => Duration; set => Duration = value; }
  public bool isEnabled { get => IsActive; set => IsActive = value; }
  /// <summary>
  /// Several second names point at fields with another meaning: layerOrder is Brightness, isVisible
  /// is IsFrozen and isFrozen is IsHidden. The field IsVisible has no second name.
  /// </summary>
  public byte layerOrder { get => Brightness; set => Brightness = value; }
  public PreviewQuality blendMode { get => Mode; set => Mode = value; }
  public bool isVisible { get => IsFrozen; set => IsFrozen = value; }
  public bool isFrozen { get => IsHidden; set => IsHidden = value; }
  public RenderState2 CloneState() => Clone();
  // The names the image generators read the clip rect and its two scale factors by.
  public SKRect jhk => Bounds;
  public float jhl => ScaleX;
  public float jhm => ScaleY;
  /// <summary>
  /// Both of these also read Bounds and have no setter.
  /// </summary>
  public SKRect WavePredrawQualityLevelValue => Bounds;
  public SKRect RenderLayoutRect => Bounds;
}

/*
 * Holds a named timeline, a synchronization set and a repeat flag, and raises ReactiveUI change
 * notifications when they change. It renders scene preview bitmaps. RenderPreview draws one frame
 * at PreviewTime into an owned Skia bitmap and copies it into an Avalonia bitmap, while
 * RenderFrame returns a fresh bitmap for any requested time. Both ask the timeline for effect
 * render sources, process each into a RenderContext, merge the results and draw a background scene
 * image under them before the application's preview renderer paints the merged group. It also
 * rewrites scene-frame indices on effects, saves and loads XML, and the global alias lets other
 * code name the class Show.
 */
global using Show = ScenePreview;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using ReactiveUI;
using SkiaSharp;
using FenbeRa.Xml;
using System.Xml;
using System.Diagnostics;
using FenbeRa.SystemUtils;

#pragma warning disable CS0169 // Field is never used
#pragma warning disable CS0649 // Field is never assigned
#pragma warning disable CS8618 // Non-nullable field is uninitialized. Consider declaring as nullable.
#pragma warning disable CS0067 // The event is never used
#pragma warning disable IDE0051 // Remove unused private members

/// <summary>
/// Контейнер таймлайнов, интегрированный в окружение
/// </summary>
public class ScenePreview : ReactiveObject
{
    /// <summary>
    /// Backing field for both Name and NameReadonly; _init and Reset set it to an empty string, and
    /// LoadXml writes it by ref with no notification.
    /// </summary>
    private string FName;
    private bool FRepeat;
    /// <summary>
    /// Skia bitmap held by this object; RenderPreview disposes the previous one before allocating
    /// its replacement.
    /// </summary>
    private SKBitmap? FPreviewImage;
    /// <summary>
    /// Avalonia copy of FPreviewImage, produced by EncodePreviewSource through a JPEG encode and
    /// decode.
    /// </summary>
    private Avalonia.Media.Imaging.WriteableBitmap? FPreviewImageSource;
    /// <summary>
    /// Created in the parameterless constructor before _init, which needs it to exist when it calls
    /// SetOwner.
    /// </summary>
    private Timeline FTimeline;
    /// <summary>
    /// Created in _init with this object as its owner; Duration reads its selected synchronizer.
    /// </summary>
    private SynchronizationSet FSynchronization;

    public string Name
    {
        get { return FName; }
        set
        {
            if (FName == value) return;
            FName = value;
            // NameReadonly reads the same field, so both notifications are raised to refresh
            // bindings to either property.
            this.RaisePropertyChanged(nameof(Name));
            this.RaisePropertyChanged(nameof(NameReadonly));
        }
    }

    public string NameReadonly
    {
        get { return FName; }
    }

    public Timeline Timeline
    {
        get { return FTimeline; }
    }

    public long Duration
    {
        // Takes the longer of the timeline and the selected synchronizer; e.g. a timeline of 5000
        // and a synchronizer of 7000 give 7000.
        get { return Math.Max(FTimeline.GetDuration(), FSynchronization.SelectedSynchronizer.GetDuration()); }
    }

    /// <summary>
    /// Момент таймлайна, в котором одновременно активно наибольшее число линий
    /// </summary>
    public long PreviewTime
    {
        get
        {
            // Each event becomes (line index, start, end); the best time is then found by a sweep
            // over these intervals.
            var LIntervals = new List<(int LineIndex, long Start, long End)>();
            int LLineIndex = 0;
            foreach (EventLine LLine in FTimeline.GetLines())
            {
                List<TimelineEvent>? LEvents = LLine?.GetEvents();
                if (LEvents == null)
                {
                    // The index still advances for a null line or an event-less line, so indices
                    // stay aligned with line positions.
                    LLineIndex++;
                    continue;
                }
                foreach (TimelineEvent LEvent in LEvents)
                {
                    if (LEvent is null) continue;
                    long LStart = LEvent.Time;
                    long LEnd = LEvent.Time + LEvent.Duration;
                    // Events with a negative duration are dropped; zero-length events are kept.
                    if (LEnd < LStart) continue;
                    LIntervals.Add((LLineIndex, LStart, LEnd));
                }
                LLineIndex++;
            }
            // With no usable events the preview time is 0.
            if (LIntervals.Count == 0) return 0;
            //
            var LFirst = LIntervals.OrderBy(i => i.Start).Select(i => (i.Start, i.End)).First();
            // Fallback time is the middle of the earliest-starting event; e.g. Time 1000 and
            // Duration 400 give 1200. OrderBy is stable, so equal starts keep collection order.
            long LDefaultTime = LFirst.Start + (LFirst.End - LFirst.Start) / 2;
            //
            var LPoints = new List<(long Time, bool IsStart, int LineIndex, long Start, long End)>();
            foreach (var LInterval in LIntervals)
            {
                // Each point carries its whole interval so an end point can be matched against the
                // interval stored for its line.
                LPoints.Add((LInterval.Start, true, LInterval.LineIndex, LInterval.Start, LInterval.End));
                LPoints.Add((LInterval.End, false, LInterval.LineIndex, LInterval.Start, LInterval.End));
            }
            // Points sort by time, and at equal times starts come before ends, so intervals
            // touching at one instant, like [0,100] and [100,200], count as overlapping at 100.
            LPoints.Sort((a, b) =>
            {
                int LResult = a.Time.CompareTo(b.Time);
                if (LResult != 0) return LResult;
                if (a.IsStart == b.IsStart) return 0;
                return a.IsStart ? -1 : 1;
            });
            //
            var LActive = new Dictionary<int, (long Start, long End)>();
            int LBestCount = 0;
            long LBestTime = LDefaultTime;
            bool LFound = false;
            for (int i = 0; i < LPoints.Count; i++)
            {
                var LPoint = LPoints[i];
                if (LPoint.IsStart)
                    LActive[LPoint.LineIndex] = (LPoint.Start, LPoint.End);
                else if (LActive.TryGetValue(LPoint.LineIndex, out var LActiveInterval) && LActiveInterval.Start == LPoint.Start && LActiveInterval.End == LPoint.End)
                    LActive.Remove(LPoint.LineIndex);
                //
                if (i + 1 < LPoints.Count)
                {
                    int LCount = LActive.Count;
                    if (LCount > 0)
                    {
                        // The intersection of all active intervals runs from the largest start to
                        // the smallest end.
                        long LMaxStart = long.MinValue;
                        long LMinEnd = long.MaxValue;
                        foreach (var LValue in LActive.Values)
                        {
                            if (LValue.Start > LMaxStart) LMaxStart = LValue.Start;
                            if (LValue.End < LMinEnd) LMinEnd = LValue.End;
                        }
                        // The strict comparison keeps the earliest position that reaches a given
                        // count.
                        if (LMaxStart <= LMinEnd && LCount > LBestCount)
                        {
                            LBestCount = LCount;
                            // Middle of the common overlap; e.g. active [0,400] and [200,600] give
                            // maxStart 200, minEnd 400 and a time of 300.
                            LBestTime = LMaxStart + (LMinEnd - LMaxStart) / 2;
                            LFound = true;
                            // Once every line of the timeline is active no larger count is
                            // possible, so the sweep stops.
                            if (LBestCount == FTimeline.GetLines().Count) break;
                        }
                    }
                }
            }
            // A best count of one or less falls back to the middle of the first event, so a
            // single-line timeline previews there.
            if (!LFound || LBestCount <= 1) return LDefaultTime;
            return LBestTime;
        }
    }

    public SynchronizationSet Synchronization
    {
        get { return FSynchronization; }
    }

    public SKBitmap? PreviewImage
    {
        get { return FPreviewImage; }
    }

    /// <summary>
    /// Exposes the writable bitmap under its base Bitmap type.
    /// </summary>
    public Avalonia.Media.Imaging.Bitmap? PreviewImageSource
    {
        get { return FPreviewImageSource; }
    }

    public bool Repeat
    {
        get { return FRepeat; }
        set
        {
            // The equality guard avoids redundant change notifications.
            if (FRepeat == value) return;
            FRepeat = value;
            this.RaisePropertyChanged(nameof(Repeat));
        }
    }

    public ScenePreview()
    {
        FTimeline = new Timeline();
        // _init must run after FTimeline is created, because it registers this object as the
        // timeline's owner.
        _init();
    }

    public ScenePreview(string name) : this()
    {
        // Assigned after the chained constructor because _init resets the name to an empty string.
        FName = name;
    }

    /// <summary>
    /// Конструктор
    /// </summary>
    private void _init()
    {
        FName = "";
        FTimeline.SetOwner(this);
        // Creating the synchronization set here means every instance has one before Duration or
        // Reset touch it.
        FSynchronization = new SynchronizationSet(this);
    }
    /// <summary>
    /// Деструктор
    /// </summary>
    private void Destroy()
    {
        // Delegates entirely to Reset.
        Reset();
    }
    /// <summary>
    /// Очистить данные
    /// </summary>
    public void Reset()
    {
        // Fields are cleared directly, so no property change notifications are raised and the
        // preview bitmaps are left as they are.
        FName = "";
        FRepeat = false;
        FTimeline.Clear();
        // Stops every synchronizer as well as clearing the timeline contents.
        FSynchronization.StopAll();
    }
    /// <summary>
    /// Клонировать объект
    /// </summary>
    /// <returns></returns>
    public ScenePreview Clone()
    {
        ScenePreview V = new ScenePreview();
        // The clone has its own timeline and synchronization set, filled through CopyFrom; preview
        // bitmaps are not copied.
        V.CopyFrom(this);
            return V;
    }
    /// <summary>
    /// Целевое присваивание
    /// </summary>
    /// <param name="aSource">Источник данных</param>
    public void CopyFrom(ScenePreview aSource)
    {
        // Reset runs first so the target timeline and synchronization set are emptied before the
        // source's data is assigned.
        Reset();
        // Fields are copied without notifications; bound views refresh only if the caller raises
        // them.
        FName = aSource.FName;
        FRepeat = aSource.FRepeat;
        FTimeline.Assign(aSource.FTimeline);
        FSynchronization.CopyFrom(aSource.FSynchronization);
    }
    /// <summary>
    /// Габарит рабочего поля
    /// </summary>
    /// <param name="aRatio">Пропорция ширины к высоте</param>
    /// <returns></returns>
    public Rect GetSceneRect(double aRatio)
    {
        // Ignores its argument and returns the unit rectangle, i.e. the whole scene in normalized
        // coordinates.
        return new Rect(0,0,1,1);
    }
    /// <summary>
    /// Дата модификации полноразмерного эскиза сцены изменилась
    /// </summary>
    public void ClearPreviewImage()
    {
        // Notifies only when an image was present; PreviewImageSource is left untouched.
        if (FPreviewImage != null)
        {
            this.FPreviewImage = null;
            this.RaisePropertyChanged(nameof(PreviewImage));
        }
    }
    /// <summary>
    /// Закачать в графический буфер растер превью сцены
    /// </summary>
    public void EncodePreviewSource()
    {
        // Needs FPreviewImage to be set; the pixels are encoded as JPEG at quality 100 and decoded
        // into a new WriteableBitmap.
        using (SKImage image = SKImage.FromBitmap(FPreviewImage))
        using (SKPixmap pixels = image.PeekPixels())
        using (SKData encoded = pixels.Encode( SKEncodedImageFormat.Jpeg, 100))
        using (Stream s = encoded.AsStream())
        {
            // No notification here; RenderPreview raises it when asked to.
            FPreviewImageSource = Avalonia.Media.Imaging.WriteableBitmap.Decode(s);
        }
    }
    /// <summary>
    /// Выполнить визуализацию предпросмотра
    /// </summary>
    /// <param name="aUpdatePropertiesNotifications">Генерация уведомлений об обновлении растра превью</param>
    public void RenderPreview(bool aUpdatePropertiesNotifications)
    {
        // The previous Skia bitmap is disposed before a new one replaces it.
        if (FPreviewImage != null) {
            FPreviewImage.Dispose();
            FPreviewImage = null;
        }
        int LPreviewWidth = ApplicationHost.GetInstance().Context.WESettings.SceneWidth;
        int LPreviewHeight = ApplicationHost.GetInstance().Context.WESettings.SceneWidth;
        FPreviewImage = new SKBitmap(LPreviewWidth, LPreviewHeight, false);
        var LApp = ApplicationHost.GetInstance().Context;
        var LViews = LApp.WEViews;
        var LStrips = LApp.WEStrips;
        //
        var LParams = new ClipState();
        LParams.fadeLevel = 0;
        LParams.inPointMs = PreviewTime;
        LParams.layerOrder = 255;
        LParams.mask = LStrips;
        LParams.loopEndMs = Duration;
        LParams.blendMode = ClipState.BlendMode.VideoExport;
        //
        var LFrameSources = new List<RuleBase>();
        // The timeline appends one render rule per source that contributes to the frame described
        // by LParams.
        FTimeline.MakeEffectRenderSources(ref LFrameSources, LParams);
        //
        RenderContext LCommonPreparedRenderElementsListGroup = new RenderContext();
        //
        foreach (var LEffectRenderSource in LFrameSources)
        {
            // Each source fills its own RenderContext; a source may set it to null, and such a
            // group is skipped. Thumbnails are not used.
            RenderContext? LPreviewItemsGroup = new RenderContext();
            List<ThumbnailPair>? LThumbnails = null;
            LEffectRenderSource.Process(ref LPreviewItemsGroup, ref LThumbnails);
            if (LPreviewItemsGroup != null)
                LCommonPreparedRenderElementsListGroup.AddGroup(LPreviewItemsGroup);
        }
        // The unit rectangle means the whole scene, so the renderer rectangle below reduces to (0,
        // 0, width, height).
        var LSceneFrameRect = new Avalonia.Rect(0, 0, 1, 1);
        {
            using (var CV = new SKCanvas(FPreviewImage))
            {
                CV.Clear(SKColors.Black);

                if (LViews.FullscalePreviewImage != null)
                    DrawScenePreview(LViews.ScenePreviewImage, CV, LSceneFrameRect, LPreviewWidth, LPreviewHeight, (byte)(LViews.BackgroundIntensityInt * 255f / 100f));

                var T = FTimeline.GetSelectedPreview();
                if (T != null && T.Synchronization.SelectedSynchronizer != null)
                {
                    // The selected preview's synchronizer creates a player that draws its
                    // background into the lower half of the bitmap, starting at height / 2.
                    var p = T.Synchronization.SelectedSynchronizer.CreatePlayer(T);
                    p.Activate();
                    int L = FTimeline.GetAppState().SelectedTimeLineFlatDuration;
                    // The app-wide value is changed only while the player draws and is restored
                    // right after, so other views keep their setting.
                    FTimeline.GetAppState().SelectedTimeLineFlatDuration = 160; // что бы картина хорошо просматривалась
                    p.DrawBackground(CV, 0, LPreviewHeight / 2, LPreviewWidth, LPreviewHeight, 0);
                    p.Deactivate();
                    FTimeline.GetAppState().SelectedTimeLineFlatDuration = L; // вернули что было
                }

                // Paints the merged render group over the background and synchronizer layer.
                ApplicationHost.GetInstance().Context.PreviewRenderer.RenderCommonPreparedRenderElementsListGroup(LCommonPreparedRenderElementsListGroup, CV, new Avalonia.Rect(-LPreviewWidth * LSceneFrameRect.X / LSceneFrameRect.Width, -LPreviewHeight * LSceneFrameRect.Y / LSceneFrameRect.Height, LPreviewWidth / LSceneFrameRect.Width, LPreviewHeight / LSceneFrameRect.Height), 1.35f);
            }
            // Runs after the canvas block, so the encoded copy contains everything drawn.
            EncodePreviewSource();
      
            // Callers can suppress notifications and raise them themselves.
            if (aUpdatePropertiesNotifications)
            {
                this.RaisePropertyChanged(nameof(PreviewImage));
                this.RaisePropertyChanged(nameof(PreviewImageSource));
            }
        }
    }
    /// <summary>
    /// Возвращает растер бкадра превью сцены
    /// </summary>
    /// <param name="aPreviewTime">Время кадра</param>
    /// <param name="aPreviewWidth">Размер изображения</param>
    /// <param name="aPreviewHeight">Размер изображения</param>
    /// <param name="aDetalisation">Уровень детализации рендера эскиза. 0 - полная детализация</param>
    /// <param name="aPreviewMarkBmp">Отметка для растра, отображаемая справа сверху. Если значение пустое - не отображается.</param>
    public virtual SKBitmap RenderFrame(long aPreviewTime, int aPreviewWidth, int aPreviewHeight, int aDetalisation, ClipState.PreviewQuality aPurpose, SKBitmap? aPreviewMarkBmp)
    {
        // выбрать источники кадра
        var LFrameSources = new List<RuleBase>();
        // Settings are read once so the frame uses one consistent snapshot of views and strips.
        ClipState LParams;
        ViewPreviewSettings LViews;
        LedStripCollection LStrips;
        {
            var App = ApplicationHost.GetInstance().Context;
            LViews = App.WEViews;
            LStrips = App.WEStrips;
            LParams = new ClipState();
            LParams.fadeLevel = 0;
            // Start and in point both take the requested time, and the caller's purpose is used as
            // the blend mode.
            LParams.startTimeMs = aPreviewTime;
            LParams.inPointMs = aPreviewTime;
            LParams.layerOrder = 255;
            LParams.mask = LStrips;
            LParams.loopEndMs = Duration;
            LParams.blendMode = aPurpose;
        }
        //
        FTimeline.MakeEffectRenderSources(ref LFrameSources, LParams);
        //
        SKBitmap LFrameBMP = new SKBitmap(aPreviewWidth, aPreviewHeight, false);
        using SKCanvas CV = new SKCanvas(LFrameBMP);
        CV.Clear(SKColors.Black);
        //
        RenderContext LCommonPreparedRenderElementsListGroup = new RenderContext();
        foreach (var LEffectRenderSource in LFrameSources)
        {
            RenderContext? LPreviewItemsGroup = new RenderContext();
            List<ThumbnailPair>? LThumbnails = null;
            LEffectRenderSource.Process(ref LPreviewItemsGroup, ref LThumbnails);
            if (LPreviewItemsGroup != null)
                LCommonPreparedRenderElementsListGroup.AddGroup(LPreviewItemsGroup);
        }
        //
        if (aDetalisation <= 0)
        {
            Avalonia.Rect r = new Avalonia.Rect(0,0,1,1);
            if (LViews.FullscalePreviewImage != null)
                DrawScenePreview(LViews.FullscalePreviewImage, CV, r, aPreviewWidth, aPreviewHeight, (byte)(LViews.BackgroundIntensityInt * 255f / 100f));
            ApplicationHost.GetInstance().Context.PreviewRenderer.RenderCommonPreparedRenderElementsListGroup(LCommonPreparedRenderElementsListGroup, CV, new Avalonia.Rect(- aPreviewWidth * r.X / r.Width, - aPreviewHeight * r.Y / r.Height, aPreviewWidth / r.Width, aPreviewHeight / r.Height), aDetalisation);
        }
        else
        {
            // fadeLevel is 0 here, so the viewport is computed for time 0.
            var LZoomedSceneFrameRect = ComputeSceneViewport(LParams.fadeLevel, aPreviewWidth, aPreviewHeight);
            //
            if (LViews.ScenePreviewImage != null)
                DrawScenePreview(LViews.ScenePreviewImage, CV, LZoomedSceneFrameRect, aPreviewWidth, aPreviewHeight, (byte)(LViews.BackgroundIntensityInt * 255f / 100f));
            // Maps the viewport onto the output; e.g. viewport (0.25, 0.25, 0.5, 0.5) and width
            // 200 give x = -100 and width 400, so the scene is drawn at double scale and the
            // viewport fills the frame.
            ApplicationHost.GetInstance().Context.PreviewRenderer.RenderCommonPreparedRenderElementsListGroup(LCommonPreparedRenderElementsListGroup, CV, new Avalonia.Rect(- aPreviewWidth * LZoomedSceneFrameRect.X / LZoomedSceneFrameRect.Width, - aPreviewHeight * LZoomedSceneFrameRect.Y / LZoomedSceneFrameRect.Height, aPreviewWidth / LZoomedSceneFrameRect.Width, aPreviewHeight / LZoomedSceneFrameRect.Height), aDetalisation);
        }
        // рисуем знак во фрейме (если есть)
        if (aPreviewMarkBmp != null)
        {
            using (SKPaint p = new SKPaint()
            {
                IsAntialias = true,
                FilterQuality = SKFilterQuality.Medium,
                Color = SKColors.White.WithAlpha(180),
            })
            {
                // The mark is stretched over the whole frame rectangle, with a white tint at alpha
                // 180 setting its opacity.
                CV.DrawBitmap(aPreviewMarkBmp, SKRect.Create(0, 0, aPreviewWidth, aPreviewHeight), p);
            }
        }
        //
        return LFrameBMP;
    }
    /// <summary>
    /// Выполнить рендер изображения полноразмерного эскиза
    /// </summary>
    /// <param name="aSPreview">Рендеруемое изображение</param>
    /// <param name="aCanvas">Целевой контейнер рендера</param>
    /// <param name="aPreviewFrameRect">Габарит на целевой поверхности для рендера изображения</param>
    /// <param name="aPreviewWidth">Размер целевого контейнера или детализированного изображения</param>
    /// <param name="aPreviewHeight">Размер целевого контейнера или детализированного изображения</param>
    /// <param name="aAlpha">Общая прозрачность изображения</param>
    protected void DrawScenePreview(SKBitmap aSPreview, SKCanvas aCanvas, Avalonia.Rect aPreviewFrameRect, int aPreviewWidth, int aPreviewHeight, byte aAlpha)
    {
        // Paint with medium filtering; the alpha of its white colour sets the image's overall
        // opacity.
        using (var p = new SKPaint())
        {
            p.IsAntialias = true;
            p.FilterQuality = SKFilterQuality.Medium;
            p.Color = SKColors.White.WithAlpha(aAlpha);
            // The normalized rectangle is scaled by the source bitmap size and stretched over the
            // whole output; e.g. (0.5, 0, 0.5, 1) on a 1000x500 image selects (500, 0, 500, 500).
            aCanvas.DrawBitmap(aSPreview, SKRect.Create((float)(aPreviewFrameRect.Left * aSPreview.Width), (float)(aPreviewFrameRect.Top * aSPreview.Height), (float)((aPreviewFrameRect.Right - aPreviewFrameRect.Left) * aSPreview.Width), (float)((aPreviewFrameRect.Bottom - aPreviewFrameRect.Top) * aSPreview.Height)), SKRect.Create(0, 0, aPreviewWidth, aPreviewHeight), p);
        }
    }
    /// <summary>
    /// Подобрать габарит сцены для рендера кадра указанного момента таймлайна 
    /// </summary>
    /// <param name="aFramePlayTime">Момент таймлайна</param>
    /// <param name="aPreviewWidth">Ширина выводимого изображения</param>
    /// <param name="aPreviewHeight">Высота выводимого изображения</param>
    /// <returns>Габарит</returns>
    protected Avalonia.Rect ComputeSceneViewport(double aFramePlayTime, int aPreviewWidth, int aPreviewHeight)
    {
        var TW = ApplicationHost.GetInstance().Context.WEViews;
        // Without a scene image the result is an empty rectangle at the origin.
        if (TW.ScenePreviewImage == null) { return new Avalonia.Rect(); }
        SKBitmap SPreview = TW.ScenePreviewImage;
        // GetSceneRect ignores its argument and returns the unit rectangle, so every traced case
        // starts from (0, 0, 1, 1).
        Avalonia.Rect LSceneFrameRect = GetSceneRect(aFramePlayTime);
        const double MinSceneFrameRectSize = 0.02;
        // пернесем на увеличенный габарит, но с минимально допустимым размером
        double zoom = 1.38;
        // The zoom is 1.38 unless the longer side is under 0.02, in which case zoom scales that
        // side up to exactly 0.02; e.g. width 0.01 gives zoom 2.
        if (LSceneFrameRect.Height < LSceneFrameRect.Width)
        {
            if ( LSceneFrameRect.Width < MinSceneFrameRectSize)
                zoom = MinSceneFrameRectSize / LSceneFrameRect.Width;
        }
        else
        {
            if ( LSceneFrameRect.Height < MinSceneFrameRectSize)
                zoom = MinSceneFrameRectSize / LSceneFrameRect.Height;
        }
        var c = LSceneFrameRect.Center;
        var cx = c.X;
        var cy = c.Y;
        // Scales the rectangle about its centre; the unit rectangle becomes (-0.19, -0.19, 1.38,
        // 1.38).
        LSceneFrameRect = new Avalonia.Rect(cx + (LSceneFrameRect.X - cx) * zoom, cy + (LSceneFrameRect.Y - cy) * zoom, LSceneFrameRect.Width * zoom, LSceneFrameRect.Height * zoom);
        // обрежем до размера кадра
        if (1.0 < LSceneFrameRect.Width || 1.0 < LSceneFrameRect.Height || LSceneFrameRect.Left < 0 || LSceneFrameRect.Top < 0 || 1.0 < LSceneFrameRect.Right || 1.0 < LSceneFrameRect.Bottom)
        {
            LSceneFrameRect = new Avalonia.Rect(0, 0, 1, 1);
        }
        // преобразуем габарит к пропорции изображения, с которого идет выборка
        var CanvasWidth = SPreview.Width;
        var CanvasHeight = SPreview.Height;
        //
        var x1 = 0.0;
        var x2 = 0.0;
        var y1 = 0.0;
        var y2 = 0.0;
        // Makes the rectangle square in normalized units by growing the shorter side about its
        // centre; e.g. (0.2, 0.4, 0.4, 0.2) gives zoom 2 and y from 0.3 to 0.7.
        if (LSceneFrameRect.Height < LSceneFrameRect.Width)
        {
            zoom = LSceneFrameRect.Width / LSceneFrameRect.Height;
            double cy2 = (LSceneFrameRect.Top + LSceneFrameRect.Bottom) / 2;
            //
            x1 = LSceneFrameRect.Left;
            x2 = LSceneFrameRect.Right;
            y1 = cy2 + (LSceneFrameRect.Top - cy2) * zoom;
            y2 = cy2 + (LSceneFrameRect.Bottom - cy2) * zoom;

        }
        else
        {
            // Equal sides take this branch with zoom 1, so a square rectangle, such as the unit
            // one, is returned unchanged.
            zoom = LSceneFrameRect.Height / LSceneFrameRect.Width;
            double cx2 = (LSceneFrameRect.Left + LSceneFrameRect.Right) / 2;
            //
            y1 = LSceneFrameRect.Top;
            y2 = LSceneFrameRect.Bottom;
            x1 = cx2 + (LSceneFrameRect.Left - cx2) * zoom;
            x2 = cx2 + (LSceneFrameRect.Right - cx2) * zoom;

        }
        // The result is not clamped again and may extend outside 0 to 1.
        return new Avalonia.Rect(x1,y1,x2-x1,y2-y1);
    }
    /// <summary>
    /// Репликация эскиза кадра на всех эффектах, в которых используется смена эскизов по кадрам сцены
    /// </summary>
    /// <param name="aFromSceneFrameIndex">Эскиз сцены - источник</param>
    /// <param name="aToSceneFrameIndex">Эскиз сцены - назначение</param>
    public void RemapSceneAddress(int aFromSceneFrameIndex, int aToSceneFrameIndex)
    {
        // Each event's effect is cast directly to SceneEffect, so an event carrying any other
        // effect type throws InvalidCastException.
        foreach (TimelineEvent LItem in FTimeline.GetAllEvents())
        {
            var Effect = LItem.Effect;
            var EffectC = (SceneEffect)Effect;
            var AF = EffectC.SceneAddress;
            if (AF.BankIndexValue == aFromSceneFrameIndex)
            {
                AF.BankIndexValue = aToSceneFrameIndex;
                // The changed address is written back through the property setter.
                EffectC.SceneAddress = AF;
            }
        }
    }
    /// <summary>
    /// Перестановка эскизов в контейнере
    /// </summary>
    /// <param name="aFromSceneFrameIndex">Эскиз сцены - источник</param>
    /// <param name="aToSceneFrameIndex">Эскиз сцены - назначение</param>
    public void SwapSceneAddress(int aFromSceneFrameIndex, int aToSceneFrameIndex)
    {
        // Exchanges the two indices across all events, using the same direct cast as
        // RemapSceneAddress.
        foreach (TimelineEvent LItem in FTimeline.GetAllEvents())
        {
            var Effect = LItem.Effect;
            var EffectC = (SceneEffect)Effect;
            var AF = EffectC.SceneAddress;
            if (AF.BankIndexValue == aFromSceneFrameIndex)
            {
                AF.BankIndexValue = aToSceneFrameIndex;
                EffectC.SceneAddress = AF;
                // Skipping the second test keeps an address just changed to the target index from
                // being switched straight back.
                continue;
            }
            if (AF.BankIndexValue == aToSceneFrameIndex)
            {
                AF.BankIndexValue = aFromSceneFrameIndex;
                EffectC.SceneAddress = AF;
            }
        }
    }
    /// <summary>
    /// Реплей работы блоков управления кадром
    /// </summary>
    public void ReplayTimeline()
    {
        var TP = ApplicationHost.GetInstance().Context.GetTimelinePlayer(FTimeline);
        //
        var uc = ApplicationHost.GetInstance().Context.GetMainWindowTimeline(FTimeline);
        // Both the player and the main-window timeline for this timeline must exist, otherwise
        // nothing is replayed.
        if (TP == null || uc == null) return;
        // репролируем - синхронизируем управляющую часть
        TP.OnReplay(uc);
    }
    /// <summary>
    /// Сохранить данные
    /// </summary>
    public void SaveXml(XmlSaveFile SaveFile, XmlElement aParentElement)
    {
        XmlUtils.AppendElement(SaveFile.XmlDoc, aParentElement, "Name", FName);
        // The flag is written with bool.ToString, giving True or False.
        XmlUtils.AppendElement(SaveFile.XmlDoc, aParentElement, "Repeat", FRepeat.ToString());
        XmlElement SynchronizationElement = SaveFile.XmlDoc.CreateElement("Synchronization");
        // The synchronization element is filled before it is attached to the parent.
        FSynchronization.SaveSynchronizers(SaveFile, SynchronizationElement);
        aParentElement.AppendChild(SynchronizationElement);
        // One Line element per timeline line, written in line order.
        foreach (EventLine strip in FTimeline.GetLines())
        {
            XmlElement LineElement = SaveFile.XmlDoc.CreateElement("Line");
            strip.SaveEvents(SaveFile, LineElement);
            aParentElement.AppendChild(LineElement);
        }
    }
    /// <summary>
    /// Загрузить данные
    /// </summary>
    /// <returns>Удачно?</returns>
    public bool LoadXml(XmlLoadFile aLoadFile, XmlNode aParentNode)
    {
        EZLogger.Info("Load show");
        // Only a found Name counts, so loading succeeds if a Name child exists even when nothing
        // else loads.
        int loadedRequiredPropertiesCount = 0;
        // strips
        EventLine LNewStrip;
        // Repeat is collected in a local and assigned after the loop; without a Repeat child it
        // becomes false.
        bool LNewValueRepeat = false;
        //
        foreach (XmlNode child in aParentNode.ChildNodes)
        {
            // TryToLoadString writes FName directly, so no Name notification is raised.
            if (XmlUtils.TryToLoadString(child, "Name", ref FName)) loadedRequiredPropertiesCount++;
            XmlUtils.TryToLoadBool(child, "Repeat", false, ref LNewValueRepeat);
            //
            if (child.Name == "Line")
            {
                LNewStrip = new EventLine();
                // A line whose events fail to load is dropped; loaded lines are added to whatever
                // lines the timeline already holds, since nothing here clears it.
                if (LNewStrip.LoadEvents(aLoadFile, child))
                {
                    LNewStrip.SetLine(FTimeline);
                    FTimeline.AddLine(LNewStrip);
                }
            }
            if (child.Name == "Synchronization")
            {
                FSynchronization.LoadSynchronizers(aLoadFile, child);
            }
        }
        // Repairs the selected line once all lines have been added.
        FTimeline.RepairSelectedLine(FTimeline.GetSelectedLine());
        FRepeat = LNewValueRepeat;
        return loadedRequiredPropertiesCount >= 1;
    }

    // Names the Show callers use (joined from src/Show.cs).
    public void SaveShow(XmlSaveFile s, XmlElement node) => SaveXml(s, node);
    /// <summary>
    /// Both wrappers forward unchanged, so the XML layout and the Name-based success result match
    /// SaveXml and LoadXml.
    /// </summary>
    public bool LoadShow(XmlLoadFile s, XmlNode node) => LoadXml(s, node);
}

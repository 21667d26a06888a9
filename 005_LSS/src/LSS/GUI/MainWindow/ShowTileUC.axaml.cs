/*
 * An Avalonia tile that shows one Show: its name, a time readout, a progress fill stretched
 * horizontally by a ScaleTransform, and an icon for the show's selected synchronizer. Assigning
 * Show through the property setter also replaces the application's current player, and every Show
 * change resets the view. UpdateTimePos fills in the readout and progress by reading the shared
 * frame queue's timeline position and formatting it per player type. Icons come from size-suffixed
 * asset files and are cached in a dictionary shared by all tiles.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Layout;
using Avalonia.Platform;
using LSS.Data.Controls;
using LSS.GUI.Timelines;
using System;
using System.Collections.Generic;

namespace LSS.GUI.MainWindow;

public partial class ShowTileUC : ChildWidget
{
    /// <summary>
    /// Any change to this property, including one made by a binding, reaches OnShowChanged through
    /// the observable subscribed in the constructor.
    /// </summary>
    public static readonly StyledProperty<Show?> ShowProperty = AvaloniaProperty.Register<ShowTileUC, Show?>("Show");
    private ScaleTransform _progressTransform;
    /// <summary>
    /// Keyed by the full sized URI and static, so each icon file is decoded once and shared across
    /// tiles.
    /// </summary>
    private static readonly Dictionary<string, Bitmap> _iconCache = new();
    /// <summary>
    /// The URI last applied, letting SetPlayerIcon skip reassigning the same bitmap on every
    /// update.
    /// </summary>
    private string? _lastIconKey;
    /// <summary>
    /// Pixel sizes for which icon variants exist; PickNearestIconSize keeps the earlier entry on
    /// ties, so this order favours smaller icons.
    /// </summary>
    private static readonly int[] _availableIconSizes = { 16, 24, 32, 48 };

    public ShowTileUC()
    {
        InitializeComponent();

        // Reuses the transform declared in markup if it is a ScaleTransform; otherwise installs
        // one with ScaleX 0 (empty bar) and ScaleY 1 (full height).
        _progressTransform = ProgressFill.RenderTransform as ScaleTransform;
        if (_progressTransform == null)
        {
            _progressTransform = new ScaleTransform(0, 1);
            ProgressFill.RenderTransform = _progressTransform;
        }

        // Avalonia's GetObservable also emits the current value on subscribe, so the view is
        // initialised here as well.
        this.GetObservable(ShowProperty).Subscribe(new System.Action<Show?>(OnShowChanged));
    }

    public Show? Show
    {
        get { return this.GetValue(ShowProperty); }
        set
        {
            if (Show == value)
                return;

            SetValue(ShowProperty, value);
            // Reads the already-updated property; a null show clears the player. Values set
            // through SetValue or bindings skip this line.
            AppContext.Player = Show?.Synchronization.SelectedSynchronizer.GetPlayer(Show);
        }
    }

    private void OnShowChanged(Show? show)
    {
        ApplyShowToView();
    }

    private void ApplyShowToView()
    {
        var show = Show;
        if (show == null)
        {
            TitleText.Text = "";
            TimeText.Text = "";
            _progressTransform.ScaleX = 0;
            return;
        }

        // Time and progress stay blank until UpdateTimePos fills them.
        TitleText.Text = show.Name ?? "";
        TimeText.Text = "";
        _progressTransform.ScaleX = 0;
    }

    private void SetProgressBarValue(double value)
    {
        // Fetches the fill's current transform instead of the field, so a replaced transform still
        // receives the value.
        var _progressTransform = ProgressFill.RenderTransform as ScaleTransform;
        if (_progressTransform == null)
        {
            _progressTransform = new ScaleTransform(0, 1);
            ProgressFill.RenderTransform = _progressTransform;
        }
        _progressTransform.ScaleX = value;
        _progressTransform.ScaleY = 1;
    }

    public void UpdateTimePos()
    {
        TimelinePlayer? sourcePlayer = ApplicationController.GetInstance().Context.GetPlayer(Show.Timeline);

        // Runs on every call; SetPlayerIcon returns early when the resulting URI is unchanged.
        if (Show.Synchronization.SelectedSynchronizer is ClockSynchronizer)
            SetPlayerIcon("avares://LSS4/Assets/Timeline/clock.png");
        else if (Show.Synchronization.SelectedSynchronizer is MusicSynchronizer)
            SetPlayerIcon("avares://LSS4/Assets/Timeline/music_on.png");
        else if (Show.Synchronization.SelectedSynchronizer is MidiTimecodeSynchronizer)
            SetPlayerIcon("avares://LSS4/Assets/Timeline/midi_timecode.png");

        // Only the tile whose show owns the current application player shows a time; others are
        // blanked.
        if (sourcePlayer == null || sourcePlayer != AppContext.Player || sourcePlayer.Show != Show)
        {
            TimeText.Text = "";
            SetProgressBarValue(0);
            return;
        }

        // Exact type comparison, so a subclass of these players matches none of the branches.
        if (sourcePlayer.GetType() == typeof(ClockPlayer))
        {
            var clockTimelinePos = ApplicationController.GetInstance().Context.RenderingContext.GetFrameQueue().GetTimelinePosition();
            if (clockTimelinePos < 0)
                clockTimelinePos = 0;
            string clockPos = PositionValue.MiliToStr(clockTimelinePos);
            TimeText.Text = clockPos;
            // Example: 30000 ms into a 120000 ms show gives 0.25.
            SetProgressBarValue(Show.Duration == 0 ? 0 : (double)clockTimelinePos / (double)Show.Duration);
        }
        else if (sourcePlayer.GetType() == typeof(MusicPlayer))
        {
            long timelinePos = ApplicationController.GetInstance().Context.RenderingContext.GetFrameQueue().GetTimelinePosition();
            if (timelinePos < 0)
                timelinePos = 0;
            TimeText.Text = PositionValue.MiliToStr(timelinePos);
            
            MusicPlayer? musicPlayer = (MusicPlayer)sourcePlayer;
            MusicSynchronizer? musicTimelineSync = (MusicSynchronizer)musicPlayer.Source;
            // Takes the larger fraction: at 60000 ms with a 120000 ms show (0.5) and an 80000 ms
            // track (0.75), the bar shows 0.75. Unlike the MTC branch, this is not capped at 1.
            SetProgressBarValue( Math.Max( Show.Duration == 0 ? 0 : (double)timelinePos / (double)Show.Duration,
                                            musicTimelineSync.GetDuration() == 0 ? 0 : (double)timelinePos / (double)musicTimelineSync.GetDuration()));
        }
        else if (sourcePlayer.GetType() == typeof(MTCPlayer))
        {
            MTCPlayer mtcPlayer = (MTCPlayer)sourcePlayer;
            // The MTC show settings are looked up by the show's index in WEShows.
            var index = AppContext.WEShows.IndexOf(Show);
            MtcShowSettings showControl = AppContext.Workspace.WEControls.MTC.MTCShows[index];

            MTCTime t = showControl.Context.CurrentMTCTime;
            // A negative incoming time is shown as 00:00:00:000.
            if (t.TimeInt64 < 0)
                t = new MTCTime(0, 0, 0, 0);
            int ms = t.Milisecond % 1000;
            FrameQueue ctx = ApplicationController.GetInstance().Context.RenderingContext.GetFrameQueue();

            long tms;
            // When playback is not allowed, position and progress read zero while the incoming MTC
            // time is still displayed.
            if (mtcPlayer.IsAllowedPlaying)
                tms = ctx.GetTimelinePosition();
            else
                tms = 0;

            var seq = "";
            seq += PositionValue.MiliToStr(tms);
            SetProgressBarValue(Show.Duration == 0 ? 0 : Math.Min(1, (double)tms / (double)Show.Duration));
            TimeText.Text = $"{seq} (Incoming MTC time: {t.Hour:00}:{t.Minute:00}:{t.Second:00}:{ms:000})";
        }

        // After the display update, a playing player is given the frame queue's current position.
        if (sourcePlayer.IsPlaying)
        {
            var pos = ApplicationController.GetInstance().Context.RenderingContext.GetFrameQueue().GetTimelinePosition();
            sourcePlayer.OnTimeElapsed(pos);
        }
    }

    private void SetPlayerIcon(string baseUri)
    {
        if (string.IsNullOrWhiteSpace(baseUri))
        {
            playerSourceButtonIcon.Source = null;
            _lastIconKey = null;
            return;
        }

        // Derive the icon size from the configured scene width, then pick the
        // nearest available PNG size for the current render scaling.
        var configuredWidth = AppContext.WESettings.SceneWidth;
        // Scene width divided by 7, then held between 16 and 20 DIP; e.g. 1280/7 ≈ 183 becomes 20.
        // The lower bound of 12 is always overridden by the 16 floor.
        var targetDip = Math.Max(12, (int)Math.Round(configuredWidth / 7.0));
        if (targetDip >= 20) { targetDip = 20; }
        if (targetDip <= 16) { targetDip = 16; }

        double scaling = 1.0;
        if (VisualRoot is TopLevel topLevel)
            scaling = topLevel.RenderScaling;

        // Example: 20 DIP at 1.5 scaling is 30 px, and the nearest variant is 32.
        int targetPx = (int)Math.Round(targetDip * scaling);
        int iconPx = PickNearestIconSize(targetPx);
        var uri = BuildSizedIconUri(baseUri, iconPx);
        if (_lastIconKey == uri)
            return;

        _lastIconKey = uri;
        if (!_iconCache.TryGetValue(uri, out var bmp))
        {
            // AssetLoader.Open throws if the sized asset file does not exist.
            bmp = new Bitmap(AssetLoader.Open(new Uri(uri)));
            _iconCache[uri] = bmp;
        }

        playerSourceButtonIcon.Source = bmp;
        // Size stays in DIPs, so a larger-pixel bitmap is drawn scaled to this box.
        playerSourceButtonIcon.Width = targetDip;
        playerSourceButtonIcon.Height = targetDip;
    }

    private static int PickNearestIconSize(int targetPx)
    {
        // Example: a target of 20 is 4 px from both 16 and 24; the strict comparison keeps 16.
        var best = _availableIconSizes[0];
        var bestDelta = Math.Abs(best - targetPx);
        for (int i = 1; i < _availableIconSizes.Length; i++)
        {
            int size = _availableIconSizes[i];
            int delta = Math.Abs(size - targetPx);
            if (delta < bestDelta)
            {
                best = size;
                bestDelta = delta;
            }
        }
        return best;
    }

    private static string BuildSizedIconUri(string baseUri, int size)
    {
        // Example: "clock.png" with size 24 becomes "clock_24.png"; a URI without a dot is
        // returned unchanged.
        int dot = baseUri.LastIndexOf('.');
        if (dot < 0)
            return baseUri;

        var insertion = $"_{size}";
        return baseUri.Insert(dot, insertion);
    }
}

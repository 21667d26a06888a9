/*
 * Exposes the main window's selection and display state to bindings: the current bank, scene,
 * show, library group, video element, scene under edit, control type and demo, plus the highlight
 * color and music-preview settings. Most setters store into a backing field only when the value
 * differs, then raise notifications for the property and for every computed property that reads
 * the same field, so bound views refresh together. SelectScene is the path for choosing a scene:
 * it finds the scene's position in SelectedBank, remembers the last non-null choice and queues the
 * scene on the rendering machine's transition renderer before announcing the dependent properties.
 * Bank and scene selection share state: changing SelBankIndex sets the flag behind
 * SelBankWasChanged, and SelectScene clears it.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using LSS.Data.Scenes.MultiScenes;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.Others;
using LSS.GUI.Timelines;
using Avalonia.Collections;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public sealed partial class MainViewModel : ReactiveObject
{
    private bool _IsTopPanelForMultiSceneWindowShown;

    public bool IsTopPanelForMultiSceneWindowShown
    {
        get => this._IsTopPanelForMultiSceneWindowShown;
        set
        {
            // RaiseAndSetIfChanged stores the value and raises the notification only when it
            // differs from the current one.
            if (this.RaiseAndSetIfChanged(ref this._IsTopPanelForMultiSceneWindowShown, value, nameof (IsTopPanelForMultiSceneWindowShown)))
                return;
        }
    }

    /// <summary>
    /// A new one-unit Thickness is built on each read, so every binding gets its own value.
    /// </summary>
    public Thickness SceneMargin => new Thickness(1.0);

    public CornerRadius SceneCorner => new CornerRadius(4.0);

    /// <summary>
    /// HighlightOutputColor and HighlightOutputColorBrush are computed from this value, so the
    /// setter notifies all three names.
    /// </summary>
    public ColorRGBW HighlightOutputColorRGBW
    {
        get => this.activeColor;

        set
        {
            if (this.activeColor == value)
                return;

            this.activeColor = value;

            this.RaisePropertyChanged(nameof (HighlightOutputColorRGBW));
            this.RaisePropertyChanged("HighlightOutputColor");
            this.RaisePropertyChanged("HighlightOutputColorBrush");
        }
    }

    public Avalonia.Media.Color HighlightOutputColor
    {
        get
        {
            // Alpha is fixed at 255 and the W channel is dropped; for example R=10, G=20, B=30,
            // W=200 gives the opaque color (10, 20, 30).
            return new Avalonia.Media.Color(byte.MaxValue, this.HighlightOutputColorRGBW.R, this.HighlightOutputColorRGBW.G, this.HighlightOutputColorRGBW.B);
        }
    }

    /// <summary>
    /// Builds a new brush on each read from the current highlight color.
    /// </summary>
    public SolidColorBrush HighlightOutputColorBrush => new SolidColorBrush(this.HighlightOutputColor);

    /// <summary>
    /// Pairs frameCount, the selected scene's position, with frameIndex, the selected bank index,
    /// in that argument order.
    /// </summary>
    public SceneKey SelSceneAddress => new SceneKey(this.frameCount, this.frameIndex);

    public IClassicDesktopStyleApplicationLifetime? Desktop
    {
        get => this.desktopLifetime;
        set => this.desktopLifetime = value;
    }

    public Scene? HighlightedScene
    {
        get => this.highlightedScene;

        set
        {
            if (this.highlightedScene == value)
                return;

            this.highlightedScene = value;
            this.RaisePropertyChanged(nameof (HighlightedScene));
            // HighlightedOrSelectedScene reads this field, so it is notified as well.
            this.RaisePropertyChanged("HighlightedOrSelectedScene");
        }
    }

    public Scene? HighlightedOrSelectedScene
    {
        get
        {
            // A highlighted scene takes precedence; only when none is highlighted does the
            // selection show through.
            if (this.highlightedScene != null)
                return this.highlightedScene;
            return this.SelectedScene;
        }
    }

    public bool IsEnabledMusicPreview
    {
        get => this.isEnabledMusicPreview;
        set
        {
            if (this.isEnabledMusicPreview == value)
                return;
            this.isEnabledMusicPreview = value;
            this.RaisePropertyChanged(nameof (IsEnabledMusicPreview));
            // The read-only mirror returns the same field, so both names are notified.
            this.RaisePropertyChanged("IsEnabledMusicPreviewReadonly");
        }
    }

    /// <summary>
    /// Returns the same field as IsEnabledMusicPreview, with no setter.
    /// </summary>
    public bool IsEnabledMusicPreviewReadonly => this.isEnabledMusicPreview;

    public int MusicPlaybackLatencyMs
    {
        get => this.musicPlaybackLatencyMs;
        set
        {
            if (this.musicPlaybackLatencyMs == value)
                return;
            this.musicPlaybackLatencyMs = value;
            this.RaisePropertyChanged(nameof (MusicPlaybackLatencyMs));
            this.RaisePropertyChanged("MusicPlaybackLatencyMsReadonly");
        }
    }

    /// <summary>
    /// Returns the same field as MusicPlaybackLatencyMs, with no setter.
    /// </summary>
    public int MusicPlaybackLatencyMsReadonly => this.musicPlaybackLatencyMs;

    public int SelLibGroupIndex
    {
        get => this.selLibGroupIndex;

        set
        {
            if (this.selLibGroupIndex == value)
                return;

            this.selLibGroupIndex = value;

            this.RaisePropertyChanged(nameof (SelLibGroupIndex));
            this.RaisePropertyChanged("SelLibGroup");
        }
    }

    public EffectGroup? SelLibGroup
    {
        // A negative index or one at or past Groups.Count gives null; for example index 3 with
        // three groups gives null.
        get => this.selLibGroupIndex >= 0 && this.Library.Groups.Count > this.selLibGroupIndex ? this.Library.Groups[this.selLibGroupIndex] : null;

        set
        {
            // A group that is not in Library.Groups yields -1, which makes the getter return null.
            int num = this.Library.Groups.IndexOf(value);

            if (this.selLibGroupIndex == num)
                return;

            this.selLibGroupIndex = num;

            // The index and the group change together, so both are notified.
            this.RaisePropertyChanged(nameof (SelLibGroupIndex));
            this.RaisePropertyChanged(nameof (SelLibGroup));
        }
    }

    public int SelSelectionGroupIndex
    {
        // The selection group index is kept in the outputWidth field.
        get => this.outputWidth;

        set
        {
            if (this.outputWidth == value)
                return;

            this.outputWidth = value;

            this.RaisePropertyChanged(nameof (SelSelectionGroupIndex));
            this.RaisePropertyChanged("SelSelectionGroup");
        }
    }

    /// <summary>
    /// -1 means no group; any other value indexes WESelectionGroups.Groups directly.
    /// </summary>
    public HotkeyStrip? SelSelectionGroup => this.outputWidth != -1 ? this.WESelectionGroups.Groups[this.outputWidth] : null;

    public SceneElement? SelVideoElement
    {
        get
        {
            // The selected element index is kept in outputHeight, where -1 means none.
            if (this.outputHeight == -1)
                return null;

            VideoScene? videoSceneForEdit = this.VideoSceneForEdit;

            if (videoSceneForEdit == null)
                return null;

            // An index past the element list gives null; for example index 5 with five elements
            // gives null.
            return this.outputHeight < 0 || this.outputHeight >= videoSceneForEdit.Elements.Count ? null : videoSceneForEdit.Elements[this.outputHeight];
        }
    }

    public int SelVideoElementIndex
    {
        get => this.outputHeight;

        set
        {
            if (this.outputHeight == value)
                return;

            this.outputHeight = value;

            this.RaisePropertyChanged("SelVideoElement");
            this.RaisePropertyChanged(nameof (SelVideoElementIndex));

            // Whether an animation can be inserted depends on the selected element, so those flags
            // are notified too.
            this.RaisePropertyChanged(nameof (CanInsertAnalogAnimation));
            this.RaisePropertyChanged(nameof (CanInsertDigitalAnimation));
        }
    }

    /// <summary>
    /// Asks the workspace for the address of the scene held in the playhead field.
    /// </summary>
    public SceneKey SceneForEditAddr => this.Workspace.GetSceneAddress(this.playhead);

    public VideoRenderWindowModel? RenderingSceneSettings => this.mainVideoRenderModel;

    public VideoRenderWindowModel? RenderingShowSettings => this.secondaryVideoRenderModel;

    public int NumberOfLEDs
    {
        // The LED count is kept in the lastRenderedFrame field.
        get => this.lastRenderedFrame;

        set
        {
            if (this.lastRenderedFrame == value)
                return;
            this.lastRenderedFrame = value;
            this.RaisePropertyChanged(nameof (NumberOfLEDs));
        }
    }

    public Scene? SceneForEdit
    {
        // The scene under edit is kept in the playhead field.
        get => this.playhead;

        set
        {
            if (this.playhead == value)
                return;

            this.playhead = value;

            // The address and the typed views are all derived from this scene, so each is notified
            // after it changes.
            this.RaisePropertyChanged(nameof (SceneForEditAddr));
            this.RaisePropertyChanged(nameof (SceneForEdit));

            this.RaisePropertyChanged(nameof (VideoSceneForEdit));
            this.RaisePropertyChanged(nameof (StripSceneForEdit));
        }
    }

    /// <summary>
    /// The as casts give null when the edited scene is of another kind, so at most one typed view
    /// is non-null.
    /// </summary>
    public StripScene2? StripSceneForEdit => this.SceneForEdit as StripScene2;

    public VideoScene? VideoSceneForEdit => this.SceneForEdit as VideoScene;

    public MultiScene? MultiSceneForEdit => this.SceneForEdit as MultiScene;

    public int SelBankIndex
    {
        get => this.frameIndex;

        set
        {
            if (this.frameIndex == value)
                return;

            this.frameIndex = value;

            // Marks the bank as changed; SelectScene clears the flag, so SelBankWasChanged is true
            // from a bank switch until the next scene selection.
            this.isLifetimeAttached = true;

            // The scene list comes from SelectedBank, so it is announced before the index
            // properties.
            this.RaisePropertyChanged(nameof (SelectedBank));

            this.RaisePropertyChanged(nameof (SelBankIndex));
            this.RaisePropertyChanged(nameof (SelBankIndexReadonly));
        }
    }

    /// <summary>
    /// The bank at SelBankIndex, or null when the index is outside the workspace's banks.
    /// </summary>
    public SceneBank? SelectedBank =>
        this.frameIndex >= 0 && this.frameIndex < this.WEBanks.Banks.Count ? this.WEBanks.Banks[this.frameIndex] : null;

    public bool SelBankWasChanged => this.isLifetimeAttached;

    public int SelBankIndexReadonly => this.frameIndex;

    /// <summary>
    /// The selected scene's position within the selected bank is kept in frameCount.
    /// </summary>
    public int SelSceneIndex => this.frameCount;

    public Scene? LastSelectedScene
    {
        get => this.lastSelectedScene;

        set
        {
            if (this.lastSelectedScene == value)
                return;

            this.lastSelectedScene = value;

            // WasSceneSelected reads the same field, so it is notified alongside.
            this.RaisePropertyChanged(nameof (WasSceneSelected));
            this.RaisePropertyChanged(nameof (LastSelectedScene));
        }
    }

    public CommandBase2? CommandForEdit
    {
        get => this.commandForEdit;

        set
        {
            if (this.commandForEdit == value)
                return;

            this.commandForEdit = value;

            this.RaisePropertyChanged(nameof (CommandForEdit));
        }
    }

    /// <summary>
    /// Updates the selection state, hands the scene to the transition renderer and announces every
    /// property derived from the selected scene; uncheckScene is passed on to the renderer's queue.
    /// </summary>
    public void SelectScene(Scene? scene, bool uncheckScene = false)
    {
        // A scene that is not among the bank's scenes gives -1, which reads as no selection.
        this.frameCount = DynamicData.ListEx.IndexOf<Scene>(this.SelectedBank.Scenes, scene);

        // Only a non-null choice is remembered, so deselecting keeps the previous last scene and
        // WasSceneSelected stays true.
        if (scene != null)
            this.lastSelectedScene = scene;

        // Clears the bank-changed flag set by SelBankIndex.
        this.isLifetimeAttached = false;

        // With no scene selected, the seek position is reset to -1 before the queue call.
        if (this.frameCount == -1)
            this.RenderingMachine.Context.GetTransitionRenderer().SetSeekPosition(-1L);

        // The scene is queued even when it is null or not found in the bank.
        this.RenderingMachine.Context.GetTransitionRenderer().QueueItem(scene, uncheckScene);

        if (scene != null)
            EZLogger.Info("Select scene " + scene.Name);
        else
            EZLogger.Info("Select scene null");

        // Each property below reads frameCount or the selected scene, so all are notified once the
        // state above is updated.
        this.RaisePropertyChanged(nameof (SelSceneIndex));
        this.RaisePropertyChanged(nameof (SelectedScene));
        this.RaisePropertyChanged(nameof (SelectedSceneWithOff));

        this.RaisePropertyChanged(nameof (SelectedPlayerShowWithOff));
        this.RaisePropertyChanged("SelStripAnim");

        this.RaisePropertyChanged(nameof (IsAnyStripAnimationSelected));
        this.RaisePropertyChanged(nameof (IsNoStripAnimationSelected));

        this.RaisePropertyChanged(nameof (CanInsertAnalogAnimation));
        this.RaisePropertyChanged(nameof (CanInsertDigitalAnimation));

        this.RaisePropertyChanged(nameof (HighlightedOrSelectedScene));
        this.RaisePropertyChanged(nameof (IsSomeSceneSelected));
        this.RaisePropertyChanged(nameof (WasSceneSelected));

        this.RaisePropertyChanged(nameof (LastSelectedScene));
    }

    /// <summary>
    /// Starts a transition with the given timing directly on the renderer, without touching the
    /// selection state or raising notifications.
    /// </summary>
    public void ApplySceneEffect(Scene scene, FadeTimingSettings timing)
    {
        this.RenderingMachine.Context.GetTransitionRenderer().StartTransition(scene, timing);
    }

    public bool IsSomeSceneSelected => this.frameCount != -1;

    public bool WasSceneSelected => this.lastSelectedScene != null;

    public Scene? SelectedScene
    {
        get
        {
            SceneBank selectedBank = this.SelectedBank;

            // An index outside the bank's scenes gives null; for example frameCount 4 with four
            // scenes gives null.
            if (this.frameCount < 0 || ((IReadOnlyCollection<Scene>) selectedBank.Scenes).Count <= this.frameCount)
                return null;

            return ((IReadOnlyList<Scene>) selectedBank.Scenes)[this.frameCount];
        }
    }

    /// <summary>
    /// Returns the selected scene; with no scene it returns null when a player show is selected, or
    /// the shared OffScene instance when neither is selected.
    /// </summary>
    public Scene? SelectedSceneWithOff
    {
        get
        {
            Scene? selectedScene = this.SelectedScene;
            ScenePreview? selectedPlayerShow = this.SelectedPlayerShow;

            if (selectedScene == null && selectedPlayerShow != null)
                return null;

            if (selectedScene == null && selectedPlayerShow == null)
                return OffScene.GetInstance();

            return selectedScene;
        }
    }

    public int SelShowIndex
    {
        get => this.selShowIndex;

        set
        {
            if (this.selShowIndex == value)
                return;

            this.selShowIndex = value;

            this.RaisePropertyChanged(nameof (SelectedShow));
            this.RaisePropertyChanged(nameof (SelShowIndex));
            this.RaisePropertyChanged(nameof (SelShowIndexReadonly));
            this.RaisePropertyChanged(nameof (IsSomeShowSelected));
            // Called after the show notifications because the music-player properties read
            // SelectedShow.
            this.RaiseMusicPlayerChanged();
        }
    }

    /// <summary>
    /// The show at SelShowIndex, or null when none (-1) or the index is past the workspace's shows.
    /// </summary>
    public Show? SelectedShow =>
        this.selShowIndex >= 0 && this.selShowIndex < this.WEShows.Count ? this.WEShows.GetShow(this.selShowIndex) : null;

    public int SelShowIndexReadonly => this.selShowIndex;

    public bool IsSomeShowSelected => this.selShowIndex != -1;

    public bool IsUsedGridInTimeline
    {
        // The grid flag is kept in the isRecording field.
        get => this.isRecording;

        set
        {
            if (this.isRecording == value)
                return;

            this.isRecording = value;

            this.RaisePropertyChanged(nameof (IsUsedGridInTimeline));
        }
    }

    public string CurrentTimecodeText
    {
        get
        {
            // Each missing step, whether no show, no timeline or no player, returns the same zero
            // timecode text.
            if (this.SelectedShow == null)
                return "00:00:000";

            Timeline? timeline = this.SelectedShow.Timeline;

            if (timeline == null)
                return "00:00:000";

            TimelinePlayer? timelinePlayer = this.GetTimelinePlayer(timeline);

            return timelinePlayer == null ? "00:00:000" : timelinePlayer.TimecodeText;
        }
    }

    public string MusicPlayerFilePath
    {
        get
        {
            AudioSynchronizer musicPlayer;

            // Without a show the text is the placeholder; otherwise the show's synchronization is
            // asked for its audio synchronizer.
            if (this.SelectedShow == null)
                return "no file";

            musicPlayer = this.SelectedShow.Synchronization.GetSynchronizer(typeof (AudioSynchronizer)) as AudioSynchronizer;

            return musicPlayer.GetAudioPath();
        }
    }

    public string MusicPlayerFile
    {
        get
        {
            AudioSynchronizer musicPlayer;

            if (this.SelectedShow == null)
                return "no file";

            musicPlayer = this.SelectedShow.Synchronization.GetSynchronizer(typeof (AudioSynchronizer)) as AudioSynchronizer;

            // Keeps only the file name of the audio path; for example a path ending in track.wav
            // gives track.wav.
            return Path.GetFileName(musicPlayer.GetAudioPath());
        }
    }

    /// <summary>
    /// Each player flag tests the type of the selected synchronizer and is false when no show is
    /// selected.
    /// </summary>
    public bool IsClockPlayerSelected => this.SelectedShow != null && this.SelectedShow.Synchronization.SelectedSynchronizer is ClockSynchronizer;

    public bool IsMusicPlayerSelected => this.SelectedShow != null && this.SelectedShow.Synchronization.SelectedSynchronizer is AudioSynchronizer;

    public bool IsMTCPlayerSelected => this.SelectedShow != null && this.SelectedShow.Synchronization.SelectedSynchronizer is MtcSynchronizer;

    public CommandBase? ActiveControl
    {
        get
        {
            // Creates a new instance on each read when the type is one of ControlTypes, and
            // returns null otherwise.
            return !WEControls.ControlTypes.Contains(this.activeControlType) ? null : WEControls.CreateInstance(this.activeControlType);
        }
    }

    public Type? ActiveControlType
    {
        get => this.activeControlType;

        set
        {
            if (this.activeControlType == value)
                return;

            this.activeControlType = value;

            this.RaisePropertyChanged(nameof (ActiveControlType));
            this.RaisePropertyChanged(nameof (ActiveControlIndex));

            this.RaisePropertyChanged(nameof (ActiveControl));
        }
    }

    /// <summary>
    /// Gives -1 when the active type is not in ControlTypes.
    /// </summary>
    public int ActiveControlIndex => DynamicData.ListEx.IndexOf<Type>(WEControls.ControlTypes, this.activeControlType);

    public bool IsSomeDemoActive => this.ActiveDemoIndex != -1;

    /// <summary>
    /// The index of the first active demo of the workspace's demo control, or -1 when none plays.
    /// </summary>
    public int ActiveDemoIndex
    {
        get
        {
            // Scans the demos on each read and returns the first active one's position, so with
            // several active demos only the earliest counts.
            IAvaloniaList<DemoSequence> demos = this.WEControls.DemoControl.Demos;
            for (int i = 0; i < demos.Count; i++)
            {
                if (demos[i].IsActive)
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// ActiveDemoIndex is evaluated by the test and again by the lookup, and an empty name means no
    /// demo is active.
    /// </summary>
    public string ActiveDemoName => this.ActiveDemoIndex != -1 ? this.WEControls.DemoControl.Demos[this.ActiveDemoIndex].Name : string.Empty;

    /// <summary>
    /// True when at least one demo exists, whether or not any is active.
    /// </summary>
    public bool IsSomeDemoDefined => this.WEControls.DemoControl.Demos.Count != 0;
}

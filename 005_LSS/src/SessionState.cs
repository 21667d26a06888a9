global using FrameTransform = SessionState;
using System.Collections.Generic;

/// <summary>
/// Holds the state of a playback session: strips, player, output windows and playback items.
/// </summary>
public sealed class SessionState : IRequestHandler
{
    // LED strips of the session
    private LedStripCollection strips = null!;

    // player that renders the layer transitions
    private LayerTransitionRenderer player = null!;

    // scheduler of the session
    private MappingPresenter scheduler = null!;

    // LED controller of the session
    private UdpLedController? ledController;

    // current playback position
    private long position;

    /// <summary>
    /// Only stored here; this class never reads it itself.
    /// </summary>
    private bool busy;

    /// <summary>
    /// Sessions start active, and only SetActive changes this.
    /// </summary>
    private bool active = true;

    // animations of the session
    private Scene animationStore = new StripScene2();

    // output windows of the session
    private List<IFrameOutput> viewWindows = new();

    // items played in the session
    private List<ThumbnailPair> playbackItems = new();

    private readonly PreviewOverlay overlay = new();

    /// <summary>
    /// The marks laid over the preview beside the scene, which the strip-scene editor resets.
    /// </summary>
    public PreviewOverlay GetOverlay() => overlay;

    public SessionState()
    {
    }

    internal LayerTransitionRenderer GetPlayer() => player;

    /// <summary>
    /// Fills the session from the program's context before it renders (RenderTask, the export
    /// jobs): the workspace's strips and a player of its own.
    /// </summary>
    public void Handle(ActionContext context)
    {
        strips = context.WEStrips;
        player = new LayerTransitionRenderer();
    }

    // The export jobs' names for Handle (LedFrameExportJob, LightingPlayback).
    public void Initialize(ActionContext context) => Handle(context);
    public void ResetState(ActionContext context) => Handle(context);

    public long GetPosition() => position;

    public void SetPosition(long value) => position = value;

    /// <summary>
    /// Returns the live list rather than a copy, so callers adding or removing windows change the
    /// session directly.
    /// </summary>
    public List<IFrameOutput> GetViewWindows() => viewWindows;

    public List<ThumbnailPair> GetPlaybackItems() => playbackItems;

    internal MappingPresenter GetScheduler() => scheduler;

    public LedStripCollection GetStrips() => strips;

    public bool IsBusy() => busy;

    public void SetBusy(bool value)
    {
        busy = value;
    }

    public bool IsActive() => active;

    public void SetActive(bool value)
    {
        active = value;
    }

    public Scene GetAnimationStore() => animationStore;

    /// <summary>
    /// Closes each window but keeps it in the list. Close must not add or remove entries, because
    /// changing a List during foreach throws.
    /// </summary>
    public void CloseViewWindows()
    {
        foreach (var item in viewWindows)
        {
            item.Close();
        }
    }

    // Names the FrameTransform callers use (joined from src/FrameTransform.cs).
    public long GetStartTime() => GetPosition();
    public void SetStartTime(long startTime) => SetPosition(startTime);
    public List<ThumbnailPair> GetMarkers() => GetPlaybackItems();
    public StripCollection GetOwner() => GetStrips();
    public SceneItem GetRenderItem() => GetAnimationStore();

    // The player under the names the timeline commands use.
    public LayerTransitionRenderer GetPlayback() => GetPlayer();
    // AppStartup's name for it when it fades the preview out at the end (written by area start).
    public LayerTransitionRenderer GetLiveData() => GetPlayer();
    public LayerTransitionRenderer guv() => GetPlayer();
    public LayerTransitionRenderer GetTransitionRenderer() => GetPlayer();
    public LayerTransitionRenderer GetDefaultPlaybackRenderer() => GetPlayer();
    public LayerTransitionRenderer GetTimeSource() => GetPlayer();
    public LayerTransitionRenderer GetFrameQueue() => GetPlayer();
    public LayerTransitionRenderer GetLayerTransitionRenderer() => GetPlayer();
    public LayerTransitionRenderer GetCS() => GetPlayer();
    public LayerTransitionRenderer GetBlending() => GetPlayer();
    public LayerTransitionRenderer GetPreviewContext() => GetPlayer();
    public LayerTransitionRenderer GetPreviewModel() => GetPlayer();
    public LayerTransitionRenderer CurrentControlData => GetPlayer();
    public LayerTransitionRenderer GetEffectsManager() => GetPlayer();
    public LayerTransitionRenderer GetEditSoundServices() => GetPlayer();
    public LayerTransitionRenderer GetRenderer() => GetPlayer();
    public LayerTransitionRenderer GetTimelinePlayer() => GetPlayer();
    public LayerTransitionRenderer GetSelection() => GetPlayer();
    public LayerTransitionRenderer GetShow() => GetPlayer();
    public LayerTransitionRenderer GetShowTimeDisplay() => GetPlayer();
    public LayerTransitionRenderer TimeManager => GetPlayer();
    public LayerTransitionRenderer GetTimeline() => GetPlayer();
    public LayerTransitionRenderer GetMediaSync() => GetPlayer();
    public LayerTransitionRenderer GetPreviewController() => GetPlayer();
    public LayerTransitionRenderer GetDemoPlayer() => GetPlayer();
    public LayerTransitionRenderer GetGlobalFrame() => GetPlayer();
    public LayerTransitionRenderer GetOpenGlRendering() => GetPlayer();
    public LayerTransitionRenderer GetContext() => GetPlayer();
    public LayerTransitionRenderer GetTimer() => GetPlayer();
    public LayerTransitionRenderer dpj() => GetPlayer();
    public LayerTransitionRenderer GetProjectInterface() => GetPlayer();
    public LayerTransitionRenderer GetCoreParamsDataLocker() => GetPlayer();

    // The timeline editor's copy buffer.
    private readonly CopyBuffer clipboard = new CopyBuffer();
    public CopyBuffer GetClipboard() => clipboard;
    public LayerTransitionRenderer GetTimelineRenderingSettings() => GetPlayer();

    // The presenters a frame is handed to (the video scene editor registers its preview presenter)
    // and the previews a frame made, under the names their callers use.
    public List<IFrameOutput> GetRenderingRequests() => GetViewWindows();
    public List<ThumbnailPair> GetPreviews() => GetPlaybackItems();
}

/*
 * Holds video render settings as bindable properties; each setter uses ReactiveUI's
 * RaiseAndSetIfChanged, which stores the value and notifies bound views only when it changes.
 */
namespace LSS.GUI.Others;

using ReactiveUI;

public class VideoRenderWindowModel : WindowModel
{
	private VideoFrameExporter? task;

	private SceneItem? scene;

	private Show? show;

	/// <summary>
	/// These defaults stand until a view sets them: 60 fps, 720, one repeat and an empty path.
	/// </summary>
	private int fps = 60;

	private int widthHeight = 720;

	private string videoPath = "";

	private int repeat = 1;

	public VideoFrameExporter? Task
	{
		get
		{
			return task;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref task, value, "Task");
		}
	}

	public SceneItem? Scene
	{
		get
		{
			return scene;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref scene, value, "Scene");
		}
	}

	public Show? Show
	{
		get
		{
			return show;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref show, value, "Show");
		}
	}

	public int Fps
	{
		get
		{
			return fps;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref fps, value, "Fps");
		}
	}

	public int WidthHeight
	{
		get
		{
			return widthHeight;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref widthHeight, value, "WidthHeight");
		}
	}

	/// <summary>
	/// Computed from videoPath, so it raises no notification itself; the VideoPath setter raises
	/// it.
	/// </summary>
	public bool IsVideoPathFilled => videoPath != "";

	public string VideoPath
	{
		get
		{
			return videoPath;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref videoPath, value, "VideoPath");
			// Runs even when the path is unchanged; without it, bindings to IsVideoPathFilled
			// would go stale.
			this.RaisePropertyChanged("IsVideoPathFilled");
		}
	}

	public int Repeat
	{
		get
		{
			return repeat;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref repeat, value, "Repeat");
		}
	}
}

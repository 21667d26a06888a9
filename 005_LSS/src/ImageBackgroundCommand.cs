/*
 * Sets the image path of one IGImages generator inside a video scene as an undoable edit. Execute,
 * InvExecute and RememberOrigValue each look up the scene by m_vsIterator in the workspace and
 * reach the generator through Elements[m_IGIndex]. RememberOrigValue stores the current path in
 * m_prevImagePath, Execute writes m_imagePath and InvExecute writes the stored path back. After
 * writing, the shell window's video scene view is refreshed if it is active; without a shell
 * window the legacy window is updated instead.
 */
global using SetImagePathCommand = ImageBackgroundCommand;
using LSS.GUI;
using LSS.GUI.NewDesign;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using FenbeRa.Xml;

public sealed partial class ImageBackgroundCommand : IEditCommand
{
	#region Private Fields

	/// <summary>
	/// Addresses the scene whose element list m_IGIndex indexes; both are needed to reach the
	/// generator.
	/// </summary>
	private SceneAddress m_vsIterator;

	private int m_IGIndex = -1;
	private string m_imagePath;
	private string m_prevImagePath;

	#endregion // Private Fields

	public ImageBackgroundCommand()
	{
	}

	/// <summary>
	/// Sets the image path of the image layer at igIndex in the video scene at sceneAddress.
	/// </summary>
	public ImageBackgroundCommand(SceneAddress sceneAddress, int igIndex, string imagePath)
	{
		m_vsIterator = sceneAddress;
		m_IGIndex = igIndex;
		m_imagePath = imagePath;
	}

	#region Public Properties

	public override string TypeName => "SetIGImagesFilePath";

	public override ActionKind ActionType => ActionKind.Edit;

	#endregion // Public Properties

	#region Function Body

	public override string GenerateDescription(ActionContext context)
	{
		string str = "Open image: ";

		return str += m_imagePath;
	}

	public override void Clear()
	{
		m_IGIndex = -1;
	}

	public override void Copy(IEditCommand srcAbsAction)
	{
		Clear();

		ImageBackgroundCommand source = (ImageBackgroundCommand)srcAbsAction;
		m_vsIterator = source.m_vsIterator;

		m_IGIndex = source.m_IGIndex;
		m_imagePath = source.m_imagePath;
		m_prevImagePath = source.m_prevImagePath;
	}

	public override IEditCommand Clone()
	{
		var imagePath = new ImageBackgroundCommand();
		imagePath.Copy(this);

		return imagePath;
	}

	public override void Execute(ActionContext context)
	{
		VideoScene vs = context.Workspace.FindObject(m_vsIterator) as VideoScene;

		IGImages images = vs.Elements[m_IGIndex].IG as IGImages;

		images.ImagePath = m_imagePath;

		// When a shell window exists, only its active view is refreshed, and only if that view is
		// a VideoSceneView; the legacy window branch runs only when there is no shell window.
		ShellWindow shellWindow = context.NewShellWindow;
		if (shellWindow != null)
		{
			VideoSceneView viewVSUC = shellWindow.ActiveView as VideoSceneView;
			if (viewVSUC != null)
			{
				viewVSUC.Refresh();
			}
		}
		else
		{
			LSSWindow window = context.LastOpenedWindow;
			if (window != null)
			{
				window.UpdateControls();
				// Only the main window also gets a scene preview for the edited address.
				if (window is LSS.GUI.MainWindow.MainWindow)
					window.OnScenePreview(m_vsIterator);
			}
		}
	}

	public override void InvExecute(ActionContext context)
	{
		VideoScene vs = context.Workspace.FindObject(m_vsIterator) as VideoScene;

		IGImages images = vs.Elements[m_IGIndex].IG as IGImages;

		images.ImagePath = m_prevImagePath;

		ShellWindow shellWindow = context.NewShellWindow;
		if (shellWindow != null)
		{
			VideoSceneView viewVSUC = shellWindow.ActiveView as VideoSceneView;
			if (viewVSUC != null)
			{
				viewVSUC.Refresh();
			}
		}
		else
		{
			LSSWindow window = context.LastOpenedWindow;
			if (window != null)
			{
				window.UpdateControls();
				if (window is LSS.GUI.MainWindow.MainWindow)
					window.OnScenePreview(m_vsIterator);
			}
		}
	}

	public override void RememberOrigValue(ActionContext context)
	{
		VideoScene vs = context.Workspace.FindObject(m_vsIterator) as VideoScene;

		IGImages images = vs.Elements[m_IGIndex].IG as IGImages;

		m_prevImagePath = images.ImagePath;
	}

	public override bool CopyOrigValue(IEditCommand srcAbsAction)
	{
		if (!CompareProperty(srcAbsAction))
		{
			return false;
		}

		ImageBackgroundCommand source = (ImageBackgroundCommand)srcAbsAction;
		
		// Takes the other command's remembered path, so undoing this command restores the path
		// that was in place before the source command ran.
		m_prevImagePath = source.m_prevImagePath;
		
		return true;
	}

	public override bool CompareProperty(IEditCommand absAction)
	{
		if (absAction.TypeName != TypeName)
			return false;

		ImageBackgroundCommand source = (ImageBackgroundCommand)absAction;
		
		// Two commands match only when they have the same TypeName and the same generator index;
		// the scene address is not compared.
		return m_IGIndex == source.m_IGIndex;
	}

	#endregion // Function Body
}

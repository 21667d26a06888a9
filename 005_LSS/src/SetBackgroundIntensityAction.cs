/*
 * Changes the shared background intensity in context.WEViews as an undoable edit.
 * RememberOrigValue saves the current value, Execute applies m_intensity and InvExecute applies
 * the saved m_prevIntensity. After writing, the code refreshes the shell window's active
 * MappingView, or else redraws the strip editor of an open MappingWindow.
 */
global using BackgroundIntensityCommand = SetBackgroundIntensityAction;
using LSS.GUI.NewDesign;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Mapping;
using FenbeRa.Xml;

public sealed partial class SetBackgroundIntensityAction : IEditCommand
{
	/// <summary>
	/// Clear sets both values to 0, so a cleared command applies intensity 0.
	/// </summary>
	float m_intensity;
	float m_prevIntensity;

	public SetBackgroundIntensityAction()
	{
	}

	public SetBackgroundIntensityAction(float intensity)
	{
		m_intensity = intensity;
	}

	public override string TypeName => "SetBackgroundIntensity";

	public override ActionKind ActionType => ActionKind.Edit;

	public override string GenerateDescription(ActionContext context)
	{
		return $"Set background intensity {m_intensity}";
	}

	public override void Clear()
	{
		m_intensity = 0;
		m_prevIntensity = 0;
	}

	public override void Copy(IEditCommand srcAbsAction)
	{
		Clear();

		SetBackgroundIntensityAction source = (SetBackgroundIntensityAction)srcAbsAction;
		
		m_intensity = source.m_intensity;
		m_prevIntensity = source.m_prevIntensity;
	}

	public override IEditCommand Clone()
	{
		var backgroundIntensity = new SetBackgroundIntensityAction();
		backgroundIntensity.Copy(this);

		return backgroundIntensity;
	}

	public override void Execute(ActionContext context)
	{
		ShellWindow shellWindow = context.NewShellWindow;
		// When the shell window's active view is a MappingView, the value is set, that view is
		// refreshed, and the method returns without touching any MappingWindow.
		if (shellWindow != null)
		{
			MappingView mapUC = shellWindow.ActiveView as MappingView;
			if (mapUC != null)
			{
				context.WEViews.BackgroundIntensity = m_intensity;

				mapUC.Refresh();
				return;
			}
		}

		// Reached when there is no shell window or its active view is not a MappingView; the
		// intensity is set even when no MappingWindow is open.
		context.WEViews.BackgroundIntensity = m_intensity;
		var mapWin = context.FindOpenedWindowByType(typeof(MappingWindow)) as MappingWindow;
		if (mapWin != null)
		{
			StripEditorUC editUC = mapWin.StripEditorDockWindow.UC;
			editUC.Redraw();
		}
	}

	public override void InvExecute(ActionContext context)
	{
		ShellWindow shellWindow = context.NewShellWindow;
		if (shellWindow != null)
		{
			MappingView mapUC = shellWindow.ActiveView as MappingView;
			if (mapUC != null)
			{
				context.WEViews.BackgroundIntensity = m_prevIntensity;

				mapUC.Refresh();
				return;
			}
		}

		context.WEViews.BackgroundIntensity = m_prevIntensity;
		var mapWin = context.FindOpenedWindowByType(typeof(MappingWindow)) as MappingWindow;
		if (mapWin != null)
		{
			StripEditorUC editUC = mapWin.StripEditorDockWindow.UC;
			editUC.Redraw();
		}
	}

	public override bool CompareProperty(IEditCommand absAction)
	{
		return absAction.TypeName == this.TypeName;
	}

	public override void RememberOrigValue(ActionContext context)
	{
		m_prevIntensity = context.WEViews.BackgroundIntensity;
	}

	public override bool CopyOrigValue(IEditCommand srcAbsAction)
	{
		// Takes the source's saved intensity so undo returns to the value from before the source
		// ran; the cast requires the source to be a SetBackgroundIntensityAction.
		SetBackgroundIntensityAction source = (SetBackgroundIntensityAction)srcAbsAction;
		m_prevIntensity = source.m_prevIntensity;

		return true;
	}
}

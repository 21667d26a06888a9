/*
 * A dock window whose content is a new StripEditorUC, which UC returns by casting Content back.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using LSS;
using LSS.GUI;
using LSS.GUI.StripEditor;
using FenbeRa.GUIUtils;
using Spectra;

namespace LSS.GUI.Mapping;

public class StripEditorDockWindow : ParentDockWindow
{
	public StripEditorDockWindow()
	{
		Content = new StripEditorUC();
	}

	public StripEditorUC UC
	{
		// The cast throws if Content is later replaced with a control of another type.
		get => (StripEditorUC)Content;
	}
}

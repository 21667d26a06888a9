/*
 * Base for ArtNet mapping commands that marks the mapping as changed and redraws whichever mapping
 * view is open. It prefers the new-design shell's MappingView when that is the active view, and
 * otherwise uses the ArtNet panel of an opened MappingWindow.
 */
global using ArtNetStripAction = ArtNetActionBase;
using LSS.ExceptionHandler;
using FenbeRa.SystemUtils;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

public abstract class ArtNetActionBase : CommandBase2
{
	protected void RefreshMappingViews(MainViewModel context, ArtNetDevStripPath? strip)
	{
		context.WEArtNet.MappingChanged = true;

		var shell = context.NewShellWindow;
		if (shell != null)
		{
			if (shell.ActiveView is MappingView mappingView)
			{
				mappingView.Refresh();
				return;
			}
		}

		// This is the legacy path. When no MappingWindow is open, nothing is redrawn beyond
		// setting the changed flag.
		var mappingUc = GetArtNetMappingUC(context);
		mappingUc?.DataChanged(strip);
	}

	// The name the callers of src/ArtNetStripAction.cs (left out) use.
	protected void UpdateArtNetStrip(MainViewModel context, ArtNetDevStripPath? strip) => RefreshMappingViews(context, strip);

	private ArtNetMappingUC? GetArtNetMappingUC(MainViewModel context)
	{
		var mappingWindow = context.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
		if (mappingWindow == null)
		{
			return null;
		}

		var artNetDockWindow = mappingWindow.ArtNetDockWindow;
		return artNetDockWindow?.UC;
	}
}

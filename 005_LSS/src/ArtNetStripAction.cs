/*
 * Base for edit commands that change ArtNet strip mapping. UpdateArtNetStrip marks the mapping as
 * changed, then refreshes one mapping UI: the new shell's active MappingView if there is one,
 * otherwise the ArtNet control of an open mapping window.
 */
using LSS.Data.Scenes;

public abstract class ArtNetStripAction : IEditCommand
{
  protected void UpdateArtNetStrip(ActionContext proj, LSS.GUI.Mapping.ArtNetDevStripPath affectedPath)
  {
    proj.WEArtNet.MappingChanged = true;
    var shell = proj.NewShellWindow;
    if (shell != null)
    {
      var mappingView = shell.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
      if (mappingView != null)
      {
        mappingView.Refresh();
        // The return means the older ArtNet control gets no DataChanged call while the new shell
        // shows a mapping view.
        return;
      }
    }

    var formMapping = GetArtNetMappingUC(proj);
    if (formMapping != null)
      formMapping.DataChanged(affectedPath);
  }

  private LSS.GUI.Mapping.ArtNetMappingUC GetArtNetMappingUC(ActionContext proj)
  {
    var mappingWindow = proj.FindOpenedWindowByType(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
    if (mappingWindow == null)
      return null;

    var dockWindow = mappingWindow.ArtNetDockWindow;
    if (dockWindow == null)
      return null;

    return dockWindow.UC;
  }
}

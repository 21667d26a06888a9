/*
 * Dock window hosting a new ArtNetMappingUC, exposed as the typed UC property.
 */
using NP.Ava.UniDock;

namespace LSS.GUI.Mapping;

public class ArtNetDockWindow : ParentDockWindow
{
  public ArtNetDockWindow()
  {
    Content = new ArtNetMappingUC();
  }
  public ArtNetMappingUC UC => (ArtNetMappingUC)Content;
}

namespace LSS.GUI.Mapping;

public class ArtNetDockWindow : ParentDockWindow
{
    public ArtNetDockWindow()
    {
        Content = new ArtNetMappingUC();
    }

    /// <summary>
    /// Casts Content back to the control created in the constructor.
    /// </summary>
    public ArtNetMappingUC UC => (ArtNetMappingUC)Content;
}

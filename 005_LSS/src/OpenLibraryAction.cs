/*
 * Reads a library file and replaces the current animation library with its content. Open receives
 * the expected root name "LSS2.0Libs", and when it returns false nothing changes. Each
 * AnimationLibrary child clears the groups before loading, so with several such children only the
 * last remains. Library previews are refreshed after each load.
 */
using MsBox.Avalonia.Enums;
using LSS;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;
using FenbeRa.Xml;

[ByteMarker( 1 )]
[ByteTag( 0 )]
public sealed class OpenLibraryAction : CommandBase2
{
  string libraryPath;
  public override string TypeName => "OpenLibraryFile";
  public override string DisplayName => "Open library";
  public override string GenerateDescription(MainViewModel viewModel) { return "Open library"; }
  public override ActionKind ActionType => ActionKind.Edit;
  public override void Execute(MainViewModel viewModel)
  {
    XmlLoadFile loadFile = new XmlLoadFile();

    XmlLoadingContext context = new XmlLoadingContext();

    if ( loadFile.Open(libraryPath, "LSS2.0Libs", context) )
    {
      System.Xml.XmlNode rootNode = loadFile.RootNode;

      foreach ( System.Xml.XmlNode xmlNode in rootNode.ChildNodes )
      {
        if ( xmlNode.Name == "AnimationLibrary" )
          LoadLibrary(viewModel.Library, loadFile, xmlNode);
      }
    }
  }

  /// <summary>
  /// Clearing first keeps groups from an earlier library from mixing with the loaded ones.
  /// </summary>
  void LoadLibrary(AnimationLibrary2 library, FenbeRa.Xml.XmlLoadFile loadFile, System.Xml.XmlNode node)
  {
    library.ClearGroups();
    library.LoadFromXml(loadFile, node);
    LSS.GUI.AnimationLibrary.ALPreviewManager.RefreshPreviews();
  }
}

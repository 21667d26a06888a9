/*
 * Edit command that deletes one animation from the library. Its stored address picks the group by
 * Universe and the position inside that group by Channel. Execute first drops the preview for that
 * address, then removes the entry, then refreshes whichever window is available.
 */
global using RemoveLibraryAnimationCommand = DeleteLibraryEntryAction;
using FenbeRa.Xml;

/// <summary>
/// Remove LSS library animation
/// </summary>
public sealed class DeleteLibraryEntryAction : IEditCommand
{
    /// <summary>
    /// The address of the animation to delete; Clear resets it in place rather than replacing it.
    /// </summary>
    AddressKind OriginalAnimRef = new();

    #region Properties

    public override string TypeName => "RemoveLibAnim";

    public override ActionKind ActionType => ActionKind.EditLibrary;

    #endregion

    #region Construction

    public DeleteLibraryEntryAction()
    {

    }

    public DeleteLibraryEntryAction(AddressKind animRef)
    {
        OriginalAnimRef = animRef;
    }

    #endregion

    #region Methods

    public override void Clear()
    {
        OriginalAnimRef.Reset();
    }

    public override void Copy(IEditCommand act)
    {
        Clear();

        DeleteLibraryEntryAction source = (DeleteLibraryEntryAction)act;

        OriginalAnimRef = source.OriginalAnimRef;
    }

    public override IEditCommand Clone()
    {
        DeleteLibraryEntryAction newAction = new DeleteLibraryEntryAction();

        newAction.Copy(this);

        return newAction;
    }

    public override void Execute(ActionContext processData)
    {
        AnimationLibrary2 library = processData.Library;
        AnimationGroup group = library.Groups[OriginalAnimRef.Universe];

        // The preview is removed while the address still names the animation; after RemoveAt,
        // later entries in the group move down one position.
        LSS.GUI.AnimationLibrary.ALPreviewManager.RemovePreview(OriginalAnimRef);

        group.Animations.RemoveAt(OriginalAnimRef.Channel);

        var shell = processData.NewShellWindow;

        // When a new shell window exists, only its active view refreshes; otherwise the last
        // opened window redraws; if neither exists, nothing is redrawn.
        if (shell != null)
        {
            shell.ActiveView?.Refresh();
        }
        else
        {
            LSS.GUI.LSSWindow lss = processData.LastOpenedWindow;
            lss?.Redraw();
        }
    }

    #endregion
}

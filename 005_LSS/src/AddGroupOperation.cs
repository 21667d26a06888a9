/*
 * Adds a selection group to the context's group list as an undoable edit, and removes it again on
 * undo. The stored group is never handed out directly: Execute adds a clone and Copy deep-clones
 * it, so edits to the list entry or to a cloned command do not reach it. After either change, the
 * strip scene view is refreshed if the new shell window shows one; otherwise the last opened
 * window updates its controls.
 */
global using AddLibraryGroupCommand = AddGroupOperation;
#nullable enable


using LSS.GUI.NewDesign.StripSceneWindow;

public sealed class AddGroupOperation : IEditCommand
{
   SelectionGroup _selectionGroup;

   public AddGroupOperation()
   { }

   public AddGroupOperation( SelectionGroup g )
   {
      _selectionGroup = g;
   }

   #region IEditCommand Impl
   public override string TypeName => "AddSelectionGroup";
   public override ActionKind ActionType => ActionKind.Edit;

   public override string GenerateDescription( ActionContext historyState )
   {
      return "Add " + _selectionGroup.Name;
   }

   public override void Clear( )
   {
      _selectionGroup = null!;
   }

   public override void Copy( IEditCommand src )
   {
      Clear( );

      var hi = src as AddGroupOperation;

      _selectionGroup = hi!._selectionGroup.Clone( );
   }

   public override IEditCommand Clone( )
   {
      var newItem = new AddGroupOperation( );

      newItem.Copy( this );

      return newItem;
   }

   public override void Execute( ActionContext historyState )
   {
      // A clone is added, so the list never holds the command's own object.
      historyState.WESelectionGroups.Groups.Add( _selectionGroup.Clone( ) );

      var newShellWnd = historyState.NewShellWindow;
      if( newShellWnd != null )
      {
         if( newShellWnd.ActiveView is StripSceneView stripSceneView )
            stripSceneView.Refresh( );
      }
      else
         historyState.LastOpenedWindow?.UpdateControls( );
   }

   public override void InvExecute( ActionContext historyState )
   {
      // Removes whichever group is last, which is the one Execute added only if nothing was
      // appended after it.
      historyState.WESelectionGroups.Groups.RemoveAt(
         historyState.WESelectionGroups.Groups.Count - 1 );

      var newShellWnd = historyState.NewShellWindow;
      if( newShellWnd != null )
      {
         if( newShellWnd.ActiveView is StripSceneView stripSceneView )
            stripSceneView.Refresh( );
      }
      else
         historyState.LastOpenedWindow?.UpdateControls( );
   }
   #endregion IEditCommand
}

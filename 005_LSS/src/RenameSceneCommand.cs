/*
 * Renames the multi-scene being edited as an undoable edit. RememberOrigValue saves the current
 * name, Execute writes the new one and InvExecute writes the saved one back, each followed by
 * updating the last opened window.
 */
global using SetMultiSceneNameAction = RenameSceneCommand;
public sealed class RenameSceneCommand : IEditCommand
{
   private string _name;
   private string _origName;

   public RenameSceneCommand( )
   {
   }

   public RenameSceneCommand( string name )
   {
      _name = name;
   }

   #region IEditCommand Impl
   public override string TypeName => "SetMultiSceneName";
   public override ActionKind ActionType => ActionKind.Edit;

   public override string GenerateDescription( ActionContext historyState )
   {
      return "Set name " + _name;
   }

   public override void Clear( )
   {
      _name = "";
      _origName = "";
   }

   public override void Copy( IEditCommand src )
   {
      Clear( );

      var hi = src as RenameSceneCommand;

      _name = hi!._name;
      _origName = hi._origName;
   }

   public override IEditCommand Clone( )
   {
      var newItem = new RenameSceneCommand( );

      newItem.Copy( this );

      return newItem;
   }

   public override void Execute( ActionContext historyState )
   {
      historyState.MultiSceneForEdit.Name = _name;

      historyState.LastOpenedWindow.UpdateControls( );
   }

   public override void InvExecute( ActionContext historyState )
   {
      historyState.MultiSceneForEdit.Name = _origName;

      historyState.LastOpenedWindow.UpdateControls( );
   }

   public override void RememberOrigValue( ActionContext historyState )
   {
      _origName = historyState.MultiSceneForEdit.Name;
   }

   /// <summary>
   /// Only for another command with the same type name, this takes over that command's saved
   /// original name, so undoing this command afterwards restores the name src had recorded;
   /// otherwise it returns false and changes nothing.
   /// </summary>
   public override bool CopyOrigValue( IEditCommand src )
   {
      if( CompareProperty( src ) == false )
         return false;

      var hi = src as RenameSceneCommand;

      _origName = hi!._origName;

      return true;
   }

   public override bool CompareProperty( IEditCommand src )
   {
      // Matches by type name alone, so any two rename commands compare equal whatever names they
      // carry.
      return src.TypeName == TypeName;
   }
   #endregion IEditCommand
}

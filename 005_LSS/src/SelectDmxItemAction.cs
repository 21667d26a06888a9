/*
 * Records a change of the selected DMX item index as an undoable selection. RememberOrigValue
 * saves the current index, Execute sets the new one and InvExecute restores the saved one. Both
 * directions refresh the mapping view when the new shell window shows it; otherwise they update
 * the mapping dock's controls in the last opened window. Both indexes start at -1, and Clear
 * returns them to it.
 */
global using CommandIndex = SelectDmxItemAction;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;

//#2.3
public sealed class SelectDmxItemAction : IEditCommand
{
   //#2.5 название параметра
   private int _dmxItemIndex = -1;
   private int _origDmxItemIndex = -1;

   //#2.6 определение класса и его конструкторов
   public SelectDmxItemAction() : base()
   {
   }

   public SelectDmxItemAction( int dmxItemIndex ) : base()
   {
      _dmxItemIndex = dmxItemIndex;
   }

   //#2.7 обязательные виртуальные методы
   #region IEditCommand
   public override ActionKind ActionType
   {
      get
      {
         return ActionKind.Select;
      }
   }

   public override string TypeName
   {
      get
      {
         return "SelectDMXItem";
      }
   }
   //#2.8 обязательные базовые методы
   public override void Clear()
   {
      _dmxItemIndex = -1;
      _origDmxItemIndex = -1;
   }

   public override void Copy( IEditCommand act )
   {
      Clear();

      var src = (SelectDmxItemAction)act;

      _dmxItemIndex = src._dmxItemIndex;
      _origDmxItemIndex = src._origDmxItemIndex;
   }

   public override IEditCommand Clone()
   {
      SelectDmxItemAction res = new SelectDmxItemAction();

      res.Copy( this );

      return res;
   }

   public override void Execute( ActionContext appState )
   {
      var newShellWnd = appState.NewShellWindow;
      if( newShellWnd != null && newShellWnd.ActiveView is MappingView mappingView )
      {
         appState.SelDMXItemIndex = _dmxItemIndex;
         mappingView.Refresh();
         return;
      }

      appState.SelDMXItemIndex = _dmxItemIndex;

      // Reached when there is no new shell window or its active view is not a mapping view; the
      // last opened window must then be a MappingWindow, or the cast throws.
      var mappingWindow = (MappingWindow)appState.LastOpenedWindow;
      mappingWindow.MappingDockWindow.UC.UpdateControls();
   }

   public override void InvExecute( ActionContext appState )
   {
      var newShellWnd = appState.NewShellWindow;
      if( newShellWnd != null && newShellWnd.ActiveView is MappingView mappingView )
      {
         appState.SelDMXItemIndex = _origDmxItemIndex;
         mappingView.Refresh();
         return;
      }

      appState.SelDMXItemIndex = _origDmxItemIndex;

      var mappingWindow = (MappingWindow)appState.LastOpenedWindow;
      mappingWindow.MappingDockWindow.UC.UpdateControls();
   }

   //#2.9 методы от которых зависят обязательные методы
   public override void RememberOrigValue( ActionContext appState )
   {
      _origDmxItemIndex = appState.SelDMXItemIndex;
   }

   public override bool CopyOrigValue( IEditCommand act )
   {
      // There is no type-name check here: src must be a SelectDmxItemAction or the cast throws,
      // and the result is true whenever the method returns.
      SelectDmxItemAction src = (SelectDmxItemAction)act;

      _origDmxItemIndex = src._origDmxItemIndex;

      return true;
   }

   public override bool CompareProperty( IEditCommand act )
   {
      return (act.TypeName == TypeName);
   }
   #endregion
}

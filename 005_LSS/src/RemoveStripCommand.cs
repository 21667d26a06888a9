/*
 * Removes one strip, addressed by output and strip index, from an Ethernet mapping as an undoable
 * edit. RememberOrigValue must run before Execute, while the strip still exists, because it saves
 * the clone that InvExecute later re-inserts at the same index. The mapping used is the selected
 * one when no mapping index was given; otherwise it is the indexed entry of the workspace
 * mappings.
 */
using LSS.GUI.NewDesign.Mapping;

public sealed class RemoveStripCommand : IEditCommand
{
   private OutputStrip _removedStrip;
   private int _mappingIndex = -1;
   private StripAddress _address = StripAddress.CreateEmpty( );

   public RemoveStripCommand( )
   { }

   public RemoveStripCommand( StripAddress address )
   {
      _address = address;
   }

   public RemoveStripCommand( int mappingIndex, StripAddress address )
   {
      _mappingIndex = mappingIndex;
      _address = address;
   }

   #region IEditCommand Impl
   public override string TypeName => "RemoveMEObject";
   public override ActionKind ActionType => ActionKind.Edit;

   /// <summary>
   /// Reads the strip currently at the address, so it yields a title only while that strip has not
   /// been removed.
   /// </summary>
   public override string GenerateDescription( ActionContext historyState )
   {
      var ethernet = GetEthernet( historyState );
      var strip = ethernet.GetStripAt( _address );

      return "Remove " + strip.Title;
   }

   public override void Clear( )
   {
      _mappingIndex = -1;
      _address.Reset( );
      _removedStrip = null;
   }

   public override void Copy( IEditCommand src )
   {
      Clear( );

      var hi = (RemoveStripCommand)src;

      _mappingIndex = hi._mappingIndex;
      _address = hi._address;
      // The saved strip object is shared with src; InvExecute clones it before inserting, so the
      // shared object itself never enters an output.
      _removedStrip = hi._removedStrip;
   }

   public override IEditCommand Clone( )
   {
      var newItem = new RemoveStripCommand( );

      newItem.Copy( this );

      return newItem;
   }

   public override void Execute( ActionContext historyState )
   {
      var ethernet = GetEthernet( historyState );
      var output = ethernet.Outputs[_address.OutputIndex];
      var strip = output.Strips[_address.StripIndex];

      int ledsCount = 0;
      foreach( var s in output.Strips )
         ledsCount += s.LEDsCount;

      // The two values are the output's LED total after and before removal: with strips of 100, 50
      // and 30 LEDs, removing the 50 gives a request for 130 to 180.
      ethernet.AddBlackoutRequest( _address.OutputIndex, ledsCount - strip.LEDsCount, ledsCount );
      output.RemoveStrip( _address.StripIndex );

      historyState.RenderingMachine.PauseRendering( 450 );

      var newShellWnd = historyState.NewShellWindow;
      if( newShellWnd != null )
      {
         if( newShellWnd.ActiveView is MappingView mappingView )
            mappingView.Refresh( );
      }
   }

   public override void InvExecute( ActionContext historyState )
   {
      var ethernet = GetEthernet( historyState );
      var output = ethernet.Outputs[_address.OutputIndex];
      var strip = _removedStrip.Clone( );

      output.InsertStrip( _address.StripIndex, strip );

      var newShellWnd = historyState.NewShellWindow;
      if( newShellWnd != null )
      {
         if( newShellWnd.ActiveView is MappingView mappingView )
            mappingView.Refresh( );
      }
   }

   public override void RememberOrigValue( ActionContext historyState )
   {
      var ethernet = GetEthernet( historyState );

      _removedStrip = ethernet.GetStripAt( _address ).Clone( );
   }
   #endregion IEditCommand

   private EthernetMapping GetEthernet( ActionContext historyState )
   {
      // -1 is the default and the value Clear restores, and it selects the currently selected
      // mapping.
      if( _mappingIndex == -1 )
         return historyState.SelectedMapping.Ethernet;

      return historyState.WEMapping.NetMappings[_mappingIndex].Ethernet;
   }
}

/*
 * Serves as a base for displayed properties. The accessors in the Props region return fixed
 * defaults and ignore writes until a subclass overrides them. The non-virtual members manage the
 * shared title, tooltip, kind, parent and selection flag. The reset helpers differ only in the
 * selection flag: ResetState sets it, ClearState clears it and ResetFields leaves it alone.
 */
global using ShowElement = PropertyDefinition;
#nullable enable

using System.Collections.Generic;
using System.Drawing;

public class PropertyDefinition
{
   protected ItemContainer? parent;
   protected ParameterKind kind;
   protected string title;
   protected string tooltip;
   protected bool isSelected;

   public void Initialize( )
   {
   }

   public virtual PropertyDefinition? GetOwner( ) => null;

   #region Props
   public virtual double GetX( )      => 0d;
   public virtual double GetY( )      => 0d;
   public virtual double GetWidth( )  => 0d;
   public virtual double GetHeight( ) => 0d;

   public virtual int GetIndex( ) => 0;

   public virtual bool GetIsLocked( ) => false;

   public virtual IEditCommand? GetPreviousAction( ) => null;
   public virtual IEditCommand? GetNextAction( )     => null;

   public virtual string GetLabel( )    => "";
   public virtual string GetNote( )     => "";
   public virtual string GetCategory( ) => "";

   public virtual Dictionary<string, string>? GetProperties( ) => null;

   public virtual List<Rectangle>? GetBounds( ) => null;

   public virtual void SetX( double val )
   {
      // Setter does nothing.
   }

   public virtual void SetY( double val )
   {
      // Setter does nothing.
   }

   public virtual void SetWidth( double val )
   {
      // Setter does nothing.
   }

   public virtual void SetPreviousAction( IEditCommand val )
   {
   }

   public virtual void SetNextAction( IEditCommand val )
   {
   }

   public virtual void SetLabel( string val )
   {
   }

   public virtual void SetNote( string val )
   {
   }

   public virtual void SetCategory( string val )
   {
   }
   #endregion Props

   protected virtual void ResetState( )
   {
      isSelected = true;
      parent = null;
      kind = ParameterKind.None;
      title = "";
      tooltip = "";
   }

   /// <summary>
   /// Like ResetState, this marks the definition selected and detaches it from its parent while
   /// filling in the three values.
   /// </summary>
   protected void SetValues( ParameterKind newKind, string newTitle, string newTooltip )
   {
      isSelected = true;
      parent = null;
      kind = newKind;
      title = newTitle;
      tooltip = newTooltip;
   }

   protected void ClearState( )
   {
      isSelected = false;
      parent = null;
      kind = ParameterKind.None;
      title = "";
      tooltip = "";
   }

   public string GetTitle( )        => title;
   public string GetTooltip( )      => tooltip;
   public ParameterKind GetKind( )  => kind;

   public void ResetFields( )
   {
      parent = null;
      kind = ParameterKind.None;
      title = "";
      tooltip = "";
   }

   /// <summary>
   /// The selection flag is not copied and keeps the target's own value; the other four fields all
   /// come from src.
   /// </summary>
   public void CopyFrom( PropertyDefinition src )
   {
      ResetFields( );

      parent = src.parent;
      kind = src.kind;
      title = src.title;
      tooltip = src.tooltip;
   }

   /// <summary>
   /// Always returns a zero pair, and ApplyState ignores its argument, so no state passes through
   /// this pair in the base class.
   /// </summary>
   public IntPair CreateState( ) => new IntPair( 0, 0 );

   public bool GetIsSelected( ) => isSelected;

   public void ApplyState( IntPair state )
   {
   }

   public void SetIsSelected( bool value )
   {
      isSelected = value;
   }

   public void SetTitle( string value )
   {
      if( value == title )
         return;
      title = value;
   }

   public void SetTooltip( string value )
   {
      if( value == tooltip )
         return;
      tooltip = value;
   }

   public void SetParent( ItemContainer value )
   {
      parent = value;
   }

   // Names the ShowElement callers use (joined from src/ShowElement.cs, where the name is what
   // this class calls its title).
   public string GetName( ) => GetTitle( );
   public void ClearAll( ) => ResetFields( );
   /// <summary>
   /// newName becomes the title and newTitle becomes the tooltip, through SetValues, which also
   /// marks the definition selected and clears the parent.
   /// </summary>
   protected void SetState( ParameterKind newKind, string newName, string newTitle ) => SetValues( newKind, newName, newTitle );
}

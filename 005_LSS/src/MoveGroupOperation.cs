/*
 * Undoable edit command that moves one selection group to another position in the workspace's
 * group list, registered under the alias and type name MoveSelectionGroup. The target index counts
 * positions in the list before the move. Execute and InvExecute derive the same effective insert
 * position from the two stored indices, so InvExecute restores the order Execute produced.
 */
global using MoveSelectionGroup = MoveGroupOperation;
public sealed class MoveGroupOperation : IEditCommand
{
    /// <summary>
    /// Both indices default to -1 and are set only by the two-index constructor or by Copy.
    /// </summary>
    private int fToIndex = -1;
    private int fFromIndex = -1;

    public MoveGroupOperation()
        : base()
    {
    }

    public MoveGroupOperation( int aFromIndex, int aToIndex )
        : base()
    {
        this.fFromIndex = aFromIndex;
        this.fToIndex = aToIndex;
    }

    #region ImplementationOfActionMembers

    public override string TypeName
    {
        get { return "MoveSelectionGroup"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription( ActionContext aContext )
    {
        // Reads the group at the source index, so the name is the moved group's only while the
        // list is in its pre-move order.
        SelectionGroup group = aContext.WESelectionGroups.Groups[ this.fFromIndex ];
        return "Move " + group.Name;
    }

    /// <summary>
    /// Clears all data members of the instance
    /// </summary>
    public override void Clear()
    {
        this.fToIndex = -1;
        this.fFromIndex = -1;
    }

    /// <summary>
    /// Copies all data members of the source into the instance
    /// </summary>
    /// <param name="aSource"></param>
    public override void Copy( IEditCommand aSource )
    {
        this.Clear();
        MoveGroupOperation source = ( MoveGroupOperation )aSource;
        this.fToIndex = source.fToIndex;
        this.fFromIndex = source.fFromIndex;
    }

    /// <summary>
    /// Creates a new instance and copies all data members of "this" into the new instance
    /// </summary>
    /// <returns></returns>
    public override IEditCommand Clone()
    {
        MoveGroupOperation result = new MoveGroupOperation();
        result.Copy( this );
        return result;
    }

    public override void Execute( ActionContext context )
    {
        LSS.Data.WESelectionGroups selection_params = context.WESelectionGroups;
        SelectionGroup moved_group = selection_params.Groups[ this.fFromIndex ];
        selection_params.Groups.RemoveAt( this.fFromIndex );
        // Removing first shifts later groups down by one, which is why one is subtracted when
        // moving forward: with A B C D, moving from 0 to 3 leaves B C D and then inserts A at 2,
        // giving B C A D.
        selection_params.Groups.Insert( this.fFromIndex < this.fToIndex ? this.fToIndex - 1 : this.fToIndex, moved_group );
    }

    public override void InvExecute( ActionContext context )
    {
        LSS.Data.WESelectionGroups selection_params = context.WESelectionGroups;
        // The moved group now sits at this index; taking it out and reinserting it at the source
        // index turns B C A D back into A B C D.
        int index = ( this.fFromIndex < this.fToIndex ? this.fToIndex - 1 : this.fToIndex );
        SelectionGroup moved_group = selection_params.Groups[ index ];
        selection_params.Groups.RemoveAt( index );
        selection_params.Groups.Insert( this.fFromIndex, moved_group );
    }
    #endregion ImplementationOfActionMembers
}

/*
 * An undoable command that sets the view model's selected example list index, where -1 means no
 * selection. RememberOrigValue stores the current index, Execute writes the new one and InvExecute
 * writes the stored one back. Clone and Copy duplicate both indexes, while CopyOrigValue takes
 * only the source's original index and reports success.
 */
using FenbeRa.Xml;
using FenbeRa.SystemUtils;

/// <summary>
/// Action for selecting an example in the examples list
/// </summary>
public sealed class SelectExampleListItemAction : CommandBase2
{
    // stored state

    private int _selIndex = -1;
    /// <summary>
    /// -1 means no selection, both for the target index and for the index captured for undo.
    /// </summary>
    private int _origIndex = -1;

    // constructor

    public SelectExampleListItemAction() : base() { }
    public SelectExampleListItemAction(int aSelExampleListItemIndex)
    {
        _selIndex = aSelExampleListItemIndex;
    }

    // *************************************************
    // properties
    // *************************************************

    public override string TypeName => "SelectExampleListItem";
    public override ActionKind ActionType => ActionKind.Select;

    // *************************************************
    // methods
    // *************************************************

    public override string GenerateDescription( MainViewModel aData )
    {
        // An index of -1 gives the unselect text without touching the example list; any other
        // index is looked up, e.g. 2 gives "Select example list item " followed by the third
        // entry's ExampleText.
        if (_selIndex == -1) {
            return "Unselect example list item";
        } else {
            var pExamples = aData.WEExamples;
            var pItem = _selIndex != -1 ? pExamples.ExampleList[_selIndex] : null;
            // When the item is null, the null-conditional access gives null, and concatenation
            // then leaves the prefix text alone.
            return "Select example list item " + pItem?.ExampleText;
        }
    }

    public override void Clear()
    {
        _selIndex = -1;
        _origIndex = -1;
    }

    public override void Copy(CommandBase2 aSrc)
    {
        Clear();

        // A direct cast, so a source of another command type throws InvalidCastException instead
        // of copying.
        var pSrc = (SelectExampleListItemAction)aSrc;

        _selIndex = pSrc._selIndex;
        _origIndex = pSrc._origIndex;
    }

    public override CommandBase2 Clone()
    {
        var vRes = new SelectExampleListItemAction();

        vRes.Copy(this);

        return vRes;
    }

    public override void Execute(MainViewModel aData)
    {
        aData.SelExampleListItemIndex = _selIndex;
    }

    public override void InvExecute(MainViewModel aData)
    {
        aData.SelExampleListItemIndex = _origIndex;
    }

    public override bool CompareProperty(CommandBase2 aOther)
    {
        return aOther.TypeName == TypeName;
    }

    // *************************************************
    // undo
    // *************************************************
    //
    public override void RememberOrigValue( MainViewModel aData )
    {
        _origIndex = aData.SelExampleListItemIndex;
    }

    public override bool CopyOrigValue( CommandBase2 aSrc )
    {
        // Unlike CopyOrigValue in the frame action, this version runs no TypeName check before
        // casting, so another command type throws here.
        var pSrc = (SelectExampleListItemAction)aSrc;

        _origIndex = pSrc._origIndex;

        return true;
    }
}

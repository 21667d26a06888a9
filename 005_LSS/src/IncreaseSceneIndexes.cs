/*
 * An undoable edit that shifts the bank part of the scene address held by chosen timeline events.
 * Execute adds one and InvExecute subtracts one, so undo returns each address to its previous
 * bank. The events are looked up by index in the timeline that is built from the stored selection
 * at each call.
 */
global using SceneIndexShiftCommand = IncreaseSceneIndexes;
using System.Collections.Generic;

public sealed class IncreaseSceneIndexes : CommandBase2
{
    private ShowSelection selection = ShowSelection.Empty;
    private List<int> effectIndexes = new List<int>();

    public IncreaseSceneIndexes()
    {
    }

    /// <summary>
    /// The indexes are copied into this command's own list, so later changes to the caller's list
    /// have no effect on it.
    /// </summary>
    public IncreaseSceneIndexes(ShowSelection selection, IList<int> effectIndexes)
    {
        this.selection = selection;
        foreach (int index in effectIndexes)
        {
            this.effectIndexes.Add(index);
        }
    }

    public override string TypeName
    {
        get { return "IncreaseBankIndexes"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(MainViewModel context)
    {
        return "Increase scene indexes";
    }

    public override void Clear()
    {
        selection.Clear();
        effectIndexes.Clear();
    }

    public override void Copy(CommandBase2 source)
    {
        Clear();
        IncreaseSceneIndexes other = (IncreaseSceneIndexes)source;
        selection = other.selection;
        foreach (int index in other.effectIndexes)
        {
            effectIndexes.Add(index);
        }
    }

    public override CommandBase2 Clone()
    {
        IncreaseSceneIndexes copy = new IncreaseSceneIndexes();
        copy.Copy(this);
        return copy;
    }

    public override void Execute(MainViewModel context)
    {
        ShiftBankIndexes(1);
    }

    public override void InvExecute(MainViewModel context)
    {
        ShiftBankIndexes(-1);
    }

    /// <summary>
    /// Example: an address with scene 5 and bank 3 becomes scene 5 and bank 4 for delta 1, and goes
    /// back to bank 3 for delta -1; the scene index is carried over unchanged.
    /// </summary>
    private void ShiftBankIndexes(int delta)
    {
        Timeline timeline = Timeline.FromSelection(selection);
        foreach (int index in effectIndexes)
        {
            TimelineEvent timelineEvent = Timeline.GetEvent(timeline, index);
            // Each listed event must hold a SceneEffect; otherwise effect is null and the next
            // line throws.
            SceneEffect effect = timelineEvent.Effect as SceneEffect;
            effect.SceneAddress = new SceneKey(effect.SceneAddress.SceneIndexValue, effect.SceneAddress.BankIndexValue + delta);
        }
    }
}

/*
 * Moves the scenes behind some clips one bank position: Execute adds 1 to the bank index of each
 * clip's scene address, and InvExecute subtracts 1. The bank row is never changed. The indexes
 * select clips in the timeline of the stored selection. Each call moves the scenes again, so two
 * calls to Execute move them by 2, for example from (row 3, index 4) to (row 3, index 6).
 */
using System.Collections.Generic;

#nullable disable
/// <summary>
/// Action that shifts the scene index of the scenes behind the given clips.
/// </summary>
public sealed class SceneIndexShiftCommand : IEditCommand
{
  private ShowSelection selection = ShowSelection.Empty;
  private List<int> oldBankIndexes = new List<int>();

  public SceneIndexShiftCommand()
  {
  }

  /// <summary>
  /// The indexes are copied into this command's own list, so later changes to the caller's list do
  /// not change what the command moves.
  /// </summary>
  public SceneIndexShiftCommand(ShowSelection selection, IList<int> indexes)
  {
    this.selection = selection;
    foreach (int index in indexes)
      this.oldBankIndexes.Add(index);
  }

  public override string TypeName => "IncreaseBankIndexes";

  public override ActionKind ActionType => ActionKind.Edit;

  public override string GenerateDescription(ActionContext context) => "Decrease scene indexes";

  public override void Clear()
  {
    this.selection.Reset();
    this.oldBankIndexes.Clear();
  }

  /// <summary>
  /// Copy assigns the other command's selection and copies its index list item by item.
  /// </summary>
  public override void Copy(IEditCommand otherItem)
  {
    this.Clear();
    SceneIndexShiftCommand increaseBankIndexes = (SceneIndexShiftCommand) otherItem;
    this.selection = increaseBankIndexes.selection;
    foreach (int oldBankIndex in increaseBankIndexes.oldBankIndexes)
      this.oldBankIndexes.Add(oldBankIndex);
  }

  public override IEditCommand Clone()
  {
    IncreaseSceneIndexesAction increaseBankIndexes = new IncreaseSceneIndexesAction();
    increaseBankIndexes.Copy(this);
    return increaseBankIndexes;
  }

  public override void Execute(ActionContext context)
  {
    Timeline timeline = Timeline.GetTimelineOf(this.selection);
    foreach (int oldBankIndex in this.oldBankIndexes)
    {
      // Each entry is a clip index within the timeline, not a bank index, and the clip's effect is
      // cast to SceneEffect with as.
      TimelineEvent clip = Timeline.GetClipOf(timeline, oldBankIndex);
      SceneEffect scene = clip.Effect as SceneEffect;
      scene.SceneAddress = new SceneAddress(scene.SceneAddress.bankRow, scene.SceneAddress.bankIndex + 1);
    }
  }

  public override void InvExecute(ActionContext context)
  {
    Timeline timeline = Timeline.GetTimelineOf(this.selection);
    foreach (int oldBankIndex in this.oldBankIndexes)
    {
      TimelineEvent clip = Timeline.GetClipOf(timeline, oldBankIndex);
      SceneEffect scene = clip.Effect as SceneEffect;
      scene.SceneAddress = new SceneAddress(scene.SceneAddress.bankRow, scene.SceneAddress.bankIndex - 1);
    }
  }
}

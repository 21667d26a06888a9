/// <summary>
/// Applies and undoes a replacement of the contents of one example workspace item, found by its
/// Location. NewItem comes from the constructor, and OrigItem is captured from the workspace by
/// RememberOrigValue or taken from another command by CopyOrigValue. Execute and InvExecute both
/// look up the live item through WEData.WEExamples.GetItem(Location) and call CopyFrom on it, so
/// the workspace object is updated in place rather than swapped. InvExecute reads OrigItem, so one
/// of those two capture calls has to run before it.
/// </summary>
public sealed class ChangeExampleGroupAction : IEditCommand
{
  private ExampleWorkspaceItem NewItem;
  private ExampleWorkspaceItem OrigItem;
  private ExampleLocation Location = ExampleLocation.Empty;

  public ChangeExampleGroupAction()
  {
  }

  /// <summary>
  /// Keeps the result of aItem.Duplicate() instead of the caller's reference; Location is stored as
  /// given.
  /// </summary>
  public ChangeExampleGroupAction(ExampleLocation aLocation, ExampleWorkspaceItem aItem)
  {
    this.Location = aLocation;
    this.NewItem = aItem.Duplicate();
  }

  public override string TypeName
  {
    get
    {
      return "ChangeExampleGroupObject";
    }
  }

  public override ActionKind ActionType
  {
    get
    {
      return ActionKind.Edit;
    }
  }

  public override string GenerateDescription(ActionContext WEData)
  {
    return "Change object";
  }

  public override void Clear()
  {
    this.NewItem = (ExampleWorkspaceItem) null;
    this.OrigItem = (ExampleWorkspaceItem) null;
  }

  /// <summary>
  /// Clears first, then takes Location and duplicates of both items from aSrc, with a null OrigItem
  /// staying null; aSrc must be a ChangeExampleGroupAction or the cast throws.
  /// </summary>
  public override void Copy(IEditCommand aSrc)
  {
    this.Clear();
    ChangeExampleGroupAction groupAction = (ChangeExampleGroupAction) aSrc;
    this.Location = groupAction.Location;
    this.NewItem = groupAction.NewItem.Duplicate();
    this.OrigItem = groupAction.OrigItem != null ? groupAction.OrigItem.Duplicate() : (ExampleWorkspaceItem) null;
  }

  public override IEditCommand Clone()
  {
    ChangeExampleObjectCommand objectCommand = new ChangeExampleObjectCommand();
    objectCommand.Copy((IEditCommand) this);
    return (IEditCommand) objectCommand;
  }

  public override void Execute(ActionContext WEData)
  {
    ExampleWorkspaceItem item = WEData.WEExamples.GetItem(this.Location);
    item.CopyFrom(this.NewItem);
  }

  public override void InvExecute(ActionContext WEData)
  {
    ExampleWorkspaceItem item = WEData.WEExamples.GetItem(this.Location);
    item.CopyFrom(this.OrigItem);
  }

  public override void RememberOrigValue(ActionContext WEData)
  {
    ExampleWorkspaceItem item = WEData.WEExamples.GetItem(this.Location);
    this.OrigItem = item.Duplicate();
  }

  /// <summary>
  /// Takes a's OrigItem, duplicated when present and null otherwise, and returns true in every
  /// case.
  /// </summary>
  public override bool CopyOrigValue(IEditCommand a)
  {
    ChangeExampleGroupAction groupAction = (ChangeExampleGroupAction) a;
    this.OrigItem = groupAction.OrigItem != null ? groupAction.OrigItem.Duplicate() : (ExampleWorkspaceItem) null;
    return true;
  }

  public override bool CompareProperty(IEditCommand a)
  {
    // Matches any command with the same TypeName, without comparing Location or either item.
    return !(a.TypeName != this.TypeName);
  }
}

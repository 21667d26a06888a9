/// <summary>
/// Resets the holder but keeps its command instance, which is cleared and reattached after
/// base.Clear; Duplicate builds a fresh copy through CopyFrom.
/// </summary>
public sealed class ClearCommandAction : DmxCommandHolder
{
  public override void Clear()
  {
    IEditCommand command = Command;

    base.Clear();

    if (command != null)
    {
      command.Clear();
      Command = command;
    }
  }

  public ClearCommandAction Duplicate()
  {
    ClearCommandAction action = new ClearCommandAction();
    action.CopyFrom(this);
    return action;
  }
}

/*
 * Sets the blue channel of the live settings as an editable control command. ApplyValue takes a
 * value from 0 to 1 for property 0 and scales it to 0 to 255. Execute writes the stored value into
 * the target's live settings, and Redraw repaints the previews of each main window that is
 * present.
 */
using System;

public sealed partial class SetBlueAction : IEditCommand
{
  private int Blue;

  public SetBlueAction(int blue)
  {
    Blue = blue;
  }

  public override string TypeName => "SetBlue";

  public override string DisplayName => "Blue";

  public override ActionKind ActionType => ActionKind.Control;

  public override bool ApplyValue(int aPropId, double aVal)
  {
    if (aPropId != 0)
      return false;

    // Math.Round rounds halves to even; for example, 0.5 gives 127.5, which becomes 128.
    Blue = (int)Math.Round(aVal * 255);
    return true;
  }

  public override string GenerateDescription(ActionContext aTarget) => "SetBlue";

  public override void Clear()
  {
    Blue = 0;
  }

  public override void Copy(IEditCommand aAction)
  {
    Clear();

    SetBlueAction action = (SetBlueAction)aAction;

    Blue = action.Blue;
  }

  public override IEditCommand Clone()
  {
    SetBlueAction command = new SetBlueAction();
    command.Copy(this);
    return command;
  }

  public override void Execute(ActionContext aTarget)
  {
    aTarget.LiveSettings.Blue = Blue;
  }

  public override void InvExecute(ActionContext aTarget)
  {
  }

  public override void Redraw(ActionContext aTarget)
  {
    // A window that already redraws regularly is left to its own cycle.
    if (aTarget.MainWindow != null
         && !aTarget.MainWindow.IsRegularRedrawing)
    {
      aTarget.MainWindow.RedrawPreviews();
    }

    if (aTarget.NewMainWindow != null
        && !aTarget.NewMainWindow.IsRegularRedrawing)
    {
      aTarget.NewMainWindow.RedrawPreviews();
    }
  }

  public override bool Load(FenbeRa.Xml.XmlLoadFile aLoader, System.Xml.XmlNode aNode)
  {
    return true;
  }
}

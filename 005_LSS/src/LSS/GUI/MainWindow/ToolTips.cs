/*
 * Holds a tooltip string whose setter raises a ReactiveUI change notification only when the value
 * changes.
 */
using ReactiveUI;

namespace LSS.GUI.MainWindow
{
  public class ToolTips : ReactiveUI.ReactiveObject
  {
    string playerSourceToolTip;
    public string PlayerSourceToolTip
    {
      get => playerSourceToolTip;
      set => this.RaiseAndSetIfChanged(ref playerSourceToolTip, value);
    }
  }
}

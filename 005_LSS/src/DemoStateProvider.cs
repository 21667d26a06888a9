/*
 * Control source that, under the global read lock, asks each active demo in the workspace's demo
 * control to add a random scene for the given frame. It then prunes the collected render items and
 * appends their actions to the caller's command list.
 */
using System;
using System.Collections.Generic;
using FenbeRa.SystemUtils;
using LSS.Data.Scenes;

public sealed class DemoStateProvider : ControlSourceBase
{
  public override void Refresh()
  {
    // nothing to prepare so far
  }

  public override void Validate()
  {
    // nothing to check so far
  }

  public override void InsertActions(ref List<IEditCommand> lstItems, long frameNum)
  {
    using (LockManager.Instance.ReadLock())
    {
      var ws = ApplicationController.GetInstance().Context.Workspace;
      var demoCtrl = ws.WEControls.DemoControl;
      List<RenderItem> demoItems = new List<RenderItem>();

      foreach (var demo in demoCtrl.Demos)
      {
        if (demo.IsActive)
        {
          demo.AddRandomScene(ref demoItems, new TimePointAction(frameNum));
        }
      }

      // Pruning happens before the actions are copied out, so only the reduced set reaches
      // lstItems.
      RemoveRedundantItems(demoItems);

      foreach (var item in demoItems)
      {
        lstItems.Add(item.Action);
      }
    }
  }
}

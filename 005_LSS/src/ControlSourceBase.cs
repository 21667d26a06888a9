/*
 * Abstract base for reactive control sources: subclasses refresh, validate and add edit commands
 * stamped with a time. The shared helper removes render items whose command can merge with a later
 * item's command.
 */
using System.Collections.Generic;

using FenbeRa.Xml;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Performance;

public abstract class ControlSourceBase : ReactiveUI.ReactiveObject
{
    public abstract void Refresh();
    public abstract void Validate();
    public abstract void InsertActions(ref List<IEditCommand> actions, long time);

    protected void RemoveRedundantItems(List<RenderItem> actions)
    {
        for (int i = 0; i < actions.Count; i++)
        {
            IEditCommand thisAction = actions[i].Action;

            for (int j = i + 1; j < actions.Count; j++)
            {
                IEditCommand otherAction = actions[j].Action;

                if (!thisAction.CanMerge(otherAction))
                {
                    continue;
                }

                // The earlier item is dropped and the later one kept, so [A1, B, A2] with A1
                // mergeable into A2 becomes [B, A2]; i-- makes the next pass look at the item that
                // moved into slot i.
                actions.RemoveAt(i);
                i--;
                break;
            }
        }
    }
}

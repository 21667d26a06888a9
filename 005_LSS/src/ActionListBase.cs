global using ControlSourceBase = ActionListBase;
using System.Collections.Generic;

using ReactiveUI;

/// <summary>
/// Base class of the control processes (MIDI, DMX in, Art-Net, keyboard, demo, remote ...) that
/// ControlProcessManager creates and runs: started with the loop, stopped with it, and asked each
/// tick for the actions their inputs produced.
/// </summary>
public abstract class ActionListBase : ReactiveObject
{
	/// <summary>
	/// Called when the control loop starts.
	/// </summary>
	public abstract void Start();

	/// <summary>
	/// Called when the control loop stops.
	/// </summary>
	public abstract void Stop();

	/// <summary>
	/// Applies a list of actions.
	/// </summary>
	/// <param name="actions">The list of actions to apply.</param>
	/// <param name="timeMarker">The time marker for the execution.</param>
	public abstract void ApplyDelta(ref List<CommandBase2> actions, long timeMarker);

	/// <summary>
	/// Optimizes a list of actions by removing duplicate equivalents.
	/// </summary>
	/// <param name="actions">The list of actions to optimize.</param>
	protected void RemoveRedundantItems(List<RenderItem> actions) => RemoveDuplicates(actions);

	protected void RemoveDuplicates(List<CommandEntry2> actions)
	{
		// When an action recurs, the later entry is kept. For example, A, B, A becomes B, A.
		for (int sourceIndex = 0; sourceIndex < actions.Count; sourceIndex++)
		{
			CommandBase2 sourceAction = actions[sourceIndex].shellAction;

			for (int destIndex = sourceIndex + 1; destIndex < actions.Count; destIndex++)
			{
				CommandBase2 destAction = actions[destIndex].shellAction;

				// If sourceAction is found again later, the earlier entry is dropped.
				if (sourceAction.IsSameAs(destAction))
				{
					actions.RemoveAt(sourceIndex);
					// Steps back so the entry shifted into sourceIndex is compared on the next
					// pass.
					sourceIndex--;
					break;
				}
			}
		}
	}
}

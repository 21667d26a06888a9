/*
 * Remembers the last value seen for each trigger index and turns value changes into cloned
 * commands when a trigger's condition holds; subclasses supply start, shutdown, activity checks
 * and command collection. The first value seen for an index only sets a baseline, and
 * ClearTriggerState makes the next value a baseline again. Dispose just forwards to Shutdown.
 */
using FenbeRa.Xml;
using System;
using System.Collections.Generic;
using System.Net;

public abstract class ReactivoTriggerTracker : IDisposable
{
  protected readonly Dictionary<int, int> lastValues = new Dictionary<int, int>();

  protected ReactivoTriggerTracker()
  {
  }

  public abstract void Start();

  public void Dispose()
  {
    Shutdown();
  }

  public abstract void Shutdown();

  protected void ProcessTrigger (ref List<CommandBase2> responces, ReactivoTrigger action, int newTriggerValue)
  {
    // A value is acted on only if it differs from the stored one and the action is enabled. Press
    // and Release read lastValues, so the store must be updated after evaluation, as it is below.
    if (lastValues.TryGetValue(action.TriggerIndex, out int previousValue))
    {
      if ((previousValue != newTriggerValue) && action.IsEnabled && (EvaluateCondition(action, newTriggerValue)))
        responces.Add(action.Command.Clone());
    }
    else
    {
      lastValues[action.TriggerIndex] = newTriggerValue;
      return;
    }

    lastValues[action.TriggerIndex] = newTriggerValue;
  }

  public abstract void CollectCommands(ref List<CommandBase2> responces, long timestamp, IPAddress fromIp, uint packetId, ReactivoDevice data);

  public abstract bool IsActive ();

  public abstract void Initialize();

  /// <summary>
  /// Reset trigger state without sending "Release" to command
  /// </summary>
  public void ClearTriggerState()
  {
    lastValues.Clear();
  }

  protected bool EvaluateCondition(ReactivoTrigger action, int newTriggerValue)
  {
    switch (action.Condition)
		{
			case LSS.Data.Controls.ReactivoCondition.Less:
				return (newTriggerValue < action.Parameter);
			case LSS.Data.Controls.ReactivoCondition.Equal:
				return (newTriggerValue == action.Parameter);
			case LSS.Data.Controls.ReactivoCondition.Greater:
				return (newTriggerValue > action.Parameter);
			case LSS.Data.Controls.ReactivoCondition.Press:
				int oldValuePress = GetTriggerState(action.TriggerIndex);
				// With no stored value, Press treats the previous state as 255 and Release as 0;
				// for example, an unseen index going to 0 counts as a press.
				int prevValuePress = (oldValuePress < 0) ? 255 : oldValuePress;
				return (prevValuePress == 255 && newTriggerValue == 0);
			case LSS.Data.Controls.ReactivoCondition.Release:
				int oldValueRel = GetTriggerState(action.TriggerIndex);
				int prevValueRel = (oldValueRel < 0) ? 0 : oldValueRel;
				return (prevValueRel == 0 && newTriggerValue == 255);
		}
    return false;
  }

  protected int GetTriggerState(int triggerIndex)
  {
    if (lastValues.TryGetValue(triggerIndex, out var value))
      return value;
    return -1;
  }
}

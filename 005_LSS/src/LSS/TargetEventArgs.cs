/*
 * Event arguments that carry one abu value through a plain getter and setter.
 */
using System;
using ReactiveUI;


namespace LSS;

public sealed class TargetEventArgs : EventArgs
{
	private abu target;

	public abu GetTarget()
	{
		return target;
	}

	public void SetTarget(abu value)
	{
		target = value;
	}
}

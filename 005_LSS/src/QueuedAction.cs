/*
 * Pairs either a RunnableTask or an IEditCommand with a delay in milliseconds; each constructor
 * sets at most one of the two, and the parameterless one defaults to 1000 ms.
 */
using FenbeRa.SystemUtils;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http.Headers;

#nullable enable

public struct QueuedAction
{
	public RunnableTask? Target;
	public IEditCommand? Action;
	public int DelayMs;

	public QueuedAction()
	{
		Target = null;
		Action = null;
		DelayMs = 1000;
	}

	public QueuedAction(IEditCommand act, int delayMs)
	{
		Target = null;
		Action = act;
		DelayMs = delayMs;
	}
	public QueuedAction(RunnableTask target, int delayMs)
	{
		Target = target;
		Action = null;
		DelayMs = delayMs;
	}
};

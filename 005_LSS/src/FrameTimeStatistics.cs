/*
 * Measures intervals between Start and StopAndReport and stores each elapsed value. Once the
 * stored count exceeds maxTimes, it logs their average and the max-minus-min spread and clears
 * both lists. Each StopAndReport needs its own preceding Start, since it reads the timer unguarded
 * and then sets it to null. GetInstance creates one shared instance on first use without locking;
 * the int constructor sets a custom buffer size.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using FenbeRa;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using MsBox.Avalonia;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

/// <summary>
/// static object to measure time between events
/// </summary>
public sealed class FrameTimeStatistics
{
	private static FrameTimeStatistics? _Instance;
	private CodeReport? _Timer;
	private int maxTimes= 350;
	private List<string> _Name = new List<string>();
	private List<long> _Times = new List<long>();
	public FrameTimeStatistics() 
	{
	}
	public FrameTimeStatistics(int bufferSize) 
	{
		maxTimes = bufferSize;
	}
	public static FrameTimeStatistics GetInstance()
	{
		if (_Instance == null)
			_Instance = new FrameTimeStatistics();
		return _Instance;
	}

	public bool IsTiming() => _Timer != null;

	public void Start()
	{
		_Timer = new CodeReport();
		_Timer.Start();
	}

	public void StopAndReport(string name)
	{
		long d = _Timer!.GetElapsed();
		string n;
		if (name != "") 
			n = d + " : " + name;
		else
			n = d +"";

		_Name.Add(n);
		_Times.Add(d);
		// With the default 350, the report fires on the 351st sample and is labeled with that
		// call's name alone.
		if(maxTimes< _Name.Count)
		{
			try
			{
				int j = 0;
				long count = 0;
				long acc = 0;
				long min= long.MaxValue;
				long max= long.MinValue;

				for (int i = j; i < _Times.Count; i++)
				{
					long val = _Times[i];
					if(val < min)
						min = val;
					if(max < val)
						max = val;
					acc += val;
					count++;
				}
				double average = acc / (double)count;

				long diff = max - min;

				EZLogger.Info(name+" average: " + average+ " ,    diff: " +diff);

			}
			catch (Exception)
			{
			}

			_Name.Clear();
			_Times.Clear();
		}

		_Timer = null;

	}
}

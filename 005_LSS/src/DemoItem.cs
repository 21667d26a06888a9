/*
 * Holds one demo entry's settings: a display name, an active flag, a minimum and maximum interval,
 * how many recent scenes to skip, and which banks to draw scenes from. The property setters raise
 * change notifications for each property and for its read-only or seconds mirror. AddRandomScene
 * runs on each time point: once nextTime is reached it picks a random scene not in the recent
 * history, adds a scene command for it and schedules the next pick. SaveXml and LoadXml write and
 * read the same element names. Reset, CopyFrom and LoadXml set fields directly, so they raise no
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using FenbeRa.Xml;
using LSS.Data.Controls;
using LSS.Commands.Controls;
using ReactiveUI;

public sealed class DemoItem : ReactiveObject
{
	private string name;

	private bool isActive;

	private long durationMin;

	private long durationMax;

	private int countOfIgnored;

	private DemoBanksViewModel banks;

	/// <summary>
	/// Time at or after which AddRandomScene may add its next scene; zero lets the first call add
	/// one at once.
	/// </summary>
	private long nextTime;

	/// <summary>
	/// Scenes picked most recently, oldest first, which the next random pick skips.
	/// </summary>
	private List<SceneAddress> recentScenes = new List<SceneAddress>();

	private Random random = new Random();

	public string? Name
	{
		get
		{
			return name;
		}
		set
		{
			if (!(name == value))
			{
				name = value;
				// The read-only mirror is raised as well so that bindings to it refresh.
				this.RaisePropertyChanged("Name");
				this.RaisePropertyChanged("NameReadonly");
			}
		}
	}

	public string NameReadonly => Name;

	public bool IsActive
	{
		get
		{
			return isActive;
		}
		set
		{
			if (isActive != value)
			{
				isActive = value;
				this.RaisePropertyChanged("IsActive");
				this.RaisePropertyChanged("IsActiveReadonly");
			}
		}
	}

	public bool IsActiveReadonly => isActive;

	public long DurationMin
	{
		get
		{
			return durationMin;
		}
		set
		{
			if (value != durationMin)
			{
				durationMin = value;
				this.RaisePropertyChanged("DurationMin");
				this.RaisePropertyChanged("DurationMinSeconds");
			}
		}
	}

	/// <summary>
	/// The stored value divided by 1000, so 3000 reads as 3.0.
	/// </summary>
	public double DurationMinSeconds => (double)durationMin / 1000.0;

	public long DurationMax
	{
		get
		{
			return durationMax;
		}
		set
		{
			if (value != durationMax)
			{
				durationMax = value;
				this.RaisePropertyChanged("DurationMax");
				this.RaisePropertyChanged("DurationMaxSeconds");
			}
		}
	}

	public double DurationMaxSeconds => (double)durationMax / 1000.0;

	public int CountOfIgnored
	{
		get
		{
			return countOfIgnored;
		}
		set
		{
			if (value != countOfIgnored)
			{
				countOfIgnored = value;
				this.RaisePropertyChanged("CountOfIgnored");
				this.RaisePropertyChanged("CountOfIgnoredReadonly");
			}
		}
	}

	public int CountOfIgnoredReadonly => countOfIgnored;

	public DemoBanksViewModel? Banks
	{
		get
		{
			return banks;
		}
		set
		{
			// Unlike the other setters, this raises a notification even when the same object is
			// assigned again.
			banks = value;
			this.RaisePropertyChanged("Banks");
		}
	}

	/// <summary>
	/// Requires banks to be set, because ResetSelection is called on it.
	/// </summary>
	public void Reset()
	{
		name = "";
		isActive = false;
		durationMin = 3000L;
		durationMax = 6000L;
		countOfIgnored = 1;
		banks.ResetSelection();
		recentScenes.Clear();
		nextTime = 0L;
	}

	public DemoItem Clone()
	{
		DemoItem demoItem = new DemoItem();
		demoItem.CopyFrom(this);
		return demoItem;
	}

	/// <summary>
	/// The scene history and nextTime are not copied; Reset leaves them empty and zero. The banks
	/// are cloned and pointed back at this item, so the two items do not share one banks object.
	/// </summary>
	public void CopyFrom(DemoItem source)
	{
		Reset();
		name = source.name;
		isActive = source.isActive;
		durationMin = source.durationMin;
		durationMax = source.durationMax;
		countOfIgnored = source.countOfIgnored;
		banks = source.banks.Clone();
		banks.Demo = this;
	}

	public void AddRandomScene(ref List<RenderItem> copies, RenderState absTime)
	{
		TimePointAction timePoint = absTime as TimePointAction;
		// Time points before nextTime add nothing.
		if (timePoint.Time < nextTime)
		{
			return;
		}
		Workspace2 workspace = ApplicationController.GetInstance().Context.Workspace;
		List<SceneAddress> list = new List<SceneAddress>();
		switch (banks.Selection)
		{
		case DemoBanksSelection.AS_IN_MAIN_WINDOW:
			workspace.WEBanks.CollectScenes(ref list, ApplicationController.GetInstance().Context.SelBankIndex);
			break;
		case DemoBanksSelection.ALL_BANKS:
		{
			for (int k = 0; k < workspace.WEBanks.Banks.Count; k++)
			{
				workspace.WEBanks.CollectScenes(ref list, k);
			}
			break;
		}
		case DemoBanksSelection.SELECTED_BANKS:
			foreach (int bankIndex in banks.BankIndexes)
			{
				workspace.WEBanks.CollectScenes(ref list, bankIndex);
			}
			break;
		}
		// Trims the history to at most countOfIgnored entries by dropping the oldest, so with 1
		// the history [A, B] becomes [B].
		while (countOfIgnored < recentScenes.Count)
		{
			recentScenes.RemoveAt(0);
		}
		// Keeps the history shorter than the candidate list. With only one scene, B, the history
		// [B] empties, so B can be picked again.
		while (list.Count != 0 && list.Count <= recentScenes.Count)
		{
			recentScenes.RemoveAt(0);
		}
		if (list.Count != 0)
		{
			SceneAddress key;
			// Draws until the pick is not in the recent history.
			do
			{
				key = list[random.Next(0, list.Count)];
			}
			while (recentScenes.Contains(key));
			copies.Add(new RenderItem(absTime, new SceneControl(key, true, true, true)));
			recentScenes.Add(key);
		}
		long num = 0L;
		// When min and max differ, the upper bound is max + 1 so that max itself can be drawn:
		// 3000 and 6000 give 3000 to 6000. The next time advances even when no scene was found.
		num = ((durationMax == durationMin) ? durationMin : random.Next((int)durationMin, (int)durationMax + 1));
		nextTime = timePoint.Time + num;
	}

	public void SaveXml(XmlSaveFile xmlSave, XmlElement xmlParent)
	{
		XmlUtils.AppendElement(xmlSave.XmlDoc, xmlParent, "Name", name);
		XmlUtils.AppendElement(xmlSave.XmlDoc, xmlParent, "DurationMin", durationMin.ToString());
		XmlUtils.AppendElement(xmlSave.XmlDoc, xmlParent, "DurationMax", durationMax.ToString());
		XmlUtils.AppendElement(xmlSave.XmlDoc, xmlParent, "CountOfIgnored", countOfIgnored.ToString());
		XmlUtils.AppendElement(xmlSave.XmlDoc, xmlParent, "IsActive", isActive.ToString());
		XmlUtils.AppendElement(xmlSave.XmlDoc, xmlParent, "NextTime", nextTime.ToString());
		XmlElement newChild = xmlSave.XmlDoc.CreateElement("DemoBanks");
		banks.SaveToXml(xmlSave, newChild);
		xmlParent.AppendChild(newChild);
	}

	public void LoadXml(XmlLoadFile xmlLoad, XmlNode xmlParent)
	{
		XmlNode xmlNode = null;
		Reset();
		foreach (XmlNode childNode in xmlParent.ChildNodes)
		{
			xmlNode = childNode;
			if (XmlUtils.TryToLoadString(xmlNode, "Name", ref name))
			{
				continue;
			}
			// Each child is tried against the names in turn, and the first loader that matches
			// takes it. An element named DemoBanks goes to the banks, and unknown elements are
			// skipped.
			if (!XmlUtils.TryToLoadBool(xmlNode, "IsActive", ref isActive) && !XmlUtils.TryToLoadInt64(xmlNode, "DurationMin", 0L, long.MaxValue, ref durationMin) && !XmlUtils.TryToLoadInt64(xmlNode, "DurationMax", 0L, long.MaxValue, ref durationMax) && !XmlUtils.TryToLoadInt(xmlNode, "CountOfIgnored", 0, int.MaxValue, ref countOfIgnored) && !XmlUtils.TryToLoadInt64(xmlNode, "NextTime", 0L, long.MaxValue, ref nextTime) && xmlNode.Name == "DemoBanks")
			{
				banks.LoadFromXml(xmlLoad, xmlNode);
			}
		}
	}
}

/*
 * Edit command that records a bank selection as an option value. TestOption and FindIndex expose
 * the index as option 0. RememberOrigValue captures the bank selected before the command runs,
 * taken from the SD card view when it is active. Save and Load persist only the current index, as
 * a BankIndex XML element.
 */
using System.Xml;
using LSS;
using LSS.Action;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class SelectedBankIndexArg : IEditCommand
{
	/// <summary>
	/// -1 means no bank chosen; Clear returns both fields to this value.
	/// </summary>
	private int bankIndex = -1;

	private int origBankIndex = -1;

	public override string TypeName => "SelectSDCardBank";

	public override string DisplayName => "Select bank";

	public override ActionKind ActionType => ActionKind.Select;

	public int BankIndex
	{
		get
		{
			return bankIndex;
		}
		set
		{
			if (bankIndex != value)
			{
				bankIndex = value;
				this.RaisePropertyChanged("BankIndex");
				// Both notifications are raised so that bindings to the read-only mirror refresh
				// as well.
				this.RaisePropertyChanged("BankIndexReadonly");
			}
		}
	}

	public int BankIndexReadonly => bankIndex;

	public SelectedBankIndexArg()
	{
		// Bank selection is not counted in statistics, and both constructors set this.
		IncludeInStatistics = false;
	}

	public SelectedBankIndexArg(int index)
	{
		IncludeInStatistics = false;
		bankIndex = index;
	}

	public override void Clear()
	{
		base.Clear();
		bankIndex = -1;
		origBankIndex = -1;
	}

	public override void Copy(IEditCommand source)
	{
		base.Copy(source);
		SelectedBankIndexArg other = source as SelectedBankIndexArg;
		bankIndex = other.bankIndex;
		origBankIndex = other.origBankIndex;
	}

	public override IEditCommand Clone()
	{
		SelectedBankIndexArg clone = new SelectedBankIndexArg();
		clone.Copy(this);
		return clone;
	}

	public override int FindIndex(int option)
	{
		if (option == 0)
		{
			// Option 0 is the only option; any other number answers -1, as if not found.
			return bankIndex;
		}
		return -1;
	}

	public override bool TestOption(int option, int value)
	{
		if (option == 0)
		{
			BankIndex = value;
			return true;
		}
		return false;
	}

	public override void RememberOrigValue(ActionContext context)
	{
		LSS.GUI.NewDesign.SDCards.SDCardView sDCardView;
		// The SD card view's model holds the live selection when that view is active; otherwise
		// the context's stored index is used.
		if (context.NewShellWindow?.ActiveView is LSS.GUI.NewDesign.SDCards.SDCardView)
		{
			sDCardView = context.NewShellWindow?.ActiveView as LSS.GUI.NewDesign.SDCards.SDCardView;
		}
		else
		{
			sDCardView = null;
		}
		if (sDCardView?.ViewModel != null)
		{
			origBankIndex = sDCardView.ViewModel.SelectedBankIndex;
		}
		else
		{
			origBankIndex = context.SelBankIndex;
		}
	}

	public override void Save(FenbeRa.Xml.XmlSaveFile file, XmlElement element)
	{
		FenbeRa.Xml.XmlUtils.AppendElement(file.XmlDoc, element, "BankIndex", bankIndex.ToString());
	}

	public override bool Load(FenbeRa.Xml.XmlLoadFile file, XmlNode node)
	{
		int num = 0;
		foreach (XmlNode childNode in node.ChildNodes)
		{
			// The accepted range is 0 to int.MaxValue. Load succeeds only when exactly one child
			// matches, so a missing or repeated BankIndex returns false.
			if (FenbeRa.Xml.XmlUtils.TryToLoadInt(childNode, "BankIndex", 0, int.MaxValue, ref bankIndex))
			{
				num++;
			}
		}
		return num == 1;
	}
}

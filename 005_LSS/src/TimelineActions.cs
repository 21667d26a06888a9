global using FadeTimingSettings = FadeSettings;
global using RenameGroupCommand = SetLibGroupNameAction;
global using OrderNetMappings = OrderMappingsAction;
global using SelectedBankIndexArg = SelectSDCardBankAction;
using System.Collections.Generic;
using System.Xml;
using FenbeRa.Xml;
using ReactiveUI;
using LSS.GUI;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.SDCards;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class SetLibGroupNameAction : CommandBase2
{
	/// <summary>
	/// This is an index into library.Groups. Clear sets it to -1, so Execute needs a valid index to
	/// be copied in first.
	/// </summary>
	int GroupIdx;

	string NewGroupName;

	public SetLibGroupNameAction()
	{
	}

	public SetLibGroupNameAction(int groupIdx, string newGroupName)
	{
		GroupIdx = groupIdx;
		NewGroupName = newGroupName;
	}

	public override string TypeName => "SetLibGroupName";

	public override ActionKind ActionType => ActionKind.EditLibrary;

	public override void Clear() => GroupIdx = -1;

	public override void Copy(CommandBase2 aObj)
	{
		Clear();
		SetLibGroupNameAction obj = (SetLibGroupNameAction)aObj;
		GroupIdx = obj.GroupIdx;
		NewGroupName = obj.NewGroupName;
	}

	public override CommandBase2 Clone()
	{
		SetLibGroupNameAction effect = new SetLibGroupNameAction();
		effect.Copy(this);
		return effect;
	}

	public override void Execute(MainViewModel aCmd)
	{
		AnimationLibrary2 library = aCmd.Library;
		EffectGroup group = library.Groups[GroupIdx];
		group.Name = NewGroupName;
		ShellWindow shellWindow = aCmd.NewShellWindow;
		if (shellWindow != null)
		{
			shellWindow.ActiveView?.Refresh();
			return;
		}
		LSSWindow win = aCmd.LastOpenedWindow;
		win?.Redraw();
	}
}

[ByteMarker(1)]
[ByteTag(0)]
public sealed class OrderMappingsAction : CommandBase2
{
	public override string TypeName => "OrderMappings";

	public override ActionKind ActionType => ActionKind.Edit;

	public override string GenerateDescription(MainViewModel aCmd) => "Order Net Mappings";

	public override void Clear()
	{ }

	public override void Copy(CommandBase2 aObj)
	{
		Clear();
	}

	public override CommandBase2 Clone()
	{
		OrderMappingsAction effect = new OrderMappingsAction();
		effect.Copy(this);
		return effect;
	}
}

[ByteMarker(1)]
[ByteTag(0)]
public sealed class SelectSDCardBankAction : CommandBase2
{
	int mBankIndex = -1;

	int mOrigBankIndex = -1;

	public SelectSDCardBankAction()
	{
		// Bank selection is kept out of statistics.
		IncludeInStatistics = false;
	}

	public SelectSDCardBankAction(int aBankIndex) : this()
	{
		mBankIndex = aBankIndex;
	}

	public override string TypeName
	{
		get
		{
			return "SelectSDCardBank";
		}
	}

	public override string DisplayName => "Select bank";

	public override ActionKind ActionType => ActionKind.Select;

	public int BankIndex
	{
		get
		{
			return mBankIndex;
		}
		set
		{
			// Both names are raised because BankIndexReadonly reads the same field.
			if (mBankIndex == value)
			{
				return;
			}
			mBankIndex = value;
			this.RaisePropertyChanged("BankIndex");
			this.RaisePropertyChanged("BankIndexReadonly");
		}
	}

	public int BankIndexReadonly => mBankIndex;

	public override void Clear()
	{
		base.Clear();
		mBankIndex = -1;
		mOrigBankIndex = -1;
	}

	public override void Copy(CommandBase2 aObj)
	{
		base.Copy(aObj);
		SelectSDCardBankAction obj = aObj as SelectSDCardBankAction;
		mBankIndex = obj.mBankIndex;
		mOrigBankIndex = obj.mOrigBankIndex;
	}

	public override CommandBase2 Clone()
	{
		SelectSDCardBankAction effect = new SelectSDCardBankAction();
		effect.Copy(this);
		return effect;
	}

	/// <summary>
	/// Only device 0 carries a bank parameter. Every other id gets -1.
	/// </summary>
	public override int GetParameterIndex(int aDeviceId)
	{
		if (aDeviceId == 0)
		{
			return BankIndexReadonly;
		}
		return -1;
	}

	/// <summary>
	/// For device 0 the bank index is also assigned through the property, which raises change
	/// notifications, and a match is reported. Other ids never match.
	/// </summary>
	public override bool MatchesParameter(int aDeviceId, int aBankIdx)
	{
		if (aDeviceId == 0)
		{
			BankIndex = aBankIdx;
			return true;
		}
		return false;
	}

	/// <summary>
	/// The selected bank of an active SDCardView is used when there is one. Otherwise this falls
	/// back to aCmd.SelBankIndex, also when the shell is open with another view active.
	/// </summary>
	public override void RememberOrigValue(MainViewModel aCmd)
	{
		ShellWindow shellWindow = aCmd.NewShellWindow;
		if (shellWindow != null)
		{
			LSS.GUI.NewDesign.SDCards.SDCardView view = shellWindow?.ActiveView as LSS.GUI.NewDesign.SDCards.SDCardView;
			SDCardViewModel viewModel = null;
			if (view != null)
				viewModel = view.ViewModel;
			if (viewModel != null)
			{
				mOrigBankIndex = view.ViewModel.SelectedBankIndex;
				return;
			}
		}
		mOrigBankIndex = aCmd.SelBankIndex;
	}

	public sealed override void Save(XmlSaveFile aSaveFile, XmlElement aEffectElement)
	{
		XmlUtils.AppendElement(aSaveFile.XmlDoc, aEffectElement, "BankIndex", mBankIndex.ToString());
	}

	/// <summary>
	/// This counts the children that TryToLoadInt accepts as BankIndex within 0 to int.MaxValue.
	/// Loading succeeds only when exactly one was accepted.
	/// </summary>
	public override bool Load(XmlLoadFile aLoadFile, XmlNode aTLElement)
	{
		int num = 0;
		foreach (XmlNode xmlNode in aTLElement.ChildNodes)
		{
			if (!XmlUtils.TryToLoadInt(xmlNode, "BankIndex", 0, int.MaxValue, ref mBankIndex))
			{
				continue;
			}
			num++;
		}
		return num == 1;
	}
}

[ByteMarker(1)]
[ByteTag(0)]
public sealed class ChangeEthernetColorMappingAction : CommandBase2
{
	List<MappingKey> mKeys = new List<MappingKey>();
	ChannelSetup mNewMapping = new ChannelSetup();
	Dictionary<MappingKey, ChannelSetup> mOrigMappings = new Dictionary<MappingKey, ChannelSetup>();

	public ChangeEthernetColorMappingAction()
	{ }

	public ChangeEthernetColorMappingAction(MappingKey aKey, ChannelSetup aMapping)
	{
		mKeys.Add(aKey);
		mNewMapping = aMapping;
	}

	public ChangeEthernetColorMappingAction(IList<MappingKey> aKeys, ChannelSetup aMapping)
	{
		foreach (MappingKey key in aKeys)
			mKeys.Add(key);
		mNewMapping = aMapping;
	}

	public override string TypeName => "ChangeEthernetColorMapping";

	public override ActionKind ActionType => ActionKind.Edit;

	public override string GenerateDescription(MainViewModel aCmd) => "Change color mapping";

	public override void Clear()
	{
		mKeys.Clear();
		mNewMapping.Reset();
		mOrigMappings.Clear();
	}

	public override void Copy(CommandBase2 aObj)
	{
		Clear();
		ChangeEthernetColorMappingAction obj = (ChangeEthernetColorMappingAction)aObj;
		foreach (MappingKey key in obj.mKeys)
			mKeys.Add(key);
		mNewMapping.CopyFrom(obj.mNewMapping);
		foreach (MappingKey key in obj.mOrigMappings.Keys)
		{
			ChannelSetup map = obj.mOrigMappings[key];
			// Each saved original is stored through Duplicate() per key rather than as the
			// source's own entry.
			mOrigMappings.Add(key, map.Duplicate());
		}
	}

	public override CommandBase2 Clone()
	{
		ChangeEthernetColorMappingAction effect = new ChangeEthernetColorMappingAction();
		effect.Copy(this);
		return effect;
	}

	public override void Execute(MainViewModel aCmd)
	{
		foreach (MappingKey key in mKeys)
		{
			// An SPI key writes to the global SPI settings singleton, not the selected mapping.
			// The continue skips the per-mapping lookups.
			if (key.Kind == MappingKey.KeyKind.Spi)
			{
				DMXSPISettings settings = ApplicationHost.GetInstance().Context.WESingletons.GetSingleton("LSSSPISettings") as DMXSPISettings;
				settings.ColorMapping.CopyFrom(mNewMapping);
				continue;
			}
			if (key.Kind == MappingKey.KeyKind.Dmx)
			{
				DmxMapping dmxMapping = aCmd.SelectedMapping.DMX;
				ChannelSlot2 dmx = dmxMapping.Items[key.Index];
				dmx.OutputChannels.CopyFrom(mNewMapping);
			}
			else if (key.Kind == MappingKey.KeyKind.Ethernet)
			{
				EthernetMapping ethernet = aCmd.SelectedMapping.Ethernet;
				// A Column of -1 targets the whole output, and every strip in it gets the new
				// mapping.
				if (key.Payload.Column != -1)
				{
					OutputStrip eout = ethernet.StripAt(key.Payload);
					eout.OutputChannels.CopyFrom(mNewMapping);
				}
				else
				{
					LedOutput output = ethernet.Outputs[key.Payload.Row];
					for (int i = 0; i < output.Strips.Count; i++)
					{
						OutputStrip eout = output.Strips[i];
						eout.OutputChannels.CopyFrom(mNewMapping);
					}
				}
			}
		}
	}

	public override void InvExecute(MainViewModel aCmd)
	{
		foreach (MappingKey key in mKeys)
		{
			if (key.Kind == MappingKey.KeyKind.Spi)
			{
				DMXSPISettings settings = ApplicationHost.GetInstance().Context.WESingletons.GetSingleton("LSSSPISettings") as DMXSPISettings;
				// The key is rebuilt from its kind alone, which matches how RememberOrigValue
				// stored the SPI entry.
				MappingKey spiKey = new MappingKey(MappingKey.KeyKind.Spi);
				ChannelSetup origMapping = mOrigMappings[spiKey];
				settings.ColorMapping.CopyFrom(origMapping);
				continue;
			}
			EthernetMapping ethernet = aCmd.SelectedMapping.Ethernet;
			DmxMapping dmxMapping = aCmd.SelectedMapping.DMX;

			if (key.Kind == MappingKey.KeyKind.Dmx)
			{
				ChannelSlot2 dmx = dmxMapping.Items[key.Index];
				MappingKey dmxKey = new MappingKey(MappingKey.KeyKind.Dmx, key.Index);
				ChannelSetup origMapping = mOrigMappings[dmxKey];
				dmx.OutputChannels.CopyFrom(origMapping);
			}
			else if (key.Kind == MappingKey.KeyKind.Ethernet)
			{
				if (key.Payload.Column != -1)
				{
					OutputStrip eout = ethernet.StripAt(key.Payload);
					MappingKey ethKey = new MappingKey(MappingKey.KeyKind.Ethernet, key.Payload);
					ChannelSetup origMapping = mOrigMappings[ethKey];
					eout.OutputChannels.CopyFrom(origMapping);
				}
				else
				{
					LedOutput output = ethernet.Outputs[key.Payload.Row];
					for (int i = 0; i < output.Strips.Count; i++)
					{
						// Strip keys are rebuilt as (Row, i). If the row now has more strips than
						// when the values were remembered, the lookup throws KeyNotFoundException.
						MappingKey ethKey = new MappingKey(MappingKey.KeyKind.Ethernet, new GridCell(key.Payload.Row, i));
						OutputStrip eout = output.Strips[i];
						ChannelSetup origMapping = mOrigMappings[ethKey];
						eout.OutputChannels.CopyFrom(origMapping);
					}
				}
			}
		}
	}

	public override void ExecuteCore(MainViewModel aCmd)
	{
		ShellWindow shellWindow = aCmd.NewShellWindow;
		if (shellWindow != null)
		{
			LSS.GUI.NewDesign.Mapping.MappingView view = shellWindow.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
			if (view != null)
			{
				view.Refresh();
				return;
			}
		}
		LSSWindow win = aCmd.LastOpenedWindow;
		// The exact type is compared, so a window deriving from MappingWindow is not refreshed.
		if ((win == null) || (win.GetType() != typeof(MappingWindow)))
			return;
		MappingWindow mwin = (MappingWindow)win;
		if (mwin.MappingDockWindow.UC.EthernetUC != null)
			mwin.MappingDockWindow.UC.EthernetUC.UpdateControls();
		if (mwin.MappingDockWindow.UC.DMXUC != null)
			mwin.MappingDockWindow.UC.DMXUC.UpdateControls();
	}

	public override void Run(MainViewModel aCmd)
	{
		ShellWindow shellWindow = aCmd.NewShellWindow;
		if (shellWindow != null)
		{
			LSS.GUI.NewDesign.Mapping.MappingView view = shellWindow.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
			if (view != null)
			{
				view.Refresh();
				return;
			}
		}
		LSSWindow win = aCmd.LastOpenedWindow;
		if ((win == null) || (win.GetType() != typeof(MappingWindow)))
			return;
		MappingWindow mwin = (MappingWindow)win;
		if (mwin.MappingDockWindow.UC.EthernetUC != null)
			mwin.MappingDockWindow.UC.EthernetUC.UpdateControls();
		if (mwin.MappingDockWindow.UC.DMXUC != null)
			mwin.MappingDockWindow.UC.DMXUC.UpdateControls();
	}

	/// <summary>
	/// This must run before InvExecute. A whole-row key is expanded into one entry per strip, keyed
	/// (Row, i). Dictionary.Add throws on a repeated key, so mKeys must not name one target twice,
	/// nor a row together with one of its strips.
	/// </summary>
	public override void RememberOrigValue(MainViewModel aCmd)
	{
		mOrigMappings.Clear();

		foreach (MappingKey key in mKeys)
		{
			if (key.Kind == MappingKey.KeyKind.Spi)
			{
				DMXSPISettings settings = ApplicationHost.GetInstance().Context.WESingletons.GetSingleton("LSSSPISettings") as DMXSPISettings;
				mOrigMappings.Add(new MappingKey(MappingKey.KeyKind.Spi), settings.ColorMapping.Duplicate());
				continue;
			}
			EthernetMapping ethernet = aCmd.SelectedMapping.Ethernet;
			DmxMapping dmxMapping = aCmd.SelectedMapping.DMX;

			if (key.Kind == MappingKey.KeyKind.Dmx)
			{
				ChannelSlot2 dmx = dmxMapping.Items[key.Index];
				mOrigMappings.Add(new MappingKey(MappingKey.KeyKind.Dmx, key.Index), dmx.OutputChannels.Duplicate());
			}
			else if (key.Kind == MappingKey.KeyKind.Ethernet)
			{
				if (key.Payload.Column != -1)
				{
					OutputStrip eout = ethernet.StripAt(key.Payload);
					mOrigMappings.Add(new MappingKey(MappingKey.KeyKind.Ethernet, key.Payload), eout.OutputChannels.Duplicate());
				}
				else
				{
					LedOutput output = ethernet.Outputs[key.Payload.Row];
					for (int i = 0; i < output.Strips.Count; i++)
					{
						OutputStrip eout = output.Strips[i];
						MappingKey stripKey = new MappingKey(MappingKey.KeyKind.Ethernet, new GridCell(key.Payload.Row, i));
						mOrigMappings.Add(stripKey, eout.OutputChannels.Duplicate());
					}
				}
			}
		}
	}

	/// <summary>
	/// This never reports a match with another command.
	/// </summary>
	public override bool CompareProperty(CommandBase2 aObj) => false;
}

/*
 * Holds one DMX channel: an address, a value, an enabled flag and an optional edit command. Each
 * setter raises change notifications for its property and its read-only mirror. `CopyFrom` goes
 * through those setters, while `Reset` and `LoadXml` write the fields directly without
 * notifications. The XML pair saves the four values as child elements and loads them back.
 * `CommandIndex` locates the command's type in the Art-Net control's supported list.
 */
global using DmxChannel = SceneData;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;

public class SceneData : RenderState
{
	private bool _isEnabled;
	private IEditCommand? _command;
	private int _dmxAddress = -1;
	/// <summary>
	/// The parameterless and address constructors set `_value` to 0, whereas `Reset` sets it to -1.
	/// </summary>
	private int _value = -1;

	public SceneData()
	{
		_dmxAddress = -1;
		_value = 0;
		_isEnabled = false;
		_command = null;
	}

	public SceneData(int dmxAddress, bool isEnabled, IEditCommand command)
	{
		_dmxAddress = dmxAddress;
		_value = 0;
		_isEnabled = isEnabled;
		_command = command;
	}

	public SceneData(int dmxAddress, int value)
	{
		_dmxAddress = dmxAddress;
		_value = value;
		_isEnabled = false;
		_command = null;
	}

	public int DMXAddress
	{
		get => _dmxAddress;
		set
		{
			if (_dmxAddress == value) return;
			_dmxAddress = value;
			this.RaisePropertyChanged(nameof(DMXAddress));
			// The read-only mirror reads the same field and has no setter of its own, so its
			// notification is raised here.
			this.RaisePropertyChanged(nameof(DMXAddressReadonly));
		}
	}
	
	public int DMXAddressReadonly => _dmxAddress;
	
	public int Value
	{
		get => _value;
		set
		{
			if (_value == value) return;
			_value = value;
			this.RaisePropertyChanged(nameof(Value));
			this.RaisePropertyChanged(nameof(ValueReadonly));
		}
	}
	
	public int ValueReadonly => _value;

	public bool IsEnabled
	{
		get => _isEnabled;
		set
		{
			if (_isEnabled == value) return;
			_isEnabled = value;
			this.RaisePropertyChanged(nameof(IsEnabled));
			this.RaisePropertyChanged(nameof(IsEnabledReadonly));
		}
	}
	
	public bool IsEnabledReadonly => _isEnabled;
	
	public IEditCommand? Command
	{
		get
		{
			return _command;
		}
		set
		{
			// A new command of the same runtime type as the current one is ignored, so
			// notifications fire only when null-ness or the type changes.
			if (_command == value || (_command != null && value != null && _command.GetType() == value.GetType())) return;
			_command = value;
			this.RaisePropertyChanged(nameof(Command));
			this.RaisePropertyChanged(nameof(CommandIndex));
		}
	}

	/// <summary>
	/// Gives the position of the command's runtime type in `Artnet.SupportedCommands`, or -1 when
	/// there is no command or no match; for example, with a list of types A and B and a command of
	/// type B, it returns 1.
	/// </summary>
	public int CommandIndex
	{
		get
		{
			if (_command == null)
				return -1;
			var commands = Artnet.SupportedCommands;
			for (int i = 0; i < commands.Count; i++)
			{
				if (commands[i].GetType() == _command.GetType())
					return i;
			}
			return -1;
		}
	}

	/// <summary>
	/// Looked up again on every access; `as` yields null when the control found is not an
	/// `ArtnetControl`.
	/// </summary>
	public ArtnetControl Artnet => ApplicationController.GetInstance().Context.WEControls.FindControl(typeof(ArtnetControl)) as ArtnetControl;

	/// <summary>
	/// Writes fields directly, so bound views receive no notifications; the command object is
	/// cleared in place, not dropped.
	/// </summary>
	public virtual void Reset()
	{
		_dmxAddress = -1;
		_value = -1;
		_isEnabled = false;
		if (_command != null)
			_command.Clear();
	}

	/// <summary>
	/// Goes through the setters so bindings update. The command is cloned so the two objects don't
	/// share one instance.
	/// </summary>
	// The name SceneCopy.Duplicate gives CopyFrom.
	public void Copy(SceneData model) => CopyFrom(model);

	public void CopyFrom(SceneData model)
	{
		DMXAddress = model.DMXAddress;
		Value = model.Value;
		IsEnabled = model.IsEnabled;
		// If both objects hold commands of the same type, the `Command` setter discards this clone
		// and keeps the current instance.
		Command = model.Command?.Clone();
	}

	// Names the Art-Net control (ArtNetController2) calls, from src/DmxChannel.cs.
	public void ResetState() => Reset();
	public void SaveXmlState(XmlSaveFile file, System.Xml.XmlElement element) => SaveXml(file, element);
	public bool Load(XmlLoadFile file, System.Xml.XmlNode node) => LoadXml(file, node);

	public override void
		SaveXml(
			XmlSaveFile aSaveFile,
			System.Xml.XmlElement mXmlOutputManager)
	{
		XmlUtils.AppendElement(aSaveFile.XmlDoc, mXmlOutputManager, "DMXAddress", _dmxAddress.ToString());
		XmlUtils.AppendElement(aSaveFile.XmlDoc, mXmlOutputManager, "Value", _value.ToString());
		// `bool.ToString` writes `True` or `False`, which the loader's `TryToLoadBool` reads back.
		XmlUtils.AppendElement(aSaveFile.XmlDoc, mXmlOutputManager, "IsEnabled", _isEnabled.ToString());
		PluginUtils.SavePlugin("Command", _command, aSaveFile, mXmlOutputManager);
	}

	public override bool LoadXml(XmlLoadFile mLoadFile, System.Xml.XmlNode mNode)
	{
		// Reset first so that any element missing from the node leaves -1, -1 and false.
		Reset();
		foreach (System.Xml.XmlNode node in mNode.ChildNodes)
		{
			// The address is loaded with bounds 0 to 511, while `Value` accepts any int.
			if (XmlUtils.TryToLoadInt(node, "DMXAddress", 0, 511, ref _dmxAddress))
				continue;
			if (XmlUtils.TryToLoadInt(node, "Value", int.MinValue, int.MaxValue, ref _value))
				continue;
			if (XmlUtils.TryToLoadBool(node, "IsEnabled", ref _isEnabled))
				continue;
			
			if(PluginUtils.TryToLoadPlugin("Command", mLoadFile, node, typeof(IEditCommand), System.Reflection.Assembly.GetExecutingAssembly(), out var result))
				_command = (IEditCommand)result;
		}
		// `Reset` clears but keeps an existing command, so this still returns true without a
		// `Command` element when one was already held.
		return _command != null;
	}
}

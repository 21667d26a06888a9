using FenbeRa.Xml;
using FenbeRa.SystemUtils.Plugins;

using ReactiveUI;
using System.Xml;

/// <summary>
/// Saves the item of sharedmemory
/// </summary>
public class DmxCommandHolder : RenderState {

	/// <summary>
	/// Command
	/// </summary>
	private int _command = -1;

	/// <summary>
	/// Value
	/// </summary>
	private int _value = -1;

	/// <summary>
	/// If true, item is enabled
	/// </summary>
	private bool _enabled = false;

	/// <summary>
	/// Item
	/// </summary>
	private IEditCommand _item = null;

	/// <summary>
	/// Constructs an item
	/// </summary>
	public DmxCommandHolder() {
		this._command = -1;
		// Value starts at 0 here, while the field initializer and ResetValues use -1.
		this._value = 0;
		this._enabled = false;
		this._item = null;
	}

	/// <summary>
	/// Constructs an item using command, enable flag, action
	/// </summary>
	/// <param name="command">Command</param>
	/// <param name="enable">Enabled flag</param>
	/// <param name="item">Item action</param>
	public DmxCommandHolder(int command, bool enable, IEditCommand item) {
		this._command = command;
		this._value = 0;
		this._enabled = enable;
		this._item = item;
	}

	/// <summary>
	/// Cosntructs an item using command and value
	/// </summary>
	/// <param name="command">Command</param>
	/// <param name="value">Value</param>
	public DmxCommandHolder(int command, int value) {
		this._command = command;
		this._value = value;
		this._enabled = false;
		this._item = null;
	}

	/// <summary>
	///	Command value
	/// </summary>
	public int DMXAddress {
		get => this._command;
		set {
			if (this._command == value)
				return;
			this._command = value;
			this.RaisePropertyChanged("DMXAddress");
			this.RaisePropertyChanged("DMXAddressReadonly");
			// DMXFinalAddress is the DMXIn base address plus this offset, e.g. 100 + 5 = 105, so
			// it changes with _command.
			this.RaisePropertyChanged("DMXFinalAddress");
		}
	}

	/// <summary>
	///	Command value readonly
	/// </summary>
	public int DMXAddressReadonly => this._command;

	/// <summary>
	///	Final command value readonly
	/// </summary>
	public int DMXFinalAddress => this.DMXIn.DMXAddress + this._command;

	/// <summary>
	///	Value
	/// </summary>
	public int Value {
		get => this._value;
		set {
			if (this._value == value)
				return;
			this._value = value;
			this.RaisePropertyChanged("Value");
			this.RaisePropertyChanged("ValueReadonly");
		}
	}

	/// <summary>
	///	Value readonly
	/// </summary>
	public int ValueReadonly => this._value;

	/// <summary>
	///	If true, item is enabled
	/// </summary>
	public bool IsEnabled {
		get => this._enabled;
		set {
			if (this._enabled == value)
				return;
			this._enabled = value;
			this.RaisePropertyChanged("IsEnabled");
			this.RaisePropertyChanged("IsEnabledReadonly");
		}
	}

	/// <summary>
	/// If true, item is enabled readonly
	/// </summary>
	public bool IsEnabledReadonly => this._enabled;

	/// <summary>
	/// Item action
	/// </summary>
	public IEditCommand Command {
		get => this._item;
		set {
			// Assigning a command of the same runtime type as the current one is ignored, so the
			// existing instance and its settings stay.
			if (this._item == value || (this._item != null && value != null && this._item.GetType() == value.GetType()))
				return;
			this._item = value;
			this.RaisePropertyChanged("Command");
			this.RaisePropertyChanged("CommandIndex");
		}
	}

	/// <summary>
	///	Command index
	/// </summary>
	public int CommandIndex {
		get {
			if (this._item == null)
				return -1;

			// Find out item
			var actions = this.DMXIn.SupportedCommands;

			// Matches by runtime type, not instance, and returns the first match.
			for (int i = 0; i < actions.Count; i++) {
				IEditCommand act = actions[i];
				if (act.GetType() == this._item.GetType())
					return i;
			}

			// Item not found
			return -1;
		}
	}

	/// <summary>
	/// Gets access to the DMXIn plugin
	/// </summary>
	public ControlChangeContainer DMXIn =>
		ApplicationController.GetInstance().Context.WEControls.getWEControlByType(typeof(ControlChangeContainer)) as ControlChangeContainer;

	/// <summary>
	/// Clears item
	/// </summary>
	public virtual void ResetValues() {
		// Fields are reset directly, so bindings get no notification.
		this._command = -1;
		this._value = -1;
		this._enabled = false;
		this._item = null;
	}

	/// <summary>
	/// Copy to the given item.
	/// </summary>
	public void CopyFrom(DmxCommandHolder item) {
		// Copy
		this.DMXAddress = item._command;
		// Setters are used so that bindings are notified of each copied value.
		this.Value = item._value;
		this.IsEnabled = item._enabled;
		// Because of the type check in Command, the clone is discarded if this holder already has
		// a command of the same type.
		this.Command = (item._item != null ? item._item.Clone() : null);
	}

	/// <summary>
	/// Saves data on XML file.
	/// </summary>
	/// <param name="xmlfile">XML file to save data</param>
	/// <param name="elem">Element to save data</param>
	public override void SaveXml(XmlSaveFile xmlfile, XmlElement elem) {
		// These element names must match those read back by LoadXml.
		xmlfile.XmlDoc.AppendElement(elem, "DMXAddress", this._command.ToString());
		xmlfile.XmlDoc.AppendElement(elem, "Value", this._value.ToString());
		xmlfile.XmlDoc.AppendElement(elem, "IsEnabled", this._enabled.ToString());
		PluginUtils.SavePlugin("Command", this._item, xmlfile, elem);
	}

	/// <summary>
	/// If possible, loads data on XML file.
	/// </summary>
	/// <param name="xmlfile">XML file to load data</param>
	/// <param name="elem">Element to load data</param>
	public override bool LoadXml(XmlLoadFile xmlfile, XmlNode elem) {
		// Clear data
		this.ResetValues();

		// For all nodes
		foreach(XmlNode node in elem.ChildNodes) {
			// Command
			if(XmlUtils.TryToLoadInt(node, "DMXAddress", 0, 511, ref this._command))
				continue;

			// Value
			if(XmlUtils.TryToLoadInt(node, "Value", int.MinValue, int.MaxValue, ref this._value))
				continue;

			// Enable
			if(XmlUtils.TryToLoadBool(node, "IsEnabled", ref this._enabled))
				continue;

			// Item action
			if(PluginUtils.TryToLoadPlugin("Command", xmlfile, node, typeof(IEditCommand), System.Reflection.Assembly.GetExecutingAssembly(), out IPlugin plugin)) {
				// If several Command elements exist, the last one loaded wins.
				this._item = (IEditCommand)plugin;
				continue;
			}
		}

		// Loading succeeds only if a command plugin was read. Address, value and enabled flag
		// alone return false.
		return this._item != null;
	}
}

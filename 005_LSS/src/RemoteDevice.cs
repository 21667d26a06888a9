/*
 * Stores an enabled flag and a device name for a remote device and notifies ReactiveUI bindings
 * when either changes through its property. It saves both as child elements, reads them back, and
 * turns them into one ChangeLSSRemote entry when its payload is read for an XML owner.
 */
global using RemoteControlModel = RemoteDevice;
using System.Collections.Generic;
using System.Xml;
using LSS.Commands.Controls.LSSRemote;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class RemoteDevice : CommandBase
{
	private bool deviceEnabled;

	private string deviceName;

	public override string TypeName => "LSSRemoteDevice";

	public bool IsEnabled
	{
		get
		{
			return deviceEnabled;
		}
		set
		{
			if (deviceEnabled != value)
			{
				deviceEnabled = value;
				// IsEnabledReadonly reads the same field, so its binding is notified here too.
				this.RaisePropertyChanged("IsEnabled");
				this.RaisePropertyChanged("IsEnabledReadonly");
			}
		}
	}

	public bool IsEnabledReadonly => deviceEnabled;

	public string DeviceName
	{
		get
		{
			return deviceName;
		}
		set
		{
			if (!(deviceName == value))
			{
				deviceName = value;
				this.RaisePropertyChanged("DeviceName");
			}
		}
	}

	/// <summary>
	/// Sets the defaults through the fields, so no change notifications are raised.
	/// </summary>
	public override void Clear2()
	{
		deviceEnabled = false;
		deviceName = "LSS 4";
	}

	public override CommandBase Clone()
	{
		RemoteDevice remoteDevice = new RemoteDevice();
		remoteDevice.CopyFrom(this);
		return remoteDevice;
	}

	public override void CopyFrom(CommandBase _source)
	{
		RemoteDevice remoteDevice = (RemoteDevice)_source;
		deviceEnabled = remoteDevice.deviceEnabled;
		// Copies through the fields, so bindings on this instance are not notified.
		deviceName = remoteDevice.deviceName;
	}

	public override void ReadPayload(ref List<CommandEntry2> _values, XmlPersistableObject _owner)
	{
		_values.Add(new CommandEntry2(_owner, new ChangeLSSRemote(deviceEnabled, deviceName)));
	}

	/// <summary>
	/// The byte-array overload adds no entry.
	/// </summary>
	public override void ReadPayload(ref List<CommandEntry2> _values, byte[] _data)
	{
	}

	public override void SaveToXml(XmlSaveFile _file, XmlElement _parent)
	{
		// bool.ToString writes "True" or "False".
		XmlUtils.AppendElement(_file.XmlDoc, _parent, "IsEnabled", deviceEnabled.ToString());
		XmlUtils.AppendElement(_file.XmlDoc, _parent, "DeviceName", deviceName);
	}

	public override void LoadFromXml(XmlLoadFile _file, XmlNode _nodeMain)
	{
		foreach (XmlNode childNode in _nodeMain.ChildNodes)
		{
			XmlNode current = childNode;
			// Skips a child once it has loaded IsEnabled, when its name is not DeviceName, or when
			// it has no text; only a DeviceName child with text reaches the assignment. Fields are
			// written directly, so no notifications fire.
			if (XmlUtils.TryToLoadBool(current, "IsEnabled", ref deviceEnabled) || !(current.Name == "DeviceName") || current.InnerText == null)
			{
				continue;
			}
			deviceName = current.InnerText;
		}
	}

}

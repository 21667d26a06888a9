/*
 * Wraps one ArtNetMapping as a module that can be cleared, loaded from and saved to XML, and
 * copied from another ArtNetController. It raises ReactiveUI change notifications and sets
 * MappingChanged to true each time the mapping is replaced or reloaded. The lookup methods turn an
 * ArtNetDevStripPath (a device index, plus a strip index into that device's strips) into a
 * ControllerConfig or ArtNetStrip, returning null when either index falls outside its list. The
 * GetStripPath overloads search the other way and return NotSet when nothing matches.
 */
global using ArtNetMappingModel = ArtNetController;
using System.Xml;
using LSS.GUI.Mapping;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class ArtNetController : ReactiveObject, IModule
{
	private bool mappingChanged;

	[XmlSoltetixSerialized(SaveName = "Mapping")]
	private ArtNetMapping mapping = new ArtNetMapping();

	public string Name => "WEArtNet";

	public ArtNetMapping Mapping
	{
		get
		{
			return mapping;
		}
		set
		{
			// RaiseAndSetIfChanged only assigns and notifies when the reference differs, but the
			// flag below is set even when the same mapping is assigned again.
			this.RaiseAndSetIfChanged(ref mapping, value, "Mapping");
			MappingChanged = true;
		}
	}

	public bool MappingChanged
	{
		get
		{
			return mappingChanged;
		}
		set
		{
			mappingChanged = value;
		}
	}

	public void Preclear()
	{
	}

	public void Clear()
	{
		Mapping = new ArtNetMapping();
	}

	public void CloseSoftware()
	{
	}

	public void Init()
	{
	}

	public void Load(XmlLoadFile _file, XmlNode _nodeMySubs)
	{
		// On a failed load the error is logged and an empty mapping replaces whatever was read;
		// the flag is set on both paths.
		if (!XmlLoadObject.Load(this, _file, _nodeMySubs, null))
		{
			EZLogger.Error("Can't load ArtNet mapping", true);
			Mapping = new ArtNetMapping();
		}
		MappingChanged = true;
	}

	public void Save(XmlSaveFile _file, XmlElement _parent)
	{
		XmlSaveObject.Save(this, _file, _parent, null);
	}

	public void Copy(IModule _source)
	{
		Clear();
		if (_source is ArtNetController artNetController)
		{
			// Writes the field directly under the property name "Copy", bypassing the Mapping
			// setter. The explicit Mapping notification after the if is therefore what reaches
			// bindings, and it also fires when _source is another module type and only the Clear
			// result stays.
			this.RaiseAndSetIfChanged(ref mapping, artNetController.mapping.Clone(), "Copy");
			MappingChanged = true;
		}
		this.RaisePropertyChanged("Mapping");
	}

	public ControllerConfig FindDevice(ArtNetDevStripPath _device)
	{
		if (_device.devIndex < 0 || _device.devIndex >= Mapping.ADevices.Count)
		{
			return null;
		}
		return Mapping.ADevices[_device.devIndex];
	}

	internal ArtNetStrip FindStrip(ArtNetDevStripPath _path)
	{
		if (!Arrays.IsInArrayRange(_path.devIndex, Mapping.ADevices))
		{
			return null;
		}
		ControllerConfig controller = Mapping.ADevices[_path.devIndex];
		if (!Arrays.IsInArrayRange(_path.stripIndex, controller.GetStrips()))
		{
			return null;
		}
		return controller.GetStrips()[_path.stripIndex];
	}

	// The names the mapping views give FindDevice and FindStrip.
	public ControllerConfig GetArtNetDev(ArtNetDevStripPath _path) => FindDevice(_path);
	internal ArtNetStrip GetArtNetStrip(ArtNetDevStripPath _path) => FindStrip(_path);
	internal ArtNetStrip GetStrip(ArtNetDevStripPath _path) => FindStrip(_path);

	public ArtNetDevStripPath GetStripPath(ControllerConfig _device)
	{
		if (_device == null)
		{
			return ArtNetDevStripPath.NotSet;
		}
		// IndexOf uses the default equality of ControllerConfig and gives -1 when the device is
		// not in the list; only devIndex is filled in.
		int num = Mapping.ADevices.IndexOf(_device);
		if (num < 0)
		{
			return ArtNetDevStripPath.NotSet;
		}
		return new ArtNetDevStripPath
		{
			devIndex = num
		};
	}

	public ArtNetDevStripPath GetStripPath(ArtNetStrip _strip)
	{
		if (_strip == null)
		{
			return ArtNetDevStripPath.NotSet;
		}
		// Linear scan across all devices; the first device whose strips contain the strip wins, so
		// a strip listed under two devices maps to the lower device index.
		for (int i = 0; i < Mapping.ADevices.Count; i++)
		{
			ControllerConfig controller = Mapping.ADevices[i];
			int num = controller.GetStrips().IndexOf(_strip);
			if (num >= 0)
			{
				return new ArtNetDevStripPath
				{
					devIndex = i,
					stripIndex = num
				};
			}
		}
		return ArtNetDevStripPath.NotSet;
	}
}

/*
 * Keeps an enabled flag and a device name for a remote device control set and raises property
 * change notifications so bound views update. ReadCommands turns the current state into a single
 * ChangeLSSRemote render item. SaveXml and LoadXml store the two values as child elements named
 * IsEnabled and DeviceName. Clone creates a new instance and fills it through CopyFrom.
 */
using System.Collections.Generic;
using System.Xml;
using Avalonia.Controls;
using Avalonia.Media;
using LSS.Commands.Controls.LSSRemote;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;
using FenbeRa;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class RemoteControlModel : ControlCommandSet
{
    public override string TypeName => "LSSRemoteDevice";

    /// <summary>
    /// Starts false, and ClearAll resets it to false.
    /// </summary>
    private bool mIsEnabled = false;

    public bool IsEnabled
    {
        get
        {
            return mIsEnabled;
        }
        set
        {
            // An unchanged value returns early, so no notifications are raised.
            if (mIsEnabled == value)
                return;

            mIsEnabled = value;
            this.RaisePropertyChanged("IsEnabled");
            // IsEnabledReadonly reads the same field and has no setter, so its listeners are
            // notified here.
            this.RaisePropertyChanged("IsEnabledReadonly");
        }
    }

    public bool IsEnabledReadonly
    {
        get
        {
            return mIsEnabled;
        }
    }

    private string mDeviceName;

    public string DeviceName
    {
        get
        {
            return mDeviceName;
        }
        set
        {
            if (mDeviceName == value)
                return;

            mDeviceName = value;
            this.RaisePropertyChanged("DeviceName");
        }
    }

    public override void ClearAll()
    {
        mIsEnabled = false;
        // ClearAll writes the fields directly, so it raises no PropertyChanged events.
        mDeviceName = "LSS 4";
    }

    public override ControlCommandSet Clone()
    {
        var gd = new RemoteControlModel();
        gd.CopyFrom(this);
        return gd;
    }


    public override void CopyFrom(ControlCommandSet gd)
    {
        RemoteControlModel lssgd = (RemoteControlModel)gd;

        // Copies the fields without going through the setters, so no notifications are raised.
        mIsEnabled = lssgd.mIsEnabled;
        mDeviceName = lssgd.mDeviceName;
    }

    public override void ReadCommands(ref List<RenderItem> lstCommands, RenderState tdv)
    {
        // Each call adds exactly one item carrying the current flag and name.
        lstCommands.Add(new RenderItem(tdv, new ChangeLSSRemote(IsEnabled, DeviceName)));
    }

    /// <summary>
    /// The bitmap overload adds nothing.
    /// </summary>
    public override void ReadCommands(ref List<RenderItem> lstCommands, byte[] rgbaBmp)
    {
    }

    public override void SaveXml(XmlSaveFile xmlFile, XmlElement deviceElement)
    {
        // bool.ToString writes "True" or "False".
        XmlUtils.AppendElement(xmlFile.XmlDoc, deviceElement, "IsEnabled", IsEnabled.ToString());

        XmlUtils.AppendElement(xmlFile.XmlDoc, deviceElement, "DeviceName", mDeviceName);
    }

    public override void LoadXml(XmlLoadFile loadFile, XmlNode parentNode)
    {
        foreach (XmlNode node in parentNode.ChildNodes)
        {
            // When this call reports a match, the node counts as handled and the loop moves on.
            // Unknown nodes are ignored, and a missing element leaves the current value unchanged.
            if (XmlUtils.TryToLoadBool(node, "IsEnabled", ref mIsEnabled))
                continue;

            if (node.Name == "DeviceName" && node.InnerText != null)
                mDeviceName = node.InnerText;
        }
    }
}

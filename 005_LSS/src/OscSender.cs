/*
 * Implements ControlCommandSet under the type name "OSCSender" with no state of its own. Command
 * lookups report none (null, or -1 as index), and reading, saving and loading do nothing. Clone
 * returns a fresh instance passed through CopyFrom.
 */
using System.Collections.Generic;
using System.Xml;
using FenbeRa.Xml;

public sealed class OscSender : ControlCommandSet
{
    public override string TypeName => "OSCSender";
    public string DefaultName => "OSCSender";

    public override void ClearAll()
    {
    }

    public override ControlCommandSet Clone()
    {
        OscSender d = new OscSender();
        d.CopyFrom(this);
        return d;
    }

    public override void CopyFrom(ControlCommandSet d)
    {
        ClearAll();
        // The cast throws InvalidCastException when d is any other ControlCommandSet type.
        OscSender sender = (OscSender)d;
    }

    public override IEditCommand GetCommand(int componentId)
    {
        return null;
    }

    public override int IndexOfCommand(IEditCommand c)
    {
        return -1;
    }

    public override void ReadCommands(ref List<RenderItem> list, RenderState state)
    {
    }

    public override void SaveXml(XmlSaveFile save, XmlElement elDevice)
    {
    }

    public override void LoadXml(XmlLoadFile load, XmlNode elDevice)
    {
    }
}

/*
 * Represents an OSC sender entry that has no commands and no stored state. GetCommandAt always
 * returns null, IndexOfCommand always returns -1, ReadPayload adds nothing, and both XML methods
 * neither write nor read anything, so a cloned or reloaded instance is identical to a new one.
 */
global using OscSender = OscSenderDevice;
using FenbeRa.Xml;
using System.Collections.Generic;
using System.Xml;

public sealed class OscSenderDevice : CommandBase
{
    public OscSenderDevice()
    {
    }

    public override string TypeName => "OSCSender";
    public string DefaultName => "OSCSender";

    public override void Clear2()
    {
    }

    public override CommandBase Clone()
    {
        OscSenderDevice m = new OscSenderDevice();
        m.CopyFrom(this);
        return m;
    }

    public override void CopyFrom(CommandBase source)
    {
        Clear2();

        // The cast still throws InvalidCastException for a source of another type, even though
        // nothing is copied.
        OscSenderDevice oscm = (OscSenderDevice)source;
    }

    public override CommandBase2 GetCommandAt(int commandID)
    {
        return null;
    }

    public override int IndexOfCommand(CommandBase2 c)
    {
        return -1;
    }

    public override void ReadPayload(ref List<CommandEntry2> blockList, XmlPersistableObject pubClass)
    {
    }

    public override void SaveToXml(XmlSaveFile f, XmlElement el)
    {
    }

    public override void LoadFromXml(XmlLoadFile f, XmlNode parent)
    {
    }
}

/*
 * Fills the ControlCommandSet contract for an OSC configuration that holds no commands and no
 * data. Every member does nothing or returns an empty answer: GetCommand gives null for any
 * number, IndexOfCommand gives -1 for any command, and reading, saving and loading XML write or
 * read nothing. Clone still produces a separate instance through CopyFrom.
 */
using System.Collections.Generic;
using System.Xml;
using FenbeRa.Xml;

public sealed class OscConfigAction : ControlCommandSet
{
    public override string TypeName
    {
        get { return "OSCConfig"; }
    }

    public string DefaultName
    {
        get { return "OSCConfig"; }
    }

    public override void ClearAll()
    { }

    public override ControlCommandSet Clone()
    {
        var config = new OscConfigAction();
        config.CopyFrom(this);
        return config;
    }

    public override void CopyFrom(ControlCommandSet from)
    {
        ClearAll();

        // The cast throws InvalidCastException when the source is a different ControlCommandSet
        // type.
        OscConfigAction fromConfig = (OscConfigAction) from;
    }

    public override IEditCommand GetCommand(int num)
    {
        return null;
    }

    public override int IndexOfCommand(IEditCommand action)
    {
        return -1;
    }

    public override void ReadCommands(ref List<RenderItem> nextActions,
                                      RenderState state)
    { }

    public override void SaveXml(XmlSaveFile file,
                                 XmlElement root)
    { }

    public override void LoadXml(XmlLoadFile file,
                                 XmlNode root)
    { }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;
using LSS.GUI.NewDesign.Mapping;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using FenbeRa.Bezier;
using FenbeRa.Performance;
using Avalonia.Media;
using ReactiveUI;

/// <summary>
/// A channel that holds a single fixed value. That value is shown as its title and saved as the
/// "Value" attribute.
/// </summary>
public sealed class EditableColorChannel : Channel
{

    /// <summary>
    /// A channel built without an argument starts at 255.
    /// </summary>
    int _value = 255;

    public EditableColorChannel() { }

    public EditableColorChannel(int value) 
    {
        _value = value;
    }

    public override string Name => "Constant" ;

    public override string Title => $"{_value}";


    /// <summary>
    /// A new grey brush is created on every read.
    /// </summary>
    public override IBrush ViewColor =>
                                    new SolidColorBrush(new Avalonia.Media.Color(255, 80, 80, 80));

    public int Value
    {
        get => _value;

        // Change notification is raised only when the value actually differs.
        set => this.RaiseAndSetIfChanged(ref _value, value);
    }

    public override bool HasValue => true;

    public override Channel Clone() => new EditableColorChannel(_value);
    
    public override void WriteXml(FenbeRa.Xml.XmlSaveFile xmlfile, System.Xml.XmlElement itemElt)
    {
        FenbeRa.Xml.XmlUtils.AppendAttribute(
                                xmlfile.XmlDoc, 
                                itemElt, "Value", _value.ToString());


        // The "Value" attribute is written first, then the base attributes are appended to the
        // same element.
        base.WriteXml(xmlfile, itemElt);
    }

    /// <summary>
    /// The attribute is read as an Int32, with 0 and 255 passed to the reader. The reader's result
    /// is returned as the load result.
    /// </summary>
    public override bool ReadXml(FenbeRa.Xml.XmlLoadFile xmlfile, System.Xml.XmlNode itemElt)
    {
        return FenbeRa.Xml.XmlUtils.GetInt32Attribute(itemElt, "Value", 0, 255, out _value);
    }

}

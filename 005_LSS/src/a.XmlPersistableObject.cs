using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using DynamicData;
using LSS.GUI;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.SceneCommands;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Scenes;
using FenbeRa.LEDNET3.VisualRepresentation;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;

public class XmlPersistableObject : ReactiveObject
{
    /// <summary>
    /// The base type writes nothing, and its OnDeserialize reads nothing and returns false.
    /// Subclasses override both to persist state.
    /// </summary>
    public virtual void SaveXmlState(XmlSaveFile xmlSaveFile, XmlElement xmlElement)
    {
    }

    public virtual bool OnDeserialize(XmlLoadFile xmlLoadFile, XmlNode xmlNode)
    {
        return false;
    }
}

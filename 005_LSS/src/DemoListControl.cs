/*
 * Keeps an ordered list of DemoItem entries for a control command set and copies it item by item
 * through each item's Clone. It writes each entry as a "Demo" XML element and rebuilds the list
 * from those elements. On ReadCommands it hands the shared changed-controls list to every item in
 * order. The add, insert and remove methods raise a "Demos" property change after editing the
 * list.
 */
using System.Collections.Generic;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class DemoListControl : ControlCommandSet
{
    /// <summary>
    /// Never reassigned: CopyFrom and LoadXml refill this same list, so anything bound to Demos
    /// keeps the same object.
    /// </summary>
    private IAvaloniaList<DemoItem> _demos = new AvaloniaList<DemoItem>();

    #region public functions

    public override string TypeName { get { return "DemoControl"; } }

    public string DefaultName => "DemoControl";

    public IAvaloniaList<DemoItem> Demos  => _demos;

    public override void ClearAll()
    {
        _demos.Clear();
    }

    public override ControlCommandSet Clone()
    {
        DemoListControl msctrl = new DemoListControl();
        msctrl.CopyFrom(this);

        return msctrl;
    } 

    //a decendent has to update only his list of members
    public override void CopyFrom(ControlCommandSet source)
    {
        ClearAll();
        DemoListControl msctrl;
        // The cast requires source to be a DemoListControl; any other type throws
        // InvalidCastException.
        msctrl = (DemoListControl)source;

        foreach (DemoItem lg in msctrl.Demos)
            _demos.Add(lg.Clone());
    }
    #endregion


    public override void ReadCommands(ref List<RenderItem> changedControls, RenderState state)
    {
        // Without a rendering context no item is asked, and changedControls comes back untouched.
        if (ApplicationController.GetInstance().Context.RenderingContext == null)
            return;
		
        foreach (DemoItem dm in _demos)
        {
            dm.RaiseControlForControl(ref changedControls, state);
        }
    }

    public override void SaveXml(XmlSaveFile saveFile, XmlElement parent)
    {
        foreach (DemoItem dm in _demos)
        {
            // Elements are created from saveFile.XmlDoc because an XmlElement can only be appended
            // within the document that created it.
            XmlElement child = saveFile.XmlDoc.CreateElement("Demo");
            dm.Save(saveFile, child);
            parent.AppendChild(child);
        }
    }

    public override void LoadXml(XmlLoadFile loadFile, XmlNode parent)
    {
        // Clearing first makes a load replace the list rather than append to it. Children not
        // named Demo are skipped, and entry order follows the XML.
        ClearAll();
        foreach (XmlNode child in parent.ChildNodes)
        {
            if (child.Name != "Demo") continue;

            DemoItem newDemo = new DemoItem();
            newDemo.Load(loadFile, child);
            _demos.Add(newDemo);
        }
    }

    #region Control access

    public void AddDemo(DemoItem demo)
    {
        _demos.Add(demo); this.RaisePropertyChanged("Demos");
    }

    public void InsertDemo(int i, DemoItem demo)
    {
        _demos.Insert(i, demo); this.RaisePropertyChanged("Demos");
    }

    public void RemoveDemoAt(int i)
    {
        _demos.RemoveAt(i); this.RaisePropertyChanged("Demos");
    }
    #endregion
}

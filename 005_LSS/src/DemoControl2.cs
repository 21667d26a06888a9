/*
 * A command holding an observable list of demo sequences, with cloning, XML save and load, and
 * playback control. AddDemo, InsertDemo and RemoveDemoAt raise a "Demos" change and tell the main
 * view model. Clear2, CopyFrom and LoadFromXml change the list without sending that notice.
 * ReadPayload lets each demo add to the entry list, but only while a rendering context exists.
 */
global using DemoListControl = DemoControl2;
using System.Collections.Generic;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class DemoControl2 : CommandBase
{
    private IAvaloniaList<DemoSequence> demos = new AvaloniaList<DemoSequence>();

    public DemoControl2()
    {
    }

    public override string TypeName
    {
        get { return "DemoControl"; }
    }

    public string DefaultName
    {
        get { return "DemoControl"; }
    }

    public IAvaloniaList<DemoSequence> Demos
    {
        get { return demos; }
    }

    /// <summary>
    /// Stops at the first active demo; an empty list gives false.
    /// </summary>
    public bool IsSomeDemoActive
    {
        get
        {
            foreach (DemoSequence demo in demos)
            {
                if (demo.IsActive)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public override void Clear2()
    {
        demos.Clear();
    }

    public override CommandBase Clone()
    {
        DemoControl2 copy = new DemoControl2();
        copy.CopyFrom(this);
        return copy;
    }

    /// <summary>
    /// Any source that is not a DemoControl2 makes the cast throw, after this list has already been
    /// emptied; each demo is added through CloneDemo rather than by reference.
    /// </summary>
    public override void CopyFrom(CommandBase source)
    {
        Clear2();
        DemoControl2 other = (DemoControl2)source;
        foreach (DemoSequence demo in other.Demos)
        {
            demos.Add(demo.CloneDemo());
        }
    }

    public void AddDemo(DemoSequence demo)
    {
        demos.Add(demo);
        NotifyDemosChanged();
    }

    public void InsertDemo(int index, DemoSequence demo)
    {
        demos.Insert(index, demo);
        NotifyDemosChanged();
    }

    public void RemoveDemoAt(int index)
    {
        demos.RemoveAt(index);
        NotifyDemosChanged();
    }

    /// <summary>
    /// Only demos that are active are stopped and have their playback cleared; the layer transition
    /// target is then reset even when none was active.
    /// </summary>
    public void DeactivateAll()
    {
        foreach (DemoSequence demo in demos)
        {
            if (!demo.IsActive)
            {
                continue;
            }
            demo.IsActive = false;
            demo.IsPlaying = false;
            demo.ClearPlayback();
        }

        LayerTransitionRenderer renderer = ApplicationHost.GetInstance().Context.RenderingContext?.GetLayerTransitionRenderer();
        if (renderer != null)
        {
            renderer.SetCurrentTarget(null);
        }
    }

    public override void ReadPayload(ref List<CommandEntry2> entries, XmlPersistableObject source)
    {
        // Without a rendering context no demo advances, and entries is left unchanged.
        if (ApplicationHost.GetInstance().Context.RenderingContext == null)
        {
            return;
        }
        foreach (DemoSequence demo in demos)
        {
            demo.Advance(ref entries, source);
        }
    }

    public override void SaveToXml(XmlSaveFile file, XmlElement element)
    {
        foreach (DemoSequence demo in demos)
        {
            // Each demo is written as its own "Demo" child, which LoadFromXml reads back.
            XmlElement demoElement = file.XmlDoc.CreateElement("Demo");
            demo.Save(file, demoElement);
            element.AppendChild(demoElement);
        }
    }

    public override void LoadFromXml(XmlLoadFile file, XmlNode node)
    {
        Clear2();
        foreach (XmlNode child in node.ChildNodes)
        {
            // Children with any other name are skipped, and the existing demos were removed first.
            if (child.Name != "Demo")
            {
                continue;
            }
            DemoSequence demo = new DemoSequence();
            demo.Load(file, child);
            demos.Add(demo);
        }
    }

    private void NotifyDemosChanged()
    {
        this.RaisePropertyChanged("Demos");
        MainViewModel context = ApplicationHost.GetInstance().Context;
        if (context != null)
        {
            context.RaiseDemoPropertiesChanged();
        }
    }
}

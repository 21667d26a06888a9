/*
 * Holds a text and a number that are saved to and loaded from XML attributes and exposed to the UI
 * through ReactiveUI change notifications. Each setter skips equal values and otherwise also
 * notifies its read-only mirror and the combined Description. Load fills the fields directly
 * without notifications and reports success only when both attributes were read; Duplicate and
 * CopyFrom reset the fields and then assign through the setters.
 */
using System.Xml;
using FenbeRa.Xml;
using ReactiveUI;
using FenbeRa.SystemUtils;

public sealed class ExampleWorkspaceObject : ReactiveObject, IXmlPersistable
{
    string exampleText;
    double exampleDouble;

    public string ExampleText
    {
        get { return exampleText; }
        set 
        { 
            if (exampleText == value) return;
            exampleText = value;
            this.RaisePropertyChanged(nameof(ExampleText));
            this.RaisePropertyChanged(nameof(ExampleTextReadonly));
            this.RaisePropertyChanged(nameof(Description));
        }
    }

    public string ExampleTextReadonly
    {
        get { return exampleText; }
    }

    public string Description => $"{exampleText} / {ExampleDoubleNumber}";

    public double ExampleDoubleNumber
    {
        get { return exampleDouble; }
        set 
        { 
            if (exampleDouble == value) return;
            exampleDouble = value;
            this.RaisePropertyChanged(nameof(ExampleDoubleNumber));
            this.RaisePropertyChanged(nameof(ExampleDoubleNumberReadonly));
            this.RaisePropertyChanged(nameof(Description));
        }
    }

    public double ExampleDoubleNumberReadonly => ExampleDoubleNumber;

    public void Save(XmlSaveFile file, XmlElement element)
    {
        file.XmlDoc.AppendAttribute(element, nameof(ExampleText), exampleText);
        file.XmlDoc.AppendAttribute(element, nameof(ExampleDoubleNumber), exampleDouble.ToString());
    }

    public bool Load(XmlLoadFile file, XmlNode node)
    {
        EZLogger.Info("Load workspace example object");
        int i = 0;

        if (node.GetNodeAttribute(nameof(ExampleText), out exampleText)) i++;
        if (node.GetDoubleAttribute(nameof(ExampleDoubleNumber), double.MinValue, double.MaxValue, out exampleDouble)) i++;

        // i counts the attributes read, so the result is true only when both succeeded.
        return i >= 2;
    }

    internal void ResetValues()
    {
        exampleText = "";
        exampleDouble = 0;
    }

    public ExampleWorkspaceObject Duplicate()
    {
        ExampleWorkspaceObject newObj = new ExampleWorkspaceObject();
        newObj.CopyFrom(this);

        return newObj;
    }

    public void CopyFrom(ExampleWorkspaceObject srcObj)
    {
        ResetValues();
        // Assigning through the setters raises notifications only where the source value differs
        // from the reset values of empty text and zero.
        ExampleText = srcObj.ExampleText;
        ExampleDoubleNumber = srcObj.ExampleDoubleNumber;
    }
}

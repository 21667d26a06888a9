/*
 * Holds one text and one number as a reactive workspace object that is saved to XML. Each setter
 * stores a changed value and raises change notifications for the property itself and for the
 * read-only and Description properties that derive from it, so bound views refresh all three. Save
 * writes both values as attributes of the given element, and Load reads them straight back into
 * the fields without notifications. Duplicate and CopyFrom make copies by resetting the fields and
 * then assigning through the setters.
 */
global using ExampleWorkspaceObject = ExampleWorkspaceItem;
using System.Xml;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;


public sealed class ExampleWorkspaceItem : ReactiveObject, IXmlPersistable
{
  private string m_ExampleText;
  private double m_ExampleDoubleNumber;

  public ExampleWorkspaceItem()
  {
  }

  public ExampleWorkspaceItem(string exampleText, double exampleDoubleNumber)
  {
    m_ExampleText = exampleText;
    m_ExampleDoubleNumber = exampleDoubleNumber;
  }

  public string ExampleText
  {
    get
    {
      return m_ExampleText;
    }
    set
    {
      // The equality check stops an unchanged assignment from raising any notifications.
      if (m_ExampleText == value)
        return;

      m_ExampleText = value;
      this.RaisePropertyChanged("ExampleText");
      this.RaisePropertyChanged("ExampleTextReadonly");
      this.RaisePropertyChanged("Description");
    }
  }

  public string ExampleTextReadonly => m_ExampleText;

  /// <summary>
  /// Joins both values with a slash; for example, "Lamp" and 2.5 give "Lamp / 2.5".
  /// </summary>
  public string Description => $"{m_ExampleText} / {ExampleDoubleNumber}";

  public double ExampleDoubleNumber
  {
    get
    {
      return m_ExampleDoubleNumber;
    }
    set
    {
      if (m_ExampleDoubleNumber == value)
        return;

      m_ExampleDoubleNumber = value;
      this.RaisePropertyChanged("ExampleDoubleNumber");
      this.RaisePropertyChanged("ExampleDoubleNumberReadonly");
      this.RaisePropertyChanged("Description");
    }
  }

  public double ExampleDoubleNumberReadonly => ExampleDoubleNumber;

  public void Save(XmlSaveFile aSaver, XmlElement aElement)
  {
    XmlUtils.AppendAttribute(aSaver.XmlDoc, aElement, "ExampleText", m_ExampleText);
    XmlUtils.AppendAttribute(aSaver.XmlDoc, aElement, "ExampleDoubleNumber", m_ExampleDoubleNumber.ToString());
  }

  public bool Load(XmlLoadFile aLoader, XmlNode aNode)
  {
    EZLogger.Info("Load workspace example object");

    int loadedCount = 0;

    if (XmlUtils.GetNodeAttribute(aNode, "ExampleText", out m_ExampleText))
      loadedCount++;

    if (XmlUtils.GetDoubleAttribute(aNode, "ExampleDoubleNumber", double.MinValue, double.MaxValue, out m_ExampleDoubleNumber))
      loadedCount++;

    // Succeeds only when both attributes were read, so a node that lacks either one reports
    // failure.
    return loadedCount >= 2;
  }

  internal void ResetValues()
  {
    m_ExampleText = "";
    m_ExampleDoubleNumber = 0;
  }

  public ExampleWorkspaceItem Duplicate()
  {
    ExampleWorkspaceItem item = new ExampleWorkspaceItem();
    item.CopyFrom(this);
    return item;
  }

  public void CopyFrom(ExampleWorkspaceItem aSource)
  {
    ResetValues();

    ExampleText = aSource.ExampleText;
    ExampleDoubleNumber = aSource.ExampleDoubleNumber;
  }
}

/*
 * Wraps a comparison condition and an integer parameter around the base channel data given to the
 * constructor (trigger index, rearm flag, command), and raises change notifications when either is
 * set. Saving appends Condition, as its int value, and Parameter after the base element content.
 * Loading lets the base read first, then picks those two names out of the same child nodes.
 */
using LSS.Data.Controls;
using FenbeRa;
using FenbeRa.Xml;
using ReactiveUI;
using System.Xml;

public sealed partial class ControlConditionAction : DmxChannel
{
  private ControlCondition condition;
  private int parameter;

  public ControlConditionAction (
    int triggerIndex,
    bool rearmTrigger,
    ControlCondition condition,
    int parameter,
    CommandBase2 command) : base(triggerIndex, rearmTrigger, command)
  {
    this.condition = condition;
    this.parameter = parameter;
  }

  public ControlCondition Condition { get => condition; set
    {
      if (this.condition == value)
        return;

      // The field is assigned before notifying, so handlers see the new value; ConditionIndex is
      // the enum's int, so it is announced with Condition.
      this.condition = value;
      this.RaisePropertyChanged(nameof(Condition));
      this.RaisePropertyChanged(nameof(ConditionIndex));
    }
  }
  public int ConditionIndex { get => (int)condition; }

  public int Parameter
  {
    get => parameter;
    set
    {
      if (parameter == value)
        return;

      parameter = value;
      this.RaisePropertyChanged(nameof(Parameter));
      this.RaisePropertyChanged(nameof(ParameterReadonly));
    }
  }
  public int ParameterReadonly { get => parameter; }

  /// <summary>
  /// Writes the fields directly, so no change notifications are raised for Condition or Parameter.
  /// </summary>
  public override void ResetState()
  {
    condition = ControlCondition.Less;
    parameter = 0;
  }

  public ControlConditionAction Clone()
  {
    ControlConditionAction action = new ControlConditionAction();
    action.CopyFrom(this);
    return action;
  }

  public void CopyFrom (ControlConditionAction org)
  {
    base.CopyFrom(org);

    condition = org.condition;
    parameter = org.parameter;
  }

  public override void SaveXmlState(FenbeRa.Xml.XmlSaveFile xmlSaveFile, XmlElement eAction)
  {
    base.SaveXmlState(xmlSaveFile, eAction);

    XmlUtils.AppendElement(xmlSaveFile.XmlDoc, eAction, "Condition", ((int)condition).ToString());
    XmlUtils.AppendElement(xmlSaveFile.XmlDoc, eAction, "Parameter", parameter.ToString());
  }

  public override bool LoadXmlState(XmlLoadFile xmlLoadFile, XmlNode eAction)
  {
    // If the base part fails, false is returned before any Condition or Parameter child is read,
    // and both fields keep their values.
    if (!base.LoadXmlState(xmlLoadFile, eAction))
      return false;

    foreach (XmlNode child in eAction.ChildNodes)
    {
      int iTmp;
      if (XmlUtils.TryToLoadEnumAsInt(child, "Condition", typeof (ControlCondition), out iTmp))
      {
        condition = (ControlCondition)iTmp;
        continue;
      }

      // Every child not matched as Condition is offered here as Parameter, over the full int
      // range.
      XmlUtils.TryToLoadInt(child, "Parameter", int.MinValue, int.MaxValue, ref parameter);
    }

    return true;
  }
}

/*
 * Extends the DMX command holder with a comparison condition and an integer parameter. It adds
 * change notification, copying, defaults and XML storage for both fields, and the base class
 * always handles its own fields first.
 */
using FenbeRa.Xml;

using ReactiveUI;

using System.Xml;

public sealed partial class ControlConditionItem : DmxCommandHolder
{
    private LSS.Data.Controls.ControlCondition condition;
    private int parameter;

    public ControlConditionItem(int deboucing, bool restartIfSameTrigger, LSS.Data.Controls.ControlCondition condition, int parameter,
        IEditCommand action) :
        base(deboucing, restartIfSameTrigger, action)
    {
        this.condition = condition;
        this.parameter = parameter;
    }

    public LSS.Data.Controls.ControlCondition Condition
    {
        get => condition;

        set
        {
            // An equal value returns early, so no notification fires. A change also notifies
            // ConditionIndex, which is derived from the same field.
            if (condition == value) return;
            condition = value;
            this.RaisePropertyChanged(nameof(Condition));
            this.RaisePropertyChanged(nameof(ConditionIndex));
        }
    }

    public int ConditionIndex => (int)condition;

    public int Parameter
    {
        get => parameter;

        set
        {
            if (parameter == value) return;
            parameter = value;
            this.RaisePropertyChanged(nameof(Parameter));
            this.RaisePropertyChanged(nameof(ParameterReadonly));
        }
    }

    public int ParameterReadonly => parameter;

    public ControlConditionItem Clone()
    {
        ControlConditionItem result = new ();
        result.CopyFrom(this);
        return result;
    }

    /// <summary>
    /// The fields are set directly after the base reset, so no change notification is raised for
    /// Condition or Parameter.
    /// </summary>
    public override void ResetToDefaults()
    {
        base.ResetToDefaults();
        condition = LSS.Data.Controls.ControlCondition.Less;
        parameter = 0;
    }

    public void CopyFrom(ControlConditionItem from)
    {
        base.Copy(from);
        condition = from.condition;
        parameter = from.parameter;
    }

    public override void SaveToXml(XmlSaveFile reader, XmlElement selfNode)
    {
        base.SaveToXml(reader, selfNode);
        
        // The condition is stored as its integer enum value, which is the form LoadFromXml reads
        // back.
        XmlUtils.AppendElement(reader.XmlDoc, selfNode, "Condition", 
            ((int)condition).ToString());
        XmlUtils.AppendElement(reader.XmlDoc, selfNode, "Parameter", parameter.ToString());
    }

    /// <summary>
    /// Returns false without touching condition or parameter when the base load fails. Each child
    /// is tried first as Condition and then as Parameter over the full int range. A field with no
    /// matching element keeps its current value.
    /// </summary>
    public override bool LoadFromXml(FenbeRa.Xml.XmlLoadFile reader, System.Xml.XmlNode node)
    {
        if (!base.LoadFromXml(reader, node))
            return false;

        XmlNode current;
        foreach (XmlNode child in node.ChildNodes)
        {
            current = child;
            int enumValue = 0;
            if (XmlUtils.TryToLoadEnumAsInt(current, "Condition", 
                    typeof(LSS.Data.Controls.ControlCondition), out enumValue))
            {
                condition = (LSS.Data.Controls.ControlCondition)enumValue;
                continue;
            }
            XmlUtils.TryToLoadInt(current, "Parameter", int.MinValue, int.MaxValue, ref parameter);
        }
        return true;
    }
}

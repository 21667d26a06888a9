/*
 * Control condition entry that adds a comparison condition and an integer parameter to a DMX
 * channel item. It raises change notifications for both values and for their read-only mirrors. It
 * copies, resets and persists these two values on top of what the base class handles, calling the
 * base first each time.
 */
using System.Xml;
using LSS.Data.Controls;
using ReactiveUI;
using FenbeRa.Xml;

[ByteMarker(1)]
[ByteTag(0)]
public sealed partial class ControlConditionItem : DmxChannel2
{
    private ControlCondition mCondition;
    private int mParameter;
    public ControlConditionItem()
    {
    }

    public ControlConditionItem(int index, bool enabled, ControlCondition condition, int parameter, CommandBase2 command)
        : base(index, enabled, command)
    {
        mCondition = condition;
        mParameter = parameter;
    }

    public ControlCondition Condition
    {
        get
        {

            return mCondition;
        }
        set
        {
            // ConditionIndex is derived from the condition, so a real change raises both names;
            // assigning the same value raises nothing.
            if (mCondition != value)
            {
                mCondition = value;
                this.RaisePropertyChanged("Condition");
                this.RaisePropertyChanged("ConditionIndex");
            }
        }
    }

    public int ConditionIndex
    {
        get
        {
            return (int)mCondition;
        }
    }

    public int Parameter
    {
        get { return mParameter; }
        set
        {
            // ParameterReadonly mirrors this field, so its change is raised too.
            if (mParameter != value)
            {
                mParameter = value;
                this.RaisePropertyChanged("Parameter");
                this.RaisePropertyChanged("ParameterReadonly");
            }
        }
    }

    public int ParameterReadonly
    {
        get { return mParameter; }
    }

    public ControlConditionItem CreateCopy()
    {
        ControlConditionItem res = new ControlConditionItem();
        res.CopyFrom(this);
        return res;
    }

    public ControlConditionItem Clone() => CreateCopy();

    /// <summary>
    /// Fields are assigned directly, so the reset values raise no change notifications.
    /// </summary>
    public override void ResetDefaults()
    {
        base.ResetDefaults();
        mCondition = ControlCondition.Less;
        mParameter = 0;
    }

    public void CopyFrom(ControlConditionItem source)
    {
        base.CopyFrom(source);
        mCondition = source.mCondition;
        mParameter = source.mParameter;
    }

    public override void SaveXmlState(FenbeRa.Xml.XmlSaveFile file, XmlElement element)
    {
        base.SaveXmlState(file, element);

        FenbeRa.Xml.XmlUtils.AppendElement(file.XmlDoc, element,
            "Condition", ((int)mCondition).ToString());
        FenbeRa.Xml.XmlUtils.AppendElement(file.XmlDoc, element,
            "Parameter", mParameter.ToString());
    }

    /// <summary>
    /// Returns false without reading anything when the base state fails to load. Otherwise each
    /// child is tried first as the Condition element and then as Parameter. A value whose element
    /// is missing keeps its current state.
    /// </summary>
    public override bool LoadXmlState(FenbeRa.Xml.XmlLoadFile file, XmlNode node)
    {
        if (!base.LoadXmlState(file, node))
            return false;

        XmlNode child;

        foreach (XmlNode childIt in node.ChildNodes)
        {
            child = childIt;

            {
                int condition;
                if (FenbeRa.Xml.XmlUtils.TryToLoadEnumAsInt(child, "Condition",
                    typeof(ControlCondition), out condition))
                {
                    mCondition = (ControlCondition)condition;
                    continue;
                }
            }

            FenbeRa.Xml.XmlUtils.TryToLoadInt(child, "Parameter", int.MinValue, int.MaxValue, ref mParameter);
        }
        return true;
    }
}

/*
 * Scene data entry that pairs a ControlCondition with an integer parameter, on top of the effect
 * ID, lock flag and edit command passed to SceneData; the global alias ControlConditionAction
 * refers to it. Setters raise notifications for the value and its mirror, ConditionIndex or
 * ParameterReadonly. CopyFrom, Reset and LoadXml write the fields directly. XML save and load
 * append and read Condition and Parameter after the base data.
 */
global using ControlConditionAction = SpecialCommand;
using System;
using System.Xml;
using LSS.Data.Controls;
using FenbeRa.Xml;
using ReactiveUI;

public sealed partial class SpecialCommand : SceneData
{
    ControlCondition condition;
    int parameter;

    public SpecialCommand()
    {
    }

    public SpecialCommand (int effectID, bool isLocked, ControlCondition condition, 
                                int parameter, IEditCommand command) : 
        base (effectID, isLocked, command)
    {
        this.condition = condition;
        this.parameter = parameter;
    }

    public ControlCondition Condition
    {
        get => condition;
        set
        {
            if (condition == value)
                return;

            condition = value;
            this.RaisePropertyChanged(nameof(Condition));
            this.RaisePropertyChanged(nameof(ConditionIndex));
        }
    }

    public int ConditionIndex
    {
        // Exposes the enum's underlying integer value.
        get => (int)condition;
    }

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

    public int ParameterReadonly
    {
        get => parameter;
    }

    public override void Reset()
    {
        // Resets only this class's two fields, without notifications.
        condition = ControlCondition.Less;
        parameter = 0;
    }

    public SpecialCommand Clone ()
    {
        var ret = new SpecialCommand();
        ret.CopyFrom(this);

        return ret;
    }

    // The name the workspace importer copies a command by before giving the copy another action.
    public SpecialCommand ConvertToEqualDerivative() => Clone();

    public void CopyFrom (SpecialCommand effect)
    {
        // Base state is copied first, then the condition and parameter.
        base.CopyFrom(effect);
        condition = effect.condition;
        parameter = effect.parameter;
    }

    public override void SaveXml(XmlSaveFile file, XmlElement element)
    {
        base.SaveXml(file, element);
        // The condition is stored as its integer value, which LoadXml reads back as an enum
        // integer.
        XmlUtils.AppendElement(file.XmlDoc, element, "Condition", ((int)condition).ToString());
        XmlUtils.AppendElement(file.XmlDoc, element, "Parameter", parameter.ToString());       
    }

    public override bool LoadXml(XmlLoadFile file, XmlNode element)
    {
        if (!base.LoadXml(file, element))
            return false;

        int tempCondition = 0;
    
        foreach (XmlNode node in element.ChildNodes)
        {
            // Any child that isn't read as Condition is tried as Parameter, which accepts the full
            // int range; other children leave both fields unchanged.
            if (XmlUtils.TryToLoadEnumAsInt(node, "Condition", typeof(ControlCondition), out tempCondition))
            {
                this.condition = (ControlCondition)tempCondition;
            }
            else
            {
                XmlUtils.TryToLoadInt(node, "Parameter", Int32.MinValue, Int32.MaxValue, ref this.parameter);
            }
        }


        // Returns false only when the base load fails; missing Condition or Parameter elements
        // keep the current values.
        return true;
    }
}

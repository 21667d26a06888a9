/*
 * Holds a control binding: a condition and an integer parameter added to the inherited binding
 * state and command. Setters raise change notifications, so bound views also refresh the values
 * derived from each field. MIDIDevice finds the owning device mapping on demand by scanning the
 * application's MIDI device list. XML save and load let the base class handle its own state first,
 * then handle Condition and Parameter. Duplicate and Clone build an empty instance and fill it
 * through CopyFields.
 */
global using MidiSpecialCommand = ControlBinding;
using System.Collections.Generic;
using System.Xml;
using FenbeRa.Xml;
using System.Linq;
using LSS.Data.Controls;
using ReactiveUI;

[ByteMarker(1)][ByteTag(0)]
public sealed partial class ControlBinding : BindableSetting
{
    ControlCondition m_cond;
    int m_parameter;

    public ControlBinding() { }

    public ControlBinding (ChannelNumber type, bool bIntRange, ControlCondition cond, int parameter, CommandBase2 vidAct) : base (type, bIntRange, vidAct)
    {
        m_cond = cond;
        m_parameter = parameter;
    }

    public ControlCondition Condition
    {
        get => m_cond;
        set
        {
            // Returning early on an unchanged value means no change notifications are raised for
            // it.
            if (m_cond == value)
                return;

            m_cond = value;
            // ConditionIndex is computed from m_cond, so its listeners are notified together with
            // Condition.
            this.RaisePropertyChanged(nameof(Condition));
            this.RaisePropertyChanged(nameof(ConditionIndex));
        }
    }

    public int ConditionIndex => (int)m_cond;

    public int Parameter
    {
        get => m_parameter;
        set
        {
            if (m_parameter == value)
                return;

            m_parameter = value;
            // ParameterReadonly reads the same field, so it is notified along with Parameter.
            this.RaisePropertyChanged(nameof(Parameter));
            this.RaisePropertyChanged(nameof(ParameterReadonly));
        }
    }

    public int ParameterReadonly => m_parameter;

    public MidiDeviceMapping MIDIDevice
    {
        get
        {
            // Not cached: each get rescans all devices and returns the first mapping whose
            // SpecialCommands contains this binding, or null when none does.
            MidiDeviceSet MIDI = ApplicationHost.GetInstance().Context.WEControls.MIDI;

            foreach (MidiDeviceMapping dev in (IEnumerable<MidiDeviceMapping>)MIDI.MidiDevices)
            {
                if (dev.SpecialCommands.Contains(this))
                    return dev;
            }

            return null;
        }
    }

    /// <summary>
    /// Saves the binding's properties in the specified XML document
    /// </summary>
    public override void SaveXmlState(XmlSaveFile xs, XmlElement xe)
    {
        base.SaveXmlState(xs, xe);

        // The condition is written as its underlying integer value, not its enum name.
        XmlUtils.AppendElement(xs.XmlDoc, xe, "Condition", ((int)m_cond).ToString());
        XmlUtils.AppendElement(xs.XmlDoc, xe, "Parameter", m_parameter.ToString());
    }

    /// <summary>
    /// Loads the binding's properties from the specified XML element. Returns true if a command is assigned.
    /// </summary>
    public override bool LoadXmlState(XmlLoadFile xs, XmlNode e)
    {
        base.LoadXmlState(xs, e);

        foreach (XmlNode node in e.ChildNodes)
        {
            // A child node that loads as Condition is not tried as Parameter; any other node is
            // tried as Parameter within 0..int.MaxValue, and nodes matching neither leave both
            // fields as they were.
            if (XmlUtils.TryToLoadEnumAsInt(node, "Condition", typeof(ControlCondition), out int conIdx))
            {
                m_cond = (ControlCondition)conIdx;
                continue;
            } else
                XmlUtils.TryToLoadInt(node, "Parameter", 0, int.MaxValue, ref m_parameter);
        }

        // The result reflects the inherited command after the base load, not whether Condition or
        // Parameter were found.
        return command != null;
    }

    /// <summary>
    /// Clones this binding
    /// </summary>
    public ControlBinding Duplicate()
    {
        // The parameterless constructor leaves every field at its default, and CopyFields then
        // copies the base state as well as both fields.
        ControlBinding retVal = new ControlBinding();
        retVal.CopyFields(this);

        return retVal;
    }

    // The name the MIDI special command view calls.
    public ControlBinding Clone() => Duplicate();

    /// <summary>
    /// Copies the properties from another binding of the same type
    /// </summary>
    public void CopyFields(ControlBinding src)
    {
        base.CopyFrom(src);
        m_cond = src.m_cond;
        m_parameter = src.m_parameter;
    }
}

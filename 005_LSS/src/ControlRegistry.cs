/*
 * Keeps one instance of each of eight control types in an observable list and exposes them through
 * typed properties that look them up by exact runtime type. ResetControls builds fresh defaults.
 * Save writes each control as an element named by its TypeName, and Load matches child nodes back
 * by that name. Copy replaces the list with clones from another registry. Clear releases every
 * control through Clear2 and rebuilds the defaults, while CloseSoftware releases them and leaves
 * the list empty.
 */
global using EditControls = ControlRegistry;
using System;
using System.Xml;
using Avalonia.Collections;
using ReactiveUI;

public sealed class ControlRegistry : ReactiveObject, IModule
{
    /// <summary>
    /// ResetControls does not read this array, so the two match only because both name the same
    /// eight types.
    /// </summary>
    public Type[] SupportedTypes = { typeof(MidiDeviceSet), typeof(MtcShowGroup), typeof(ArtNetController2), typeof(DmxInputDevice), typeof(KeyboardCommandList), typeof(DemoControl2), typeof(RemoteDevice), typeof(ReactivoDevice) };

    public Type[] ControlTypes => SupportedTypes;

    AvaloniaList<CommandBase> controls = new();

    public ControlRegistry()
    {
        System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
        try
        {
            // GetTypes throws when some type cannot be loaded; the message is printed and
            // construction still goes on to fill the list.
            assembly.GetTypes();
            Console.WriteLine("");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message ?? "");
            Console.WriteLine();
        }
        ResetControls();
    }

    public string Name => "Controls";

    /// <summary>
    /// Each property scans the list on every call and yields null when no control of that type is
    /// present, for example after CloseSoftware.
    /// </summary>
    public MidiDeviceSet MIDI => (MidiDeviceSet)FindControl(typeof(MidiDeviceSet));
    public MtcShowGroup MTC => (MtcShowGroup)FindControl(typeof(MtcShowGroup));
    public ArtNetController2 Artnet => (ArtNetController2)FindControl(typeof(ArtNetController2));
    public DmxInputDevice DMXIn => (DmxInputDevice)FindControl(typeof(DmxInputDevice));
    public KeyboardCommandList Keyboard => (KeyboardCommandList)FindControl(typeof(KeyboardCommandList));
    public DemoControl2 DemoControl => (DemoControl2)FindControl(typeof(DemoControl2));
    public RemoteDevice LSSRemote => (RemoteDevice)FindControl(typeof(RemoteDevice));
    public ReactivoDevice Reactivo => (ReactivoDevice)FindControl(typeof(ReactivoDevice));

    public AvaloniaList<CommandBase> Controls => controls;
    
    public void ResetControls()
    {
        controls.Clear();
        controls.Add(new MidiDeviceSet());
        controls.Add(new MtcShowGroup());
        controls.Add(new ArtNetController2());
        controls.Add(new DmxInputDevice());
        controls.Add(new KeyboardCommandList());
        controls.Add(new DemoControl2());
        controls.Add(new RemoteDevice());
        controls.Add(new ReactivoDevice());
    }

    public CommandBase FindControl(System.Type type)
    {
        return FindControl(type, 0);
    }

    // The names the callers give FindControl (the first control of exactly that type, or null).
    public CommandBase GetControl(System.Type type) => FindControl(type);
    public CommandBase GetControlByType(System.Type type) => FindControl(type);
    public CommandBase ControlOfClass(System.Type type) => FindControl(type);
    public CommandBase Get(System.Type type) => FindControl(type);
    public CommandBase GetDataInstance(System.Type type) => FindControl(type);
    public CommandBase GetAssociatedToType(System.Type type) => FindControl(type);
    public CommandBase GetActionEffect(System.Type type) => FindControl(type);
    public CommandBase CreateInstance(System.Type type) => FindControl(type);
    public CommandBase GetComponent(System.Type type) => FindControl(type);

    /// <summary>
    /// Only exact type matches count, not subclasses, and index counts matches only: for [A, B, A]
    /// with type A and index 1, the first A raises the count to 1, B is skipped, and the second A
    /// is returned. A negative or too large index gives null.
    /// </summary>
    public CommandBase FindControl(System.Type type, int index)
    {
        CommandBase foundControl = null;
        int found_count = 0;
        foreach (CommandBase control in Controls)
        {
            foundControl = control;
            if (foundControl.GetType() != type) continue;
            if (found_count == index) return foundControl;

            found_count++;
        }
        return null;
    }

    /// <summary>
    /// Returns the first control whose TypeName equals the name, or null.
    /// </summary>
    public CommandBase FindControlByTypeName(string name)
    {
        CommandBase foundControl = null;
        foreach (CommandBase control in Controls)
        {
            foundControl = control;
            if (foundControl.TypeName != name) continue;
            return control;
        }
        return null;
    }

    public void Init()
    {

    }

    /// <summary>
    /// Each control gets Clear2 before the list is dropped, then the default set is rebuilt.
    /// </summary>
    public void Clear()
    {
        foreach (CommandBase control in controls)
        {
            control.Clear2();
        }
        Controls.Clear();
        ResetControls();
    }

    public void CloseSoftware()
    {
        foreach (CommandBase control in controls)
        {
            control.Clear2();
        }
        Controls.Clear();
    }

    public void Preclear()
    {

    }

    public void Copy(IModule control)
    {
        // The list is emptied before the type check, so a module that is not a ControlRegistry
        // leaves this registry with no controls.
        Controls.Clear();

        if (control is not ControlRegistry)
            return;

        var sourceControls = (ControlRegistry)control;

        for (int i = 0; i < sourceControls.Controls.Count; i++)
        {
            CommandBase c = sourceControls.Controls[i];
            Controls.Add(c.Clone());
        }
    }

    public void Save(FenbeRa.Xml.XmlSaveFile file, XmlElement xmlElement)
    {
        foreach (CommandBase control in Controls)
        {
            // The element name is the TypeName, which Load relies on to find the control again.
            var c = file.XmlDoc.CreateElement(control.TypeName);
            control.SaveToXml(file, c);
            xmlElement.AppendChild(c);
        }
    }

    public void Load(FenbeRa.Xml.XmlLoadFile file, XmlNode xmlElement)
    {
        // Starting from fresh defaults means controls with no element in the file keep default
        // state; unknown names are skipped, and repeated names load into the same control.
        ResetControls();

        foreach (XmlNode node in xmlElement.ChildNodes)
        {
            var c = FindControlByTypeName(node.Name);
            if (c == null) continue;
            c.LoadXml(file, node);
        }
    }
}

/*
 * Holds one control of each of seven types in an observable list and exposes each through a typed
 * property that looks it up by exact runtime type. ResetControls rebuilds the set. Clear and
 * CloseSoftware both call ClearAll on every control first, but only Clear rebuilds the list, so
 * after CloseSoftware the typed properties return null. Save writes one XML element per control,
 * named by its TypeName. Load rebuilds the default set and then hands each child element to the
 * control whose TypeName matches the element name.
 */
using System;
using System.Reflection;

using Avalonia.Collections;
using FenbeRa.Xml;


// A container for various controls, such as Art-Net, DMX, MIDI, etc.    
public sealed class EditControls : ReactiveUI.ReactiveObject, IModule
{
    #region Constructor
    public EditControls()
    {
        Assembly assembly = Assembly.GetExecutingAssembly();

        // The result of GetTypes is discarded. If the call throws, the message is written to the
        // console and construction still goes on to ResetControls.
        try
        {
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
    #endregion // Constructor

    #region Properties
    public string Name 
    { 
        get 
        { 
            return "Controls"; 
        } 
    }
    /// <summary>
    /// Each typed property returns the first control whose runtime type equals the requested type
    /// exactly, or null when the list holds none.
    /// </summary>
    public MidiControlSet MIDI
    {
        get
        {
            return (MidiControlSet)FindControl(typeof(MidiControlSet));
        }
    }
    public MtcShowCollection MTC
    {
        get
        {
            return (MtcShowCollection)FindControl(typeof(MtcShowCollection));
        }
    }
    public ArtnetControl Artnet
    {
        get
        {
            return (ArtnetControl)FindControl(typeof(ArtnetControl));
        }
    }
    public ControlChangeContainer DMXIn
    {
        get
        {
            return (ControlChangeContainer)FindControl(typeof(ControlChangeContainer));
        }
    }
    public KeyboardController Keyboard
    {
        get
        {
            return (KeyboardController)FindControl(typeof(KeyboardController));
        }
    }
    public DemoListControl DemoControl
    {
        get
        {
            return (DemoListControl)FindControl(typeof(DemoListControl));
        }
    }
    public RemoteControlModel LSSRemote
    {
        get
        {
            return (RemoteControlModel)FindControl(typeof(RemoteControlModel));
        }
    }
    public AvaloniaList<ControlCommandSet> Controls
    {
        // Returns the live list, so callers that add or remove entries change what FindControl and
        // Save see.
        get { return _controls; }
    }
    #endregion // Properties

    #region Methods
    public void ResetControls()
    {
        // The order in which controls are added here is the order in which Save writes them.
        _controls.Clear();

        _controls.Add(new MidiControlSet());
        _controls.Add(new MtcShowCollection());
        _controls.Add(new ArtnetControl());
        _controls.Add(new ControlChangeContainer());
        _controls.Add(new KeyboardController());
        _controls.Add(new DemoListControl());
        _controls.Add(new RemoteControlModel());
    }
    public ControlCommandSet FindControl(Type controlType)
    {
        return FindControl(controlType, 0);
    }
    /// <summary>
    /// index counts only exact type matches: index 1 returns the second matching control in list
    /// order, not the second list entry. Because GetType() equality is used, subclasses of
    /// controlType never match.
    /// </summary>
    public ControlCommandSet FindControl(Type controlType, int index)
    {
        int i = 0;

        foreach (ControlCommandSet control in Controls)
        {
            if (control.GetType() == controlType)
            {
                if (i == index)
                    return control;
                i++;
            }
        }

        return null;
    }
    /// <summary>
    /// Returns the first control with the given TypeName, or null; Load uses this to skip XML
    /// elements it does not recognise.
    /// </summary>
    public ControlCommandSet FindControlByTypeName(string typeName)
    {
        foreach (ControlCommandSet ctrl in Controls)
        {
            if (ctrl.TypeName == typeName)
                return ctrl;
        }

        return null;
    }
    public void Init()
    {
    }
    public void Clear()
    {
        foreach (ControlCommandSet control in _controls)
        {
            control.ClearAll();
        }

        _controls.Clear();

        ResetControls();
    }
    public void CloseSoftware()
    {
        foreach (ControlCommandSet control in _controls)
        {
            control.ClearAll();
        }

        _controls.Clear();
    }

    public void Preclear()
    {
    }
    
    /// <summary>
    /// Replaces this container's controls with Clone() results of the other container's controls,
    /// kept in the same order; other is expected to be an EditControls.
    /// </summary>
    public void Copy(IModule controlsContainer)
    {
        EditControls cc = controlsContainer as EditControls;

        _controls.Clear();

        for (int i = 0; i < cc.Controls.Count; i++)
        {
            ControlCommandSet ctrl = cc.Controls[i];
            _controls.Add(ctrl.Clone());
        }
    }
    public void Save(XmlSaveFile xmlSaveFile, System.Xml.XmlElement containerNode)
    {
        foreach (ControlCommandSet ctrl in _controls)
        {
            System.Xml.XmlElement controlNode = xmlSaveFile.XmlDoc.CreateElement(ctrl.TypeName);
            
            ctrl.SaveXml(xmlSaveFile, controlNode);
            containerNode.AppendChild(controlNode);
        }
    }
    public void Load(XmlLoadFile xmlLoadFile, System.Xml.XmlNode containerNode)
    {
        // Because ResetControls runs first, a control with no matching element keeps fresh
        // defaults. Two elements with the same name both load into the same first matching
        // control.
        ResetControls();

        foreach (System.Xml.XmlNode controlNode in containerNode.ChildNodes)
        {
            ControlCommandSet ctrl = FindControlByTypeName(controlNode.Name);
            if (ctrl != null)
                ctrl.LoadXml(xmlLoadFile, controlNode);
        }
    }
    #endregion // Methods

    #region Private Data Members
    public Type[] ControlTypes = new Type[]
    {
        typeof(MidiControlSet),
        typeof(MtcShowCollection),
        typeof(ArtnetControl),
        typeof(ControlChangeContainer),
        typeof(KeyboardController),
        typeof(DemoListControl),
        typeof(RemoteControlModel)
    };
    private Avalonia.Collections.AvaloniaList<ControlCommandSet> _controls = new Avalonia.Collections.AvaloniaList<ControlCommandSet>();
    #endregion //Private dara members
}

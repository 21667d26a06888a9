global using SelectSelectionGroupAction = GroupSelectAction;
global using ChannelMapping = ChannelSetup;
global using SetHotkeyCommand = GroupHotkeyEdit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Avalonia.Collections;
using LSS.Data;
using LSS.GUI.NewDesign.StripSceneWindow;
using FenbeRa.SystemUtils.KeyboardUtils;
using ReactiveUI;

/// <summary>
/// Class that remembers changes of hotkeys. There can be many selection groups 
/// and when hotkeys are set or changed for any of them, this information should 
/// be remembered. 
/// </summary>
public sealed class GroupHotkeyEdit : CommandBase2
{
    #region Private Data

    int m_selectionGroupIndex = -1;

    Hotkey m_newHotkey = null;
    Hotkey m_oldHotkey = null;

    #endregion Private Data

    #region Constructor

    public GroupHotkeyEdit() : base() { }

    public GroupHotkeyEdit(int selectionGroupIndex, Hotkey hotkey) : base()
    {
        m_selectionGroupIndex = selectionGroupIndex;
        // The hotkey is cloned, so later changes to the caller's object do not alter what this
        // command applies.
        m_newHotkey = hotkey?.Clone();
    }

    #endregion Constructor

    #region Public Functions

    public override string TypeName
    {
        get { return "SetHotkeyForSelectionGroup"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    //---------------------------------------------------------------------------

    public override void Clear()
    {
        m_selectionGroupIndex = -1;
    }

    //---------------------------------------------------------------------------

    public override void Copy(CommandBase2 anotherUndoAction)
    {
        Clear();

        var wsg = (GroupHotkeyEdit)anotherUndoAction;

        // Copy carries only the target and the new hotkey. The original hotkey comes through
        // CopyOrigValue.
        m_selectionGroupIndex = wsg.m_selectionGroupIndex;
        m_newHotkey = wsg.m_newHotkey?.Clone();
    }

    //---------------------------------------------------------------------------

    public override CommandBase2 Clone()
    {
        GroupHotkeyEdit wsg = new GroupHotkeyEdit();
        wsg.Copy(this);

        return wsg;
    }//Clone

    //---------------------------------------------------------------------------

    public override void Execute(MainViewModel appData)
    {
        // The index must have been set through the constructor or Copy. The default of -1 makes
        // the indexer throw.
        HotkeyStrip group = appData.WESelectionGroups.Groups[m_selectionGroupIndex];

        // A fresh clone is assigned each time, so the group never shares its hotkey with the undo
        // history.
        group.Hotkey = m_newHotkey?.Clone();

        //There is a possibility for two front components: the old LSS2 with its free windows OR the new LSS4 with the tabs.
        var lss4Window = appData.NewShellWindow;
        if (lss4Window != null && lss4Window.ActiveView is StripSceneView svi)
        {
            //LSS4
            //we need to refresh to make the hotkey active
            svi.Refresh();
        }
        else
        {
            //LSS2
            var lss2Window = appData.LastOpenedWindow;
            lss2Window.Redraw(); //we need to refresh to make the hotkey active
        }
    }//Execute

    //---------------------------------------------------------------------------

    public override void InvExecute(MainViewModel appData)
    {
        HotkeyStrip group = appData.WESelectionGroups.Groups[m_selectionGroupIndex];

        group.Hotkey = m_oldHotkey?.Clone();

        //There is a possibility for two front components: the old LSS2 with its free windows OR the new LSS4 with the tabs.
        var lss4Window = appData.NewShellWindow;
        if (lss4Window != null && lss4Window.ActiveView is StripSceneView svi)
        {
            //LSS4
            //we need to refresh to make the hotkey active
            svi.Refresh();
        }
        else
        {
            //LSS2
            var lss2Window = appData.LastOpenedWindow;
            lss2Window.Redraw(); //we need to refresh to make the hotkey active
        }
    }//InvExecute

    //---------------------------------------------------------------------------

    public override bool CompareProperty(CommandBase2 anotherUndoAction)
    {
        // Every hotkey edit counts as the same property, whatever the group index.
        return anotherUndoAction.TypeName == TypeName;
    }

    //---------------------------------------------------------------------------

    public override void RememberOrigValue(MainViewModel appData)
    {
        HotkeyStrip group = appData.WESelectionGroups.Groups[m_selectionGroupIndex];
        // This must run before Execute, so that undo has the previous hotkey, which may be null,
        // to put back.
        m_oldHotkey = group.Hotkey?.Clone();
    }//RememberOrigValue

    //---------------------------------------------------------------------------

    public override bool CopyOrigValue(CommandBase2 anotherUndoAction)
    {
        // The cast throws if the other command is not a GroupHotkeyEdit. Otherwise the call always
        // succeeds.
        GroupHotkeyEdit wsg = (GroupHotkeyEdit)anotherUndoAction;
        m_oldHotkey = wsg.m_oldHotkey?.Clone();
        return true;
    }

    #endregion Public Functions
}

/// <summary>
/// Command that registers selection/deselection of a selection group
/// </summary>
public sealed class GroupSelectAction : CommandBase2
{
    #region Private Data

    int m_selSelectionGroupIndex = -1;
    int m_origSelSelectionGroupIndex = -1;

    #endregion Private Data

    #region Constructor

    public GroupSelectAction() : base() { }

    public GroupSelectAction(int selectionGroupIndex) : base()
    {
        m_selSelectionGroupIndex = selectionGroupIndex;
    }

    public override string GenerateDescription(MainViewModel appData)
    {
        // An index of -1 means no group is selected.
        if (m_selSelectionGroupIndex == -1)
            return "Unselect selection group";

        WESelectionGroups wsg = appData.WESelectionGroups;
        HotkeyStrip group = wsg.Groups[m_selSelectionGroupIndex];
        return "Select selection group " + group.Name;
    }

    #endregion Constructor

    #region Public Functions

    public override string TypeName
    {
        get { return "SelectSelectionGroup"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Select; }
    }

    //---------------------------------------------------------------------------

    public override void Clear()
    {
        m_selSelectionGroupIndex = -1;
        m_origSelSelectionGroupIndex = -1;
    }

    //---------------------------------------------------------------------------

    public override void Copy(CommandBase2 anotherUndoAction)
    {
        Clear();
        var obj = anotherUndoAction as GroupSelectAction;

        m_selSelectionGroupIndex = obj.m_selSelectionGroupIndex;
        m_origSelSelectionGroupIndex = obj.m_origSelSelectionGroupIndex;
    }

    //---------------------------------------------------------------------------

    public override CommandBase2 Clone()
    {
        GroupSelectAction wsg = new GroupSelectAction();
        wsg.Copy(this);

        return wsg;
    }

    //---------------------------------------------------------------------------

    public override void Execute(MainViewModel appData)
    {
        appData.SelSelectionGroupIndex = m_selSelectionGroupIndex;

        var lss4Window = appData.NewShellWindow;
        // When the new shell is open but shows another view, nothing is refreshed.
        if (lss4Window != null)
        {
            //LSS4
            if (lss4Window.ActiveView is StripSceneView svi)
                svi.Refresh();
        }
        else
        {
            //LSS2
            var lss2Window = appData.LastOpenedWindow;
            lss2Window?.UpdateControls();
        }
    }

    //---------------------------------------------------------------------------

    public override void InvExecute(MainViewModel appData)
    {
        appData.SelSelectionGroupIndex = m_origSelSelectionGroupIndex;

        //There is a possibility for two front components: the old LSS2 with its free windows OR the new LSS4 with the tabs.
        var lss4Window = appData.NewShellWindow;
        if (lss4Window != null)
        {
            //LSS4
            if (lss4Window.ActiveView is StripSceneView svi)
                svi.Refresh();
        }
        else
        {
            //LSS2
            var lss2Window = appData.LastOpenedWindow;
            lss2Window?.UpdateControls();
        }
    }

    //---------------------------------------------------------------------------

    public override void RememberOrigValue(MainViewModel appData)
    {
        // The current selection is stored so undo can restore it, including -1.
        m_origSelSelectionGroupIndex = appData.SelSelectionGroupIndex;
    }

    //---------------------------------------------------------------------------

    public override bool CopyOrigValue(CommandBase2 anotherUndoAction)
    {
        // The original index is taken only from another selection command. Otherwise false is
        // returned and nothing changes.
        if (!CompareProperty(anotherUndoAction))
        {
            return false;
        }

        var obj = anotherUndoAction as GroupSelectAction;
        m_origSelSelectionGroupIndex = obj.m_origSelSelectionGroupIndex;

        return true;
    }

    //---------------------------------------------------------------------------
    public override bool CompareProperty(CommandBase2 anotherUndoAction)
    {
        return anotherUndoAction.TypeName == TypeName;
    }

    #endregion Public Functions
}

/// <summary>
/// Configuration of how the color channels are mapped to hardware output channels.
/// </summary>
public sealed class ChannelSetup : ReactiveObject, FenbeRa.Xml.IXmlSaveLoad
{
    private int[] m_outputChannels;

    [FenbeRa.Xml.XmlSoltetixSerialized(SaveName = "MaxChannels")]
    int m_maxChannels = 4;

    /// <summary>
    /// List of enabled channels.
    /// </summary>
    [FenbeRa.Xml.XmlSoltetixSerialized(SaveName = "Channels")]
    AvaloniaList<OptionalValue> m_outputChannelCurves = new();

    /// <summary>
    /// List of channels that are not in use
    /// </summary>
    [FenbeRa.Xml.XmlSoltetixSerialized(SaveName = "Trash")]
    AvaloniaList<OptionalValue> m_trash = new();

    public ChannelSetup()
    { }

    public int ChannelsCount
    {
        get
        {
            return m_outputChannelCurves.Count;
        }
    }

    public int MaxChannels

    {
        get
        {
            return m_maxChannels;
        }
        set
        {
            if (m_maxChannels == value)
                return;

            // Changing the limit never moves existing channels. It only affects later AddChannel
            // and Load calls.
            m_maxChannels = value;

            // Raise PropertyChanged for ChannelHeaders as well
            this.RaisePropertyChanged("MaxChannels");
            this.RaisePropertyChanged("ChannelHeaders");
        }
    }

    /// <summary>
    /// List of column headers for the channels (e.g., "1", "2").
    /// Uses MaxChannels in its internal loop.
    /// </summary>
    public IAvaloniaReadOnlyList<string> ChannelHeaders
    {
        get
        {
            // A new list is built on every read. For example, MaxChannels 4 gives "1" to "4".
            AvaloniaList<string> channels = new AvaloniaList<string>();
            for (int i = 0; i < MaxChannels; ++i)
                channels.Add($"{i + 1}");

            return channels;
        }
    }

    public IAvaloniaReadOnlyList<OptionalValue> Channels
    {
        get
        {
            return m_outputChannelCurves;
        }
    }


    public IAvaloniaReadOnlyList<OptionalValue> Trash
    {
        get
        {
            return m_trash;
        }
    }

    //-------------------------------------------------

    public static ChannelSetup CreateDefault()
    {
        ChannelSetup cc = new();

        cc.AddChannel(new RedSwatch());
        cc.AddChannel(new GreenItem());
        cc.AddChannel(new BlueSwatch());
        cc.AddChannel(new PlaceholderScene());
        // Four adds against the default limit of 4 leave the trash empty, and this call keeps it
        // so.
        cc.ClearTrash();

        return cc;
    }

    public void AddDefaultChannels()
    {
        AddChannel(new RedSwatch());
        AddChannel(new GreenItem());
        AddChannel(new BlueSwatch());
        AddChannel(new PlaceholderScene());
        // With the default limit and an empty setup, the fifth add, the constant, goes to the
        // trash. On a setup that already has channels, more of these go to the trash.
        AddChannel(new ConstantParameter(255));
    }

    /// <summary>
    /// Channels and trash are compared by position and type. Only a ConstantParameter's Value is
    /// compared beyond the type.
    /// </summary>
    public bool HasSameChannels(ChannelSetup other)
    {
        if (MaxChannels != other.MaxChannels)
            return false;

        if (this. Channels.Count != other.Channels.Count)
            return false;

        if (this.Trash.Count != other.Trash.Count)
            return false;

        for (int i = 0; i < this.Channels.Count; ++i)
        {
            OptionalValue oc1 = this.Channels[i];
            OptionalValue oc2 = other.Channels[i];

            if (oc1.GetType() != oc2.GetType())
            {
                return false;
            }

            if (oc1 is ConstantParameter)
            {
                ConstantParameter oc1_const = (oc1 as ConstantParameter)!;
                ConstantParameter oc2_const = (oc2 as ConstantParameter)!;
                if (oc1_const.Value != oc2_const.Value)
                {
                    return false;
                }
            }
        }

        for (int i = 0; i < this.Trash.Count; ++i)
        {
            OptionalValue oc1 = this.Trash[i];
            OptionalValue oc2 = other.Trash[i];

            if (oc1.GetType() != oc2.GetType())
            {
                return false;
            }

            if (oc1 is ConstantParameter)
            {
                ConstantParameter oc1_const = (oc1 as ConstantParameter)!;
                ConstantParameter oc2_const = (oc2 as ConstantParameter)!;
                if (oc1_const.Value != oc2_const.Value)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Creates a copy of this setup
    /// </summary>
    /// <returns>A clone of the current instance</returns>
    public ChannelSetup Duplicate()
    {
        ChannelSetup chnCfg = new ChannelSetup();
        chnCfg.CopyFrom(this);
        return chnCfg;
    }

    // The names the callers (ColorMappingChangeAction, EthernetUC, OutputChannelsUC and
    // OutputChannelsUC2026) use for Duplicate, CopyFrom, Reset, AddDefaultChannels, AddChannel,
    // RemoveChannel, MoveToTrash and RestoreFromTrash.
    public ChannelSetup Clone() => Duplicate();
    public ChannelSetup SaveState() => Duplicate();
    public void Copy(ChannelSetup other) => CopyFrom(other);
    public void Clear() => Reset();
    public void SetDefault() => AddDefaultChannels();
    public void JoinChannels(OptionalValue ch) => AddChannel(ch);
    public void LeaveTrash(OptionalValue ch) => RemoveChannel(ch);
    public void AppendChannel(OptionalValue ch) => AddChannel(ch);
    public void AppendTrash(OptionalValue ch) => MoveToTrash(ch);
    public void RestoreChannel(OptionalValue ch) => RestoreFromTrash(ch);
    // The .ls2 importer's names (src/WorkspaceImporter.cs) for Reset, AddChannel, ContainsChannelType
    // and AddToTrash, as Load fills the trash with the colours a setup lacks.
    public void InitializeNew() => Reset();
    public void AddColor(OptionalValue ch) => AddChannel(ch);
    public bool ContainsColor(Type type) => ContainsChannelType(type);
    public void forcedAddColor(OptionalValue ch) => AddToTrash(ch);

    /// <summary>
    /// Copies the settings from the input configuration setup object
    /// </summary>
    /// <param name="other">Configuration object to copy settings from</param>
    public void CopyFrom(ChannelSetup other)
    {
        Reset();

        // MaxChannels is set before the channels are added, so AddChannel applies the source's
        // limit. Channels beyond it land in the trash.
        MaxChannels = other.MaxChannels;

        foreach (var outputChannel in other.Channels)
            AddChannel(outputChannel.CreateCopy());

        foreach(var outputTrash in other.Trash)
            AddToTrash(outputTrash.CreateCopy());
    }

    /// <summary>
    /// Clears data, but keeps objects
    /// </summary>
    public void Reset()
    {
        m_outputChannelCurves.Clear();
        m_trash.Clear();

        // The field is set directly, so the change notifications for it are raised by hand below.
        m_maxChannels = 4;
        UpdateOutputChannels();

        this.RaisePropertyChanged(nameof(Channels));
        this.RaisePropertyChanged(nameof(ChannelsCount));
        this.RaisePropertyChanged(nameof(Trash));
        this.RaisePropertyChanged(nameof(MaxChannels));
        this.RaisePropertyChanged(nameof(ChannelHeaders));
    }

    /// <summary>
    /// Clears the trash
    /// </summary>
    public void ClearTrash()
    {
        m_trash.Clear();
    }

    /// <summary>
    /// Retrieves a channel from the output configuration, or null if not present.
    /// </summary>
    /// <param name="type">The type of the channel to retrieve</param>
    /// <returns>The retrieved channel, or null if not found</returns>
    public OptionalValue? FindChannel(Type type)
    {
        foreach (var ch in m_outputChannelCurves)
        {
            // Only an exact type matches, not a derived one. The first match wins.
            if (ch.GetType() != type)
                continue;

            return ch;
        }
        return null;
    }

    /// <summary>
    /// Checks if there exists a channel of a specified type in configuration
    /// </summary>
    /// <param name="type">The type of channel to look for</param>
    /// <returns>True if the channel is found, false otherwise</returns>
    public bool ContainsChannelType(Type type)
    {
        foreach (var ch in m_outputChannelCurves)
        {
            if (ch.GetType() != type)
                continue;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks if there exists a channel of a specified type in configuration or trash
    /// </summary>
    /// <param name="type">The type of channel to look for</param>
    /// <returns>True if the channel is found, false otherwise</returns>
    public bool ContainsAnyChannelType(Type type)
    {

        foreach (var ch in m_outputChannelCurves)
        {
            if (ch.GetType() != type)
                continue;

            return true;
        }

        foreach (var ch in m_trash)
        {
            if (ch.GetType() == type)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Adds a new channel to the configuration.
    /// If the maximum amount of channels in the configuration is reached, the specified channel is added to the trash.
    /// </summary>
    /// <param name="ch">The output channel to add</param>
    public void AddChannel(OptionalValue ch)
    {
        // Once the limit is reached, the channel goes to the trash instead of being rejected.
        if (m_outputChannelCurves.Count < m_maxChannels)
        {
            m_outputChannelCurves.Add(ch);
            //update output cache
            UpdateOutputChannels();

            this.RaisePropertyChanged("Channels");
            this.RaisePropertyChanged("ChannelsCount");
        }
        else
            AddToTrash(ch);
    }

    /// <summary>
    /// Adds an output channel to trash
    /// </summary>
    /// <param name="ch">Channel to add to trash</param>
    public void AddToTrash(OptionalValue ch)
    {
        m_trash.Add(ch);
        //update output cache
        UpdateOutputChannels();
        this.RaisePropertyChanged("Trash");
    }

    /// <summary>
    /// Removes the specified output channel
    /// </summary>
    /// <param name="ch">The channel to remove</param>
    public void RemoveChannel(OptionalValue ch)
    {
        // A channel that is in neither list is ignored.
        if (m_outputChannelCurves.Contains(ch))
        {
            m_outputChannelCurves.Remove(ch);
            //update output cache
            UpdateOutputChannels();
            this.RaisePropertyChanged("Channels");
            this.RaisePropertyChanged("ChannelsCount");
        }
        else if (m_trash.Contains(ch))
        {
            m_trash.Remove(ch);
            //update output cache
            UpdateOutputChannels();
            this.RaisePropertyChanged("Channels");
            this.RaisePropertyChanged("ChannelsCount");
        }
    }

    /// <summary>
    /// Swaps two input channels
    /// </summary>
    /// <param name="index0">Index of first channel</param>
    /// <param name="index1">Index of second channel</param>
    public void SwapChannels(int index0, int index1)
    {
        // Both indices must be valid, or the list indexer throws. ChannelsCount is not raised
        // because the count does not change.
        var help = m_outputChannelCurves[index0];
        m_outputChannelCurves[index0] = m_outputChannelCurves[index1];
        m_outputChannelCurves[index1] = help;
        //update output cache
        UpdateOutputChannels();

        this.RaisePropertyChanged("Channels");
    }

    /// <summary>
    /// Moves the channel at fromIndex to toIndex within the enabled channels (a drag in the
    /// output channel list); the others keep their order.
    /// </summary>
    public void MoveWithinChannels(int fromIndex, int toIndex)
    {
        if (fromIndex == toIndex)
            return;
        m_outputChannelCurves.Move(fromIndex, toIndex);
        UpdateOutputChannels();

        this.RaisePropertyChanged("Channels");
    }

    /// <summary>
    /// Moves the specified channel into trash (removes it from the configuration)
    /// </summary>
    /// <param name="ch">The channel to remove from configuration</param>
    public void MoveToTrash(OptionalValue ch)
    {
        m_outputChannelCurves.Remove(ch);
        m_trash.Add(ch);
        //update output cache
        UpdateOutputChannels();

        this.RaisePropertyChanged("Channels");
        this.RaisePropertyChanged("ChannelsCount");
        this.RaisePropertyChanged("Trash");
    }

    /// <summary>
    /// Moves a specified channel from trash (adds it to the configuration, removes from trash)
    /// </summary>
    /// <param name="ch">The channel to restore</param>
    public void RestoreFromTrash(OptionalValue ch)
    {
        if (m_trash.Contains(ch))
        {
            m_trash.Remove(ch);
            // The channel is added without checking MaxChannels, so restoring can leave more
            // channels than the limit.
            m_outputChannelCurves.Add(ch);
            //update output cache
            UpdateOutputChannels();

            this.RaisePropertyChanged("Channels");
            this.RaisePropertyChanged("ChannelsCount");
            this.RaisePropertyChanged("Trash");
        }
    }

    /// <summary>
    /// Method used for post processing the color setup for defined dmx hardware ouput.
    /// </summary>
    /// <param name="colors">Colors to map in place</param>
    /// <param name="start">Index of the first color</param>
    /// <param name="count">Number of colors, or 0 for all colors from start</param>
    public void MapColors(FenbeRa.Performance.ColorRGBW[] colors, int start, int count)
    {

        // Main Loop for Post-Processing
        if (count == 0)
        {
            count = colors.Length - start;
        }
        for (int i = start; i < start + count; ++i)
        {
            colors[i] = MapColor((FenbeRa.Performance.ColorRGBW)colors[i]);
        }
    }

    /// <summary>
    /// Method used for postprocessing of one RGBW value
    /// </summary>
    /// <param name="inputColor">The color to map</param>
    /// <returns>The mapped color</returns>
    public FenbeRa.Performance.ColorRGBW MapColor(FenbeRa.Performance.ColorRGBW inputColor)
    {
        FenbeRa.Performance.ColorRGBW outputColor = new FenbeRa.Performance.ColorRGBW();
        // The field is read once, so the whole loop uses one array even if the cache is replaced
        // meanwhile.
        int[]? outputs = this.m_outputChannels;

        // The cache stays null until the first add, remove, reset or load. Before that, every
        // color maps to the default ColorRGBW.
        if (outputs == null) return outputColor;

        for (int i = 0; i < outputs.Length; i++)
        {
            int j = outputs[i];
            // A non-negative entry copies that input channel. A negative entry writes the decoded
            // constant instead.
            if (j >= 0)
                outputColor.SetChannel(i, inputColor.GetChannel(j));
            else
                outputColor.SetChannel(i, (byte)(-1 - j));
        }

        return outputColor;
    }

    /// <summary>
    ///     Saves the contents of this object to the given XML element
    /// </summary>
    /// <param name="saveFile">File being saved</param>
    /// <param name="elm">Xml element to save to</param>
    public void Save(FenbeRa.Xml.XmlSaveFile saveFile, XmlElement elm)
    {
        FenbeRa.Xml.XmlUtils.AppendAttribute(saveFile.XmlDoc, elm, "MaxChannels", m_maxChannels.ToString());

        // Only the active channels are written. Load recreates the trash, and it reads each
        // element back by its Name, so Name must match a name Load recognises.
        foreach (var outputPreset in m_outputChannelCurves)
        {
            XmlElement parent = saveFile.XmlDoc.CreateElement(outputPreset.Name);
            outputPreset.SaveXml(saveFile, parent);
            elm.AppendChild(parent);
        }
    }

    public bool Load(FenbeRa.Xml.XmlLoadFile saveFile, XmlNode xn)
    {
        Reset();

        // The value is written straight into the field, so no MaxChannels or ChannelHeaders change
        // is raised here. A missing or out-of-range attribute fails the whole load after Reset has
        // already emptied the setup.
        if (!FenbeRa.Xml.XmlUtils.GetInt32Attribute(xn, "MaxChannels", 0, int.MaxValue, out m_maxChannels))
        {
            return false;
        }

        foreach (XmlNode xn1 in xn.ChildNodes)
        {
            // Children beyond MaxChannels are skipped, not trashed as AddChannel would do.
            if (m_outputChannelCurves.Count >= m_maxChannels)
            {
                continue;
            }

            OptionalValue? dmxOutputCurve = null;
            // Load recognises only R, G, B, W and Constant. Other elements, and elements whose
            // LoadXml fails, are dropped.
            if (xn1.Name == "R")
            {
                dmxOutputCurve = new RedSwatch();
            }
            else if (xn1.Name == "G")
            {
                dmxOutputCurve = new GreenItem();
            }
            else if (xn1.Name == "B")
            {
                dmxOutputCurve = new BlueSwatch();
            }
            else if (xn1.Name == "W")
            {
                dmxOutputCurve = new PlaceholderScene();
            }
            else if (xn1.Name == "Constant")
            {
                dmxOutputCurve = new ConstantParameter();
            }

            if (dmxOutputCurve != null && dmxOutputCurve.LoadXml(saveFile, xn1))
            {
                m_outputChannelCurves.Add(dmxOutputCurve);
            }
        }

        // The trash is not saved. It is rebuilt here with a 255 constant plus every color source
        // that is not in use, so each source stays available for restoring.
        m_trash.Add(new ConstantParameter(255));

        if (!ContainsChannelType(typeof(RedSwatch)))
        {
            m_trash.Add(new RedSwatch());
        }

        if (!ContainsChannelType(typeof(GreenItem)))
        {
            m_trash.Add(new GreenItem());
        }

        if (!ContainsChannelType(typeof(BlueSwatch)))
        {
            m_trash.Add(new BlueSwatch());
        }

        if (!ContainsChannelType(typeof(PlaceholderScene)))
        {
            m_trash.Add(new PlaceholderScene());
        }

        //update output cache
        UpdateOutputChannels();

        // A file with no usable channel counts as a failed load.
        return m_outputChannelCurves.Count != 0;
    }

    /// <summary>
    /// Updates the output channels array. Needed when the channel list gets modified
    /// </summary>
    private void UpdateOutputChannels()
    {
        if (ChannelsCount == 0)
        {
            m_outputChannels = Array.Empty<int>();
            return;
        }
        m_outputChannels = new int[ChannelsCount];
        for (int i = 0; i < m_outputChannelCurves.Count; ++i)
        {
            if (ChannelsCount <= i)
            {
                m_outputChannels[i] = -1;
                continue;
            }

            // Each entry names the input channel to read: R 0, G 1, B 2, W 3. The array position
            // is the hardware output slot, so the list order is the output order.
            switch (m_outputChannelCurves[i])
            {
                case RedSwatch:
                    m_outputChannels[i] = 0;
                    break;
                case GreenItem:
                    m_outputChannels[i] = 1;
                    break;
                case BlueSwatch:
                    m_outputChannels[i] = 2;
                    break;
                case PlaceholderScene:
                    m_outputChannels[i] = 3;
                    break;
                case ConstantParameter constant:
                    // A constant is stored as -1 - value so it can never collide with a source
                    // index 0 to 3. For example, Constant 255 becomes -256, and MapColor turns it
                    // back into (byte)(-1 - (-256)) = 255. Constant 0 becomes -1.
                    m_outputChannels[i] = -1 - constant.Value;
                    break;
            }
        }
    }

    /// <summary>
    /// Converts the current configuration as string
    /// </summary>
    /// <returns>The current configuration as string. </returns>
    public override string ToString()
    {
        return $"CH{m_outputChannelCurves.Count}: {string.Join(", ", m_outputChannelCurves.Select(v => v.Title))}";
    }
}

/*
 * Holds the editor's selection state (selected LED strips, Ethernet outputs, one output strip, a
 * DMX item, a mapping, curve segments and an animation point) and turns it into derived values for
 * binding. Selections are kept as index lists and plain values in fields shared with the rest of
 * the class. Mutators change those fields and then raise change notifications by name for the
 * properties computed from them, so bound views re-read the getters. The getters turn indexes into
 * strips, outputs or DMX items only when read, against the workspace strips and the selected
 * mapping. Several getters pick between competing selections by a fixed priority.
 */
using System.Collections.Generic;
using Avalonia.Collections;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using ReactiveUI;

public sealed partial class MainViewModel : ReactiveObject
{
    /// <summary>
    /// Appends the index, so selectedStrips keeps selection order. An index already present returns
    /// early without any notification. Otherwise the same fifteen dependent names are raised as in
    /// the other strip-selection methods.
    /// </summary>
    public void AddSelectedStrip(int stripIndex)
    {
        if (this.selectedStrips.IndexOf(stripIndex) != -1)
        {
            return;
        }
        this.selectedStrips.Add(stripIndex);
        this.RaisePropertyChanged("SelectedStrip");
        this.RaisePropertyChanged("SelectionLegendName");
        this.RaisePropertyChanged("SelectedStrips");
        this.RaisePropertyChanged("SelectedOrderedStrips");
        this.RaisePropertyChanged("IsSomeStripSelected");
        this.RaisePropertyChanged("IsOnlyOneStripSelected");
        this.RaisePropertyChanged("IsDigitalStripSelected");
        this.RaisePropertyChanged("InsertAnalogAllowed");
        this.RaisePropertyChanged("InsertDigitalAllowed");
        this.RaisePropertyChanged("SelStripAnim");
        this.RaisePropertyChanged("IsAnyStripAnimationSelected");
        this.RaisePropertyChanged("IsNoStripAnimationSelected");
        this.RaisePropertyChanged("CanInsertAnalogAnimation");
        this.RaisePropertyChanged("CanInsertDigitalAnimation");
        this.RaisePropertyChanged("SelStripIndexes");
    }
    /// <summary>
    /// Mirror of AddSelectedStrip: an index that is not selected returns early and raises nothing.
    /// Removing it can shift which strip is first, which changes SelectedStrip.
    /// </summary>
    public void RemoveSelectedStrip(int stripIndex)
    {
        if (this.selectedStrips.IndexOf(stripIndex) == -1)
        {
            return;
        }
        this.selectedStrips.Remove(stripIndex);
        this.RaisePropertyChanged("SelectedStrip");
        this.RaisePropertyChanged("SelectionLegendName");
        this.RaisePropertyChanged("SelectedStrips");
        this.RaisePropertyChanged("SelectedOrderedStrips");
        this.RaisePropertyChanged("IsSomeStripSelected");
        this.RaisePropertyChanged("IsOnlyOneStripSelected");
        this.RaisePropertyChanged("IsDigitalStripSelected");
        this.RaisePropertyChanged("InsertAnalogAllowed");
        this.RaisePropertyChanged("InsertDigitalAllowed");
        this.RaisePropertyChanged("SelStripAnim");
        this.RaisePropertyChanged("IsAnyStripAnimationSelected");
        this.RaisePropertyChanged("IsNoStripAnimationSelected");
        this.RaisePropertyChanged("CanInsertAnalogAnimation");
        this.RaisePropertyChanged("CanInsertDigitalAnimation");
        this.RaisePropertyChanged("SelStripIndexes");
    }
    /// <summary>
    /// Skips indexes already selected, including repeats within the argument itself; for example,
    /// selection [3] plus [3, 5, 5] gives [3, 5]. Notifications are raised even when nothing was
    /// added.
    /// </summary>
    public void AddSelectedStrips(List<int> stripIndexes)
    {
        int index;
        foreach (int item in stripIndexes)
        {
            index = item;
            if (this.selectedStrips.Contains(index))
            {
                continue;
            }
            this.selectedStrips.Add(index);
        }
        this.RaisePropertyChanged("SelectedStrip");
        this.RaisePropertyChanged("SelectionLegendName");
        this.RaisePropertyChanged("SelectedStrips");
        this.RaisePropertyChanged("SelectedOrderedStrips");
        this.RaisePropertyChanged("IsSomeStripSelected");
        this.RaisePropertyChanged("IsOnlyOneStripSelected");
        this.RaisePropertyChanged("IsDigitalStripSelected");
        this.RaisePropertyChanged("InsertAnalogAllowed");
        this.RaisePropertyChanged("InsertDigitalAllowed");
        this.RaisePropertyChanged("SelStripAnim");
        this.RaisePropertyChanged("IsAnyStripAnimationSelected");
        this.RaisePropertyChanged("IsNoStripAnimationSelected");
        this.RaisePropertyChanged("CanInsertAnalogAnimation");
        this.RaisePropertyChanged("CanInsertDigitalAnimation");
        this.RaisePropertyChanged("SelStripIndexes");
    }
    /// <summary>
    /// Replaces the whole selection in one pass and raises the notifications once at the end,
    /// rather than once per index. Duplicates in the argument are dropped and first-seen order is
    /// kept, so [4, 2, 4] becomes [4, 2].
    /// </summary>
    public void SetSelectedStrips(List<int> stripIndexes)
    {
        int index;
        this.selectedStrips.Clear();
        foreach (int item in stripIndexes)
        {
            index = item;
            if (this.selectedStrips.Contains(index))
            {
                continue;
            }
            this.selectedStrips.Add(index);
        }
        this.RaisePropertyChanged("SelectedStrip");
        this.RaisePropertyChanged("SelectionLegendName");
        this.RaisePropertyChanged("SelectedStrips");
        this.RaisePropertyChanged("SelectedOrderedStrips");
        this.RaisePropertyChanged("IsSomeStripSelected");
        this.RaisePropertyChanged("IsOnlyOneStripSelected");
        this.RaisePropertyChanged("IsDigitalStripSelected");
        this.RaisePropertyChanged("InsertAnalogAllowed");
        this.RaisePropertyChanged("InsertDigitalAllowed");
        this.RaisePropertyChanged("SelStripAnim");
        this.RaisePropertyChanged("IsAnyStripAnimationSelected");
        this.RaisePropertyChanged("IsNoStripAnimationSelected");
        this.RaisePropertyChanged("CanInsertAnalogAnimation");
        this.RaisePropertyChanged("CanInsertDigitalAnimation");
        this.RaisePropertyChanged("SelStripIndexes");
    }
    /// <summary>
    /// Clears the selection and raises the notifications even when it was already empty.
    /// </summary>
    public void ClearSelectedStrips()
    {
        this.selectedStrips.Clear();
        this.RaisePropertyChanged("SelectedStrip");
        this.RaisePropertyChanged("SelectionLegendName");
        this.RaisePropertyChanged("SelectedStrips");
        this.RaisePropertyChanged("SelectedOrderedStrips");
        this.RaisePropertyChanged("IsSomeStripSelected");
        this.RaisePropertyChanged("IsOnlyOneStripSelected");
        this.RaisePropertyChanged("IsDigitalStripSelected");
        this.RaisePropertyChanged("InsertAnalogAllowed");
        this.RaisePropertyChanged("InsertDigitalAllowed");
        this.RaisePropertyChanged("SelStripAnim");
        this.RaisePropertyChanged("IsAnyStripAnimationSelected");
        this.RaisePropertyChanged("IsNoStripAnimationSelected");
        this.RaisePropertyChanged("CanInsertAnalogAnimation");
        this.RaisePropertyChanged("CanInsertDigitalAnimation");
        this.RaisePropertyChanged("SelStripIndexes");
    }
    /// <summary>
    /// Stored in the cueMode field. RaiseAndSetIfChanged writes the value and notifies only when it
    /// differs from the current one.
    /// </summary>
    public StripFrameKey SelAnimFrameAddr
    {
        get => this.cueMode;
        set
        {
            this.RaiseAndSetIfChanged(ref this.cueMode, value, "SelAnimFrameAddr");
        }
    }
    /// <summary>
    /// Stored in cueIndex; notifies only on an actual change.
    /// </summary>
    public int SelAnimPointIndex
    {
        get => this.cueIndex;
        set
        {
            this.RaiseAndSetIfChanged(ref this.cueIndex, value, "SelAnimPointIndex");
        }
    }
    public bool IsAnyStripAnimationSelected => this.SelStripAnim != null;
    /// <summary>
    /// True only when exactly one strip is selected and it has no animation. With zero or several
    /// strips it is false, so it is not simply the negation of IsAnyStripAnimationSelected.
    /// </summary>
    public bool IsNoStripAnimationSelected
    {   
        get
        {
            if (this.SelStripIndexes.Count == 1)
            {
                return this.SelStripAnim == null;
            }
            return false;
        }
    }
    /// <summary>
    /// With strips selected, the result is true when at least one of them is analog or digital,
    /// whatever the mix. Strips that are neither are ignored. Only with no strips selected does it
    /// fall back to the selected video element, and then only a 2D colour-effect generator
    /// qualifies.
    /// </summary>
    public bool CanInsertAnalogAnimation
    {
        get
        {
            if (this.selectedStrips.Count != 0)
            {
                bool hasDigital;
                bool hasAnalog = hasDigital = false;
                LedStripCollection strips = ApplicationHost.GetInstance().Context.WEStrips;
                // selectedStrips holds positions in the workspace LEDStrips list, so each one is
                // looked up there.
                foreach (int item in this.selectedStrips)
                {
                    LedStrip strip = strips.LEDStrips[item];
                    if (strip.IsAnalog)
                    {
                        hasAnalog = true;
                    }
                    else if (strip.IsDigital)
                    {
                        hasDigital = true;
                    }
                }
                return (hasAnalog || hasDigital) == true;
            }
            SceneElement selVideoElement = this.SelVideoElement;
            if (this.SelVideoElement != null)
            {
                return selVideoElement.ImageGenerator is IGColorEffect2D;
            }
            return false;
        }
    }
    /// <summary>
    /// Same scan as CanInsertAnalogAnimation, but it requires at least one digital strip and no
    /// analog strip. For example, {digital, digital} gives true, while {digital, analog} gives
    /// false. Because of the else-if, a strip reporting both kinds counts only as analog.
    /// </summary>
    public bool CanInsertDigitalAnimation
    {
        get
        {
            if (this.selectedStrips.Count != 0)
            {
                bool hasDigital;
                bool hasAnalog = hasDigital = false;
                LedStripCollection strips = ApplicationHost.GetInstance().Context.WEStrips;
                foreach (int item in this.selectedStrips)
                {
                    LedStrip strip = strips.LEDStrips[item];
                    if (strip.IsAnalog)
                    {
                        hasAnalog = true;
                    }
                    else if (strip.IsDigital)
                    {
                        hasDigital = true;
                    }
                }                       
                return (hasDigital && !hasAnalog) == true;
            }
            SceneElement selVideoElement = this.SelVideoElement;
            if (this.SelVideoElement != null)
            {
                return selVideoElement.ImageGenerator is IGColorEffect2D;
            }
            return false;
        }
    }
    /// <summary>
    /// Compares the grid's position in WEGrids.Grids with selGridIndex. A grid missing from the
    /// list gives -1, which matches when selGridIndex is -1.
    /// </summary>
    public bool IsGridSelected2(AnnotationElement grid)
    {
        int index = this.WEGrids.Grids.IndexOf(grid);
        return this.selGridIndex == index;
    }
    
    /// <summary>
    /// A read-only view over the live gridSelection list of selected output positions. It reflects
    /// later changes without a new assignment.
    /// </summary>
    public IAvaloniaReadOnlyList<int> SelMEOutputIndexes => this.gridSelection;
    
    /// <summary>
    /// Replaces the selected output positions without removing duplicates, unlike the strip
    /// methods, and always raises the dependent names. SelectedMEOutput and
    /// SelMEOutputOrMEOutputStripAddr read the first entry, so order matters.
    /// </summary>
    public void SetMeOutputIndexes(IList<int> outputIndexes)
    {
        int index;
        this.gridSelection.Clear();
        foreach (int item in outputIndexes)
        {
            index = item;
            this.gridSelection.Add(index);
        }
        this.RaisePropertyChanged("SelectedStripType");
        this.RaisePropertyChanged("SelMEOutputIndexes");
        this.RaisePropertyChanged("SelectedMEOutput");
        this.RaisePropertyChanged("SelectedMEOutputs");
        this.RaisePropertyChanged("IsSelectedSomeMEOutput");
        this.RaisePropertyChanged("IsSelectedSomeMEOutputOrMEOutputStrip");
        this.RaisePropertyChanged("IsSelectedSomeMEOutputOrSingleMEStrip");
        this.RaisePropertyChanged("SelOutputChannels");
        this.RaisePropertyChanged("SelOutputChannelsAddresses");
        this.RaisePropertyChanged("IsSelectedSomeOutputChannels");
    }
    /// <summary>
    /// Raises notifications only when something was actually removed, so clearing an empty
    /// selection is silent.
    /// </summary>
    public void ClearMeOutputIndexes()
    {
        if (this.gridSelection.Count != 0)
        {
            this.gridSelection.Clear();
            this.RaisePropertyChanged("SelectedStripType");
            this.RaisePropertyChanged("SelMEOutputIndexes");
            this.RaisePropertyChanged("SelectedMEOutput");
            this.RaisePropertyChanged("SelectedMEOutputs");
            this.RaisePropertyChanged("IsSelectedSomeMEOutput");
            this.RaisePropertyChanged("IsSelectedSomeMEOutputOrMEOutputStrip");
            this.RaisePropertyChanged("IsSelectedSomeMEOutputOrSingleMEStrip");
            this.RaisePropertyChanged("SelOutputChannels");
            this.RaisePropertyChanged("SelOutputChannelsAddresses");
            this.RaisePropertyChanged("IsSelectedSomeOutputChannels");
        }
    }
    /// <summary>
    /// Picks one source by priority and builds a new list on every read. A DMX item index other
    /// than -1 wins and gives one DmxItem key. Next comes a non-empty output-strip address, giving
    /// one Output key. Next come the selected outputs, giving one key each. Otherwise the list is
    /// empty.
    /// </summary>
    public IAvaloniaReadOnlyList<MappingKey> SelOutputChannelsAddresses
    {
        get
        {
            int index;
            if (this.SelDMXItemIndex != -1)
            {
                return new AvaloniaList<MappingKey>
                {
                    new MappingKey(MappingKey.KeyKind.DmxItem, this.SelDMXItemIndex)
                };
            }
            if (this.playbackController != GridCell.CreateEmpty())
            {
                return new AvaloniaList<MappingKey>
                {
                    new MappingKey(MappingKey.KeyKind.Output, this.SelMEOutputStripAddr)
                };
            }
            if (this.gridSelection.Count != 0)
            {
                AvaloniaList<MappingKey> list = new AvaloniaList<MappingKey>();
                foreach (int item in this.gridSelection)
                {
                    index = item;
                    // Column -1 addresses the output itself rather than one of its strips. For
                    // example, gridSelection [2, 5] yields keys (2, -1) and (5, -1).
                    list.Add(new MappingKey(MappingKey.KeyKind.Output, new GridCell(index, -1)));
                }
                return list;
            }
            return new AvaloniaList<MappingKey>();
        }
    }
    /// <summary>
    /// Builds the full address list just to test its count.
    /// </summary>
    public bool IsSelectedSomeOutputChannels => this.SelOutputChannelsAddresses.Count != 0;
    /// <summary>
    /// A selected output strip takes priority. Otherwise the channels of the first strip on the
    /// first selected output are used. An output with no strips, or no selection at all, gives
    /// null.
    /// </summary>
    public ChannelSetup SelOutputChannels
    {
        get
        {
            if (this.SelMEOutputStrip != null)
            {
                return this.SelMEOutputStrip.OutputChannels;
            }
            if (this.SelectedMEOutput != null)
            {
                if (this.SelectedMEOutput.Strips.Count != 0)
                {
                    return this.SelectedMEOutput.Strips[0].OutputChannels;
                }
                return null;
            }
            return null;
        }
    }
    /// <summary>
    /// Stored in playbackController. Notifications are raised only when the new address differs,
    /// and they cover both the strip lookups and the channel-address properties that depend on it.
    /// </summary>
    public GridCell SelMEOutputStripAddr
    {
        get => this.playbackController;
        set
        {
            if (this.playbackController != value)
            {
                this.playbackController = value;
                this.RaisePropertyChanged("SelectedStripType");
                this.RaisePropertyChanged("SelMEOutputStripAddr");
                this.RaisePropertyChanged("SelMEOutputStrip");
                this.RaisePropertyChanged("IsSelectedSomeMEOutputStrip");
                this.RaisePropertyChanged("IsSelectedSomeMEOutputOrMEOutputStrip");
                this.RaisePropertyChanged("IsSelectedSomeMEOutputOrSingleMEStrip");
                this.RaisePropertyChanged("SelOutputChannels");
                this.RaisePropertyChanged("SelOutputChannelsAddresses");
                this.RaisePropertyChanged("IsSelectedSomeOutputChannels");
            }
        }
    }
    /// <summary>
    /// The first selected output, as (index, -1), wins over the output-strip address. When neither
    /// is set the empty cell is returned.
    /// </summary>
    public GridCell SelMEOutputOrMEOutputStripAddr
    {
        get
        {
            if (this.gridSelection.Count != 0)
            {
                return new GridCell(this.gridSelection[0], -1);
            }
            if (this.SelMEOutputStripAddr != GridCell.CreateEmpty())
            {
                return this.SelMEOutputStripAddr;
            }
            return GridCell.CreateEmpty();
        }
    }
    
    /// <summary>
    /// Stored in gridColumns and written without a change check. It raises only SelectedMapping and
    /// IsSomeMappingSelected, not SelMappingIndex itself.
    /// </summary>
    public int SelMappingIndex
    {
        get => this.gridColumns;
        set
        {
            this.gridColumns = value;
            this.RaisePropertyChanged("SelectedMapping");
            this.RaisePropertyChanged("IsSomeMappingSelected");
        }
    }
    
    /// <summary>
    /// The mapping at SelMappingIndex, or null when the index is outside the workspace's mappings.
    /// </summary>
    public NetMapping? SelectedMapping =>
        this.gridColumns >= 0 && this.gridColumns < this.WEMapping.NetMappingsCount ? this.WEMapping[this.gridColumns] : null;

    /// <summary>
    /// The strip at SelMEOutputStripAddr (output, strip on it) of the selected mapping, or null.
    /// </summary>
    public OutputStrip? SelMEOutputStrip
    {
        // Row indexes the mapping's Ethernet outputs and Column indexes the strips on that output.
        // Any negative or out-of-range part yields null. For example, (1, 3) on an output with two
        // strips gives null.
        get
        {
            GridCell addr = this.SelMEOutputStripAddr;
            NetMapping? mapping = this.SelectedMapping;
            if (mapping == null || addr.Row < 0 || addr.Column < 0 || addr.Row >= mapping.Ethernet.Outputs.Count)
                return null;
            LedOutput output = mapping.Ethernet.Outputs[addr.Row];
            return addr.Column < output.Strips.Count ? output.Strips[addr.Column] : null;
        }
    }

    /// <summary>
    /// The first selected strip (selectedStrips holds positions in LEDStrips), or null.
    /// </summary>
    public LedStrip? SelectedStrip => this.selectedStrips.Count != 0 ? this.WEStrips.LEDStrips[this.selectedStrips[0]] : null;

    /// <summary>
    /// The selected strips, in the order of their selection.
    /// </summary>
    public List<LedStrip> SelectedStrips
    {
        // Builds a new list on each read by resolving every stored position against
        // WEStrips.LEDStrips.
        get
        {
            List<LedStrip> strips = new List<LedStrip>();
            foreach (int index in this.selectedStrips)
                strips.Add(this.WEStrips.LEDStrips[index]);
            return strips;
        }
    }

    /// <summary>
    /// The animation of the one selected strip in the strip scene under edit (or the selected
    /// scene); with no strip selected, the animation of the selected 2D colour effect element.
    /// </summary>
    public LSS.Data.Scenes.StripScene.StripAnimation? SelStripAnim
    {
        // With two or more strips selected, the result is null. StripSceneForEdit is tried before
        // the selected scene; the SelectedScene is used only if it is a StripScene2.
        get
        {
            if (this.selectedStrips.Count == 1)
            {
                StripScene2? scene = this.StripSceneForEdit ?? this.SelectedScene as StripScene2;
                // SelectedStrip cannot be null here because exactly one strip is selected.
                return scene?.GetAnimationForStrip(this.SelectedStrip!.Id);
            }
            if (this.selectedStrips.Count == 0 && this.SelVideoElement?.ImageGenerator is IGColorEffect2D effect)
                return effect.Animation;
            return null;
        }
    }

    /// <summary>
    /// Stored in gridCellSize and notified on every assignment, even when the value is unchanged.
    /// </summary>
    public int SelArtNetDeviceIndex
    {
        get => this.gridCellSize;
        set
        {
            this.gridCellSize = value;
            this.RaisePropertyChanged("SelArtNetDeviceIndex");
        }
    }
    
    /// <summary>
    /// Stored in gridRows, with -1 meaning no DMX item. A change also refreshes InsertAnalogAllowed
    /// and the output-channel addresses, since a selected DMX item takes priority there.
    /// </summary>
    public int SelDMXItemIndex
    {
        get => this.gridRows;
        set
        {
            if (this.gridRows != value)
            {
                this.gridRows = value;
                this.RaisePropertyChanged("SelDMXItemIndex");
                this.RaisePropertyChanged("SelDMXItem");
                this.RaisePropertyChanged("IsSomeDMXItemSelected");
                this.RaisePropertyChanged("InsertAnalogAllowed");
                this.RaisePropertyChanged("SelOutputChannelsAddresses");
                this.RaisePropertyChanged("IsSelectedSomeOutputChannels");
            }
        }
    }
    
    /// <summary>
    /// Null without a selected mapping or when the index is -1. Any other index is used directly on
    /// the mapping's DMX items.
    /// </summary>
    public ChannelSlot2 SelDMXItem
    {
        get
        {
            if (this.SelectedMapping == null)
            {
                return null;
            }
            if (this.gridRows == -1)
            {
                return null;
            }
            return this.SelectedMapping.DMX.Items[this.gridRows];
        }
    }
    
    /// <summary>
    /// Resolves the first selected output position against the selected mapping's Ethernet outputs;
    /// null when either is missing.
    /// </summary>
    public LedOutput SelectedMEOutput
    {
        get
        {
            if (this.gridSelection.Count == 0)
            {
                return null;
            }
            if (this.SelectedMapping == null)
            {
                return null;
            }
            int index = this.gridSelection[0];
            return this.SelectedMapping.Ethernet.Outputs[index];
        }
    }
    /// <summary>
    /// A new list on each read, in selection order. It is empty without a selected mapping.
    /// </summary>
    public AvaloniaList<LedOutput> SelectedMEOutputs
    {
        get
        {
            int index;
            AvaloniaList<LedOutput> list = new AvaloniaList<LedOutput>();
            if (this.SelectedMapping == null)
            {
                return list;
            }
            foreach (int num in this.gridSelection)
            {
                index = num;
                LedOutput item = this.SelectedMapping.Ethernet.Outputs[index];
                list.Add(item);
            }
            return list;
        }
    }
    /// <summary>
    /// A read-only view over the live selectedSegments list.
    /// </summary>
    public IAvaloniaReadOnlyList<BezierPointRef> SelSegAddresses => this.selectedSegments;
    
    /// <summary>
    /// Replaces the segment selection with the given references, keeping duplicates and order. It
    /// always raises the three segment properties, even if the contents did not change.
    /// </summary>
    public void SetSegments(IEnumerable<BezierPointRef> segments)
    {
        BezierPointRef item;
        this.selectedSegments.Clear();
        foreach (BezierPointRef segment in segments)
        {
            item = segment;
            this.selectedSegments.Add(item);
        }
        this.RaisePropertyChanged("SelSegAddresses");
        this.RaisePropertyChanged("IsAnySegmentSelected");
        this.RaisePropertyChanged("IsOneSegSelected");
    }
    
    public bool IsAnySegmentSelected
    {
        get
        {
            return this.selectedSegments.Count != 0;
        }
    }
    
    public bool IsOneSegSelected
    {
        get
        {
            return this.selectedSegments.Count == 1;
        }
    }
}

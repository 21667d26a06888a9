global using Workspace = Workspace2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Avalonia.Collections;
using DynamicData;
using LSS.Data.Scenes.VideoScenes;
using FenbeRa.Bezier;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;

/// <summary>
/// The composition elements of workspace element.
/// </summary>
public sealed partial class Workspace2 : ReactiveObject, IXmlPersistable, IDisposable
{
    /// <summary>
    /// MarkChanged, ClearWorkspace and Load write this field directly and raise no PropertyChanged.
    /// Only the IsChanged setter notifies.
    /// </summary>
    private bool _IsChanged = false;
    /// <summary>
    /// Order is the discovery order from InitializeElements. Save writes modules in this order, and
    /// CopyFrom pairs them by position.
    /// </summary>
    private AvaloniaList<IModule> m_workspaceElements = new AvaloniaList<IModule>();

    public Workspace2() { }

    /// <summary>
    /// IsChanged
    /// </summary>
    public bool IsChanged
    {
        get { return _IsChanged; }
        set
        {
            // PropertyChanged is raised only when the value actually changes.
            if (value == _IsChanged)
                return;
            _IsChanged = value;

            this.RaisePropertyChanged(nameof(IsChanged));
        }
    }

    public void Dispose()
    {
        // Clears module data but does not call CloseSoftware or empty the module list.
        // ShutdownElements does those.
        ClearWorkspace();
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// GetMediaPaths
    /// </summary>
    /// <returns></returns>
    public List<string> GetMediaPaths()
    {
        // Collects bank resources first, then the background, then each show's audio file. Empty
        // paths are skipped and duplicates are kept.
        List<string> logoList = new();

        foreach (SceneBank bank in WEBanks.Banks)
        {
            logoList.AddRange(bank.CollectResources());
        }

        if (WEViews.BackgroundPath != "")
            logoList.Add(WEViews.BackgroundPath);

        foreach (ScenePreview show in WEShows.Shows)
        {
            if (
                show.Synchronization.SelectedSynchronizer is AudioSynchronizer
                    bgSync
                && bgSync.GetAudioPath() != ""
            )
                logoList.Add(bgSync.GetAudioPath());
        }

        return logoList;
    }

    // The names the savers give GetMediaPaths (SaveWorkspaceAction.2, WorkspaceExporter).
    public List<string> GetPathsFromImages() => GetMediaPaths();
    public List<string> jii() => GetMediaPaths();

    /// <summary>
    /// Get bank index.
    /// </summary>
    /// <param name="bank">This is SceneBank.</param>
    /// <returns></returns>
    public int IndexOfBank(SceneBank bank)
    {
        return WEBanks.Banks.IndexOf(bank);
    }

    /// <summary>
    /// Get bank.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public SceneBank GetBank(int index)
    {
        // -1 means no bank. Any other index must be within Banks.
        if (index == -1)
            return null;
        return WEBanks.Banks[index];
    }

    /// <summary>
    /// Convert net mapping index to output.
    /// </summary>
    /// <param name="mappingIndex">This is NetMappingIndex.</param>
    /// <returns></returns>
    public ColorBalanceRef ResolveMapping(ItemRef mappingIndex)
    {
        if (mappingIndex == ItemRef.Empty())
            return ColorBalanceRef.Empty();

        AvaloniaList<NetworkDevice> mappings = WEMapping.NetMappings;

        NetworkDevice mapping = mappings[mappingIndex.Index];

        // A DMX sub-index takes precedence over the grid cell. For example, SubIndex 3 selects
        // NetMappings[Index].DmxSection.Items[3].
        if (mappingIndex.SubIndex != -1)
        {
            ChannelSlot2 DMXMap = mapping.DmxSection.Items[mappingIndex.SubIndex];

            return new ColorBalanceRef(DMXMap);
        }
        else if (mappingIndex.Identity != GridCell.CreateEmpty())
        {
            // Row picks the Ethernet output and Column picks the strip on it. FindLocation builds
            // the cell with the output index first.
            LedOutput outputMap = mapping.Ethernet.Outputs[
                mappingIndex.Identity.Row
            ];
            OutputStrip strip = outputMap.Strips[mappingIndex.Identity.Column];

            return new ColorBalanceRef(strip);
        }

        return ColorBalanceRef.Empty();
    }

    public ItemRef FindLocation(OutputStrip strip)
    {
        return FindLocation(new ColorBalanceRef(strip));
    }

    public ItemRef FindLocation(ChannelSlot2 strip)
    {
        return FindLocation(new ColorBalanceRef(strip));
    }

    /// <summary>
    /// Convert strip reference to net mapping index.
    /// </summary>
    /// <param name="outputIndex">This is OutputInde.</param>
    /// <returns></returns>
    public ItemRef FindLocation(ColorBalanceRef outputIndex)
    {
        if (outputIndex == ColorBalanceRef.Empty())
            return ItemRef.Empty();

        AvaloniaList<NetworkDevice> mappings = WEMapping.NetMappings;
        // A DMX source is searched before an animation strip. The first device holding it wins,
        // and Empty is returned when nothing matches.
        if (outputIndex.source != null)
        {
            for (int i = 0; i < mappings.Count; i++)
            {
                NetworkDevice mapping = mappings[i];
                int dmxStripIndex = mapping.DmxSection.Items.IndexOf(outputIndex.source);
                if (dmxStripIndex != -1)
                {
                    return new ItemRef(i, dmxStripIndex);
                }
            }
        }
        else if (outputIndex.animation != null)
        {
            for (int i = 0; i < mappings.Count; i++)
            {
                NetworkDevice mapping = mappings[i];
                AvaloniaList<LedOutput> ethOutputs = mapping.Ethernet.Outputs;
                for (int j = 0; j < ethOutputs.Count; j++)
                {
                    LedOutput ethOutput = ethOutputs[j];
                    int ethernetIndex = ethOutput.Strips.IndexOf(outputIndex.animation);
                    if (ethernetIndex != -1)
                    {
                        return new ItemRef(i, new GridCell(j, ethernetIndex));
                    }
                }
            }
        }
        return ItemRef.Empty();
    }

    /// <summary>
    /// ResolveVideoTarget
    /// </summary>
    /// <param name="sceneIndexRef"></param>
    /// <returns></returns>
    public ColorAdjustments ResolveVideoTarget(ElementAddress sceneIndexRef)
    {
        if (sceneIndexRef == ElementAddress.Unset)
            return null;

        Scene scene = FindScene(sceneIndexRef.GetScene());

        if (scene == null)
            return null;

        // Throws InvalidCastException when the scene found is not a VideoScene.
        VideoScene videoScene = (VideoScene)scene;

        // -1 selects the scene-wide settings rather than one element's settings.
        if (sceneIndexRef.GetVideoElementIndex() == -1)
            return videoScene.SceneColorSettings;

        //////// this is video element, it has separate color settings
        SceneElement videoElement = videoScene.Elements[sceneIndexRef.GetVideoElementIndex()];

        return videoElement.ColorSettings;
    }

    public ColorAdjustments GetVideoAdjustmentsModel(ElementAddress address) => ResolveVideoTarget(address);

    // The output strip address of the colour balance views (ElementKey, an ItemRef) under their
    // names for ResolveMapping and FindLocation.
    public ColorBalanceRef GetOutputStripModel(ElementKey key) => ResolveMapping(key);
    public ElementKey GetObjWithColorAddr(ColorBalanceRef output) => FindLocation(output);
    public ElementKey GetColorMap(ColorBalanceRef output) => GetObjWithColorAddr(output);
    public ElementKey GetColorBalanceControllerFor(ColorBalanceRef output) => GetObjWithColorAddr(output);

    /// <summary>
    /// The address of a video scene's or video element's colour settings (the inverse of
    /// ResolveVideoTarget), ElementAddress.Unset where no scene of the banks holds them.
    /// </summary>
    public ElementAddress GetVCSAddr(ColorAdjustments settings)
    {
        for (int bankIndex = 0; bankIndex < WEBanks.Banks.Count; bankIndex++)
        {
            SceneBank bank = WEBanks.Banks[bankIndex];
            for (int sceneIndex = 0; sceneIndex < bank.Scenes.Count; sceneIndex++)
            {
                if (bank.Scenes[sceneIndex] is not VideoScene videoScene)
                    continue;
                SceneKey key = new SceneKey(sceneIndex, bankIndex);
                for (int elementIndex = -1; elementIndex < videoScene.Elements.Count; elementIndex++)
                {
                    ElementAddress address = new ElementAddress(key, elementIndex);
                    if (ResolveVideoTarget(address) == settings)
                        return address;
                }
            }
        }
        return ElementAddress.Unset;
    }
    public ElementAddress GetElemAddr(ColorAdjustments settings) => GetVCSAddr(settings);

    /// <summary>
    /// ResetBanks
    /// </summary>
    public void ResetBanks()
    {
        foreach (SceneBank bank in WEBanks.Banks)
        {
            bank.RefreshPreviews();
        }
    }

    /// <summary>
    /// Initialize
    /// </summary>
    public void InitializeElements()
    {
        EZLogger.Info("Workspace init");
        Assembly assembly = Assembly.GetExecutingAssembly();

        // GetTypes is called first so that a type-load failure is printed here. The exception is
        // swallowed and discovery continues.
        try
        {
            assembly.GetTypes();
            Console.WriteLine();
        }
        catch (System.Exception e)
        {
            Console.WriteLine(e.Message ?? "");
            Console.WriteLine();
        }

        EZLogger.Info($"Searching for WorkspaceElement");
        // Every type implementing IModule in this assembly is instantiated. Each one needs a
        // public parameterless constructor, or CreateInstance throws.
        Type[] types = InheritedFinder.FindInheritedFromInterface(
            typeof(IModule),
            assembly
        );
        EZLogger.Info($"Workspace elements found: {types.Length}");
        for (int i = 0; i < types.Length; i++)
        {
            EZLogger.Info($"Create instance: " + types[i].AssemblyQualifiedName);
            IModule we = (IModule)Activator.CreateInstance(types[i]);
            m_workspaceElements.Add(we);
        }

        // Init runs only after all modules exist, so a module can look up other modules during
        // Init.
        foreach (IModule w in m_workspaceElements)
        {
            w.Init();
        }
        EZLogger.Info($"Workspace init finished");
    }

    /// <summary>
    /// Close all workspace element software.
    /// </summary>
    public void ShutdownElements()
    {
        foreach (IModule we in m_workspaceElements)
        {
            we.CloseSoftware();
        }
        // After this, GetElement throws and FindElement returns null until modules are created
        // again.
        m_workspaceElements.Clear();
    }

    /// <summary>
    /// Get workspace element.
    /// </summary>
    /// <typeparam name="T">This is type of workspace element.</typeparam>
    /// <returns></returns>
    public T GetElement<T>()
        where T : IModule
    {
        // Matches the exact runtime type, not subclasses. Throws InvalidOperationException when
        // absent, whereas FindElement returns null.
        return (T)m_workspaceElements.First(x => x.GetType() == typeof(T));
    }

    // The modules by name (the XML name of each is its Name; WE + Name is the name its callers use),
    // each the one GetElement<T>() gives.
    public ControlRegistry WEControls => GetElement<ControlRegistry>();
    public LedStripCollection WEStrips => GetElement<LedStripCollection>();
    public GridCollection WEGrids => GetElement<GridCollection>();
    public SceneBankStore WEBanks => GetElement<SceneBankStore>();
    public ExampleCatalog WEExamples => GetElement<ExampleCatalog>();
    public LSS.Data.WEShows WEShows => GetElement<LSS.Data.WEShows>();
    public ViewLayoutSettings WESettings => GetElement<ViewLayoutSettings>();
    public LSS.Data.WESelectionGroups WESelectionGroups => GetElement<LSS.Data.WESelectionGroups>();
    public ArtNetController WEArtNet => GetElement<ArtNetController>();
    public SdCardSource WESDCards => GetElement<SdCardSource>();
    public NetMappingManager WEMapping => GetElement<NetMappingManager>();
    public ViewPreviewSettings WEViews => GetElement<ViewPreviewSettings>();
    public StartupCommandList WEStartupCommands => GetElement<StartupCommandList>();
    public SingletonRegistry WESingletons => GetElement<SingletonRegistry>();
    public LayersViewModel WELayers => GetElement<LayersViewModel>();

    /// <summary>
    /// Get
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public IModule FindElement(Type type)
    {
        foreach (IModule we in m_workspaceElements)
        {
            if (we.GetType() == type)
            {
                IModule result = we;
                return result;
            }
        }
        return null;
    }

    /// <summary>
    /// Count
    /// </summary>
    /// <returns></returns>
    public int GetElementCount()
    {
        return m_workspaceElements.Count;
    }

    // The names the .ls2 importer (ImportWorkspaceTask) gives FindElement and ClearWorkspace.
    public IModule FindElementByType(Type type) => FindElement(type);
    public IModule getCore(Type type) => FindElement(type);
    public void Clear() => ClearWorkspace();
    // A new workspace clears it as Init (NewWorkspaceCommand) and jjk (MainWindow) where
    // NewWorkspaceAction calls ClearWorkspace.
    public void Init() => ClearWorkspace();
    public void jjk() => ClearWorkspace();
    // A new workspace of the .ls2 importer creates its modules (InitialiseNew) and is taken over
    // by the program's workspace (Set), as WorkspaceLoader does with InitializeElements and CopyFrom.
    public void InitialiseNew() => InitializeElements();
    public void Set(Workspace2 copyFrom) => CopyFrom(copyFrom);

    /// <summary>
    /// Clear
    /// </summary>
    public void ClearWorkspace()
    {
        // Every Preclear runs before any Clear, so keep the two passes separate.
        foreach (IModule w in m_workspaceElements)
        {
            if (w != null)
                w.Preclear();
        }

        foreach (IModule w in m_workspaceElements)
        {
            if (w != null)
                w.Clear();
        }

        // Reset without change notification.
        _IsChanged = false;

        EZLogger.Info($"Clear workspace");
    }

    /// <summary>
    /// Copies the specified copy from.
    /// </summary>
    /// <param name="copyFrom">The copy from.</param>
    public void CopyFrom(Workspace2 copyFrom)
    {
        // Pairs modules by index. Both workspaces must hold the same module types in the same
        // order, and copyFrom must have at least as many.
        for (int i = 0; i < m_workspaceElements.Count; i++)
        {
            IModule thisOne = m_workspaceElements[i];
            IModule copyFromOne = copyFrom.m_workspaceElements[i];
            thisOne.Copy(copyFromOne);
        }

        //need to restore pointer to the correct object:
        WESDCards.CloneStripsFromDcards(WEMapping);
    }

    /// <summary>
    /// MarkChanged
    /// </summary>
    public void MarkChanged()
    {
        _IsChanged = true;
    }

    /// <summary>
    /// Save
    /// </summary>
    /// <param name="xmlSaveFile"></param>
    /// <param name="root"></param>
    public void Save(XmlSaveFile xmlSaveFile, XmlElement root)
    {
        foreach (IModule we in m_workspaceElements)
        {
            // Writes one child element per module, named by its Name. The name must be a valid XML
            // name, and it is what Load matches on.
            XmlElement par = xmlSaveFile.XmlDoc.CreateElement(we.Name);
            we.Save(xmlSaveFile, par);
            root.AppendChild(par);
        }
    }

    /// <summary>
    /// Load
    /// </summary>
    /// <param name="xmlLoadFile"></param>
    /// <param name="xmlNode"></param>
    /// <returns></returns>
    public bool Load(XmlLoadFile xmlLoadFile, XmlNode xmlNode)
    {
        EZLogger.Info($"Load workspace");
        // Child nodes with no matching module are ignored. Modules with no node keep their current
        // state, and modules sharing a Name all load the same node.
        foreach (XmlNode node in xmlNode.ChildNodes)
        {
            foreach (IModule we in m_workspaceElements)
            {
                if (we.Name == node.Name)
                    we.Load(xmlLoadFile, node);
            }
        }
        // Always reports success. IsChanged is reset without notification.
        _IsChanged = false;
        return true;
    }

    // ----- Lookups by index and address. A strip is found by its index in WEStrips, a segment by
    // (strip, segment) and a point by (strip, segment, point); the callers name each lookup under
    // several names, which forward to the one written.

    public LedStrip GetStrip(int stripIndex) => WEStrips.LEDStrips[stripIndex];
    public LedStrip jiw(int stripIndex) => GetStrip(stripIndex);
    public LedStrip GetVixenStrip(int stripIndex) => GetStrip(stripIndex);
    public LedStrip GetStripByIndex(int stripIndex) => GetStrip(stripIndex);
    public LedStrip GetStripFromAddress(int stripIndex) => GetStrip(stripIndex);
    public LedStrip GetMapping(int stripIndex) => GetStrip(stripIndex);
    public LedStrip GetApaCurveA(int stripIndex) => GetStrip(stripIndex);
    public LedStrip StripOf(int stripIndex) => GetStrip(stripIndex);
    public LedStrip GetStrips(int stripIndex) => GetStrip(stripIndex);
    public LedStrip GetMappingViewForSchema(int stripIndex) => GetStrip(stripIndex);
    public LedStrip FindView(int stripIndex) => GetStrip(stripIndex);

    /// <summary>
    /// The segment at (Row = strip index, Column = segment index).
    /// </summary>
    public Segment GetSegment(GridCell address) => GetStrip(address.Row).Segments[address.Column];
    public Segment GetStrip(GridCell address) => GetSegment(address);
    public Segment hih(GridCell address) => GetSegment(address);
    public Segment SegByAddress(GridCell address) => GetSegment(address);
    public Segment GetPatternContainer(GridCell address) => GetSegment(address);
    public Segment GetStripLayout(GridCell address) => GetSegment(address);
    public Segment GetMappingForSchema(GridCell address) => GetSegment(address);
    public Segment GetMappingGroup(GridCell address) => GetSegment(address);
    public Segment GetMappingCurveCont(GridCell address) => GetSegment(address);
    public Segment FindAdMapping(GridCell address) => GetSegment(address);

    /// <summary>
    /// The segment a point reference names (StripIndex, and PointIndex as the segment index).
    /// </summary>
    public LedBezierCurve GetCurve(BezierPointRef reference) => GetStrip(reference.StripIndex).Segments[reference.PointIndex];
    public LedBezierCurve jiu(BezierPointRef reference) => GetCurve(reference);
    public LedBezierCurve GetBezierCurve(BezierPointRef reference) => GetCurve(reference);
    public LedBezierCurve GetCageForStrip(BezierPointRef reference) => GetCurve(reference);
    public LedBezierCurve GetStripSegment(BezierPointRef reference) => GetCurve(reference);

    /// <summary>
    /// The address (strip, segment) of a segment, or GridCell.CreateEmpty() when no strip holds it.
    /// </summary>
    public GridCell GetSegAddress(Segment segment)
    {
        AvaloniaList<LedStrip> strips = WEStrips.LEDStrips;
        for (int i = 0; i < strips.Count; i++)
        {
            int segmentIndex = strips[i].Segments.IndexOf(segment);
            if (segmentIndex != -1)
                return new GridCell(i, segmentIndex);
        }
        return GridCell.CreateEmpty();
    }
    public GridCell GetAddressBySegment(Segment segment) => GetSegAddress(segment);
    public GridCell GetAddressByPatternContainer(Segment segment) => GetSegAddress(segment);

    /// <summary>
    /// The point at (strip, segment, point) of a point address.
    /// </summary>
    public BezierPt GetPoint(PointAddress address) => GetStrip(address.groupIndex).Segments[address.animIndex].Points[address.keyIndex];
    public BezierPt PointByAddress(PointAddress address) => GetPoint(address);
    public BezierPt GetPointByAddress(PointAddress address) => GetPoint(address);
    public BezierPt GetPointByAddr(PointAddress address) => GetPoint(address);
    public BezierPt GetSelectedSegmentPoint(PointAddress address) => GetPoint(address);

    /// <summary>
    /// The scene at a scene address (bank and scene index), null where none stands.
    /// </summary>
    public Scene FindScene(SceneKey address) => WEBanks.GetScene(address);
    public Scene GetScene(SceneKey address) => FindScene(address);
    public Scene hhy(SceneKey address) => FindScene(address);
    public Scene jil(SceneKey address) => FindScene(address);
    public Scene FindSceneByAddress(SceneKey address) => FindScene(address);
    public Scene GetObject(SceneKey address) => FindScene(address);
    public Scene Find(SceneKey address) => FindScene(address);
    public Scene FindObject(SceneKey address) => FindScene(address);
    public Scene Lookup(SceneKey address) => FindScene(address);

    /// <summary>
    /// The animation a strip scene plays on one strip (StripAddress: the scene and the strip's
    /// index in the workspace's strips, whose id keys the animation as ReplaceAnimation keys it),
    /// null where the address names no strip scene or the strip has no animation.
    /// </summary>
    public LSS.Data.Scenes.StripScene.StripAnimation GetLayerAnimation(StripAddress address)
    {
        if (FindScene(address.GetScene()) is not LedStripScene scene)
            return null;
        return scene.GetAnimationForStrip(WEStrips.LEDStrips[address.GetStripIndex()].Id);
    }
    public LSS.Data.Scenes.StripScene.StripAnimation GetStripAnimation(StripAddress address) => GetLayerAnimation(address);

    /// <summary>
    /// The address of an animation in the strip scenes of the banks (StripAddress.Default where
    /// none plays it).
    /// </summary>
    public StripAddress FindLayer(LSS.Data.Scenes.StripScene.StripAnimation animation)
    {
        foreach (var (key, scene) in ScenesOfType<LedStripScene>())
        {
            int index = scene.Animations.IndexOf(animation);
            if (index != -1)
                return new StripAddress(key, index);
        }
        return StripAddress.Default;
    }
    public StripAddress FindStripAnimationsWorkspace(LSS.Data.Scenes.StripScene.StripAnimation animation) => FindLayer(animation);

    /// <summary>
    /// The animation of a video scene's 2D colour effect element (ElementAddress: the scene and
    /// the element's index), null where the address names no such element. Written by area start
    /// (MainViewModel.GetAnimation calls it).
    /// </summary>
    public LSS.Data.Scenes.StripScene.StripAnimation GetCategoryAnimation(ElementAddress address)
    {
        if (FindScene(address.GetScene()) is not VideoScene scene)
            return null;
        int index = address.GetVideoElementIndex();
        if (index < 0 || index >= scene.Elements.Count)
            return null;
        return (scene.Elements[index].ImageGenerator as LSS.Data.Scenes.VideoScenes.ImageGenerators.IGColorEffect2D)?.Animation;
    }

    /// <summary>
    /// The address of an animation among the 2D colour effect elements of the banks' video scenes
    /// (ElementAddress.Unset where none plays it).
    /// </summary>
    public ElementAddress FindCategory(LSS.Data.Scenes.StripScene.StripAnimation animation)
    {
        foreach (var (key, scene) in ScenesOfType<VideoScene>())
        {
            for (int index = 0; index < scene.Elements.Count; index++)
            {
                if ((scene.Elements[index].ImageGenerator as LSS.Data.Scenes.VideoScenes.ImageGenerators.IGColorEffect2D)?.Animation == animation)
                    return new ElementAddress(key, index);
            }
        }
        return ElementAddress.Unset;
    }

    /// <summary>
    /// The banks' scenes of one kind with their addresses, bank by bank in order.
    /// </summary>
    private IEnumerable<(SceneKey Key, T Scene)> ScenesOfType<T>() where T : Scene
    {
        for (int bankIndex = 0; bankIndex < WEBanks.Banks.Count; bankIndex++)
        {
            SceneBank bank = WEBanks.Banks[bankIndex];
            for (int sceneIndex = 0; sceneIndex < bank.Scenes.Count; sceneIndex++)
            {
                if (bank.Scenes[sceneIndex] is T scene)
                    yield return (new SceneKey(sceneIndex, bankIndex), scene);
            }
        }
    }

    /// <summary>
    /// The address of a scene in the banks (SceneKey.Unset where no bank holds it).
    /// </summary>
    public SceneKey GetSceneAddress(Scene scene) => WEBanks.FindSceneLocation(scene);
    public SceneKey hhz(Scene scene) => GetSceneAddress(scene);
    public SceneKey jim(Scene scene) => GetSceneAddress(scene);
    public SceneKey GetScene(Scene scene) => GetSceneAddress(scene);
    public SceneKey GetUID(Scene scene) => GetSceneAddress(scene);
    public SceneKey GetVideoSceneForEdit(Scene scene) => GetSceneAddress(scene);

    // ----- Colour balances: a SourceRef names one by its list (the video colour balances, a
    // singleton, or the mapping's) and its index there.

    public ColorBalanceList GetColorBalances(SourceRef.SourceKind kind)
    {
        if (kind == SourceRef.SourceKind.Video)
            return WESingletons.GetSingleton(typeof(VideoColorBalanceEffect)) as VideoColorBalanceEffect;
        if (kind == SourceRef.SourceKind.Mapping)
            return WEMapping.ColorBalances;
        return null;
    }

    public ColorBalancePreset GetColorBankById(SourceRef reference) => GetColorBalances(reference.GetKind()).Items[reference.GetIndex()];
    public ColorBalancePreset GetCB(SourceRef reference) => GetColorBankById(reference);
    public ColorBalancePreset GetCBRgbCube(SourceRef reference) => GetColorBankById(reference);

    /// <summary>
    /// The reference of a colour balance: the video list is searched first, then the mapping's;
    /// SourceRef.Empty where neither holds it.
    /// </summary>
    public SourceRef GetReference(ColorBalancePreset preset)
    {
        foreach (SourceRef.SourceKind kind in new[] { SourceRef.SourceKind.Video, SourceRef.SourceKind.Mapping })
        {
            int index = GetColorBalances(kind)?.IndexOf(preset) ?? -1;
            if (index != -1)
                return new SourceRef(kind, index);
        }
        return SourceRef.Empty;
    }
    public SourceRef GetSelectedColorBalance(ColorBalancePreset preset) => GetReference(preset);
    public SourceRef GetColorBalanceIndex(ColorBalancePreset preset) => GetReference(preset);
    public SourceRef GetCBWAndClear(ColorBalancePreset preset) => GetReference(preset);
}

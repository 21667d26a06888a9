/*
 * Defines two types. The first is an undoable edit that sets the type of one output strip in the
 * selected mapping's Ethernet outputs. The second is SceneKey, a value naming a scene by bank,
 * scene and multi-scene layer index plus background and foreground flags. For the edit,
 * RememberOrigValue must read the strip's current type before Execute so that InvExecute can put
 * it back, and Copy, Clone and CopyOrigValue carry that saved value between instances. SceneKey
 * compares equal field by field, orders by a packed Index, and saves to and loads from XML child
 * elements.
 */
using LSS.GUI.NewDesign;
using LSS.GUI.NewDesign.Mapping;
using FenbeRa.LEDNET3;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class ChangeStripTypeAction : CommandBase2
{
	/// <summary>
	/// stripIndex addresses Ethernet.Outputs by position. The values -1 and Unset mark a cleared
	/// action.
	/// </summary>
	private int stripIndex = -1;
	private StripType.AvTypes typ = StripType.AvTypes.Unset;
	private StripType.AvTypes origTypeValue = StripType.AvTypes.Unset;

	public ChangeStripTypeAction()
	{
	}

	public ChangeStripTypeAction(int stripIndex, StripType.AvTypes typ)
	{
		this.stripIndex = stripIndex;
		this.typ = typ;
	}

	public override string TypeName => "ChangeMEStripType";

	public override ActionKind ActionType => ActionKind.Edit;

	/// <summary>
	/// Reads the strip's current type, not typ. The text therefore names the old type before
	/// Execute and the new one after it.
	/// </summary>
	public override string GenerateDescription(MainViewModel appSettings)
	{
		var ethernet = appSettings.SelectedMapping.Ethernet;
		var strip = ethernet.Outputs[stripIndex];
		var stripType = StripType.GetStrip(strip.StripType.Type);
		return $"Change strip type {stripType.Title}";
	}

	public override void Clear()
	{
		stripIndex = -1;
		typ = StripType.AvTypes.Unset;
		origTypeValue = StripType.AvTypes.Unset;
	}

	public override void Copy(CommandBase2 src)
	{
		Clear();

		// A source of another type throws InvalidCastException, after Clear has already reset this
		// action.
		var orig = (ChangeStripTypeAction) src;
		stripIndex = orig.stripIndex;
		typ = orig.typ;
		origTypeValue = orig.origTypeValue;
	}

	public override CommandBase2 Clone()
	{
		var result = new ChangeStripTypeAction();
		result.Copy(this);
		
		return result;
	}

	/// <summary>
	/// Execute and InvExecute differ only in which saved type they apply. Both notify
	/// SelectedStripType and refresh the mapping view when it is the active view.
	/// </summary>
	public override void Execute(MainViewModel appSettings)
	{
		var ethernet = appSettings.SelectedMapping.Ethernet;
		var strip = ethernet.Outputs[stripIndex];
		strip.StripType = StripType.GetStrip(typ);
		appSettings.RaisePropertyChanged("SelectedStripType");

		var view = appSettings.NewShellWindow?.ActiveView as MappingView;
		view?.Refresh();
	}

	public override void InvExecute(MainViewModel appSettings)
	{
		var ethernet = appSettings.SelectedMapping.Ethernet;
		var strip = ethernet.Outputs[stripIndex];
		// origTypeValue stays Unset unless RememberOrigValue or CopyOrigValue has filled it.
		strip.StripType = StripType.GetStrip(origTypeValue);
		appSettings.RaisePropertyChanged("SelectedStripType");

		var view = appSettings.NewShellWindow?.ActiveView as MappingView;
		view?.Refresh();
	}

	/// <summary>
	/// Matches any action with the same TypeName, whatever its strip index or target type.
	/// </summary>
	public override bool CompareProperty(CommandBase2 other)
	{
		var src = other;
		var srcType = src.TypeName;

		return srcType == TypeName;
	}

	public override void RememberOrigValue(MainViewModel appSettings)
	{
		var ethernet = appSettings.SelectedMapping.Ethernet;
		var strip = ethernet.Outputs[stripIndex];
		origTypeValue = strip.StripType.Type;
	}

	/// <summary>
	/// Throws InvalidCastException if src is another action type, and otherwise returns true.
	/// </summary>
	public override bool CopyOrigValue(CommandBase2 src)
	{
		var src2 = (ChangeStripTypeAction) src;
		origTypeValue = src2.origTypeValue;
		return true;
	}
}

public struct SceneKey : IXmlPersistable
{
    public int SceneIndexValue;
    public int BankIndexValue;
    public int LayerIndexValue;
    public bool BackgroundFlag;
    public bool ForegroundFlag;

    /// <summary>
    /// Every index field starts at -1, meaning unset, and both flags start false.
    /// </summary>
    public SceneKey()
    {
        SceneIndexValue = -1;
        BankIndexValue = -1;
        LayerIndexValue = -1;
        BackgroundFlag = false;
        ForegroundFlag = false;
    }

    /// <summary>
    /// b becomes SceneIndex and bg becomes BankIndex, while the layer stays -1.
    /// </summary>
    public SceneKey(int b, int bg)
    {
        SceneIndexValue = -1;
        BankIndexValue = -1;
        LayerIndexValue = -1;
        BackgroundFlag = false;
        ForegroundFlag = false;

        SceneIndexValue = b;
        BankIndexValue = bg;
    }

    public SceneKey(int b, int bg, int msl)
    {
        SceneIndexValue = -1;
        BankIndexValue = -1;
        LayerIndexValue = -1;
        BackgroundFlag = false;
        ForegroundFlag = false;

        SceneIndexValue = b;
        BankIndexValue = bg;
        LayerIndexValue = msl;
    }

    public static SceneKey Unset = new SceneKey(-1, -1, -1);

    public int SceneIndex
    {
        get => SceneIndexValue;
        set => SceneIndexValue = value;
    }

    public int BankIndex
    {
        get => BankIndexValue;
        set => BankIndexValue = value;
    }

    public int MultiSceneLayerIndex { get => LayerIndexValue; set => LayerIndexValue = value; }

    public bool IsBackground { get => BackgroundFlag; set => BackgroundFlag = value; }

    public bool IsForeground { get => ForegroundFlag; set => ForegroundFlag = value; }

    /// <summary>
    /// Scene index plus one fills the bits from 16 up. Bank, layer, foreground (2) and background
    /// (4) are added into the low part. For example, scene 0, bank 0, layer -1 with no flags gives
    /// 1+0+65536+0 = 65537. Because the low terms are summed, bank 1 with layer -1 and bank 0 with
    /// layer 0 both give 65538.
    /// </summary>
    public long Index => 1 + BankIndexValue + ((SceneIndexValue + 1) << 16) + (LayerIndexValue + 1) + (ForegroundFlag? 1 : 0) * 0b10 + (BackgroundFlag? 1 : 0) * 0b100 ;

    public static bool operator ==(SceneKey a, SceneKey b)
    {
        var result = a.BankIndex == b.BankIndex && a.SceneIndex == b.SceneIndex && 
               a.MultiSceneLayerIndex == b.MultiSceneLayerIndex && a.IsBackground == b.IsBackground && 
               a.IsForeground == b.IsForeground;

        return result;
    }

    public static bool operator !=(SceneKey a, SceneKey b)
    {
        return !(a == b);
    }

    /// <summary>
    /// &lt; and &gt; use Index only. Two keys that are != can therefore be neither smaller nor
    /// larger than each other, as in the 65538 case.
    /// </summary>
    public static bool operator <(SceneKey a, SceneKey b)
    {
        return a.Index < b.Index;
    }

    public static bool operator >(SceneKey a, SceneKey b)
    {
        return a.Index > b.Index;
    }

    public void Reset()
    {
        SceneIndexValue = -1;
        BankIndexValue = -1;
        LayerIndexValue = -1;
        BackgroundFlag = false;
        ForegroundFlag = false;
    }

    /// <summary>
    /// SceneIndex and BankIndex are always written. The layer is written only when set, under the
    /// element name MutliSceneLayerIndex that Load reads back, and each flag only when true.
    /// </summary>
    public void Save(XmlSaveFile xmlFile, System.Xml.XmlElement element)
    {
        xmlFile.XmlDoc.AppendElement(element, "SceneIndex", SceneIndexValue.ToString());
        xmlFile.XmlDoc.AppendElement(element, "BankIndex", BankIndexValue.ToString());

        if (LayerIndexValue != -1)
            xmlFile.XmlDoc.AppendElement(element, "MutliSceneLayerIndex", LayerIndexValue.ToString());

        if (BackgroundFlag)
        {
            xmlFile.XmlDoc.AppendElement(element, "IsBackground", BackgroundFlag.ToString());
        }

        if (ForegroundFlag)
        {
            xmlFile.XmlDoc.AppendElement(element, "IsForeground", ForegroundFlag.ToString());
        }
    }

    /// <summary>
    /// Fields are not reset first, so any element absent from the XML leaves that field at its
    /// current value. Each child is offered to every reader. The key counts as loaded when at least
    /// two values were read, which Save provides by always writing SceneIndex and BankIndex.
    /// </summary>
    public bool Load(XmlLoadFile xmlFile, System.Xml.XmlNode parentNode)
    {
        System.Xml.XmlNode node = null;
        var loaded = 0;

        foreach (System.Xml.XmlNode checkNode in parentNode.ChildNodes)
        {
            node = checkNode;

            if (XmlUtils.TryToLoadInt(node, "SceneIndex", -1, int.MaxValue, ref SceneIndexValue))
            {
                loaded++;
            }

            if (XmlUtils.TryToLoadInt(node, "BankIndex", -1, int.MaxValue, ref BankIndexValue))
            {
                loaded++;
            }

            // The layer is accepted only from 0 upward, which matches Save omitting the value -1.
            if (XmlUtils.TryToLoadInt(node, "MutliSceneLayerIndex", 0, int.MaxValue, ref LayerIndexValue))
            {
                loaded++;
            }

            if (XmlUtils.TryToLoadBool(node, "IsBackground", false, ref BackgroundFlag))
            {
                loaded++;
            }

            if (XmlUtils.TryToLoadBool(node, "IsForeground", false, ref ForegroundFlag))
            {
                loaded++;
            }
        }

        return loaded >= 2;
    }

    public string Describe()
    {
        return $"bank: {BankIndexValue}, scene: {SceneIndexValue}{(LayerIndexValue == -1 ? "" : ", multiSceneLayer: " + LayerIndexValue.ToString())}{(BackgroundFlag ? ", isBackground: true" : "")}{(ForegroundFlag ? ", isForeground: true" : "")}";
    }

    /// <summary>
    /// Hashes only the three indices, so keys that differ just in their flags share a hash while !=
    /// still tells them apart.
    /// </summary>
    public int ComputeHash()
    {
        return (SceneIndexValue, BankIndexValue, LayerIndexValue).GetHashCode();
    }
};

/*
 * Identifies a scene by scene slot, bank slot and optional multi-scene layer slot, plus background
 * and foreground flags, with -1 meaning an unset slot. The many properties are alternate names
 * that read and write the same five fields, and the static aliases all return the Unset value.
 * Equality compares all five fields, while the < and > operators order addresses by the packed
 * Index value. Save writes the fields as child XML elements and Load reads them back under the
 * same element names.
 */
global using SceneKey = SceneAddress;
using System;
using System.Linq;
using FenbeRa.Xml;
using System.Xml;

/// <summary>
/// Uchovava index pro scenu a/nebo bank a/nebo pro jeji multilayer
/// </summary>
public struct SceneAddress : IXmlPersistable
{
    #region Public Fields

    /// <summary>
    /// These are public fields rather than properties because Load passes them by ref to the
    /// XmlUtils loaders, which a property cannot be.
    /// </summary>
    public int SceneSlot;
    public int BankSlot;
    public int LayerSlot;
	public bool BackgroundFlag;
	public bool ForegroundFlag;
    // The field names the SceneKey callers use (joined from src/StripSceneHistoryActions.cs).
    public int SceneIndexValue { get => SceneSlot; set => SceneSlot = value; }
    public int BankIndexValue { get => BankSlot; set => BankSlot = value; }
    public int LayerIndexValue { get => LayerSlot; set => LayerSlot = value; }
    public int ibo { get => SceneSlot; set => SceneSlot = value; }
    public int ibp { get => BankSlot; set => BankSlot = value; }

    #endregion // Public Fields

    #region Implicit Constructors

    /// <summary>
    /// Marks every slot unset. default(SceneAddress) and new array elements do not run this
    /// constructor, so they get zeros instead.
    /// </summary>
    public SceneAddress()
    {
        SceneSlot = -1;
		BankSlot = -1;
		LayerSlot = -1;
		BackgroundFlag = false;
		ForegroundFlag = false;
    }

    /// <summary>
    /// Starts from the unset state so the layer slot stays -1 and both flags stay false.
    /// </summary>
    public SceneAddress(int sceneIndex, int bankIndex)
    {
        SceneSlot = -1;
		BankSlot = -1;
		LayerSlot = -1;
		BackgroundFlag = false;
		ForegroundFlag = false;

		SceneSlot = sceneIndex;
        BankSlot = bankIndex;
    }

    public SceneAddress(int sceneIndex, int bankIndex, int multiSceneLayerIndex)
    {
        SceneSlot = -1;
		BankSlot = -1;
		LayerSlot = -1;
		BackgroundFlag = false;
		ForegroundFlag = false;

		SceneSlot = sceneIndex;
        BankSlot = bankIndex;
        LayerSlot = multiSceneLayerIndex;
    }

    #endregion // Implicit Constructors

    #region Public Static Fields

    /// <summary>
    /// Used for memebers who don't have any status info
    /// </summary>
    public static SceneAddress Unset = new SceneAddress(-1, -1, -1);

    // The callers' names of Unset (the copies written again use Unset in the same places).
    public static SceneAddress Invalid => Unset;
    public static SceneAddress None => Unset;
    public static SceneAddress noScene => Unset;
    public static SceneAddress NoSceneIndex => Unset;
    public static SceneAddress NoAddress => Unset;
    public static SceneAddress Disable => Unset;
    public static SceneAddress Any => Unset;
    public static SceneAddress Undefined => Unset;
    public static SceneAddress ibn => Unset;

    #endregion // Public Static Fields

    #region Public Properties

    public int SceneIndex { get { return SceneSlot; } set { SceneSlot = value; } }

    public int BankIndex { get { return BankSlot; } set { BankSlot = value; } }

    public int MultiSceneLayerIndex { get { return LayerSlot; } set { LayerSlot = value; } }

	public bool IsBackground { get { return BackgroundFlag; } set { BackgroundFlag = value; } }

	public bool IsForeground { get { return ForegroundFlag; } set { ForegroundFlag = value; } }

    /// <summary>
    /// Packs the address into one number: bank+1, plus scene+1 shifted left 16, plus layer+1
    /// unshifted, plus 2 for foreground and 4 for background. The sum is computed in int and then
    /// widened to long. Example: scene 2, bank 3, layer -1 and no flags give 4 + (3 &lt;&lt; 16) +
    /// 0 = 196612.
    /// </summary>
    public long Index => BankIndex + 1 + ((SceneIndex + 1) << 16) + (this.MultiSceneLayerIndex + 1) + ((this.IsForeground == true ? 1 : 0) << 1) + ((this.IsBackground == true ? 1 : 0) << 2);

    #endregion // Public Properties

    #region Public Equality Operators

    /// <summary>
    /// Compares all five fields, whereas ComputeHash uses only the three slots, so equal addresses
    /// always get equal hashes.
    /// </summary>
    public static bool operator ==(SceneAddress v1, SceneAddress v2) {
        return (v1.BankIndex == v2.BankIndex && v1.SceneIndex == v2.SceneIndex && v1.MultiSceneLayerIndex == v2.MultiSceneLayerIndex && v1.IsBackground == v2.IsBackground && v1.IsForeground == v2.IsForeground);
    }
    
    public static bool operator !=(SceneAddress v1, SceneAddress v2) {
        return !(v1 == v2);
    }

    /// <summary>
    /// Comparator
    /// </summary>
    /// <param name="value1"></param>
    /// <param name="value2"></param>
    /// <returns></returns>
    public static bool operator <(SceneAddress value1, SceneAddress value2)
    {
        // Ordering goes by the packed Index rather than field by field, so it follows the weights
        // described at Index.
        return value1.Index < value2.Index;
    }

    /// <summary>
    /// Comparator
    /// </summary>
    /// <param name="value1"></param>
    /// <param name="value2"></param>
    /// <returns></returns>
    public static bool operator >(SceneAddress value1, SceneAddress value2)
    {
        return value1.Index > value2.Index;
    }

    #endregion // Public Equality Operators

    #region Functions Body
    public void Reset()
    {
        SceneIndex = -1;
        BankIndex = -1;
        MultiSceneLayerIndex = -1;
		IsBackground = false;
		IsForeground = false;
	}

    public void Save(XmlSaveFile file, XmlElement xmlStatus)
    {
        XmlUtils.AppendElement(file.XmlDoc, xmlStatus, "SceneIndex", SceneIndex.ToString());
        XmlUtils.AppendElement(file.XmlDoc, xmlStatus, "BankIndex", BankIndex.ToString());

        // The scene and bank slots are always written, the layer slot only when set, and each flag
        // only when true, so an unset address produces just two elements.
        if (MultiSceneLayerIndex != -1)
        {
            // This element name's spelling must match the one Load looks for.
            XmlUtils.AppendElement(file.XmlDoc, xmlStatus, "MutliSceneLayerIndex", MultiSceneLayerIndex.ToString());
        }
        if (IsBackground)
        {
            XmlUtils.AppendElement(file.XmlDoc, xmlStatus, "IsBackground", IsBackground.ToString());
        }
        if (IsForeground)
        {
            XmlUtils.AppendElement(file.XmlDoc, xmlStatus, "IsForeground", IsForeground.ToString());
        }
    }

    public bool Load(XmlLoadFile file, XmlNode node)
    {
        XmlNode childNode = null;
        int loadedItems = 0;

        // Every child node is offered to each of the five loaders, and every successful load adds
        // one to the count.
        foreach (XmlNode scUCNode in node.ChildNodes)
        {
            childNode = scUCNode;

            if (XmlUtils.TryToLoadInt(childNode, "SceneIndex", -1, int.MaxValue, ref SceneSlot))
            {
                loadedItems++;
            }
            if (XmlUtils.TryToLoadInt(childNode, "BankIndex", -1, int.MaxValue, ref BankSlot))
            {
                loadedItems++;
            }
            // Unlike the scene and bank slots, the layer slot is loaded with a lower bound of 0;
            // Save writes it only when it is not -1.
            if (XmlUtils.TryToLoadInt(childNode, "MutliSceneLayerIndex", 0, int.MaxValue, ref LayerSlot))
            {
                loadedItems++;
            }
            if (XmlUtils.TryToLoadBool(childNode, "IsBackground", false, ref BackgroundFlag))
            {
                loadedItems++;
            }
            if (XmlUtils.TryToLoadBool(childNode, "IsForeground", false, ref ForegroundFlag))
            {
                loadedItems++;
            }

        }

        // Succeeds when at least two values were loaded; an element written by Save always carries
        // SceneIndex and BankIndex, which is enough.
        return loadedItems >= 2;
    }

    public string Describe()
    {
		return "SceneIndex = " + SceneSlot + ",  BankIndex = " + BankSlot + ",  MutliSceneLayerIndex = " + LayerSlot +
			(BackgroundFlag ? ",  IsBackground = true" : "") + (ForegroundFlag ? ",  IsForeground = true" : "");
	}

    public int ComputeHash()
    {
        // Hashes the three slots as a tuple and leaves the flags out.
        return (SceneSlot, BankSlot, LayerSlot).GetHashCode();
    }

    #endregion // Functions Body
}

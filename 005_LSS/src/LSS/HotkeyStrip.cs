/*
 * Holds a named, ordered list of strip ids with an optional hotkey, as an observable object for UI
 * binding. The Name and Hotkey setters notify and also refresh GuiTitle. Reset, CopyFrom and
 * LoadFromXml write the fields directly and raise no notifications.
 */
using ReactiveUI;

namespace LSS;

public sealed class HotkeyStrip : ReactiveUI.ReactiveObject {
    private string name;
    private Avalonia.Collections.AvaloniaList<int> stripIds;
    private FenbeRa.SystemUtils.KeyboardUtils.Hotkey hotkey;
    public Avalonia.Collections.AvaloniaList<int> StripIDs => stripIds;
    public string Name {
        get => name;
        set {
            if (name == value) {
                return;
            }

            name = value;
            this.RaisePropertyChanged();
            this.RaisePropertyChanged(nameof(GuiTitle));
        }
    }

    public FenbeRa.SystemUtils.KeyboardUtils.Hotkey Hotkey {
        get => hotkey;
        set {
            if (hotkey == value) {
                return;
            }

            hotkey = value;
            this.RaisePropertyChanged();
            this.RaisePropertyChanged(nameof(GuiTitle));
        }
    }

    /// <summary>
    /// For example, name "Left" with a hotkey whose AsString is "F2" gives "Left (F2)"; with no
    /// hotkey only the name is shown.
    /// </summary>
    public string GuiTitle => hotkey != null ? (name + " (" + hotkey.AsString) + ")" : name;

    /// <summary>
    /// Order-sensitive comparison, so [1, 2] and [2, 1] differ. Name and hotkey are not compared.
    /// </summary>
    public bool HasSameStripIds(HotkeyStrip other) {
        if (stripIds.Count != other.stripIds.Count) {
            return false;
        }


        for (int i = 0; i < stripIds.Count; i++) {
            if (stripIds[i] != other.stripIds[i]) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Leaves hotkey untouched, so callers that need it replaced must set it themselves.
    /// </summary>
    public void Reset() {
        name = "";
        stripIds.Clear();
    }

    public void CopyFrom(
        HotkeyStrip source
    ) {
        Reset();

        name = source.Name;

        // The hotkey is cloned, so later changes to the source's hotkey don't reach this copy.
        hotkey = source.hotkey != null ? source.hotkey.Clone() : null;

        foreach (int id in source.stripIds) {
            stripIds.Add(id);
        }
    }

    public HotkeyStrip Clone() {
        HotkeyStrip copy = new HotkeyStrip();
        copy.CopyFrom(this);
        return copy;
    }


    public void SaveToXml(FenbeRa.Xml.XmlSaveFile file, System.Xml.XmlElement element) {
        FenbeRa.Xml.XmlUtils.AppendElement(file.XmlDoc, element, "Name", name);
        if (hotkey != null) {
            System.Xml.XmlElement h_node = file.XmlDoc.CreateElement("Hotkey");
            hotkey.Save(file, h_node);
            element.AppendChild(h_node);
        }

        // Writes one StripID element per id, in list order, which LoadFromXml reads back in the
        // same order.
        foreach (int strip_id in stripIds) {
            FenbeRa.Xml.XmlUtils.AppendElement(file.XmlDoc, element, "StripID", strip_id.ToString());
        }
    }

    public void LoadFromXml(FenbeRa.Xml.XmlLoadFile file, System.Xml.XmlNode node) {
        Reset();

        int strip_id = 0;

        foreach (System.Xml.XmlNode child_node in node.ChildNodes) {
            // Every child is tried as Name and then as StripID. The Hotkey branch runs only when
            // the child did not load as a StripID.
            FenbeRa.Xml.XmlUtils.TryToLoadString(child_node, "Name", ref name);
            // strip_id is reused as the output slot and added only when the load reports success.
            if (FenbeRa.Xml.XmlUtils.TryToLoadInt(child_node, "StripID", 0, int.MaxValue, ref strip_id)) {
                stripIds.Add(strip_id);
            }
            else if (child_node.Name == "Hotkey") {
                hotkey = new FenbeRa.SystemUtils.KeyboardUtils.Hotkey();
                hotkey.Load(file, child_node);
            }
        }
    }
}

/*
 * Holds the demo bank selection for a demo item: a selection mode and a list of chosen bank
 * indexes, exposed for binding with change notifications. The mutators that replace the index list
 * build a new list and then notify BankIndexes and AllBanks, because bound views still hold the
 * old instance. SaveToXml writes the mode and a BankIndexes element with one BankIndex per entry.
 * LoadFromXml resets the state and then reads that shape back.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Collections;

using FenbeRa.Xml;

using ReactiveUI;

public sealed class DemoBanksViewModel: ReactiveObject
{
    /// <summary>
    /// These are the chosen bank indexes. Neither adding nor loading checks for an existing entry,
    /// so duplicates can occur.
    /// </summary>
    private AvaloniaList<int> localState = new();
    private LSS.Data.Controls.DemoBanksSelection selection;
    private DemoItem demoProject;

    public DemoBanksViewModel()
    {
        
    }

    public DemoBanksViewModel(DemoItem DemoProject)
    {

        this.demoProject = DemoProject;
    }

    public DemoItem Demo
    {
        get => demoProject;
        set => demoProject = value;
    }

    public LSS.Data.Controls.DemoBanksSelection Selection
    {
        set
        {
            if (selection == value) return;
            selection = value;
            this.RaisePropertyChanged(nameof(Selection));
            this.RaisePropertyChanged(nameof(SelectionReadonly));
            this.RaisePropertyChanged(nameof(UsedSelectableBanks));
        }
        get => selection;
    }

    public LSS.Data.Controls.DemoBanksSelection SelectionReadonly => selection;

    /// <summary>
    /// True only in SELECTED_BANKS mode, which is why the Selection setter also notifies this
    /// property.
    /// </summary>
    public bool UsedSelectableBanks => selection == LSS.Data.Controls.DemoBanksSelection.SELECTED_BANKS;

    /// <summary>
    /// Builds a new list on every read, with one entry per bank in the application context, each
    /// flagged with whether its index is chosen.
    /// </summary>
    public IAvaloniaReadOnlyList<DemoBankItem> AllBanks
    {
        get
        {
            AvaloniaList<DemoBankItem> banks = new();
            var webBanks = ApplicationController.GetInstance().Context.WEBanks.Banks;
            for (var i = 0; i < webBanks.Count; i++)
            {
                banks.Add(new DemoBankItem(this, i, localState.Contains(i)));
            }

            return banks;
        }
    }

    public IAvaloniaReadOnlyList<int> BankIndexes => localState;

    public bool ContainsBankIndex(int bankIndex)
    {
        return localState.Contains(bankIndex);
    }

    /// <summary>
    /// Sets the fields directly, so no change notification is raised.
    /// </summary>
    public void ResetSelection()
    {
        selection = LSS.Data.Controls.DemoBanksSelection.CURRENT_BANK;
        localState.Clear();
        demoProject = null;
    }

    public DemoBanksViewModel Clone()
    {
        DemoBanksViewModel result = new ();
        result.CopyFrom(this);
        return result;
    }

    public void CopyFrom(DemoBanksViewModel from)
    {
        // Goes through the setter so the Selection notifications fire. Indexes are copied one by
        // one into this instance's own list.
        Selection = from.selection;
        localState.Clear();
        foreach (int i in from.localState) localState.Add(i);
        demoProject = from.demoProject;
        this.RaisePropertyChanged(nameof(BankIndexes));
        this.RaisePropertyChanged(nameof(AllBanks));
    }

    /// <summary>
    /// After adding, the list is replaced by a copy sorted in descending order; for example, adding
    /// 4 to {5, 2} gives {5, 4, 2}.
    /// </summary>
    public void AddBankIndex(int index)
    {
        localState.Add(index);
        localState = new AvaloniaList<int>(
            localState.OrderByDescending(i =>
                i).
            ToList());
        this.RaisePropertyChanged(nameof(BankIndexes));
        this.RaisePropertyChanged(nameof(AllBanks));
    }

    public void RemoveBankIndex(int index)
    {
        // Removes only the first matching entry. An absent index leaves the contents unchanged,
        // but the list is still rebuilt and the notifications still fire.
        localState.Remove(index);
        localState = new AvaloniaList<int>(
            localState.OrderByDescending(i =>
                i).
            ToList());
        this.RaisePropertyChanged(nameof(BankIndexes));
        this.RaisePropertyChanged(nameof(AllBanks));
    }

    public void SaveToXml(XmlSaveFile reader, System.Xml.XmlElement selfNode)
    {
        XmlUtils.AppendElement(reader.XmlDoc, selfNode, "Selection",
            ((int)selection).ToString());
        
        System.Xml.XmlElement node = reader.XmlDoc.CreateElement("BankIndexes");
        foreach (int i in localState)
            XmlUtils.AppendElement(reader.XmlDoc, node, "BankIndex", i.ToString());
        selfNode.AppendChild(node);
    }

    public void LoadFromXml(FenbeRa.Xml.XmlLoadFile reader, System.Xml.XmlNode selfNode)
    {
        System.Xml.XmlNode node;

        // Resets first so earlier values don't mix with the loaded state; this also clears the
        // demo item reference.
        ResetSelection();
        foreach (System.Xml.XmlNode child in selfNode.ChildNodes)
        {
            node = child;
            int enumValue = 0;
            if (XmlUtils.TryToLoadEnumAsInt(node, "Selection",
                    typeof(LSS.Data.Controls.DemoBanksSelection), out enumValue))
            {
                selection = (LSS.Data.Controls.DemoBanksSelection)enumValue;
                continue;
            }

            if (node.Name == "BankIndexes")
            {
                foreach (System.Xml.XmlNode childBank in node.ChildNodes)
                {
                    int bankIndex = 0;
                    // Entries that TryToLoadInt rejects, given the range 0 to int.MaxValue, are
                    // skipped. Accepted entries are added in file order without sorting.
                    if (XmlUtils.TryToLoadInt(childBank, "BankIndex", 0, int.MaxValue, ref bankIndex))
                        localState.Add(bankIndex);
                }
            }
        }
    }

    // Names the callers of src/DemoBanksViewModel.cs use (that copy is left out).
    public void ResetToDefaults() => ResetSelection();

    public void WriteToXml(XmlSaveFile saveFile, System.Xml.XmlElement element) => SaveToXml(saveFile, element);

    public void ReadFromXml(FenbeRa.Xml.XmlLoadFile loadFile, System.Xml.XmlNode element) => LoadFromXml(loadFile, element);

    public bool IsBankSelected(int bankIndex) => ContainsBankIndex(bankIndex);

    /// <summary>
    /// Drops the given index, shifts every higher index down by one, then sorts ascending; for
    /// example, {1, 3, 5} with 3 removed gives {1, 4}. If the index is absent, higher entries still
    /// shift, so {1, 3} with 2 removed gives {1, 2}.
    /// </summary>
    public void RemoveBankAndReindex(int index)
    {
        List<int> ints = new List<int>();

        foreach (int i in localState)
        {
            if (i == index)
                continue;

            if (i > index)
                ints.Add(i - 1);
            else
                ints.Add(i);
        }

        localState = new AvaloniaList<int>(ints.OrderBy(xx => xx).ToList());

        this.RaisePropertyChanged(nameof(BankIndexes));
        this.RaisePropertyChanged(nameof(AllBanks));
    }

    /// <summary>
    /// Replaces the list with the given indexes sorted ascending; duplicates are kept.
    /// </summary>
    public void SetBankIndexes(IEnumerable<int> inds)
    {
        localState = new AvaloniaList<int>(inds.OrderBy(xx => xx).ToList());

        this.RaisePropertyChanged(nameof(BankIndexes));
        this.RaisePropertyChanged(nameof(AllBanks));
    }
}

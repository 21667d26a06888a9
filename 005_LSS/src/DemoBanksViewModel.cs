/*
 * Tracks which scene banks a demo uses: a selection mode, and in SELECTED_BANKS mode an ascending
 * list of bank indexes. Every method that edits the list rebuilds it sorted and raises BankIndexes
 * and AllBanks notifications, so bound views re-read both. AllBanks pairs each bank in the
 * application's current WEBanks context with whether its index is in the list. CopyFrom and Clone
 * duplicate the state, and WriteToXml and ReadFromXml store the mode as an integer and the indexes
 * as child elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;

using ReactiveUI;

using Avalonia.Collections;

using LSS;
using LSS.Data;
using LSS.Data.Controls;

using FenbeRa;
using FenbeRa.Xml;

public sealed class DemoBanksViewModel : ReactiveObject
{
    DemoBanksSelection selection;
    DemoSequence demo;
    /// <summary>
    /// Each method that replaces this list sorts it first, while CopyFrom adds to it in place in
    /// the source's order.
    /// </summary>
    AvaloniaList<int> bankIndexes = new AvaloniaList<int>();

    public DemoBanksViewModel() { }

    public DemoBanksViewModel(DemoSequence demo)
    {
        this.demo = demo;
    }

    public DemoSequence Demo
    {
        get => demo; set => demo = value;
    }

    public DemoBanksSelection Selection
    {
        get => selection; set
        {
            // An unchanged value returns here and raises nothing; SelectionReadonly and
            // UsedSelectableBanks read the same field, so they are notified as well.
            if (selection == value)
                return;

            selection = value;

            this.RaisePropertyChanged(nameof(Selection));
            this.RaisePropertyChanged(nameof(SelectionReadonly));
            this.RaisePropertyChanged(nameof(UsedSelectableBanks));
        }
    }

    /// <summary>
    /// Returns the same field as Selection but has no setter.
    /// </summary>
    public DemoBanksSelection SelectionReadonly
    {
        get => selection;
    }

    public bool UsedSelectableBanks => selection == DemoBanksSelection.SELECTED_BANKS;

    public IAvaloniaReadOnlyList<BankSelectionItem> AllBanks
    {
        get
        {
            // A new list is built on every read. For example, with 4 banks and bankIndexes {1, 3},
            // items 0 to 3 get the flags false, true, false, true.
            AvaloniaList<BankSelectionItem> res = new AvaloniaList<BankSelectionItem>();

            AvaloniaList<SceneBank> wbanks = ApplicationHost.GetInstance().Context.WEBanks.Banks;

            for (int i = 0; i < wbanks.Count; i++)
                res.Add(new BankSelectionItem(this, i, bankIndexes.Contains(i)));

            return res;
        }
    }

    public IAvaloniaReadOnlyList<int> BankIndexes => bankIndexes;

    public bool ContainsBankIndex(int bankIndex)
    {
        return bankIndexes.Contains(bankIndex);
    }

    public void ResetToDefaults()
    {
        // Writes the field directly, so no Selection notification is raised. The Demo reference is
        // dropped as well.
        selection = DemoBanksSelection.CURRENT_BANK;

        bankIndexes.Clear();

        Demo = null;
    }

    public DemoBanksViewModel Clone()
    {
        DemoBanksViewModel ds = new DemoBanksViewModel();

        ds.CopyFrom(this);

        return ds;
    }

    public void CopyFrom(DemoBanksViewModel otherDS)
    {
        // Going through the setter means selection notifications fire only when the mode actually
        // changes; Demo is shared by reference, not copied.
        Selection = otherDS.selection;

        bankIndexes.Clear();

        foreach (int bi in otherDS.bankIndexes)
            bankIndexes.Add(bi);

        Demo = otherDS.Demo;

        this.RaisePropertyChanged(nameof(BankIndexes));
        this.RaisePropertyChanged(nameof(AllBanks));
    }

    public void AddBankIndex(int index)
    {
        bankIndexes.Add(index);
        // The list is replaced rather than sorted in place, so a reference to the old BankIndexes
        // keeps the old contents. An index already present is kept twice.
        bankIndexes = new AvaloniaList<int>(bankIndexes.OrderBy(xx => xx).ToList());

        this.RaisePropertyChanged(nameof(BankIndexes));
        this.RaisePropertyChanged(nameof(AllBanks));
    }

    public void RemoveBankIndex(int index)
    {
        bankIndexes.Remove(index);
        bankIndexes = new AvaloniaList<int>(bankIndexes.OrderBy(xx => xx).ToList());

        this.RaisePropertyChanged(nameof(BankIndexes));
        this.RaisePropertyChanged(nameof(AllBanks));
    }

    /// <summary>
    /// Keeps the list in step with a bank list that lost the entry at index. Removing 2 from {0, 2,
    /// 3, 5} gives {0, 2, 4}: 2 is dropped, 3 becomes 2, and 5 becomes 4.
    /// </summary>
    public void RemoveBankAndReindex(int index)
    {
        List<int> ints = new List<int>();

        foreach (int i in bankIndexes)
        {
            if (i == index)
                continue;

            if (i > index)
                ints.Add(i - 1);
            else
                ints.Add(i);
        }

        bankIndexes = new AvaloniaList<int>(ints.OrderBy(xx => xx).ToList());

        this.RaisePropertyChanged(nameof(BankIndexes));
        this.RaisePropertyChanged(nameof(AllBanks));
    }

    public void SetBankIndexes(IEnumerable<int> inds)
    {
        // Duplicates in inds are kept.
        bankIndexes = new AvaloniaList<int>(inds.OrderBy(xx => xx).ToList());

        this.RaisePropertyChanged(nameof(BankIndexes));
        this.RaisePropertyChanged(nameof(AllBanks));
    }

    public void WriteToXml(XmlSaveFile save_file, XmlElement cur_elem)
    {
        // The mode is stored as the enum's integer value, and each index becomes its own BankIndex
        // child, in list order.
        int selection_value = (int)selection;

        XmlUtils.AppendElement(save_file.XmlDoc, cur_elem, "Selection", selection_value.ToString());

        XmlElement bank_inds_elem = save_file.XmlDoc.CreateElement("BankIndexes");

        foreach (int index in bankIndexes)
            XmlUtils.AppendElement(save_file.XmlDoc, bank_inds_elem, "BankIndex", index.ToString());

        cur_elem.AppendChild(bank_inds_elem);
    }

    public void ReadFromXml(XmlLoadFile file, XmlNode elem)
    {
        XmlNode cur_node;

        // Resetting first means any element missing from the file leaves its default: CURRENT_BANK
        // and no indexes. Demo is also left null, because it is not part of the XML.
        ResetToDefaults();

        foreach (XmlNode child_node in elem.ChildNodes)
        {
            cur_node = child_node;

            int value = (int)selection;

            // Child nodes that are neither Selection nor BankIndexes are ignored.
            if (XmlUtils.TryToLoadEnumAsInt(cur_node, "Selection", typeof(DemoBanksSelection), out value))
            {
                selection = (DemoBanksSelection)value;
                continue;
            }

            if (cur_node.Name == "BankIndexes")
            {
                foreach (XmlNode node in cur_node.ChildNodes)
                {
                    int i = 0;
                    // Only nodes that TryToLoadInt accepts, with bounds 0 and int.MaxValue, are
                    // added; the others are skipped.
                    if (XmlUtils.TryToLoadInt(node, "BankIndex", 0, int.MaxValue, ref i))
                    {
                        bankIndexes.Add(i);
                    }
                }
            }
        }

        // Sorting once after the loop turns indexes written in any order into an ascending list.
        bankIndexes = new AvaloniaList<int>(bankIndexes.OrderBy(xx => xx).ToList());
    }
}

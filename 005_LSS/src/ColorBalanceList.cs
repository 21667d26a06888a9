/*
 * Keeps an observable list of color balance presets whose first entry is the shared
 * ColorBalancePreset.None placeholder, which the constructor, Stop, CopyFrom and Load put back.
 * Every method that changes the list except Load raises a change notification for Items, so bound
 * views refresh. Save writes entries from index 1 on, and CopyFrom skips the placeholder when
 * duplicating, so None is never persisted or copied as a real preset.
 */
global using ColorBalanceSet = ColorBalanceList;
using System;
using System.Collections.Generic;
using System.Xml;
using Avalonia.Collections;
using LSS;
using ReactiveUI;
using FenbeRa.Xml;
using FenbeRa.SystemUtils.Plugins;

public class ColorBalanceList : ReactiveObject
{
    /// <summary>
    /// Backing store, exposed read-only through Items; index 0 holds None after any reset.
    /// </summary>
    protected AvaloniaList<ColorBalancePreset> colorBalances = new AvaloniaList<ColorBalancePreset>();

    public ColorBalanceList()
    {
        colorBalances.Add(ColorBalancePreset.None);
        this.RaisePropertyChanged(nameof(Items));
    }

    public IAvaloniaReadOnlyList<ColorBalancePreset> Items => colorBalances;

    public void Stop()
    {
        colorBalances.Clear();
        colorBalances.Add(ColorBalancePreset.None);
        this.RaisePropertyChanged(nameof(Items));
    }

    public ColorBalanceList Clone()
    {
        ColorBalanceList list = new ColorBalanceList();
        list.CopyFrom(this);
        return list;
    }

    /// <summary>
    /// Resets this list to the None placeholder, then appends the Duplicate of each non-placeholder
    /// preset of the other list, in order.
    /// </summary>
    public void CopyFrom(ColorBalanceList list)
    {
        ColorBalancePreset last = null;

        colorBalances.Clear();
        colorBalances.Add(ColorBalancePreset.None);

        foreach (ColorBalancePreset w in list.colorBalances)
        {
            last = w;

            if (last == ColorBalancePreset.None)
            {
                continue;
            }

            colorBalances.Add(last.Duplicate());
        }

        this.RaisePropertyChanged(nameof(Items));
    }

    public bool Contains(ColorBalancePreset w)
    {
        return colorBalances.Contains(w);
    }

    public int IndexOf(ColorBalancePreset w)
    {
        return colorBalances.IndexOf(w);
    }

    public void Add(ColorBalancePreset w)
    {
        colorBalances.Add(w);
        this.RaisePropertyChanged(nameof(Items));
    }

    public void Insert(int index, ColorBalancePreset w)
    {
        colorBalances.Insert(index, w);
        this.RaisePropertyChanged(nameof(Items));
    }

    public void RemoveAt(int index)
    {
        colorBalances.RemoveAt(index);
        this.RaisePropertyChanged(nameof(Items));
    }

    public void Remove(ColorBalancePreset w)
    {
        colorBalances.Remove(w);
        this.RaisePropertyChanged(nameof(Items));
    }

    public void Save(XmlSaveFile save, XmlElement e)
    {
        // Starts at 1 to skip the placeholder; each preset becomes its own ColorBalance child
        // element of e.
        for (int i = 1; i < colorBalances.Count; ++i)
        {
            ColorBalancePreset w = colorBalances[i];

            XmlElement e1 = save.XmlDoc.CreateElement("ColorBalance");
            w.SaveXml(save, e1);
            e.AppendChild(e1);
        }
    }

    public bool Load(XmlLoadFile load, XmlNode node)
    {
        XmlNode n = null;
        ColorBalancePreset new_w = null;

        // Children that are not ColorBalance elements, or whose LoadXml returns false, are
        // skipped, so the result is always true and a bad entry only drops that one preset.
        colorBalances.Clear();
        colorBalances.Add(ColorBalancePreset.None);

        foreach (XmlNode child in node.ChildNodes)
        {
            n = child;

            if (n.Name != "ColorBalance")
            {
                continue;
            }

            new_w = new ColorBalancePreset();

            if (!new_w.LoadXml(load, n))
            {
                continue;
            }

            colorBalances.Add(new_w);
        }

        return true;
    }

    // Names the ColorBalanceSet callers use (joined from src/ColorBalanceSet.cs).
    public void Deactivate() => Stop();
    public int IndexOfItem( ColorBalancePreset aPreset ) => IndexOf(aPreset);
    public void AddItem( ColorBalancePreset aPreset ) => Add(aPreset);
    public void RemoveItem( ColorBalancePreset aPreset ) => Remove(aPreset);
}

/*
 * Keeps the workspace's LED strips in an observable list and finds, adds and removes them by Id
 * rather than by position. AddStrip and InsertStrip give the next free Id to a strip whose Id is
 * -1 and return that Id; AddStripAction stores it so its InvExecute can remove the same strip.
 * Adding, inserting, removing and clearing raise a change notice for ContainsSomeLEDStrip. The set
 * is saved to XML, loaded back, copied between modules, and hashed into a fingerprint from its
 * binary form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LSS.LEDStrip;
using LSS.Macro;
using LSS.Music;
using LSS.SystemUtils;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Avalonia.Collections;

public sealed class StripCollection : ReactiveObject, IModule, ILedStripProvider
{
    AvaloniaList<LedStrip> strips = new AvaloniaList<LedStrip>();

    public string Name => "Strips";

    public AvaloniaList<LedStrip> LEDStrips
    {
        get
        {
            return this.strips;
        }
    }

    public bool ContainsSomeLEDStrip
    {
        get
        {
            return this.strips.Count != 0;
        }
    }

    /// <summary>
    /// Does a linear search and returns the first strip with this Id, or null when none matches;
    /// GetStripById gives the same result.
    /// </summary>
    public LedStrip? GetStrip(int id)
    {
        LedStrip ls = null;
        foreach(var l in this.strips)
        {
            if (l.Id == id)
            {
                ls = l;
                break;
            }
        }
        var LS = ls;
        if (LS != null)
            return LS;
        return null;
    }

    public int IndexOfStripId(int id)
    {
        for(var i = 0; i < this.strips.Count; i++)
        {
            var ls = this.strips[i];
            if (ls.Id == id)
                return i;
        }
        return -1;
    }

    public int AddStrip(LedStrip item)
    {
        // -1 marks an unassigned Id; any other value, even one already in use, is kept as given.
        if (item.Id == -1)
        {
            item.Id = NextStripId();
        }
        this.strips.Add(item);
        this.RaisePropertyChanged("ContainsSomeLEDStrip");
        return item.Id;
    }

    public int InsertStrip(int index, LedStrip item)
    {
        if (item.Id == -1)
        {
            item.Id = NextStripId();
        }
        this.strips.Insert(index, item);
        this.RaisePropertyChanged("ContainsSomeLEDStrip");
        return item.Id;
    }

    public void RemoveStrip(LedStrip item)
    {
        if (!this.strips.Contains(item))
            return;
        this.strips.Remove(item);
        this.RaisePropertyChanged("ContainsSomeLEDStrip");
    }

    /// <summary>
    /// Only the first strip with the Id is removed, and an unknown Id changes nothing.
    /// </summary>
    public void RemoveStripById(int id)
    {
        int index = -1;
        LedStrip strip = null;
        for (int i = 0; i < this.strips.Count; i++)
        {
            LedStrip s = this.strips[i];
            if (s.Id == id)
            {
                index = i;
                strip = s;
                break;
            }
        }
        if (strip == null)
            return;

        this.strips.RemoveAt(index);
        this.RaisePropertyChanged("ContainsSomeLEDStrip");
    }


    public void Init()
    {
    }
    public void CloseSoftware()
    {
    }

    public void Preclear()
    {
    }

    public void Clear()
    {
        this.strips.Clear();
        this.RaisePropertyChanged("ContainsSomeLEDStrip");
    }

    public LedStrip? GetStripById(int id)
    {
        LedStrip ls = null;
        foreach(var l in this.LEDStrips)
        {
            if (l.Id == id)
            {
                ls = l;
                break;
            }
        }
        var LS = ls;
        if (LS != null)
            return LS;
        return null;
    }

    public string ComputeFingerprint()
    {
        try
        {
            using (var ms = new System.IO.MemoryStream())
            {
                using (var writer = new System.IO.BinaryWriter(ms))
                {
                    SerializeStrips(writer);

                    var md5 = System.Security.Cryptography.MD5.Create();
                    // The MD5 of the serialized bytes is hashed again, and the 16-byte result
                    // becomes 32 uppercase hex characters once BitConverter's dashes are removed.
                    // Any exception yields an empty string instead.
                    var hash = md5.ComputeHash(md5.ComputeHash(ms.ToArray()));
                    var s = BitConverter.ToString(hash).Replace("-", "");
                    return s;
                }
            }
        }
        catch
        {
            return "";
        }
    }

    public int NextStripId()
    {
        // Starting at 0 means an empty list gives 1 and Ids at or below 0 never raise the result.
        // For Ids 3 and 7 it returns 8, so gaps are not reused.
        var maxId = 0;

        foreach(var ls in this.LEDStrips)
        {
            if (maxId < ls.Id)
                maxId = ls.Id;
        }

        return maxId + 1;
    }

    public string GenerateUniqueName()
    {
        var i = 0;
        var s = "";
        var strippnameValid=false;
        // Tries Strip 1, Strip 2 and so on, rescanning all names each time; with Strip 1 and Strip
        // 3 taken it returns Strip 2.
        do
        {
            strippnameValid = true;
            i++;
            s = "Strip " + i.ToString();

            foreach(var ls in this.LEDStrips)
            {
                if (ls.Name == s)
                {
                    strippnameValid = false;
                    break;
                }
            }

        } while (!strippnameValid);

        return s;
    }



    public void SerializeStrips(System.IO.BinaryWriter writer)
    {
        // The layout is the strip count, then for each strip its Id followed by its own binary
        // data, in list order, so reordering the strips changes the fingerprint.
        writer.Write(this.strips.Count);
        foreach (var strip in this.strips)
        {
            writer.Write(strip.Id);
            strip.WriteBinary(writer);
        }
    }

    public void Save(FenbeRa.Xml.XmlSaveFile f, System.Xml.XmlElement node)
    {
        foreach (var strip in this.strips)
        {
            var tmpnode = f.XmlDoc.CreateElement("LEDStrip");

            FenbeRa.Xml.XmlUtils.AppendAttribute(f.XmlDoc, tmpnode, "Type", strip.IsAnalog ? "AnalogStrip" : "DigitalStrip");

            strip.Save(f, tmpnode);
            node.AppendChild(tmpnode);
            // The ID attribute is added after strip.Save has written the element and the element
            // has been attached, so ID comes after Type and whatever strip.Save added.
            FenbeRa.Xml.XmlUtils.AppendAttribute(f.XmlDoc, tmpnode, "ID", strip.Id.ToString());
        }
    }

    public void Load(FenbeRa.Xml.XmlLoadFile f, System.Xml.XmlNode node)
    {
        this.Clear();

        foreach (System.Xml.XmlNode n in node.ChildNodes)
        {
            if (n.Name != "LEDStrip")
                continue;
            LedStrip strip;

            // A node without an ID attribute is skipped silently, while a non-numeric ID or an ID
            // of 0 is logged and skipped. A strip is kept only if its own Load succeeds, and it is
            // then rebuilt.
            var b = FenbeRa.Xml.XmlUtils.GetNodeAttribute(n, "ID", out var s);
            if (b)
            {
                var l = 0;
                if (!int.TryParse(s, out l) || l == 0)
                {
                    FenbeRa.SystemUtils.EZLogger.Error("Invalid strip ID: " + s);
                    continue;
                }

                strip = new LedStrip();
                strip.Id = l;
                if (strip.Load(f, n))
                {
                    this.strips.Add(strip);

                    strip.Rebuild();
                }
            }
        }
    }

    public void Copy(IModule module)
    {
        Clear();

        var other = module as StripCollection;
        // module is expected to be a StripCollection, and each strip is added as its CloneGroup
        // result rather than as the same object.
        foreach (var strip in other.strips)
        {
            this.strips.Add(strip.CloneGroup());
        }
    }
}

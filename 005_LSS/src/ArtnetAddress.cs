/*
 * Holds an Art-Net Net number and a Universe number that packs subnet and universe, as a
 * ReactiveUI object whose setters also notify the read-only, plus-one and summary properties
 * derived from them. Values come in through the constructors, CopyFrom or LoadXml. They go out as
 * the summary text, the packed int from ToCombinedValue, or two XML attributes written by SaveXml.
 * Equality compares both numbers, and the shared Unset instance marks a missing address with -1 in
 * each.
 */
using FenbeRa.Xml;
using ReactiveUI;
using System.Xml;

/// <summary>
/// Encapsulates an Art-Net Net/Subnet/Universe tuple, with methods to combine, serialize,
/// and miscellany.
/// </summary>
public sealed class ArtnetAddress : ReactiveObject
{
    public ArtnetAddress()
    {
        _Net = 0;
        _Universe = 0;
    }

    public ArtnetAddress(int net, int universe)
    {
        _Net = net;
        _Universe = universe;
    }

    //  Special "unset" value:
    public static ArtnetAddress Unset = new ArtnetAddress(-1, -1);

    public int Net
    {
        get
        {
            return _Net;
        }
        set
        {
            // RaiseAndSetIfChanged stores the value and notifies only on a real change, but the
            // derived properties below are notified on every set, because they read the backing
            // field and have no setter of their own.
            this.RaiseAndSetIfChanged(ref _Net, value);

            //  And also raise changed changes for Read-Only version...
            this.RaisePropertyChanged(nameof(NetReadonly));
            this.RaisePropertyChanged(nameof(AdvancedInfo));
        }
    }
    int _Net;

    public int Universe
    {
        get
        {
            return _Universe;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref _Universe, value);

            //  And also raise changed changes for Read-Only version...
            this.RaisePropertyChanged(nameof(UniverseReadonly));

            //  ...And UniversePlusOne...
            this.RaisePropertyChanged(nameof(UniversePlusOne));
            this.RaisePropertyChanged(nameof(AdvancedInfo));
        }
    }
    int _Universe;


    public int NetReadonly
    {
        get
        {
            return this._Net;
        }
    }

    public int UniverseReadonly
    {
        get
        {
            return this._Universe;
        }
    }

    public int UniversePlusOne
    {
        get
        {
            return this._Universe + 1;
        }
    }


    public string AdvancedInfo
    {
        get
        {
            // Any negative part, as in Unset, gives the placeholder text instead of a split.
            if (_Net < 0 || _Universe < 0)
                return "Art-Net not set";

            // Universe packs subnet in bits 4-7 and universe in bits 0-3: 0x35 (53) shows Subnet
            // 3, Univ 5; bits above 7 are left out of the display.
            byte subnet = (byte)((_Universe >> 4) & 0x0f);
            byte univ = (byte)(_Universe & 0x0f);

            return $"Net: {_Net}\t|\tSubnet: {subnet}\t|\tUniv: {univ}";
        }
    }


    /// <summary>
    /// Writes the fields directly, so unlike the setters no change notification is raised.
    /// </summary>
    public void ResetValues()
    {
        _Net = 0;
        _Universe = 0;
    }


    public ArtnetAddress Clone()
    {
        ArtnetAddress newObj = new ArtnetAddress();
        // CopyFrom goes through the setters, so the new object raises its own notifications while
        // taking both numbers.
        newObj.CopyFrom(this);

        return newObj;
    }

    public void CopyFrom(ArtnetAddress obj)
    {
        Net = obj.Net;
        Universe = obj.Universe;
    }


    /// <summary>
    /// Combine both Net and Universe into a single int, for ArtNet "Out" object
    /// Net/Subnet/Universe all combined.
    /// </summary>
    /// <returns></returns>
    public int ToCombinedValue()
    {
        // Net sits from bit 16 up and Universe below it, e.g. Net 1, Universe 0x35 gives 0x10035
        // (65589); a Universe above 0xFFFF would overlap the Net bits.
        return ((Net << 16) | Universe);
    }

    public static bool operator ==(ArtnetAddress? a, ArtnetAddress? b)
    {
        // Two nulls are equal and exactly one null is unequal, so comparing with null never reads
        // a property.
        if ((a is null) && (b is null))
            return true;

        if ((a is null) || (b is null))
            return false;

        return ((a.Net == b.Net) && (a.Universe == b.Universe));
    }

    public static bool operator !=(ArtnetAddress? a, ArtnetAddress? b)
    {
        return !(a == b);
    }


    public void SaveXml(XmlSaveFile xmlFile, XmlElement targElem)
    {
        FenbeRa.Xml.XmlUtils.AppendAttribute(xmlFile.XmlDoc, targElem, "Net", Net.ToString());
        FenbeRa.Xml.XmlUtils.AppendAttribute(xmlFile.XmlDoc, targElem, "Universe", Universe.ToString());
    }

    public void LoadXml(XmlLoadFile xmlFile, XmlNode targNode)
    {
        // The out arguments write the backing fields directly, so loading raises no change
        // notifications.
        XmlUtils.GetInt32Attribute(targNode, "Net", 0, 0xFFFF, out _Net);
        XmlUtils.GetInt32Attribute(targNode, "Universe", 0, 0xFFFF, out _Universe);
    }
}

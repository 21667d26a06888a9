/*
 * Identifies a mapping target by a kind plus one of a grid cell, an integer index or a strip path.
 * Every constructor first sets all four fields to their unset values, then assigns only the kind
 * and the one argument it takes. Equality compares Kind, Payload and Index but not StripPath. The
 * alias names in KeyKind and AddressKind give other callers' names for the same underlying values.
 */
global using StripRef = MappingKey;
using System;

using LSS.GUI.Mapping;

public struct MappingKey
{
    /// <summary>
    /// Holds both check results (OK and the Invalid values) and owner kinds in one enum; NotSet is
    /// first, so it is the zero value.
    /// </summary>
    public enum KeyKind 
    {
        NotSet,
        OK,
        InvalidUniverse,
        InvalidSubnet,
        InvalidStart,
        InvalidLength,
        InvalidRepeat,
        InvalidPort,
        // The owners of an output's colour mapping that the callers name; nothing saved fixes
        // their numbers, so they follow in plain order.
        Spi,
        Dmx,
        Ethernet,
        ArtNet,
        /// <summary>
        /// Aliases share the value of their target, so they compare equal and cannot appear as
        /// separate cases in one switch.
        /// </summary>
        DMX = Dmx,
        DmxItem = Dmx,
        STRIP = Ethernet,
        Output = Ethernet,
        EthernetStrip = Ethernet,
    }

    /// <summary>
    /// The other name set's names (StripRef.AddressKind) for the KeyKind values.
    /// </summary>
    public static class AddressKind
    {
        /// <summary>
        /// Several names fold onto one value: Show, ColorMapping and WELSSMapping are all Spi, and
        /// WESerial is Ethernet, not a kind of its own.
        /// </summary>
        public const KeyKind Show = KeyKind.Spi;
        public const KeyKind ColorMapping = KeyKind.Spi;
        public const KeyKind WELSSMapping = KeyKind.Spi;
        public const KeyKind DMXUnit = KeyKind.Dmx;
        public const KeyKind Dmx = KeyKind.Dmx;
        public const KeyKind DMX = KeyKind.Dmx;
        public const KeyKind EthUnit = KeyKind.Ethernet;
        public const KeyKind Ethernet = KeyKind.Ethernet;
        public const KeyKind Strip = KeyKind.Ethernet;
        public const KeyKind OutputStrip = KeyKind.Ethernet;
        public const KeyKind WEEthernet = KeyKind.Ethernet;
        public const KeyKind WESerial = KeyKind.Ethernet;
        public const KeyKind WEArtNet = KeyKind.ArtNet;
    }

    public KeyKind Kind;
    public GridCell Payload;
    public int Index;
    public ArtNetDevStripPath StripPath;

    // The names the callers of src/StripRef.cs (left out) use for Payload and StripPath.
    public GridCell Address { get => Payload; set => Payload = value; }
    public ArtNetDevStripPath PathMode { get => StripPath; set => StripPath = value; }

    /// <summary>
    /// default(MappingKey) and new array elements bypass this constructor: Kind is still NotSet,
    /// but Index is 0 rather than -1 and Payload is the default cell.
    /// </summary>
    public MappingKey()
    {
        Kind = KeyKind.NotSet;
        Payload = GridCell.CreateEmpty();
        Index = -1;
        StripPath = ArtNetDevStripPath.NotSet;
    }

    public MappingKey(KeyKind ev)
    {
        Kind = KeyKind.NotSet;
        Payload = GridCell.CreateEmpty();
        Index = -1;
        StripPath = ArtNetDevStripPath.NotSet;

        Kind = ev;
    }

    public MappingKey(KeyKind ev, GridCell aa)
    {
        Kind = KeyKind.NotSet;
        Payload = GridCell.CreateEmpty();
        Index = -1;
        StripPath = ArtNetDevStripPath.NotSet;

        Kind = ev;
        Payload = aa;
    }

    public MappingKey(KeyKind ev, int p)
    {
        Kind = KeyKind.NotSet;
        Payload = GridCell.CreateEmpty();
        Index = -1;
        StripPath = ArtNetDevStripPath.NotSet;

        Kind = ev;
        Index = p;
    }

    public MappingKey(KeyKind ev, ArtNetDevStripPath p)
    {
        Kind = KeyKind.NotSet;
        Payload = GridCell.CreateEmpty();
        Index = -1;
        StripPath = ArtNetDevStripPath.NotSet;

        Kind = ev;
        StripPath = p;
    }

    public static MappingKey CreateDefault()
    {
        return new MappingKey();
    }

    public void Reset()
    {
        // StripPath is left as it was.
        Kind = KeyKind.NotSet;
        Payload = GridCell.CreateEmpty();
        Index = -1;
    }

    public static bool operator == (MappingKey l, MappingKey r)
    {
        // Two keys differing only in StripPath compare equal.
        return l.Kind == r.Kind && l.Payload == r.Payload &&  l.Index == r.Index;
    }

    public static bool operator != (MappingKey l, MappingKey r)
    {
        return !(l == r);
    }
}

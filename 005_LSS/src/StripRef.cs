/*
 * Holds a Kind together with an Address, an Index or a PathMode. Each constructor first sets every
 * field to its unset value (Kind default, Address from StripAddress.ehn(), Index -1, PathMode
 * NotSet) and then overwrites only what it is given. Equality compares Kind, Address and Index,
 * and Reset restores those three, so PathMode takes no part in either.
 */
using LSS.GUI.Mapping;

#nullable disable

public partial struct StripRef
{
    public StripRef.AddressKind Kind;
    public StripAddress Address;
    public int Index;
    public ArtNetDevStripPath PathMode;

    /// <summary>
    /// Runs for new StripRef() and CreateDefault(), but not for default(StripRef) or new array
    /// elements, which keep Index 0 and a default Address.
    /// </summary>
    public StripRef()
    {
        this.Kind = default;
        this.Address = StripAddress.ehn();
        this.Index = -1;
        this.PathMode = ArtNetDevStripPath.NotSet;
    }

    public StripRef(StripRef.AddressKind kind)
    {
        this.Kind = default;
        this.Address = StripAddress.ehn();
        this.Index = -1;
        this.PathMode = ArtNetDevStripPath.NotSet;
        this.Kind = kind;
    }

    public StripRef(StripRef.AddressKind kind, StripAddress address)
    {
        this.Kind = default;
        this.Address = StripAddress.ehn();
        this.Index = -1;
        this.PathMode = ArtNetDevStripPath.NotSet;
        this.Kind = kind;
        this.Address = address;
    }

    public StripRef(StripRef.AddressKind kind, int index)
    {
        this.Kind = default;
        this.Address = StripAddress.ehn();
        this.Index = -1;
        this.PathMode = ArtNetDevStripPath.NotSet;
        this.Kind = kind;
        this.Index = index;
    }

    public StripRef(StripRef.AddressKind kind, ArtNetDevStripPath pathMode)
    {
        this.Kind = default;
        this.Address = StripAddress.ehn();
        this.Index = -1;
        this.PathMode = ArtNetDevStripPath.NotSet;
        this.Kind = kind;
        this.PathMode = pathMode;
    }

    public static StripRef CreateDefault() => new StripRef();

    public void Reset()
    {
        this.Kind = default;
        this.Address = StripAddress.ehn();
        this.Index = -1;
    }

    public static bool operator ==(StripRef a, StripRef b) => a.Kind == b.Kind && (a.Address == b.Address && a.Index == b.Index);

    public static bool operator !=(StripRef a, StripRef b) => !(a == b);
}

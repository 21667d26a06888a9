
/// <summary>
/// Identifies an element by a layer plus either a grid cell or a slot index; the unused part keeps
/// -1 or an empty cell. Equality compares all three fields, and Reset returns a key to the Empty
/// value.
/// </summary>
public struct ElementKey {
    public int layer   = -1;

    public GridCell target = GridCell.Empty();

    public int slot = -1;
    public ElementKey() {}
    public ElementKey(int layer, GridCell target) {
        this.layer = layer;
        this.target = target;
    }

    public ElementKey(int layer, int slot){
        this.layer = layer;
        this.slot = slot;
    }

    public static ElementKey Empty() {
        return new ElementKey();
    }

    public void Reset() {
        this.layer   = -1;
        this.target = GridCell.Empty();
        this.slot = -1;
    }

    public static bool operator == (ElementKey a, ElementKey b)
        => (a.layer == b.layer && a.target == b.target && a.slot == b.slot);

    public static bool operator != (ElementKey a, ElementKey b)
        => !(a == b);
                
}

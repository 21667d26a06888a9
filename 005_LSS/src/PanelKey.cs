/// <summary>
/// Wraps one integer ordinal in an immutable value type that is set once by the constructor.
/// </summary>
internal readonly struct PanelKey
{
    public readonly int Ordinal;

    public PanelKey(int ordinal)
    {
        Ordinal = ordinal;
    }
}

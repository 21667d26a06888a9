/*
 * Defines a channel option labelled "G" that is drawn in green, and makes GreenChannel an alias
 * for it across the whole project.
 */
global using GreenChannel = GreenItem;
public sealed class GreenItem : OptionalValue
{
    public override string Name => "G";
    public override string Title => "G";

    public override Avalonia.Media.IBrush ViewColor => Avalonia.Media.Brushes.Green;

    public override OptionalValue CreateCopy()
    {
        // Returns a fresh instance; no state is copied over.
        return new GreenItem();
    }
}

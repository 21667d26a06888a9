/*
 * Channel shown as "B" with a blue brush; CreateNew returns a fresh instance of the same type.
 */
using Avalonia.Media;

public sealed class BlueSceneType : Channel
{
    public override string Name => "B";
    public override string Title => "B";
    public override IBrush ViewColor => Brushes.Blue;
    public override Channel CreateNew()
    {
        return new BlueSceneType();
    }
}

/*
 * An OptionalValue whose name and title are both "B" and whose view colour is the blue brush;
 * CreateCopy returns a fresh instance because the class holds no state, and BlueSceneType is
 * another name for it.
 */
global using BlueSceneType = BlueSwatch;
using Avalonia.Media;

public sealed class BlueSwatch : OptionalValue
{
    public override string Name
    {
        get
        {
            return "B";
        }
    }
    public override string Title
    {
        get
        {
            return "B";
        }
    }
    public override IBrush ViewColor
    {
        get
        {
            return Brushes.Blue;
        }
    }

    public override OptionalValue CreateCopy()
    {
        return new BlueSwatch();
    }
}

/*
 * Defines red and green colour channels. Each has a one-letter name and title and a matching
 * brush, and CreateNew returns a fresh instance of the same channel type.
 */
using Avalonia.Media;

#region RedChannel

[ByteTag(1)]
public sealed class RedChannel : Channel
{
    public override string Name
    {
        get { return "R"; }
    }

    public override string Title
    {
        get { return "R"; }
    }

    public override IBrush ViewColor
    {
        get { return Brushes.Red; }
    }

    /// <summary>
    /// Returns a new RedChannel rather than this one, so each caller gets its own instance.
    /// </summary>
    public override Channel CreateNew()
    {
        return new RedChannel();
    }
}
#endregion

#region GreenChannel

[ByteTag(1)]
public sealed class GreenChannel : Channel
{
    public override string Name
    {
        get { return "G"; }
    }

    public override string Title
    {
        get { return "G"; }
    }

    public override IBrush ViewColor
    {
        get { return Brushes.Green; }
    }

    public override Channel CreateNew()
    {
        return new GreenChannel();
    }
}
#endregion

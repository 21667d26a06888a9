/// <summary>
/// Represents a singleton type with no further data.
/// </summary>
public sealed class ShowOffValues : Show
{
    /// <summary>
    /// The singleton instance.
    /// </summary>
    private static readonly ShowOffValues instance = new ShowOffValues();

    /// <summary>
    /// Constructor.
    /// </summary>
    private ShowOffValues()
    {
        // There is only ever one "Off" show because the constructor is private, so a reference
        // comparison identifies it.
        this.Name = "Off";
    }

    /// <summary>
    /// Retrieves the singleton instance.
    /// </summary>
    /// <returns>instance</returns>
    public static ShowOffValues GetInstance()
    {
        return instance;
    }
}

/// <summary>
/// A slot with its row and column, its bank and its scene.
/// </summary>
public struct StripSlot
{
    /// <summary>
    /// As a struct, every setter changes only the copy it is called on. A slot read from a
    /// collection or property must be stored back after changes.
    /// </summary>
    private int rowIndex;

    private int columnIndex;

    private SceneBank payload;

    private Scene source;

    /// <summary>
    /// The row index.
    /// </summary>
    public readonly int GetRowIndex()
    {
        // The readonly getters spare a defensive copy when they are called on a readonly instance.
        return rowIndex;
    }

    /// <summary>
    /// Set the row index.
    /// </summary>
    public void SetRowIndex(int value)
    {
        rowIndex = value;
    }

    /// <summary>
    /// The column index.
    /// </summary>
    public readonly int GetColumnIndex()
    {
        return columnIndex;
    }

    /// <summary>
    /// Set the column index.
    /// </summary>
    public void SetColumnIndex(int value)
    {
        columnIndex = value;
    }

    /// <summary>
    /// The bank of the slot.
    /// </summary>
    public readonly SceneBank GetPayload()
    {
        return payload;
    }

    /// <summary>
    /// Set the bank of the slot.
    /// </summary>
    public void SetPayload(SceneBank value)
    {
        payload = value;
    }

    /// <summary>
    /// The scene of the slot.
    /// </summary>
    public readonly Scene GetSource()
    {
        return source;
    }

    /// <summary>
    /// Set the scene of the slot.
    /// </summary>
    public void SetSource(Scene value)
    {
        source = value;
    }
}

namespace LSS.GUI
{
    /// <summary>
    /// None is 0, so an unset value reads as no history change.
    /// </summary>
    public enum HistoryChangeType
    {
        None = 0,
        Execute = 1,
        RemoveAndExecute = 2,
        Undo = 3,
        Redo = 4,
        Merge2Commands = 5,
        RemoveLastCommand = 6,

        // The names WindowContext reports an executed command by: inserted into the history, or
        // inserted after removing the last one.
        InsertCommand = Execute,
        InsertCommandAndRemoveLastCommand = RemoveAndExecute,
    }
}

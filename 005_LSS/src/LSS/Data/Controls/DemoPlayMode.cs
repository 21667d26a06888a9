namespace LSS.Data.Controls
{
    /// <summary>
    /// How an activated demo plays, in the order of the activate-demo editor's play mode list
    /// (Repeat, Play All, Play One), whose index is saved and set as the integer value.
    /// </summary>
    public enum DemoPlayMode
    {
        REPEAT = 0,
        PLAY_ALL = 1,
        PLAY_ONE = 2,
    }
}

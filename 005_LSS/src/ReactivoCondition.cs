namespace LSS.Data.Controls
{
    /// <summary>
    /// When a Reactivo trigger fires its command. The order is the condition list's in
    /// ReactivoEventUC ("Less than" 0 ... "Release" 4), whose selected index is cast to it, and the
    /// number a trigger saves; Any follows. The lower-case names are the MCP command's.
    /// </summary>
    public enum ReactivoCondition
    {
        Less,
        Equal,
        Greater,
        Press,
        Release,
        Any,
        less = Less,
        equal = Equal,
        greater = Greater,
        press = Press,
        release = Release,
    }
}

/// <summary>
/// Six action kinds with fixed int values; None is zero and is the default.
/// </summary>
public enum ActionKind
{
    None = 0,
    Control = 1,
    EditLibrary = 2,
    Select = 3,
    Edit = 4,
    BeforeEdit = 5,
}

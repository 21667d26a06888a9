namespace FenbeRa.SystemUtils;

/// <summary>
/// Receives the progress of a long operation and holds its data and how it ended.
/// </summary>
public interface IProgressReceiver
{
    void SetProgress(int progress);

    object[] GetData();

    bool EndStatus { get; set; }

    string EndMessage { get; set; }
}

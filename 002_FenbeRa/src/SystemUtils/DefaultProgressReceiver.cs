/*
 * Keeps the data array passed to its constructor and returns that same reference from GetData;
 * progress updates are ignored, and the end status and end message are stored as given.
 */
namespace FenbeRa.SystemUtils;
public class DefaultProgressReceiver : IProgressReceiver
{
    object[] _data;

    private bool _isError = false;
    private string _errorMessage = string.Empty;

    // Methods
    public DefaultProgressReceiver(object[] data)
    {
        _data = data;
    }

    public void SetProgress(int progress)
    {
    }

    public object[] GetData()
    {
        return _data;
    }

    public bool EndStatus { get => _isError; set => _isError = value; }
    public string EndMessage { get => _errorMessage; set => _errorMessage = value; }
}

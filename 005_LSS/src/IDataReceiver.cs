/// <summary>
/// Receives a ConfigurationSet passed to it by a caller.
/// </summary>
public interface IDataReceiver
{
	void Receive(ConfigurationSet configuration);
}

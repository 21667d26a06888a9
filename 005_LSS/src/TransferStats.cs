/// <summary>
/// Running counts of bytes received and sent.
/// </summary>
public sealed class TransferStats
{
	public long BytesIn;

	public long BytesOut;
}

/// <summary>
/// Supplies an integer code, a byte payload and a tick count.
/// </summary>
internal interface IDataSource
{
	int GetCode();

	byte[] GetData();

	long GetTicks();
}

/// <summary>
/// Abstract source that returns one byte per ReadByte call.
/// </summary>
internal abstract class ByteSource
{
	public abstract byte ReadByte();
}

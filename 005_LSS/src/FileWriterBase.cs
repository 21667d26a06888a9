/// <summary>
/// Writer contract. Pixel and buffer writes report success with a bool, while Flush returns
/// nothing.
/// </summary>
public interface FileWriterBase
{
    bool TrySetPixel(byte red, byte green, byte blue);

    bool TryWriteBuffer(byte[] buffer);

    void Flush();
}

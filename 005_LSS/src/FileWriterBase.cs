/*
 * Aliased as IPixelChecker: tests a colour or a buffer for a match, and flushes.
 */
global using IPixelChecker = FileWriterBase;
public interface FileWriterBase
{
    bool MatchesColor(byte red, byte green, byte blue);

    bool MatchesBuffer(byte[] buffer);

    void Flush();
}

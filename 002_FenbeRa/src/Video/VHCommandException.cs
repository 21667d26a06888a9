using System;

namespace FenbeRa.Video;

/// <summary>
/// A video command that cannot run, such as one naming no open video; the video thread records
/// its message as the command's result.
/// </summary>
public class VHCommandException : Exception
{
    public VHCommandException(string message) : base(message)
    {
    }
}

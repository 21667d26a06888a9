namespace FenbeRa.Performance.Memory
{
    /// <summary>
    /// A byte buffer handed out by MemoryPoolHandler.GetAndLockPool: Buffer is at least the size
    /// asked for, and UsedLength says how much of it the holder filled.
    /// </summary>
    public interface IMemoryPool
    {
        byte[] Buffer { get; set; }
        int Length { get; }
        int UsedLength { get; set; }
    }
}

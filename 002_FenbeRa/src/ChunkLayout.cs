/// <summary>
/// Rounds a size up to the next power of two and looks up fixed chunk values for it. For each
/// supported size, ChunkCount and ChunkSize are one eighth of the rounded size, every fractional
/// count is half of ChunkCount, and ExtraCount stays -1.
/// </summary>
internal sealed class ChunkLayout
{
    /// <summary>
    /// Every field starts at -1 and keeps that value when the rounded size matches no case below.
    /// </summary>
    public int ChunkCount = -1;
    public int ExtraCount = -1;
    public int ChunkSize = -1;
    public int HalfChunkCount = -1;
    public int QuarterChunkCount = -1;
    public int EighthChunkCount = -1;
    public int SixteenthChunkCount = -1;
    public int ThirtySecondChunkCount = -1;
    public ChunkLayout(int size)
    {
        int roundedSize = -1;
        double exponent = System.Math.Log((double)size, 2);
        // An exact power of two gives a whole exponent and is kept as is; for example, 1024 gives
        // exponent 10.
        if (exponent == (int)exponent)
        {
            roundedSize = size;
        }
        else
        {
            // Otherwise the size is rounded up: 600 gives an exponent of about 9.23, which becomes
            // 10, so the rounded size is 2 to the 10th, or 1024.
            roundedSize = (int)(exponent + 1);
            roundedSize = (int)System.Math.Pow(2, roundedSize);
        }

        // Only 512, 1024, 2048 and 4096 are handled; for example, a size of 100 rounds to 128 and
        // leaves every field at -1.
        switch (roundedSize)
        {
            case 512:
                ChunkCount = 64 ;
                ExtraCount = -1 ;
                ChunkSize = 64 ;
                HalfChunkCount = 32;
                QuarterChunkCount = 32 ;
                EighthChunkCount = 32 ;
                SixteenthChunkCount = 32 ;
                ThirtySecondChunkCount = 32;
                break;
            case 1024:
                ChunkCount = 128 ;
                ExtraCount = -1 ;
                ChunkSize = 128 ;
                HalfChunkCount = 64 ;
                QuarterChunkCount = 64 ;
                EighthChunkCount = 64 ;
                SixteenthChunkCount = 64 ;
                ThirtySecondChunkCount = 64 ;
                break;
            case 2048:
                ChunkCount = 256 ;
                ExtraCount = -1 ;
                ChunkSize = 256 ;
                HalfChunkCount = 128 ;
                QuarterChunkCount = 128 ;
                EighthChunkCount = 128 ;
                SixteenthChunkCount = 128 ;
                ThirtySecondChunkCount = 128 ;
                break;
            case 4096:
                ChunkCount = 512 ;
                ExtraCount = -1 ;
                ChunkSize = 512 ;
                HalfChunkCount = 256 ;
                QuarterChunkCount = 256 ;
                EighthChunkCount = 256 ;
                SixteenthChunkCount = 256 ;
                ThirtySecondChunkCount = 256 ;
                break;
        }        
    }
}

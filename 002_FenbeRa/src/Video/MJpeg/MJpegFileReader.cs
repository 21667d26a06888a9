/*
 * Reads frames from an AVI file that holds motion JPEG video. Open parses the RIFF structure once
 * to collect each frame's file offset, the frame rate and any audio chunk offsets, then keeps its
 * own shared-read FileStream for random access, and takes the frame size from decoding frame 0.
 * ReadFrame and ReadBitmap seek to a frame's offset and read up to its padded length, cut short at
 * the end of the file. ReadFrameAndLockToMemoryPool reads in the same way into a pooled buffer,
 * which the caller hands back through UnlockPool.
 */
using System;
using System.IO;
using FenbeRa.Mathematics;
using FenbeRa.SystemUtils;
using FenbeRa.Performance;
using FenbeRa.Performance.Memory;
using SkiaSharp;

namespace FenbeRa.Video.MJpeg
{
public class MJpegFileReader
{
    /// <summary>
    /// Static, so every reader instance shares one pool, and a buffer locked through one reader can
    /// be released through any reader's UnlockPool.
    /// </summary>
    private static readonly MemoryPoolHandler _MemoryPool = new MemoryPoolHandler();

    string mFileName = string.Empty;
    int mWidth = 0;
    int mHeight = 0;
    double mFrameRate = 0;
    FileStream? mFileReader = null;
    JPGFrameOffset[] mFrameOffsets;
    /// <summary>
    /// ReadFrame reuses this single buffer on every call, including the calls made by ReadBitmap,
    /// so each read overwrites the data returned by the previous one.
    /// </summary>
    ByteArray mTmpByteArray = new ByteArray();
    MJpegAudioReader mAudioReader = new MJpegAudioReader();

    public MJpegFileReader()
    {
    }

    public string FileName => mFileName;

    void SetFileName(string filename)
    {
       mFileName = filename;
    }
    
    public int NumOfFrames => mFrameOffsets.Length;

    public int Width => mWidth;
    
    void SetWidth(int width)
    {
        mWidth = width;
    }
    
    public int Height => mHeight;

    void SetHeight(int height)
    {
        mHeight = height;
    }

    public bool IsReady => mFileReader != null;

    public double FrameRate => mFrameRate;
    void SetFramerate(double frameRate)
    {
        mFrameRate = frameRate;
    }

    public MJpegAudioReader AudioReader => mAudioReader;
    
    public bool Open(string filename)
    {
        // Releases any stream left from an earlier Open. Close does nothing when no stream is
        // open.
        Close();
        RiffParser riff = new RiffParser();

        try
        {
            riff.OpenFile(filename);
            DecodeHeader header = new DecodeHeader(riff);

            // The container signature is checked before ProcessMainAVI runs, so files that are not
            // AVI fail before any frame scanning.
            if (RiffParser.FromFourCC(riff.FileRIFF) != APP.MjpegFileFOurcc_RIFF ||
                RiffParser.FromFourCC(riff.FileType) != APP.MjpegFileFourcc_TYPE)
            {
                throw new Exception(APP.MjpegFileErrorNotAvi);
            }

            header.ProcessMainAVI();

            mFrameOffsets = header.FrameOffsets.ToArray();

            if (mFrameOffsets.Length == 0)
            {
                throw new Exception(APP.MjpegFileErrorNotContainJpegObject);
            }

            SetFramerate(header.FrameRateDouble);

            //reset audio streaming
            AudioReader.Close();
            // The audio reader is closed on every Open and filled in only when the header found
            // audio chunks.
            if( header.AudioFrameOffsets.Count > 0 )
            {
                AudioReader.Filename = filename;
                AudioReader.AudioFrameOffsets = header.AudioFrameOffsets.ToArray();
                AudioReader.DWAudioRate = header.DWAudioRate;
                AudioReader.DWAudioSampleSize = header.DWAudioSampleSize;
            }
            
            // The parser is closed before the frame stream opens. The finally block closes it
            // again, which covers the paths that leave through an exception.
            riff.CloseFile();

            // The stream has to be assigned before ReadBitmap(0), because GetReadableLength
            // returns -1 while it is null, and the size probe would then fail.
            mFileReader = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            SetFileName(filename);
            //calc dimension of the captured frame:
            SKBitmap bitmap = ReadBitmap(0)!;

            // The null-forgiving operator only silences the compiler warning. Decode can still
            // produce null when frame 0 is unreadable, and that null is turned into an error here.
            if (bitmap == null)
            {
                throw new Exception(APP.MjpegFileErrorNotValid);
            }

            SetWidth(bitmap.Width);
            SetHeight(bitmap.Height);
            bitmap.Dispose();
        }
        catch (Exception excepcion)
        {
            // Every failure is logged with its filename, then Close clears the stream if one was
            // opened, and the method returns false.
            EZLogger.Error(APP.MjpegFileErrorDecoding + filename + ". " + excepcion.ToString());
            Close();
            return false;
        }
        finally
        {
            riff.CloseFile();
        }


        return true;
    }

    public void Close()
    {
        if (mFileReader == null)
        {
            return;
        }

        mFileReader.Close();
        mFileReader = null;
        SetFileName(string.Empty);
        SetFramerate(0);
        mFrameOffsets = null!;
    }

    public SKBitmap? ReadBitmap(int index)
    {
        ByteArray data = ReadFrame(index);

        // Null comes from a rejected index, a missing stream or a read that returned zero bytes.
        if (data == null || data.UsedLength == 0)
        {
            return null;
        }

        // Wraps the reused buffer without copying it. The length is limited to UsedLength because
        // Array can be larger than the frame.
        MemoryStream memStream = new MemoryStream(data.Array, 0, data.UsedLength);

        try
        {
            // Decode returns null for data it cannot decode. Any exception is logged and also ends
            // in null.
            return SKBitmap.Decode(memStream);
        }
        catch (Exception exception)
        {
            EZLogger.Error(exception.ToString());
        }

        return null;
    }

    public ByteArray ReadFrame(int index)
    {
        if (Arrays.IsInArrayRange(index, this.mFrameOffsets) == false)
        {
            return null;
        }

        JPGFrameOffset offset = this.mFrameOffsets[index];

        int length = GetReadableLength(offset);
        if (length < 0)
        {
            return null;
        }

        this.mFileReader.Seek(offset.FilePos, SeekOrigin.Begin);
        mTmpByteArray.Clear();
        mTmpByteArray.IncreaseMaxSize(length);
        // A single Read call can return fewer bytes than requested, so UsedLength records the
        // count actually read.
        mTmpByteArray.UsedLength=this.mFileReader.Read(mTmpByteArray.Array, 0, length);
        return mTmpByteArray;
    }

    private int GetReadableLength(JPGFrameOffset offset)
    {
        if (this.mFileReader == null || offset.FilePos < 0 || offset.PaddedLength < 0)
        {
            return -1;
        }

        // For example, with a file length of 1000, FilePos 900 and PaddedLength 200, available is
        // 100 and the method returns 100. An offset past the end of the file makes available
        // negative, which gives -1.
        long available = this.mFileReader.Length - offset.FilePos;
        if (available < 0)
        {
            return -1;
        }

        return (int)Math.Min((long)offset.PaddedLength, available);
    }

    public IMemoryPool ReadFrameAndLockToMemoryPool( int index )
    {
        if (Arrays.IsInArrayRange(index, this.mFrameOffsets) == false)
        {
            return null;
        }

        JPGFrameOffset offset = this.mFrameOffsets[index];

        int length = GetReadableLength(offset);
        if (length < 0)
        {
            return null;
        }

        this.mFileReader.Seek(offset.FilePos, SeekOrigin.Begin);
        // The pool stays locked until it is passed to UnlockPool. Its UsedLength holds the byte
        // count actually read, as in ReadFrame.
        IMemoryPool mp = _MemoryPool.GetAndLockPool(length);
        mp.UsedLength = this.mFileReader.Read(mp.Buffer, 0, length);
        return mp;
    }

    public void UnlockPool(IMemoryPool p)
    {
        _MemoryPool.UnlockPool(p);
    }
}
}

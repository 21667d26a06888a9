/*
 * Holds one audio frame's position in a file and its padded length as two plain integer
 * properties, with no checks on either.
 */
namespace FenbeRa.Video.MJpeg;

public class AudioFrameOffset
{
    private int mFilePos;
    private int mPaddedLength;

    public AudioFrameOffset()
    {

    }

    public int FilePos
    {
        get
        {
            return mFilePos;
        }
        set
        {
            mFilePos = value;
        }
    }

    public int PaddedLength
    {
        get
        {
            return mPaddedLength;
        }
        set
        {
            mPaddedLength = value;
        }
    }

    /// <summary>
    /// Debug text ending with a newline.
    /// </summary>
    public override string ToString()
    {
        return FilePos.ToString() + " paddedLength:" + PaddedLength.ToString() + Environment.NewLine;
    }

}

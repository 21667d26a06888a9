using System.Drawing;
using FenbeRa.LEDNET3.FrameConstruct;
using FenbeRa.LEDNET3.VisualRepresentation;

namespace FenbeRa.LEDNET3.LNTFiles
{
    /// <summary>
    /// What LNTFileUtils.TryToOpenFile hands back for an '.ln2' or '.lnt' file: frames read one
    /// after another, a jump to a frame, and what the file describes besides the frames.
    /// </summary>
    public interface ILNTFileReader
    {
        string LastError { get; }
        int NumOfFrames { get; }
        int FPS { get; }
        int CurrentFrameToRead { get; }
        Bitmap PreviewBitmap { get; }
        bool Init(string filename);
        RGBWFrame GetNextFrame();
        bool GotoFrame(int frameIndex);
        VREthernet GetVisualRep();
        void Close();
    }
}

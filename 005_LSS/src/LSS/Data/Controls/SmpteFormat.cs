global using SmpteType = LSS.Data.Controls.SmpteFormat;

namespace LSS.Data.Controls
{
    /// <summary>
    /// Frame rate of an MTC time. The first four values are the rate bits of the MTC quarter-frame
    /// message (piece 7, bits 1-2), which the MIDI input casts straight to this type: 0 = 24 fps,
    /// 1 = 25 fps, 2 = 30 fps drop-frame, 3 = 30 fps. MSeconds (frame holds milliseconds) and
    /// Notset (the raw millisecond field is used) follow, in the plain order; they are saved as
    /// their integer value.
    /// </summary>
    public enum SmpteFormat
    {
        MTC_FPS_24 = 0,
        MTC_FPS_25 = 1,
        MTC_FPS_30_Drop = 2,
        MTC_FPS_30 = 3,
        MSeconds = 4,
        Notset = 5,
    }
}

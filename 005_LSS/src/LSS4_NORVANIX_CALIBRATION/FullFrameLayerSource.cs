global using FullFrameLayerSource = LSS4_NORVANIX_CALIBRATION.FullFrameLayerSource;
using Avalonia;

namespace LSS4_NORVANIX_CALIBRATION
{
    public sealed class FullFrameLayerSource : IHasRect
    {
        public Rect Rect => new Rect(0, 0, 1, 1);
    }
}

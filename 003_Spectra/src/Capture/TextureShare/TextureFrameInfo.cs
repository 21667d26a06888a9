/*
 * Carries per-frame source telemetry: frame number, three FPS figures, size, producer timestamps,
 * phase lock and status. A chain of constructor overloads lets callers give only what they know.
 * The shorter overloads copy one FPS value into the missing FPS slots and infer the provenance
 * enums from the status. The full constructor then normalizes the provenance so it can never claim
 * a source for an FPS or frame number that is absent.
 */
namespace Spectra.Capture.TextureShare
{
    /// <summary>
    /// Source telemetry for the texture delivered through <see cref="ITextureReceiver.TextureReceived"/>
    /// and for the reusable bytes returned by <see cref="ITextureReader.GetPixelBytes"/>.
    /// </summary>
    public readonly struct TextureFrameInfo
    {
        /// <summary>
        /// The shortest overload treats sourceFps as the nominal, raw and reported rate. It marks
        /// both the FPS origin and the frame number as native only when status is Available and the
        /// value is present.
        /// </summary>
        public TextureFrameInfo(
            long sourceFrameNumber,
            double sourceFps,
            int sourceWidth,
            int sourceHeight,
            long capturedTimestamp,
            long presentationStartTimestamp,
            long presentationEndTimestamp,
            bool isPhaseLocked,
            TextureFrameStatus status)
            : this(
                sourceFrameNumber,
                sourceFps,
                sourceFps,
                sourceFps,
                InferSourceFpsOrigin(sourceFps, status),
                sourceWidth,
                sourceHeight,
                capturedTimestamp,
                presentationStartTimestamp,
                presentationEndTimestamp,
                isPhaseLocked,
                InferFrameNumberSource(sourceFrameNumber, status),
                status)
        {
        }

        /// <summary>
        /// Here the caller states where the frame number came from, but the FPS origin is still
        /// inferred from status and sourceFps.
        /// </summary>
        public TextureFrameInfo(
            long sourceFrameNumber,
            double sourceFps,
            int sourceWidth,
            int sourceHeight,
            long capturedTimestamp,
            long presentationStartTimestamp,
            long presentationEndTimestamp,
            bool isPhaseLocked,
            TextureFrameNumberSource frameNumberSource,
            TextureFrameStatus status)
            : this(
                sourceFrameNumber,
                sourceFps,
                sourceFps,
                sourceFps,
                InferSourceFpsOrigin(sourceFps, status),
                sourceWidth,
                sourceHeight,
                capturedTimestamp,
                presentationStartTimestamp,
                presentationEndTimestamp,
                isPhaseLocked,
                frameNumberSource,
                status)
        {
        }

        /// <summary>
        /// No separate measured rate is given here, so sourceFps is also used as rawSourceFps and
        /// is clamped to 0 if it is not positive.
        /// </summary>
        public TextureFrameInfo(
            long sourceFrameNumber,
            double sourceFps,
            double reportedSourceFps,
            TextureSourceFpsOrigin sourceFpsOrigin,
            int sourceWidth,
            int sourceHeight,
            long capturedTimestamp,
            long presentationStartTimestamp,
            long presentationEndTimestamp,
            bool isPhaseLocked,
            TextureFrameNumberSource frameNumberSource,
            TextureFrameStatus status)
            : this(
                sourceFrameNumber,
                sourceFps,
                sourceFps,
                reportedSourceFps,
                sourceFpsOrigin,
                sourceWidth,
                sourceHeight,
                capturedTimestamp,
                presentationStartTimestamp,
                presentationEndTimestamp,
                isPhaseLocked,
                frameNumberSource,
                status)
        {
        }

        public TextureFrameInfo(
            long sourceFrameNumber,
            double sourceFps,
            double rawSourceFps,
            double reportedSourceFps,
            TextureSourceFpsOrigin sourceFpsOrigin,
            int sourceWidth,
            int sourceHeight,
            long capturedTimestamp,
            long presentationStartTimestamp,
            long presentationEndTimestamp,
            bool isPhaseLocked,
            TextureFrameNumberSource frameNumberSource,
            TextureFrameStatus status)
        {
            SourceFrameNumber = sourceFrameNumber;
            SourceFps = sourceFps;
            // Zero, negative and NaN all fail the comparison and become 0. SourceFps and
            // ReportedSourceFps are stored unchanged.
            RawSourceFps = rawSourceFps > 0 ? rawSourceFps : 0;
            ReportedSourceFps = reportedSourceFps;
            // The origin is tied to SourceFps rather than to the raw or reported rate. For
            // example, sourceFps 0 with NativeTelemetry stores Unavailable.
            SourceFpsOrigin = sourceFps > 0 ? sourceFpsOrigin : TextureSourceFpsOrigin.Unavailable;
            SourceWidth = sourceWidth;
            SourceHeight = sourceHeight;
            CapturedTimestamp = capturedTimestamp;
            PresentationStartTimestamp = presentationStartTimestamp;
            PresentationEndTimestamp = presentationEndTimestamp;
            IsPhaseLocked = isPhaseLocked;
            // A negative frame number, such as the -1 used by Unavailable, always forces the
            // Unavailable source, whatever the caller passed. Unlike the inference helper, this
            // check ignores status.
            FrameNumberSource = sourceFrameNumber >= 0
                ? frameNumberSource
                : TextureFrameNumberSource.Unavailable;
            Status = status;
        }

        public long SourceFrameNumber { get; }

        public TextureFrameNumberSource FrameNumberSource { get; }

        /// <summary>
        /// Nominal producer FPS.
        /// </summary>
        public double SourceFps { get; }

        /// <summary>
        /// Measured source cadence; 0 when no positive cadence was supplied.
        /// </summary>
        public double RawSourceFps { get; }

        /// <summary>
        /// Effective source cadence recommended for display.
        /// </summary>
        public double ReportedSourceFps { get; }

        /// <summary>
        /// Identifies which timing signal supplied SourceFps.
        /// </summary>
        public TextureSourceFpsOrigin SourceFpsOrigin { get; }

        public int SourceWidth { get; }

        public int SourceHeight { get; }

        /// <summary>
        /// Producer capture timestamp.
        /// </summary>
        public long CapturedTimestamp { get; }

        /// <summary>
        /// Producer or transport presentation start timestamp.
        /// </summary>
        public long PresentationStartTimestamp { get; }

        /// <summary>
        /// Producer or transport presentation end timestamp.
        /// </summary>
        public long PresentationEndTimestamp { get; }

        public bool IsPhaseLocked { get; }

        public TextureFrameStatus Status { get; }

        /// <summary>
        /// Creates an explicit placeholder for failed initialization or dead sources.
        /// </summary>
        public static TextureFrameInfo Unavailable(TextureFrameStatus status)
        {
            // The frame number is -1, and every FPS figure, size and timestamp is 0. The caller's
            // status is kept, so consumers can tell why no frame exists.
            return new TextureFrameInfo(
                -1,
                0,
                0,
                TextureSourceFpsOrigin.Unavailable,
                0,
                0,
                0,
                0,
                0,
                false,
                TextureFrameNumberSource.Unavailable,
                status);
        }

        /// <summary>
        /// Used only by the shortest overload. Both an Available status and a non-negative number
        /// are needed before the number is labeled native.
        /// </summary>
        private static TextureFrameNumberSource InferFrameNumberSource(
            long sourceFrameNumber,
            TextureFrameStatus status)
        {
            return status == TextureFrameStatus.Available && sourceFrameNumber >= 0
                ? TextureFrameNumberSource.NativeSource
                : TextureFrameNumberSource.Unavailable;
        }

        /// <summary>
        /// Shared by the overloads that take no explicit origin. A positive rate under any status
        /// other than Available is still labeled Unavailable.
        /// </summary>
        private static TextureSourceFpsOrigin InferSourceFpsOrigin(double sourceFps, TextureFrameStatus status)
        {
            return status == TextureFrameStatus.Available && sourceFps > 0
                ? TextureSourceFpsOrigin.NativeTelemetry
                : TextureSourceFpsOrigin.Unavailable;
        }
    }
}

/*
 * Turns an MJpeg video file into frames for scene rendering. Setting FilePath, Load or Copy opens
 * the file through ConnectToVideoFile, which always calls Clear first, and sets the start and end
 * frame range. PrepareForRender maps the normalized play time to a frame inside that range and
 * decodes it with a per-thread TurboJpeg decompressor into a pooled ARGB buffer. For realtime,
 * non-inverted output it also decodes the frame at the preview position, and it packs both buffers
 * into an MjpegRenderItem. RenderPreview reuses PrepareForRender and draws the resulting bitmap,
 * while Save and Load persist the path, preview time and frame bounds.
 */
global using IGMjpeg = LSS.Data.Scenes.VideoScenes.ImageGenerators.MjpegImageGenerator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Avalonia;
using Avalonia.Media;
using Kaponata.TurboJpeg;
using FenbeRa.Mathematics;
using FenbeRa.Performance.Memory;
using FenbeRa.SystemUtils;
using FenbeRa.Video.MJpeg;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;
using File = System.IO.File;

namespace LSS.Data.Scenes.VideoScenes.ImageGenerators
{
    /// <summary>
    /// A Image generator based on MJpeg (Motion Jpeg) video files
    /// </summary>
    public sealed class MjpegImageGenerator : TimedSceneElement
    {
        #region TimedSceneElement implementation

        /// <summary>
        /// Same text as the global alias declared at the top of the file.
        /// </summary>
        public override string TypeName => "IGMjpeg";
        public override string DisplayName => "Video (MJpeg)";

        public override bool IsReadyToRendering => true;
        public override bool IsClearColorRequired => false;

        public string Filename => _filePath;

        /// <summary>
        /// file path to the video file.
        /// If set, the video is initialized properly.
        /// </summary>
        public string FilePath
        {
            get => _filePath;
            set
            {
                // The incoming path is made relative to the workspace directory when possible and
                // then passed through PreparePathOSDependingPath before use.
                string val = value.ToRelativePathIfCan(ApplicationController.GetInstance().Context.Paths.WorkspaceDirectoryPath);
                FileUtils.PreparePathOSDependingPath(ref val);

                if (_filePath == value)
                    return;

                // ConnectToVideoFile closes any previous video and clears the stored path and
                // range first, so a failed open leaves the element with an empty path.
                if (ConnectToVideoFile(val, true))
                    _filePath = val;
                else
                    _filePath = "";
                // Overwrites the start frame of 1 that ConnectToVideoFile chose with 0, and sets
                // the end to the frame count, which is 0 when nothing opened.
                _startFrame = 0;
                _endFrame = TotalVideoFrames;
                // Every property derived from the video or the frame range is notified, because
                // all of them may change with the file.
                this.RaisePropertyChanged(nameof(FilePath));
                this.RaisePropertyChanged(nameof(DurationMs));
                this.RaisePropertyChanged(nameof(DurationStr));
                this.RaisePropertyChanged(nameof(Duration));

                this.RaisePropertyChanged(nameof(OriginalSize));
                this.RaisePropertyChanged(nameof(StartFrame));
                this.RaisePropertyChanged(nameof(StartFrameReadonly));
                this.RaisePropertyChanged(nameof(EndFrame));
                this.RaisePropertyChanged(nameof(EndFrameReadonly));
                this.RaisePropertyChanged(nameof(FPS));
                this.RaisePropertyChanged(nameof(TotalVideoFrames));
                this.RaisePropertyChanged(nameof(PreviewTime));
                this.RaisePropertyChanged(nameof(PreviewTimeMs));
                this.RaisePropertyChanged(nameof(PreviewTimePerc));
            }
        }

        /// <summary>
        /// A path, that is relative, if possible. (Relative to the LSS workspace directory).
        /// </summary>
        public string DisplayPath
        {
            get
            {
                if (String.IsNullOrEmpty(_filePath))
                    return "";

                // Rooted paths show only the file name; relative paths are shown as stored.
                return Path.IsPathRooted(_filePath) ? Path.GetFileName(_filePath) : _filePath;
            }
        }

        /// <summary>
        /// full path to the video file
        /// </summary>
        public string FullPath
        {
            get
            {
                if (String.IsNullOrEmpty(_filePath))
                    return "";

                // The stored path may be relative, so it is resolved against the workspace
                // directory.
                string fname = _filePath.ToFullPath(ApplicationController.GetInstance().Context.Paths.WorkspaceDirectoryPath);

                return fname;
            }
        }

        public override long DurationMs
        {
            get
            {
                long ms = 0;
                if (_video.IsReady)
                {
                    if (_video.FrameRate > 0)
                    {
                        // Clip length in frames divided by the frame rate; e.g. start 1, end 251
                        // gives VideoDuration 250, and at 25 fps that is 10000 ms. It is 0 when
                        // the reader is not ready or the rate is not positive.
                        ms = (long)((VideoDuration / (double)_video.FrameRate) * 1000);
                    }
                }
                return ms;
            }
            // Ignored: the duration is always derived from the frame range and frame rate.
            set
            {
            }
        }


        public override PixelSize OriginalSize
        {
            get
            {
                // Falls back to 1x1, so callers never get a zero size from this getter.
                PixelSize res = new PixelSize(1, 1);

                if (IsValid)
                {
                    res = new PixelSize(_video.Width, _video.Height);
                }

                return res;
            }
        }


        /// <summary>
        /// preview time for editing
        /// </summary>
        public override PositionValue PreviewTime
        {
            get => _previewTime;
            set
            {
                if (_previewTime == value)
                    return;

                _previewTime = value;
                this.RaisePropertyChanged(nameof(PreviewTime));
                this.RaisePropertyChanged(nameof(PreviewTimeMs));
                this.RaisePropertyChanged(nameof(PreviewTimePerc));
            }
        }

        /// <summary>
        /// Microseconds scaled to a percentage of one million; e.g. 250000 gives 25.
        /// </summary>
        public int PreviewTimePerc => (int)(((PreviewTime.Microseconds * 100) / MathUtils.Million));

        /// <summary>
        /// preview time in ms for GUI
        /// </summary>
        public override long PreviewTimeMs
        {
            get
            {
                if (!_video.IsReady)
                    return 0;

                long previewTimeMs = 0;

                if (_video.FrameRate > 0)
                {

                    // Scales the clip length in milliseconds by the preview position converted to
                    // float.
                    previewTimeMs = (long)((1000d * (VideoDuration / _video.FrameRate) * (float)_previewTime));
                }

                return previewTimeMs;
            }
        }

        /// <summary>
        /// starting video frame
        /// </summary>
        public int StartFrame
        {
            get => _startFrame;
            set
            {
                if (_startFrame == value)
                    return;
                _startFrame = value;
                this.RaisePropertyChanged(nameof(StartFrame));
                this.RaisePropertyChanged(nameof(StartFrameReadonly));
            }
        }

        /// <summary>
        /// ending video frame
        /// </summary>
        public int EndFrame
        {
            get => _endFrame;
            set
            {
                if (_endFrame == value)
                    return;
                _endFrame = value;
                this.RaisePropertyChanged(nameof(EndFrame));
                this.RaisePropertyChanged(nameof(EndFrameReadonly));
            }
        }

        /// <summary>
        /// starting video frame (Readonly)
        /// </summary>
        public int StartFrameReadonly => _startFrame;

        /// <summary>
        /// ending video frame (Readonly)
        /// </summary>
        public int EndFrameReadonly => _endFrame;

        public double FPS => _video.FrameRate;

        public int TotalVideoFrames
        {
            get
            {
                if (!_video.IsReady)
                    return 0;
                // Frame count of the whole file, independent of the start and end range.
                int totalFrames = _video.NumOfFrames;

                return totalFrames;
            }
        }

        /// <summary>
        /// checks if the object is valid for work
        /// </summary>
        public bool IsValid => _video.IsReady && _video.NumOfFrames != 0;


        public bool IsOpened => _video.IsReady;

        public MJpegFileReader VideoReader => _video;


        #endregion



        #region internal
        /// <summary>
        /// May hold a path relative to the workspace directory; empty means no video.
        /// </summary>
        string _filePath = "";
        PositionValue _previewTime;
        /// <summary>
        /// Start and end frames as stored; after a successful open or load, they lie within 1 to
        /// the file's frame count, and PrepareForRender subtracts 1 to get a zero-based index.
        /// </summary>
        int _startFrame;
        int _endFrame;

        MJpegFileReader _video = new MJpegFileReader();
        /// <summary>
        /// trackAllValues is true so Dispose can enumerate the decompressor created on every
        /// thread.
        /// </summary>
        readonly ThreadLocal<TJDecompressor> _turboJpeg = new ThreadLocal<TJDecompressor>(() => new TJDecompressor(), true);

        /// <summary>
        /// Supplies the buffers for decoded ARGB frames; it is handed to each render item together
        /// with the buffers.
        /// </summary>
        MemoryPoolHandler _memPoolHandler = new MemoryPoolHandler();

        #endregion

        #region Options

        /// <summary>
        /// Collect all required files for video uploading
        /// </summary>
        public override List<string> GetDependencyNames()
        {
            // The stored path, which may be relative or empty.
            List<string> res = new List<string>();
            res.Add(_filePath);
            return res;
        }
        #endregion

        #region private - internall

        /// <summary>
        /// Because Clear runs first and zeroes the range, a true setupMinMaxFrames always yields
        /// start 1 and end equal to the file's frame count.
        /// </summary>
        bool ConnectToVideoFile(string path, bool setupMinMaxFrames)
        {
            Clear();

            if (String.IsNullOrEmpty(path))
                return false;

            string fullPath = path.ToFullPath(ApplicationController.GetInstance().Context.Paths.WorkspaceDirectoryPath);

            if (!_video.Open(fullPath))
                return false;

            _filePath = path;


            if (setupMinMaxFrames)
            {
                if (_startFrame == 0)
                    _startFrame = 1;
                if (_endFrame == 0)
                {
                    _endFrame = _video.NumOfFrames;
                }
            }

            return true;
        }

        public override void PrepareForRender(ref List<ExtensionBase> images, CanvasState play, byte alpha, bool forRealtime)
        {
            if (!IsValid)
                return;

            // Frame offset from the play position. For example, normalized time 0.5 with
            // DurationMs 10000 at 25 fps gives 125.
            int frame = (int)(play.NormalizedCalcTime * DurationMs / 1000d * _video.FrameRate);
            // Wraps the offset within the clip and converts it to a zero-based index. With start 1
            // and VideoDuration 250, offset 125 gives 125, and offset 250 wraps to 0, the start
            // frame.
            frame = _startFrame + frame % (VideoDuration) - 1;

            // PutToRange is applied with the bounds of the file's frame indexes;
            // ReadAndUncompressVideoFrame also rejects out-of-range indexes.
            frame.PutToRange(0, TotalVideoFrames - 1);

            int originalWidth = 0;
            int originalHeight = 0;
            IMemoryPool poolImage;

            // If the frame cannot be read, no render item is added.
            if (!ReadAndUncompressVideoFrame(out poolImage, out originalWidth, out originalHeight, frame))
                return;

            // By default the "original" image is the same decoded buffer as the played frame.
            var memPoolOriginalImage = poolImage;
            var originalImageWidth = originalWidth;
            var originalImageHeight = originalHeight;


            // For realtime output that is not inverted, the "original" image is replaced by the
            // frame at the editing preview position.
            if (forRealtime && !play.Setup.IsInverted)
            {
                // Scales VideoDuration - 1 by the preview position, then wraps and offsets it like
                // the play frame.
                frame = (int)(_previewTime.MillionthParts * (VideoDuration - 1));

                frame = _startFrame + frame % (VideoDuration) - 1;
                frame.PutToRange(0, TotalVideoFrames - 1);

                if (!ReadAndUncompressVideoFrame(out memPoolOriginalImage, out originalImageWidth,
                        out originalImageHeight,
                        frame))
                    return;
            }

            // The render item gets the result of Clone instead of the play state's own repetition
            // object.
            ColorAdjustment repetition = play.Repetition.Clone();

            // Carries both decoded buffers, their pool handler, and the timing and size data
            // needed to use them later.
            MjpegRenderItem img = new MjpegRenderItem(
                this,
                play.SceneId,
                repetition,
                play.NormalizedCalcTime,
                alpha,
                play.CrcRepetition,
                play.CrcPlayCount,
                play.CrcPreCalcId,
                play.Setup.Bounds,
                play.Setup.IsInverted,
                _memPoolHandler,
                poolImage,
                memPoolOriginalImage,
                DurationMs,
                originalWidth,
                originalHeight,
                originalImageWidth,
                originalImageHeight,
                _startFrame,
                _video.FrameRate,
                TotalVideoFrames,
                VideoDuration,
                _video.Width,
                _video.Height);

            images.Add(img);
        }

        public override void RenderPreview(SKCanvas canvas, PositionValue time, ColorAdjustment repetition, SKRect destinationRect,
            byte alpha)
        {
            if (!IsValid)
                return;

            // Builds a minimal play state, not inverted, whose normalized time is the requested
            // time over the clip duration.
            CanvasState play = new CanvasState();
            play.Setup = new RenderState2();
            play.Setup.IsInverted = false;
            play.NormalizedCalcTime = (double)(time.Milliseconds) / (double)DurationMs;
            play.Repetition = repetition;

            using SKPaint paint = new SKPaint();

            List<ExtensionBase> images = new List<ExtensionBase>();
            // Realtime is true, so the preview-position frame is decoded as well.
            PrepareForRender(ref images, play, 255, true);

            // Reads back the single item PrepareForRender added and takes the bitmap from its
            // first blend sample.
            ExtensionBase img = images[0];

            LedStripSet cl = null;
            List<BlendSample> pixs = new List<BlendSample>();
            img.ReadItems(ref cl, ref pixs);

            SKBitmap bmp = pixs[0].ShaderImage;

            // White with the given alpha, so the bitmap is drawn with that opacity.
            paint.Color = new SKColor(255, 255, 255, alpha);
            paint.Style = SKPaintStyle.Fill;

            // Draws at the origin after translating, scaling the bitmap to the destination size.
            // ResetMatrix then clears the whole canvas transform, not only this translation.
            canvas.Translate(destinationRect.Left, destinationRect.Top);
            canvas.DrawBitmap(bmp, new SKRect(0, 0, destinationRect.Width, destinationRect.Height), paint);
            canvas.ResetMatrix();
        }

        public override void Clear()
        {
            // Preview time is left unchanged; only the reader, path and frame range are reset.
            _video.Close();
            _filePath = "";
            _startFrame = 0;
            _endFrame = 0;
        }

        public override void Dispose()
        {
            {
                // Each thread's decompressor is disposed before the ThreadLocal container itself.
                TJDecompressor turboJpeg = null;
                foreach (TJDecompressor tj in _turboJpeg.Values)
                {
                    turboJpeg = tj;
                    if(turboJpeg != null)
                        turboJpeg.Dispose();
                }
            }

            _turboJpeg.Dispose();
            base.Dispose();
        }

        public override TimedSceneElement Clone()
        {
            // A fresh instance opens the same file through Copy.
            MjpegImageGenerator res = new MjpegImageGenerator();
            res.Copy(this);
            return res;
        }

        public override void Copy(TimedSceneElement imageGenerator)
        {
            MjpegImageGenerator src = imageGenerator as MjpegImageGenerator;
            // Connecting runs first because it calls Clear, which would zero any range set before
            // it. The source's path and range are then applied even if the open failed.
            ConnectToVideoFile(src._filePath, true);
            _filePath = src._filePath;
            _startFrame = src._startFrame;
            _endFrame = src._endFrame;
            _previewTime = src._previewTime;
        }

        /// <summary>
        /// Playback control does nothing here; the frame comes only from the time passed to
        /// PrepareForRender.
        /// </summary>
        public override void ForcePause(long csTime)
        {
        }

        public override void Pause()
        {
        }

        public override void Play()
        {
        }

        public override bool PrepareToPlay()
        {
            return true;
        }

        public override void SetSpeed(int speed)
        {
        }

        public override void Stop()
        {
        }

        public override long GetUploadCRC()
        {
            // Order-dependent 19/31 combination of the base CRC, the frame range and the path. The
            // preview time is not included.
            long result = 19;
            result = result * 31 + base.GetUploadCRC();
            result = result * 31 + CrcHelper.GetCrc(_startFrame);
            result = result * 31 + CrcHelper.GetCrc(_endFrame);
            result = result * 31 + CrcHelper.GetCrc(_filePath);
            return result;
        }
        #endregion

        #region I/O
        /// <summary>
        /// Writes VideoPath, PreviewTime, StartFrame and EndFrame under the element.
        /// </summary>
        public override void Save(XmlSaveFile xml, System.Xml.XmlElement element)
        {
            //if video doesn't exist, then don't export
            if (string.IsNullOrEmpty(_filePath))
                return;

            // if there is available new video path - change the path
            string path = _filePath;
            // ChangedResources maps a stored path to a replacement, which is saved instead.
            if (xml.Context.ChangedResources.ContainsKey(path))
                path = xml.Context.ChangedResources[path];

            xml.StoreRelativePathIfPossible(element, "VideoPath", path, xml.FileName);
            PositionValue.Save(xml, element, "PreviewTime", _previewTime);
            xml.AppendElement(element, "StartFrame", _startFrame.ToString());
            xml.AppendElement(element, "EndFrame", _endFrame.ToString());
        }

        public override bool Load(XmlLoadFile xml, System.Xml.XmlNode node)
        {
            // Starts from a closed, empty state, so missing elements leave the range at 0.
            Clear();

            foreach (System.Xml.XmlNode n in node.ChildNodes)
            {
                if (n.Name == "VideoPath")
                {
                    string vidPath = n.InnerText;

                    if (xml.Context.ChangedResources.ContainsKey(vidPath))
                        vidPath = xml.Context.ChangedResources[vidPath];

                    FileUtils.PreparePathOSDependingPath(ref vidPath);

                    // The range is not set up here because it comes from the StartFrame and
                    // EndFrame elements.
                    if (ConnectToVideoFile(vidPath, false))
                        _filePath = vidPath;
                    else
                    {
                        // An unopenable video is only logged, and Load still returns true.
                        ApplicationController.GetInstance().TaskMachine.LoadingImportingTask.AddToLog("Cannot open video  \"" + vidPath + "\"");
                    }
                }

                // These calls run for every child node, with lower bound 1 and upper bound
                // Int32.MaxValue.
                XmlUtils.TryToLoadInt(n, "StartFrame", 1, Int32.MaxValue, ref _startFrame);
                XmlUtils.TryToLoadInt(n, "EndFrame", 1, Int32.MaxValue, ref _endFrame);
                PositionValue.Load(xml, n, "PreviewTime", ref _previewTime);
            }

            // if the video was haven't been loaded - then no total frames, so all bound are invalid
            if (!_video.IsReady || _video.NumOfFrames == 0)
            {
                _startFrame = 0;
                _endFrame = 0;
            }
            else
            {
                _startFrame.PutToRange(1, _video.NumOfFrames);
                _endFrame.PutToRange(1, _video.NumOfFrames);
            }

            return true;
        }


        /// <summary>
        /// Returns false for an index outside the file's frames. On success, poolImage holds the
        /// decoded ARGB frame and stays locked for the caller.
        /// </summary>
        bool ReadAndUncompressVideoFrame(out IMemoryPool poolImage, out  int originalWidth, out int originalHeight,
            int frame)
        {
            poolImage = null;
            originalWidth = 0;
            originalHeight = 0;
            if (!frame.IsInArrayRange(TotalVideoFrames))
                return false;

            // Four bytes per ARGB pixel; e.g. 640x480 needs 1,228,800 bytes.
            poolImage = _memPoolHandler.GetAndLockPool(_video.Width * _video.Height * 4);

            // The compressed frame is read into a pool owned by the reader and unlocked once
            // decoding is done.
            IMemoryPool memPool = _video.ReadFrameAndLockToMemoryPool(frame);
            Span<byte> srcImage = new Span<byte>(memPool.Buffer, 0, memPool.Buffer.Length);
            Span<byte> dstImage = new Span<byte>(poolImage.Buffer, 0, poolImage.Buffer.Length);
            // Uses the calling thread's decompressor, so parallel renders do not share one
            // instance.
            _turboJpeg.Value.Decompress(srcImage, dstImage, TJPixelFormat.ARGB, TJFlags.FASTDCT, out originalWidth,
                out originalHeight, out _);

            _video.UnlockPool(memPool);

            return true;
        }

        int VideoDuration
        {
            get
            {
                // Clip length as end minus start, with PutToRange lower bound 1. It is used as the
                // divisor and modulus in the duration and frame math; e.g. start 1, end 251 gives
                // 250.
                int numVideoFrames = _endFrame - _startFrame;
                numVideoFrames.PutToRange(1, int.MaxValue);
                return numVideoFrames;
            }
        }
        #endregion
    }
}

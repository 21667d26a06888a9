/*
 * Shows one still image from a file path as a timed scene element, keeping the path relative to
 * the workspace directory when possible. Both the ImagePath setter and Load go through
 * TryLoadImage. That method clears the current state, decodes the file with SkiaSharp and, on
 * success, stores the path, a 640-pixel preview and the pixel array. PrepareForRender queues an
 * ImageRenderTask holding the decoded image and pixels, and RenderPreview stretches the image into
 * the preview bounds, mirroring reversed axes. The duration is fixed at 1000 ms and the playback
 * methods are empty.
 */
using System.IO;
using System.Xml;
using Avalonia;
using LSS;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using FenbeRa.GUIUtils;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;

namespace LSS.Data.Scenes.VideoScenes.ImageGenerators
{
    public sealed class IGImages : TimedSceneElement
    {
        #region Fields
        /// <summary>
        /// An empty string means no image. The path may be relative to the workspace or rooted.
        /// </summary>
        string imagePath = "";
        SKBitmap image;
        /// <summary>
        /// Pixel array taken from the decoded image on each successful load and passed to the
        /// render task.
        /// </summary>
        SKColor[] pixels;
        /// <summary>
        /// Resized copy made with GUIUtils.ResizeImage(640, image) on each successful load.
        /// </summary>
        SKBitmap imagePreview;
        #endregion

        #region Properties
        public override string TypeName
        {
            get
            {
                return "IGImages";
            }
        }

        public override string DisplayName
        {
            get
            {
                return "Images";
            }
        }

        public string ImagePath
        {
            get
            {
                return this.imagePath;
            }
            set
            {
                // The value is converted to a workspace-relative, OS-specific path. The early
                // return, however, compares the incoming value, not relPath, with the stored path.
                var relPath = FileUtils.ToRelativePathIfCan(value,
                    ApplicationController.GetInstance().Context.Paths.WorkspaceDirectoryPath);
                FileUtils.PreparePathOSDependingPath(ref relPath);

                if (this.imagePath == value)
                    return;

                // When loading fails, TryLoadImage has already cleared the image, and the path is
                // reset to empty.
                if (TryLoadImage(relPath))
                    this.imagePath = relPath;
                else
                    this.imagePath = "";

                this.RaisePropertyChanged("ImagePath");
                this.RaisePropertyChanged("DisplayPath");
                this.RaisePropertyChanged("FullPath");
            }
        }

        /// <summary>
        /// Rooted paths are shortened to the file name, so "C:\img\a.png" shows as "a.png", while a
        /// relative "img/a.png" is returned unchanged.
        /// </summary>
        public string DisplayPath
        {
            get
            {
                if (string.IsNullOrEmpty(imagePath))
                    return "";

                if (Path.IsPathRooted(imagePath))
                    return Path.GetFileName(imagePath);

                return imagePath;
            }
        }

        public string FullPath
        {
            get
            {
                if (string.IsNullOrEmpty(imagePath))
                    return "";

                return FileUtils.ToFullPath(imagePath,
                    ApplicationController.GetInstance().Context.Paths.WorkspaceDirectoryPath);
            }
        }

        #endregion

        #region TimedSceneElement Members

        public override bool IsReadyToRendering
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Fixed at 1000 ms; assignments are ignored.
        /// </summary>
        public override long DurationMs
        {
            get
            {
                return 1000;
            }
            set
            {
                //do nothing
            }
        }

        public override long PreviewTimeMs
        {
            get
            {
                return 500;
            }
        }

        /// <summary>
        /// Reports the decoded image's size, or 1×1 when nothing is loaded.
        /// </summary>
        public override PixelSize OriginalSize
        {
            get
            {
                if (this.image == null)
                    return new PixelSize(1, 1);

                return new PixelSize(this.image.Width, this.image.Height);
            }
        }

        public override bool IsClearColorRequired
        {
            get
            {
                return false;
            }
        }

        public override bool PrepareToPlay()
        {
            return true;
        }

        public override void Play()
        {
        }

        public override void SetSpeed(int percentSpeed)
        {
        }

        public override void Pause()
        {
        }

        public override void ForcePause(long pauseTime)
        {
        }

        public void Touch()
        {
        }

        public override void Stop()
        {
        }

        public override void PrepareForRender(ref System.Collections.Generic.List<ExtensionBase> renderTasks,
                                              CanvasState renderContext, byte alpha, bool renderPreview)
        {
            // Without a decoded image, no task is queued.
            if (this.image == null)
                return;

            if ((renderContext.eag() == null) || (renderContext.eae() == null))
                return;
        
            var renderTask = new ImageRenderTask(
                this,
                renderContext.eag(),
                renderContext.eae().Clone(),
                image,
                pixels,
                640, 640,
                alpha,
                renderContext.eai(),
                renderContext.eak(),
                renderContext.eam());

            renderTasks.Add(renderTask);
        }

        public override void RenderPreview(SKCanvas canvas, PositionValue previewTime, ColorAdjustment videoChannelSize,
                                           SKRect boundsOfPreview, byte alpha)
        {
            if (this.image == null)
                    return;

            // NormalizeRect takes the bounds by ref and reports through horizon and vert which
            // axes are mirrored.
            this.NormalizeRect(out bool horizon, out bool vert, ref boundsOfPreview);

            using (var paint = new SKPaint())
            {
                paint.Color = new SKColor(255, 255, 255, alpha);
                paint.Style = SKPaintStyle.Fill;

                canvas.Translate(boundsOfPreview.Left, boundsOfPreview.Top);
                canvas.Scale(horizon ? -1 : 1, vert ? -1 : 1);
                canvas.Translate(horizon ? -boundsOfPreview.Width : 0, vert ? -boundsOfPreview.Height : 0);

                // Stretches the whole full-size image into the bounds, and the paint's alpha sets
                // its opacity.
                canvas.DrawBitmap(image, new SKRect(0, 0, boundsOfPreview.Width, boundsOfPreview.Height), paint);
                canvas.ResetMatrix();
            }
        }

        public override void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            // Nothing is written when no path is set, so Load then finds no ImagePath node and
            // returns false.
            if (string.IsNullOrEmpty(imagePath))
                return;

            string changedPath = imagePath;

            // ChangedResources maps an old resource path to its replacement, and the mapped path
            // is what gets stored.
            if (saveFile.Context.ChangedResources.ContainsKey(changedPath))
                changedPath = saveFile.Context.ChangedResources[changedPath];

            XmlUtils.StoreRelativePathIfPossible((XmlDocument)saveFile, parent,
                "ImagePath", changedPath, saveFile.FileName);
        }

        /// <summary>
        /// Returns false when no ImagePath node exists or the last one fails to load.
        /// </summary>
        public override bool Load(XmlLoadFile loadFile, XmlNode parent)
        {
            XmlNode child;

            bool success = false;

            foreach (XmlNode curNode in parent.ChildNodes)
            {
                child = curNode;

                if (child.Name == "ImagePath")
                {
                    string imgPath = child.InnerText;

                    if (loadFile.Context.ChangedResources.ContainsKey(imgPath))
                        imgPath = loadFile.Context.ChangedResources[imgPath];

                    FileUtils.PreparePathOSDependingPath(ref imgPath);

                    success = TryLoadImage(imgPath);

                    // TryLoadImage's Clear emptied the path, so it is restored here. The reference
                    // survives a missing file and is reported through the loading task.
                    if (!success)
                    {
                        this.imagePath = imgPath;
                        ApplicationController.GetInstance().TaskMachine.LoadingImportingTask.dvf("Cannot load image  \"" + imgPath + "\"");
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// An empty path returns false before anything is cleared. For any other path, Clear runs
        /// first, so a failed decode leaves no image from the previous load.
        /// </summary>
        internal bool TryLoadImage(string relPath)
        {
            if (string.IsNullOrEmpty(relPath))
                return false;
            
            string fullPath = FileUtils.ToFullPath(relPath,
                ApplicationController.GetInstance().Context.Paths.WorkspaceDirectoryPath);
            
            bool success = true;

            Clear();
            
            try
            {
                // Decode returns null for data it cannot read, and exceptions such as a missing
                // file are caught. Both count as failure.
                this.image = SKBitmap.Decode(fullPath);

                if (image == null)
                    success = false;
            }
            catch (System.Exception)
            {
                success = false;
            }

            if (success)
            {
                this.imagePath = relPath;

                //create preview image
                imagePreview = GUIUtils.ResizeImage(640, image);
                pixels = image.Pixels;
            }
            else
            {
                pixels = null;
            }
            
            return success;
        }

        /// <summary>
        /// Lists the image path as the only dependency, or returns an empty list when no path is
        /// set.
        /// </summary>
        public override System.Collections.Generic.List<string> GetDependencyNames()
        {
            var res = new System.Collections.Generic.List<string>();

            if (!string.IsNullOrEmpty(this.imagePath))
                res.Add(this.imagePath);

            return res;
        }

        /// <summary>
        /// Resets the path, image and pixels; the preview bitmap is left as it is.
        /// </summary>
        public override void Clear()
        {
            this.imagePath = "";

            image = null;
            pixels = null;
        }

        public override TimedSceneElement Clone()
        {
            var another = new IGImages();

            another.Copy(this);

            return another;
        }

        public override void Copy(TimedSceneElement imageGenerator)
        {
            var other = imageGenerator as IGImages;

            // Reloads the image from disk using the other element's path. The path is then
            // assigned even when loading failed, so the reference is kept.
            TryLoadImage(other.imagePath);
            this.imagePath = other.imagePath;
        }

        public override string ToString()
        {
            // For example, "IGImages - img/a.png", or "IGImages - " when no path is set.
            string res = TypeName + " - " + this.imagePath;
            return res;
        }
        #endregion
    }
}

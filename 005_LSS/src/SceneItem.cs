/*
 * Base class for scenes. It keeps the name, the owning bank, the start and stop command lists and
 * the rendered preview bitmaps, and leaves content, duration and render layers to subclasses
 * through abstract members. GeneratePreview asks the subclass for layers through PrepareForRender,
 * merges their LED groups and draws them with the context's preview renderer over an optional
 * background image. UpdateScenePreview renders a full and a small bitmap, and EncodePreviewSource
 * then turns the full one into the Avalonia bitmap exposed as PreviewImageSource. Save and Load
 * handle the common elements and call SaveProps and LoadProps for subclass data, while CopyFrom
 * and Duplicate copy the common state.
 */
global using Scene = SceneItem;
using System;
using System.Collections.Generic;
using System.Xml;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;

public abstract class SceneItem : ReactiveObject, IXmlPersistable, IPlugin
{
    private string name;
    private SceneBank bank;
    /// <summary>
    /// Set by Play and cleared by Stop; IsPlaying returns it unless overridden.
    /// </summary>
    protected bool isPlaying = false;

    protected SKBitmap previewBitmap = null;
    protected SKBitmap smallPreviewBitmap = null;
    /// <summary>
    /// Avalonia bitmap decoded from a JPEG encoding of previewBitmap; only EncodePreviewSource and
    /// CopyPreviewImageFrom assign it.
    /// </summary>
    protected WriteableBitmap previewImageSource = null;

    /// <summary>
    /// The behaviours the scene carries beside its content (the strip-scene window hands them on to
    /// a restored copy of the scene).
    /// </summary>
    public BehaviorSet? BehaviorSet { get; set; }

    public abstract string TypeName { get; }
    public abstract bool IsReadyToRendering { get; }
    public abstract long Duration { get; set; }

    public abstract bool ContainsSceneType(Type type);
    public abstract void PrepareForRender(ref List<ExtensionBase> scenes, RenderState2 renderState);

    protected abstract SceneItem CreateCopy();
    protected abstract void CopyMembers(SceneItem data);

    public virtual long StartTime => 0;

    /// <summary>
    /// A non-repeating scene renders without end (long.MaxValue), and a repeating one for Duration.
    /// The base IsRepeat is always true, so this returns Duration unless a subclass overrides
    /// IsRepeat.
    /// </summary>
    public long RenderingDuration
    {
        get
        {
            if (!IsRepeat)
                return long.MaxValue;
            else
                return Duration;
        }
    }

    public virtual int Speed { get => 0; set { } }
    public virtual bool IsRepeat { get => true; set { } }

    public virtual Timeline Timeline { get => null; }

    public string Name
    {
        get => name;
        // Assigning the same value returns early and raises nothing. Otherwise both Name and
        // NameReadOnly are raised, because NameReadOnly reads the same field.
        set
        {
            if (name == value)
                return;

            name = value;

            this.RaisePropertyChanged("Name");
            this.RaisePropertyChanged("NameReadOnly");
        }
    }

    public string NameReadOnly
    {
        get => name;
    }

    public virtual bool UseSynchronizer { get => false; }

    /// <summary>
    /// Duplicate hands this list object to the copy, so both scenes then share it.
    /// </summary>
    private AvaloniaList<CommandSlot> startCommands = new AvaloniaList<CommandSlot>();
    public IAvaloniaList<CommandSlot> StartCommands => startCommands;

    private AvaloniaList<CommandSlot> stopCommands = new AvaloniaList<CommandSlot>();
    public IAvaloniaList<CommandSlot> StopCommands => stopCommands;

    public SceneBank Bank { get => bank; set => bank = value; }
    public bool ContainsBank { get => bank != null; }

    public virtual bool PreviewShowStrips { get => true; }

    /// <summary>
    /// Written out by SaveAttachedProps under an AttachedProperties element.
    /// </summary>
    private List<ILedPlugin> attachedProperties = new List<ILedPlugin>();
    protected List<ILedPlugin> GetAttachedProperties()
    {
        return attachedProperties;
    }

    
    public virtual bool CanBeStopped
    {
        get { return true; }
    }
    #region Playing
    public virtual bool CanRenderAtTime(long t)
    {
        return true;
    }

    public virtual Rect GetBoundsAtTime(double t)
    {
        return new Rect(0, 0, 1, 1);
    }

    /// <summary>
    /// Compares by reference and returns the index of the first slot holding this exact command, or
    /// -1 when none does.
    /// </summary>
    public int IndexOfStartCommand(IEditCommand command)
    {
        for (int i = 0; i < startCommands.Count; i++)
        {
            if (startCommands[i].Command == command)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Same search over the stop list: first slot whose command is this exact object, else -1.
    /// </summary>
    public int IndexOfStopCommand(IEditCommand command)
    {
        for (int i = 0; i < stopCommands.Count; i++)
        {
            if (stopCommands[i].Command == command)
                return i;
        }
        return -1;
    }

    public virtual void Play()
    {
        isPlaying = true;
    }

    public virtual bool IsFinished
    {
        get { return false; }
    }

    public virtual void Stop()
    {
        isPlaying = false;
    }

    public virtual bool IsPlaying
    {
        get { return isPlaying; }
    }

    /// <summary>
    /// The base cannot pause and reports false; ForcePause ignores its time and gives the same
    /// answer unless overridden.
    /// </summary>
    public virtual bool Pause()
    {
        return false;
    }

    public virtual bool ForcePause(long t)
    {
        return Pause();
    }
    #endregion
    
    #region Resources

    /// <summary>
    /// Gets project files, which used by this scene (texture packages, for example)
    /// Could return empty list, but couldn't return null
    /// </summary>
    public virtual List<string> GetResources()
    {
        // Returns a fresh list on each call, so callers may change it.
        return new List<string>();
    }

    public virtual void LoadToRam()
    {

    }

    public virtual void UnloadFromRam()
    {

    }

    public virtual void UnloadAnyway()
    {

    }

    public virtual long GetUploadCRC()
    {
        return 0;
    }

    /// <summary>
    /// Drops the bitmap references without disposing them and raises change events only for the
    /// previews that were set. previewImageSource is left as it was.
    /// </summary>
    public void ClearPreviews()
    {
        if (previewBitmap != null)
        {
            previewBitmap = null;
            this.RaisePropertyChanged("PreviewImage");
            this.RaisePropertyChanged("PreviewImageSource");
        }

        if (smallPreviewBitmap != null)
        {
            smallPreviewBitmap = null;
            this.RaisePropertyChanged("SmallPreviewImage");
        }
    }
    #endregion

    #region Previews

    public virtual void OnPreviewInvalidated()
    {

    }

    public virtual SKBitmap GetCustomPreview()
    {
        return null;
    }

    /// <summary>
    /// Scene image, rendered for preview
    /// </summary>
    public SKBitmap PreviewImage => previewBitmap;

    /// <summary>
    /// Small scene image, rendered for preview
    /// (use for scenes on strips)
    /// </summary>
    public SKBitmap SmallPreviewImage => smallPreviewBitmap;

    public Bitmap PreviewImageSource => previewImageSource;
    #endregion

    #region Rendering and Previews

    // A scene changed in place (ChangeSceneCommand copies into it) renders its previews again.
    public void Refresh() => UpdateScenePreview(true);

    /// <summary>
    /// Update full and small scene previews
    /// </summary>
    public virtual void UpdateScenePreview(bool raiseEvents)
    {
        // The old bitmaps are disposed before new ones are made; any other holder of the same
        // objects, such as a scene filled by CopyPreviewImageFrom, loses them too.
        if (previewBitmap != null)
        {
            previewBitmap.Dispose();
            previewBitmap = null;
        }

        if (smallPreviewBitmap != null)
        {
            smallPreviewBitmap.Dispose();
            smallPreviewBitmap = null;
        }

        int sceneWidth = ApplicationController.GetInstance().Context.WESettings.SceneWidth;
        int sceneHeight = ApplicationController.GetInstance().Context.WESettings.SceneHeight;
        // A positive scale sends GeneratePreview down the cropped-background branch.
        float previewScale = 1.35f;

        // Both previews show time 0: the full one at scene size, the small one as a square whose
        // side is the track height.
        previewBitmap = GeneratePreview(0, sceneWidth, sceneHeight, previewScale, RenderState2.PreviewQuality.High, null);

        int trackImageSize = ApplicationController.GetInstance().Context.WESettings.TrackHeight;
        smallPreviewBitmap = GeneratePreview(0, trackImageSize, trackImageSize, previewScale, RenderState2.PreviewQuality.High, null);

        // Must follow the full render, since it encodes previewBitmap.
        EncodePreviewSource();

        // Passing false lets a caller update the bitmaps and raise the events itself later.
        if (raiseEvents)
        {
            this.RaisePropertyChanged("PreviewImage");
            this.RaisePropertyChanged("PreviewImageSource");
            this.RaisePropertyChanged("SmallPreviewImage");
        }
    }

    /// <summary>
    /// Renders scene to image
    /// </summary>
    /// <param name="time">Scene playing time</param>
    /// <param name="width">Image width</param>
    /// <param name="height">Image height</param>
    /// <param name="baseImage">Image, drawn semi-transparently over the rendered scene</param>
    public virtual SKBitmap GeneratePreview(long time, int width, int height, float previewScale, RenderState2.PreviewQuality mode, SKBitmap baseImage)
    {
        SKBitmap output = new SKBitmap(width, height, false);
        var previewContext = ApplicationController.GetInstance().Context.WEViews;

        using (SKCanvas canvas = new SKCanvas(output))
        {
            canvas.Clear(SKColors.Black);

            var ctx = ApplicationController.GetInstance().Context;
            StripCollection strips = ctx.WEStrips;

            RenderState2 frame = new RenderState2();
            // Fraction of the scene that has played: time 500 with Duration 2000 gives 0.25.
            frame.Progress = (double)time / Duration;
            frame.Brightness = 255;
            frame.Source = strips;
            frame.Duration = Duration;
            frame.Mode = mode;

            List<ExtensionBase> layers = new List<ExtensionBase>();
            // The subclass appends its render layers here for this frame.
            this.PrepareForRender(ref layers, frame);

            LedStripSet groups = new LedStripSet();
            // Each layer fills a fresh LedStripSet, which is merged into groups; a layer that
            // leaves it null adds nothing, and the refs it returns are not used.
            foreach (var layer in layers)
            {
                LedStripSet matrix = new LedStripSet();
                List<BlendSample> refs = null;
                layer.ReadItems(ref matrix, ref refs);
                if (matrix != null)
                    groups.MergeFrom(matrix);
            }

            // A scale of zero or below draws the full-scale background over the whole canvas;
            // otherwise the scene background is cropped to the scene's bounds.
            if (previewScale <= 0)
            {
                 Rect bgBounds = new Rect(0, 0, 1, 1);

                if (previewContext.FullscalePreviewImage != null)
                    DrawPreviewImage(previewContext.FullscalePreviewImage, canvas, bgBounds, width, height, (byte)(previewContext.BackgroundIntensityInt * 255f / 100f));

                // The destination maps the unit square of strip coordinates so that bgBounds fills
                // the canvas. With the unit rect it is the canvas itself.
                ApplicationController.GetInstance().Context.PreviewRenderer.Render2D(groups, canvas, new Rect(-width * bgBounds.X / bgBounds.Width, -height * bgBounds.Y / bgBounds.Height, width / bgBounds.Width, height / bgBounds.Height), previewScale);
            }
            else
            {
                Rect bgBounds = ComputePreviewBounds(frame.Progress, width, height);

                if (previewContext.ScenePreviewImage != null)
                    DrawPreviewImage(previewContext.ScenePreviewImage, canvas, bgBounds, width, height, (byte)(previewContext.BackgroundIntensityInt * 255f / 100f));

                // With bgBounds (0.25, 0.25, 0.5, 0.5) and a 200-pixel width, the rect is (-100,
                // -100, 400, 400), so coordinates 0.25 to 0.75 land on pixels 0 to 200, matching
                // the background crop.
                ApplicationController.GetInstance().Context.PreviewRenderer.Render2D(groups, canvas, new Rect(-width * bgBounds.X / bgBounds.Width, -height * bgBounds.Y / bgBounds.Height, width / bgBounds.Width, height / bgBounds.Height), previewScale);
            }


            // The given image is stretched over the whole result at alpha 180, so the render shows
            // through it.
            if (baseImage != null)
            {
                using (SKPaint paint = new SKPaint())
                {
                    paint.IsAntialias = true;
                    paint.FilterQuality = SKFilterQuality.Medium;
                    paint.Color = SKColors.White.WithAlpha(180);

                    canvas.DrawBitmap(baseImage, SKRect.Create(0, 0, width, height), paint);
                }
            }
        }

        return output;
    }

    /// <summary>
    /// Rebuilds preview image source from the full preview image
    /// </summary>
    protected void EncodePreviewSource()
    {
        // Round-trips through JPEG at quality 100 to get an Avalonia bitmap; JPEG keeps no alpha
        // channel. Callers check that previewBitmap is set first.
        using (var image = SKImage.FromBitmap(previewBitmap))
        {
            using (var pixmap = image.PeekPixels())
            using (var data = pixmap.Encode(SKEncodedImageFormat.Jpeg, 100))
            using (var stream = data.AsStream())
                previewImageSource = WriteableBitmap.Decode(stream);
        }
    }

    /// <summary>
    /// Returns the part of the scene background image, which frames the scene bounds
    /// at the given time
    /// </summary>
    protected Rect ComputePreviewBounds(double t, int width, int height)
    {
        // Without a scene background there is nothing to crop, and the whole unit rect is used.
        if (ApplicationController.GetInstance().Context.WEViews.ScenePreviewImage == null)
        {
            return new Rect(0, 0, 1, 1);
        }

        double scale;

        //Check and fix degenerate and too small bounds

        Rect bounds = GetBoundsAtTime(t);

        // Zero-size bounds could not be scaled or squared below, since the squaring divides by
        // width or height.
        if (bounds.Width == 0 || bounds.Height == 0)
        {
            return new Rect(0, 0, 1, 1);
        }

        // Bounds are enlarged 1.38 times around their centre. If the longer side is under 0.02,
        // the scale instead brings that side to exactly 0.02, so tiny scenes still get a visible
        // crop.
        double minSize = 0.02;
        scale = 1.38;

        if (bounds.Height < bounds.Width)
        {
            if (bounds.Width < minSize)
                scale = minSize / bounds.Width;
        }
        else
        {
            if (bounds.Height < minSize)
                scale = minSize / bounds.Height;
        }


        double cX = bounds.Center.X;
        double cY = bounds.Center.Y;


        bounds = new Rect(
            cX + (bounds.X - cX) * scale,
            cY + (bounds.Y - cY) * scale,
            bounds.Width * scale,
            bounds.Height * scale);

        // An enlarged box reaching outside the unit square falls back to the whole image.
        if (bounds.Width > 1 || bounds.Height > 1 || bounds.Left < 0 || bounds.Top < 0 || bounds.Right > 1 || bounds.Bottom > 1)
        {
            bounds = new Rect(0, 0, 1, 1);
        }

        double l = 0;
        double r = 0;
        double top = 0;
        double bottom = 0;

        // Squares the box by stretching the shorter side about its middle to the length of the
        // longer one. Box (0.4, 0.45, 0.2, 0.1) grows to (0.362, 0.431, 0.276, 0.138), then to the
        // square (0.362, 0.362, 0.276, 0.276).
        if (bounds.Height < bounds.Width)
        {
            scale = bounds.Width / bounds.Height;
            double middleY = (bounds.Top + bounds.Bottom) / 2;

            l = bounds.Left;
            r = bounds.Right;

            top = middleY + (bounds.Top - middleY) * scale;
            bottom = middleY + (bounds.Bottom - middleY) * scale;
        }
        else
        {
            scale = bounds.Height / bounds.Width;
            double middleX = (bounds.Left + bounds.Right) / 2;

            top = bounds.Top;
            bottom = bounds.Bottom;

            l = middleX + (bounds.Left - middleX) * scale;
            r = middleX + (bounds.Right - middleX) * scale;
        }

        return new Rect(l, top, r - l, bottom - top);
    }

    /// <summary>
    /// Renders image (background of scene preview) to canvas
    /// </summary>
    protected void DrawPreviewImage(SKBitmap image, SKCanvas canvas, Rect imageBounds, int width, int height, byte alpha)
    {
        // imageBounds is in unit coordinates and is multiplied by the image's pixel size to give
        // the source rect, which is stretched over the whole canvas. A 1000x500 image with bounds
        // (0.25, 0.25, 0.5, 0.5) uses the source (250, 125, 500, 250).
        using (SKPaint paint = new SKPaint())
        {
            paint.IsAntialias = true;
            paint.FilterQuality = SKFilterQuality.Medium;
            paint.Color = SKColors.White.WithAlpha(alpha);

            float imageWidth = image.Width;
            float imageHeight = image.Height;

            float canvasWidth = width;
            float canvasHeight = height;

            double l = imageBounds.Left;
            double r = imageBounds.Right;
            double top = imageBounds.Top;
            double bottom = imageBounds.Bottom;

            canvas.DrawBitmap(image, SKRect.Create((float)l * imageWidth, (float)top * imageHeight, (float)(r - l) * imageWidth, (float)(bottom - top) * imageHeight), SKRect.Create(0, 0, canvasWidth, canvasHeight), paint);
        }
    }

    #endregion


    #region Scene saving

    /// <summary>
    /// Splits a full path into its directory and its file name without the extension.
    /// </summary>
    public static void SplitWorkspacePath(out string workspacePath, out string name, string fullname)
    {
        workspacePath = System.IO.Path.GetDirectoryName(fullname);
        name = System.IO.Path.GetFileNameWithoutExtension(fullname);
    }

    public static void SplitWorkspacePath(out string workspacePath, out string name)
    {
        // Applies the same split to the context's workspace path.
        SplitWorkspacePath(out workspacePath, out name, ApplicationController.GetInstance().Context.Paths.WorkspacePath);
    }

    /// <summary>
    /// Writes Name, then Properties with the subclass data, then one element per start and per stop
    /// command, and last AttachedProperties when any exist. IsDifferentFrom compares exactly this
    /// output.
    /// </summary>
    public virtual void Save(XmlSaveFile saveFile, XmlElement parentElement)
    {
        XmlUtils.AppendElement(saveFile.XmlDoc, parentElement, "Name", name);

        XmlElement propsElement = saveFile.XmlDoc.CreateElement("Properties");
        SaveProps(saveFile, propsElement);
        parentElement.AppendChild(propsElement);

        foreach (var item in startCommands)
        {
            FenbeRa.SystemUtils.Plugins.PluginUtils.SavePlugin("StartCommand", item.Command, saveFile, parentElement);
        }

        foreach (var item in stopCommands)
        {
            FenbeRa.SystemUtils.Plugins.PluginUtils.SavePlugin("StopCommand", item.Command, saveFile, parentElement);
        }

        SaveAttachedProps(saveFile, parentElement);
    }

    public virtual bool Load(XmlLoadFile saveFile, XmlNode parentElement)
    {
        FenbeRa.SystemUtils.EZLogger.Info("Load scene");

        // Children are matched by name in any order. Name is tried on every node, and unknown
        // elements are passed over.
        foreach (XmlNode node in parentElement.ChildNodes)
        {
            var valueNode = node;

            XmlUtils.TryToLoadString(valueNode, "Name", ref name);

            if (valueNode.Name == "Properties")
                LoadProps(saveFile, valueNode);

            // Loaded commands are appended to the existing lists, which are not cleared first.
            if (valueNode.Name == "StartCommand")
            {
                // A command that fails to load is recorded as a major error on the loading task
                // and skipped, and loading goes on.
                if (FenbeRa.SystemUtils.Plugins.PluginUtils.TryToLoadPlugin("StartCommand", saveFile, valueNode, typeof(IEditCommand), System.Reflection.Assembly.GetExecutingAssembly(), out var plugin))
                    startCommands.Add(new CommandSlot((IEditCommand)plugin));
                else
                    ApplicationController.GetInstance().TaskMachine.LoadingImportingTask.AddMajorError("Cannot import scene start commands");
            }

            if (valueNode.Name == "StopCommand")
            {
                if (FenbeRa.SystemUtils.Plugins.PluginUtils.TryToLoadPlugin("StopCommand", saveFile, valueNode, typeof(IEditCommand), System.Reflection.Assembly.GetExecutingAssembly(), out var plugin))
                    stopCommands.Add(new CommandSlot((IEditCommand)plugin));
                else
                    ApplicationController.GetInstance().TaskMachine.LoadingImportingTask.AddMajorError("Cannot import scene end commands");
            }

            if (valueNode.Name == "AttachedProperties")
                LoadAttachedProps(saveFile, valueNode);
        }
        // Returns true whatever failed; errors reach only the loading task.
        return true;
    }

    protected virtual void SaveProps(XmlSaveFile saveFile, XmlElement element)
    {
        
    }

    protected virtual bool LoadProps(XmlLoadFile loadFile, XmlNode element)
    {
        return true;
    }

    private void SaveAttachedProps(XmlSaveFile saveFile, XmlElement parentElement)
    {
        // With no attached properties, no empty element is written.
        if (attachedProperties.Count == 0)
            return;

        XmlElement propsElement = saveFile.XmlDoc.CreateElement("AttachedProperties");
        foreach (var item in attachedProperties)
        {
            FenbeRa.SystemUtils.Plugins.PluginUtils.SavePlugin("AttachedProperty", item, saveFile, propsElement);
        }

        parentElement.AppendChild(propsElement);
    }

    private void LoadAttachedProps(XmlLoadFile saveFile, XmlNode valueNode)
    {

    }
    #endregion

    public virtual void ApplyLayer(int newBuffer)
    {

    }

    #region Copypaste/Internal
    protected virtual void ClearInnerData()
    {

    }

    /// <summary>
    /// ClearData runs first, so inner data, previews and Bank are reset before the subclass copies
    /// its members and the common fields are set. Commands are cloned one by one, so the two scenes
    /// never share command objects.
    /// </summary>
    public void CopyFrom(SceneItem data)
    {
         ClearData();
        CopyMembers(data);

        Name = data.Name;
        Bank = data.Bank;
         
        startCommands.Clear();
        foreach (var item in data.startCommands)
        {
            startCommands.Add(new CommandSlot(item.Command.Clone()));
        }

        stopCommands.Clear();
        foreach (var item in data.stopCommands)
        {
            stopCommands.Add(new CommandSlot(item.Command.Clone()));
        }

        // Bitmaps are copied, not shared. When the source has no full preview, previewImageSource
        // is not re-encoded and keeps its earlier value.
        previewBitmap = data.previewBitmap?.Copy();
        smallPreviewBitmap = data.smallPreviewBitmap?.Copy();

        if (previewBitmap != null)
            EncodePreviewSource();
    }

    /// <summary>
    /// CreateCopy gives the new instance. Its name goes straight to the field, so no change events
    /// fire.
    /// </summary>
    public SceneItem Duplicate()
    {
        var output = CreateCopy();
         
        output.name = name;
        output.Bank = Bank;

        // The command lists are passed by reference, unlike in CopyFrom: adding or removing a
        // command on either scene shows in both.
        output.startCommands = this.startCommands;
        output.stopCommands = this.stopCommands;
         
        // Preview bitmaps are copied, and the copy encodes its own PreviewImageSource.
        output.previewBitmap = this.previewBitmap?.Copy();
        output.smallPreviewBitmap = this.smallPreviewBitmap?.Copy();

        if (output.previewBitmap != null)
            output.EncodePreviewSource();

        return output;
    }

    // The callers' names of the members here (the same scene under the other name set).
    public SceneItem Clone() => Duplicate();

    public SceneItem CloneTyped() => Duplicate();

    public SceneItem ConvertedToAnySceneLayer() => Duplicate();

    public void SetName(string value) => Name = value;

    public void ReleasePreviewImage() => ClearPreviews();

    /// <summary>
    /// Takes the previews of another copy of this scene: a scene left unchanged in its window takes
    /// back the previews of the copy made when the window opened.
    /// </summary>
    public void CopyPreviewImageFrom(SceneItem source)
    {
        // The same bitmap objects are shared, not copied, so disposing them through either scene,
        // as UpdateScenePreview does, affects both.
        previewBitmap = source.previewBitmap;
        smallPreviewBitmap = source.smallPreviewBitmap;
        previewImageSource = source.previewImageSource;
        this.RaisePropertyChanged("PreviewImage");
        this.RaisePropertyChanged("PreviewImageSource");
        this.RaisePropertyChanged("SmallPreviewImage");
    }

    /// <summary>
    /// Whether this scene differs, in its saved form, from the scene that the given banks hold at its
    /// place; null when they hold it nowhere, so nothing can be compared.
    /// </summary>
    public bool? IsDifferentFrom(SceneBankStore scenes)
    {
        // Finds where the banks hold this scene and takes the stored scene there. When GetScene
        // gives null, there is nothing to compare.
        Scene stored = scenes.GetScene(scenes.FindSceneLocation(this));
        if (stored == null)
            return null;
        // Both scenes are saved to text and compared as strings, so any difference in name,
        // properties, commands or attached properties counts, and previews do not.
        return SavedText(stored) != SavedText(this);
    }

    private static string SavedText(SceneItem scene)
    {
        // Each scene is saved under its own root element in a fresh document, so the two texts
        // have the same shape and compare fairly.
        var doc = new XmlDocument();
        XmlElement root = doc.CreateElement("Scene");
        doc.AppendChild(root);
        scene.Save(new XmlSaveFile(doc, ""), root);
        return doc.OuterXml;
    }

    public void ClearPreviewImage() => ClearPreviews();

    public void DisposePreviewImage() => ClearPreviews();

    public bool IsTimeInRange(long t) => CanRenderAtTime(t);

    public int GetStartCommandIndex(IEditCommand command) => IndexOfStartCommand(command);

    public int GetStopCommandIndex(IEditCommand command) => IndexOfStopCommand(command);

    public void ClearData()
    {
        // Subclass data is cleared first, then preview references are dropped without disposing,
        // and last the scene is detached from its bank.
        ClearInnerData();

        if (previewBitmap != null)
            previewBitmap = null;
        if (smallPreviewBitmap != null)
            smallPreviewBitmap = null;

        Bank = null;
    }

    public override string ToString()
    {
        // For example "Intro (Video)": the name, then the subclass's type name in brackets.
        return name + " (" + TypeName + ")";
    }
    #endregion
}

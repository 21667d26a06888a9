/*
 * Holds the background image path and intensity for the preview views, and keeps three bitmaps
 * built from the image file. These are a 3840-pixel square with the image centred, a preview whose
 * longer side is at most 3840 pixels, and a 500-pixel square for scenes. Setting BackgroundPath,
 * Clear, Copy and Load all end by rebuilding the bitmaps through LoadPreview and LoadScenePreview.
 * Those methods resolve the path against the workspace directory and null the bitmaps when the
 * path is empty or the file is missing. The path and intensity are saved to and loaded from XML
 * child elements.
 */
global using PreviewViews = ViewPreviewSettings;
using System;
using System.Linq;
using System.Xml;

using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class ViewPreviewSettings : ReactiveObject, IModule
{
    // -------           INTERFACE           -------
    public string Name => "Views";

    // -------          FULLSCALE IMG        -------
    private SKBitmap fullscalePreviewImage = null;
    public SKBitmap FullscalePreviewImage => fullscalePreviewImage;

    // -------           PREVIEW IMG         -------
    private SKBitmap previewImage = null;
    public SKBitmap PreviewImage => previewImage;

    // -------         SCENE PREVIEW IMG     -------
    private SKBitmap scenePreviewImage = null;
    public SKBitmap ScenePreviewImage => scenePreviewImage;

    // -------          BACKGROUND INTENSITY          -------
    private float backgroundIntensity = 1;
    public float BackgroundIntensity
    {
        get { return backgroundIntensity; }
        set
        {
            backgroundIntensity = value;
            // Values outside 0..1 are clamped, and both intensity properties are notified because
            // they share this field.
            FenbeRa.Mathematics.MathUtils.PutToRange(ref backgroundIntensity, 0f, 1f);
            this.RaisePropertyChanged("BackgroundIntensity");
            this.RaisePropertyChanged("BackgroundIntensityInt");
        }
    }

    // -------          BACKGROUND INTENSITY (int)          -------
    public float BackgroundIntensityInt
    {
        // This is a percent view of the same field, rounded to a whole number: 0.456 shows as 46,
        // and setting 150 stores 1.5 before it is clamped to 1.
        get { return MathF.Round(backgroundIntensity * 100); }
        set
        {
            backgroundIntensity = value / 100;
            FenbeRa.Mathematics.MathUtils.PutToRange(ref backgroundIntensity, 0f, 1f);
            this.RaisePropertyChanged("BackgroundIntensity");
            this.RaisePropertyChanged("BackgroundIntensityInt");
        }
    }

    // -------          BACKGROUND IMAGE PATH          -------
    private string backgroundPath = "";
    public string BackgroundPath
    {
        get { return backgroundPath; }
        set
        {
            // Setting the same path again returns early, so the image file is not decoded again.
            if (backgroundPath == value)
                return;
            backgroundPath = value;
            this.RaisePropertyChanged("BackgroundPath");
            this.RaisePropertyChanged("ShortBackgroundPath");

            LoadPreview();
            LoadScenePreview();
        }
    }

    // -------          SHORT BACKGROUND IMAGE PATH          -------
    public string ShortBackgroundPath
    {
        get {
            if (backgroundPath == "")
                return "Not Set";
            // Paths of 40 characters or more are cut to "..." plus their last 37 characters, 40 in
            // total; a 50-character path keeps characters 13 to 49.
            int reqLength = 40;
            if (backgroundPath.Length < reqLength)
                return backgroundPath;
            return "..." + backgroundPath.Substring(backgroundPath.Length - (reqLength - 3), reqLength - 3);
        }
    }

    // -------          PREVIEW IMAGE          -------
    private void LoadPreview()
    {
        if (backgroundPath == "")
        {
            fullscalePreviewImage = null;
            previewImage = null;
            this.RaisePropertyChanged("PreviewImage");
            return;
        }
        // Relative paths are resolved against the workspace directory.
        string fileName = FenbeRa.SystemUtils.FileUtils.ToFullPath(backgroundPath, ApplicationHost.GetInstance().Context.Paths.WorkspaceDirectoryPath);
        if(!System.IO.File.Exists(fileName))
        {
            fullscalePreviewImage = null;
            previewImage = null;
            this.RaisePropertyChanged("PreviewImage");
            return;
        }
        var bitmap = SKBitmap.Decode(fileName);
        int sceneBitmapSize = 3840;
        int width = 0;
        int height = 0;
        int left = 0;
        int top = 0;
        // The image is fitted inside the square with its aspect ratio kept and is centred on the
        // shorter axis. A 1920x1080 image becomes 3840x2160 at top 840, and a 1000x2000 image
        // becomes 1920x3840 at left 960.
        if (bitmap.Width < bitmap.Height)
        {
            width = bitmap.Width * sceneBitmapSize / bitmap.Height;
            height = sceneBitmapSize;
            left = (height - width) / 2;
        }
        else
        {
            width = sceneBitmapSize;
            height = bitmap.Height * sceneBitmapSize / bitmap.Width;
            top = (width - height) / 2;
        }

        fullscalePreviewImage = new SKBitmap(sceneBitmapSize, sceneBitmapSize);

        using (var canvas = new SKCanvas(fullscalePreviewImage))
        {
            // Clearing to transparent leaves the margins around the fitted image empty.
            canvas.Clear(SKColors.Transparent);
            canvas.DrawBitmap(bitmap, new SKRect(left, top, left + width, top + height));
        }

        // create preview
        if (Math.Max(bitmap.Width, bitmap.Height) > 3840)
        {
            int width2 = 0;
            int height2 = 0;
            if (bitmap.Height < bitmap.Width)
            {
                width2 = 3840;
                height2 = (int)((long)bitmap.Height * 3840 / bitmap.Width);
            }
            else
            {
                height2 = 3840;
                width2 = (int)((long)bitmap.Width * 3840 / bitmap.Height);
            }
            previewImage = new SKBitmap(width2, height2);

            using (var canvas = new SKCanvas(previewImage))
            {
                float wscale = (float)width2 / bitmap.Width;
                float hscale = (float)height2 / bitmap.Height;
                var paint = new SKPaint() { FilterQuality = SKFilterQuality.High };
                // Because the canvas is scaled instead of the destination rectangle, the whole
                // source can be drawn at 0,0 with high-quality filtering.
                canvas.Scale(wscale, hscale);
                canvas.DrawBitmap(bitmap, 0f, 0f, paint);
            }
        }
        else
            previewImage = bitmap;

        this.RaisePropertyChanged("PreviewImage");
    }


    // -------          PREVIEW (SCENE) IMAGE          -------
    private void LoadScenePreview()
    {
        if (backgroundPath == "")
        {
            scenePreviewImage = null;
            this.RaisePropertyChanged("ScenePreviewImage");
            return;
        }
        string fileName = FenbeRa.SystemUtils.FileUtils.ToFullPath(backgroundPath, ApplicationHost.GetInstance().Context.Paths.WorkspaceDirectoryPath);
        if (!System.IO.File.Exists(fileName))
        {
            scenePreviewImage = null;
            this.RaisePropertyChanged("ScenePreviewImage");
            return;
        }
        var bitmap = SKBitmap.Decode(fileName);
        // This uses the same fitting as LoadPreview, but into a 500-pixel square: a 1000x500 image
        // becomes 500x250 at top 125.
        int sceneBitmapSize = 500;
        int width = 0;
        int height = 0;
        int left = 0;
        int top = 0;
        if (bitmap.Width < bitmap.Height)
        {
            width = bitmap.Width * sceneBitmapSize / bitmap.Height;
            height = sceneBitmapSize;
            left = (height - width) / 2;
        }
        else
        {
            width = sceneBitmapSize;
            height = bitmap.Height * sceneBitmapSize / bitmap.Width;
            top = (width - height) / 2;
        }
        scenePreviewImage = new SKBitmap(sceneBitmapSize, sceneBitmapSize);

        using (var canvas = new SKCanvas(scenePreviewImage))
        {
            canvas.Clear(SKColors.Transparent);
            canvas.DrawBitmap(bitmap, new SKRect(left, top, left + width, top + height));
        }
        this.RaisePropertyChanged("ScenePreviewImage");
    }

    // -------          INIT          -------
    public void Init()
    {
    }

    // -------          CLOSE SOFTWARE         -------
    public void CloseSoftware()
    {
    }

    // -------          PRE-CLEAR          -------
    public void Preclear()
    {
    }

    // -------          CLEAR          -------
    public void Clear()
    {
        // Fields are reset directly, bypassing the setters, so no change is raised for path or
        // intensity; with the path empty, the two loads null the bitmaps.
        backgroundPath = "";

        backgroundIntensity = 1;

        scenePreviewImage = null;

        LoadPreview();
        LoadScenePreview();
    }

    // -------          COPY          -------
    public void Copy(IModule context)
    {
        Clear();

        // The source must be a ViewPreviewSettings, and the bitmaps are rebuilt from the copied
        // path rather than shared.
        var g1000Context = context as ViewPreviewSettings;
        backgroundPath = g1000Context.backgroundPath;

        backgroundIntensity = g1000Context.backgroundIntensity;

        LoadPreview();
        LoadScenePreview();
    }

    // -------          SAVE          -------
    public void Save(XmlSaveFile saveFile, XmlElement parent)
    {
        string backgrPath = backgroundPath;
        // If the path is a key in the save context's ChangedResources, the mapped path is written
        // instead of the current one.
        if(saveFile.Context.ChangedResources.ContainsKey(backgrPath))
            backgrPath = saveFile.Context.ChangedResources[backgrPath];

        XmlUtils.StoreRelativePathIfPossible(saveFile.XmlDoc, parent, "BackgroundImage", 
            backgrPath, saveFile.FileName);

        XmlUtils.AppendElement(saveFile, parent, "BackgrIntensity", backgroundIntensity.ToString());
    }

    // -------          LOAD          -------
    public void Load(XmlLoadFile loadFile, XmlNode parent)
    {
        Clear();

        // Unknown child elements are ignored, and the intensity is read with bounds 0 and 1; if
        // its element is absent, the field keeps its reset value of 1.
        foreach (XmlNode childNode in parent.ChildNodes)
        {
            if (childNode.Name == "BackgroundImage")
                backgroundPath = childNode.InnerText;
            else if(childNode.Name == "BackgrIntensity")
                XmlUtils.TryToLoadFloat(childNode, childNode.Name, 0, 1, ref backgroundIntensity);
        }

        // The bitmaps are built once, after all children are read, because the fields are set
        // directly and no setter triggers a load.
        LoadPreview();
        LoadScenePreview();
    }
}

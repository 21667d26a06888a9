/*
 * Module that holds a background image path and intensity and keeps three bitmaps built from the
 * image file: a preview capped at 3840 pixels on its longer side, a 3840 square letterboxed copy,
 * and a 500 square scene thumbnail. Setting the path, Load, Clear and Copy all rebuild the bitmaps
 * from disk, and an empty path or a missing file leaves them null. Save and Load write and read
 * only the path and intensity as XML elements; the bitmaps are never stored.
 */
using System;
using System.IO;
using System.Xml;
using FenbeRa.Mathematics;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;

public sealed class PreviewViews : ReactiveObject, IModule
{
    /// <summary>
    /// Letterboxed 3840 by 3840 copy of the background, with the image centred on a transparent
    /// square.
    /// </summary>
    private SKBitmap fFullscalePreviewImage;
    private SKBitmap fPreviewImage;
    private SKBitmap fScenePreviewImage;
    private string fBackgroundPath;
    private float fBackgroundIntensity;

    public string Name
    {
        get { return "Views"; }
    }

    public SKBitmap FullscalePreviewImage
    {
        get { return this.fFullscalePreviewImage; }
    }

    public SKBitmap PreviewImage
    {
        get { return this.fPreviewImage; }
    }

    public SKBitmap ScenePreviewImage
    {
        get { return this.fScenePreviewImage; }
    }

    public float BackgroundIntensity
    {
        get { return this.fBackgroundIntensity; }
        set
        {
            this.fBackgroundIntensity = value;
            // The value is passed through PutToRange with bounds 0 and 1 before the notifications,
            // and both property names are raised so bindings to either form stay in step.
            MathUtils.PutToRange( ref this.fBackgroundIntensity, 0f, 1f );
            this.RaisePropertyChanged( "BackgroundIntensity" );
            this.RaisePropertyChanged( "BackgroundIntensityInt" );
        }
    }

    /// <summary>
    /// Percent view of the intensity: the getter turns 0.456 into 46 by rounding, and the setter
    /// turns 75 into 0.75.
    /// </summary>
    public float BackgroundIntensityInt
    {
        get { return ( int )MathF.Round( this.fBackgroundIntensity * 100f ); }
        set
        {
            this.fBackgroundIntensity = value / 100f;
            MathUtils.PutToRange( ref this.fBackgroundIntensity, 0f, 1f );
            this.RaisePropertyChanged( "BackgroundIntensity" );
            this.RaisePropertyChanged( "BackgroundIntensityInt" );
        }
    }

    public string BackgroundPath
    {
        get { return this.fBackgroundPath; }
        set
        {
            // Assigning the same path does nothing, so the bitmaps are decoded only when the path
            // really changes.
            if( this.fBackgroundPath == value )
                return;
            this.fBackgroundPath = value;
            this.RaisePropertyChanged( "BackgroundPath" );
            this.RaisePropertyChanged( "ShortBackgroundPath" );
            this.UpdatePreviewImages();
            this.UpdateScenePreviewImage();
        }
    }

    public string ShortBackgroundPath
    {
        get
        {
            if( this.fBackgroundPath == "" )
                return "Not Set";
            int max_length = 40;
            if( this.fBackgroundPath.Length < max_length )
                return this.fBackgroundPath;
            // Paths of 40 characters or more become three dots plus the last 37 characters, 40
            // characters in all; a 50-character path keeps characters 13 to 49.
            return "..." + this.fBackgroundPath.Substring( this.fBackgroundPath.Length - ( max_length - 3 ), max_length - 3 );
        }
    }

    private void UpdatePreviewImages()
    {
        if( this.fBackgroundPath == "" )
        {
            this.fFullscalePreviewImage = null;
            this.fPreviewImage = null;
            this.RaisePropertyChanged( "PreviewImage" );
            return;
        }

        // Relative paths are resolved against the workspace directory before the existence check.
        string full_path = FileUtils.ToFullPath( this.fBackgroundPath, ApplicationController.GetInstance().Context.Paths.WorkspaceDirectoryPath );
        if( !File.Exists( full_path ) )
        {
            this.fFullscalePreviewImage = null;
            this.fPreviewImage = null;
            this.RaisePropertyChanged( "PreviewImage" );
            return;
        }

        SKBitmap image = SKBitmap.Decode( full_path );
        int max_size = 3840;
        // Oversized images are scaled down with the aspect ratio kept, so 7680 by 4320 becomes
        // 3840 by 2160. Smaller images are used as decoded, so the preview is then the same bitmap
        // object that the full-scale copy is drawn from.
        if( Math.Max( image.Width, image.Height ) > max_size )
        {
            int width = 0;
            int height = 0;
            if( image.Width > image.Height )
            {
                width = max_size;
                height = ( int )( ( long )( image.Height * max_size ) / image.Width );
            }
            else
            {
                height = max_size;
                width = ( int )( ( long )( image.Width * max_size ) / image.Height );
            }
            this.fPreviewImage = new SKBitmap( width, height, false );
            using( SKCanvas canvas = new SKCanvas( this.fPreviewImage ) )
            {
                float scale_x = ( float )width / image.Width;
                float scale_y = ( float )height / image.Height;
                SKPaint paint = new SKPaint() { FilterQuality = SKFilterQuality.High };
                canvas.Scale( scale_x, scale_y );
                canvas.DrawBitmap( image, 0f, 0f, paint );
            }
        }
        else
        {
            this.fPreviewImage = image;
        }

        int dest_width = 0;
        int dest_height = 0;
        int offset_x = 0;
        int offset_y = 0;
        // The longer side is fitted to 3840 and the shorter one centred, so smaller images are
        // scaled up: 1920 by 1080 becomes 3840 by 2160, drawn 840 pixels from the top. This step
        // draws from the decoded image, not from the capped preview.
        if( image.Width < image.Height )
        {
            dest_width = image.Width * max_size / image.Height;
            dest_height = max_size;
            offset_x = ( dest_height - dest_width ) / 2;
            offset_y = 0;
        }
        else
        {
            dest_width = max_size;
            dest_height = image.Height * max_size / image.Width;
            offset_x = 0;
            offset_y = ( dest_width - dest_height ) / 2;
        }
        this.fFullscalePreviewImage = new SKBitmap( max_size, max_size, false );
        using( SKCanvas canvas = new SKCanvas( this.fFullscalePreviewImage ) )
        {
            canvas.Clear( SKColors.Transparent );
            canvas.DrawBitmap( image, new SKRect( offset_x, offset_y, offset_x + dest_width, offset_y + dest_height ), null );
        }
        // Both bitmaps are announced through this single PreviewImage notification.
        this.RaisePropertyChanged( "PreviewImage" );
    }

    private void UpdateScenePreviewImage()
    {
        if( this.fBackgroundPath == "" )
        {
            this.fScenePreviewImage = null;
            this.RaisePropertyChanged( "ScenePreviewImage" );
            return;
        }

        string full_path = FileUtils.ToFullPath( this.fBackgroundPath, ApplicationController.GetInstance().Context.Paths.WorkspaceDirectoryPath );
        if( !File.Exists( full_path ) )
        {
            this.fScenePreviewImage = null;
            this.RaisePropertyChanged( "ScenePreviewImage" );
            return;
        }

        SKBitmap image = SKBitmap.Decode( full_path );
        int size = 500;
        int dest_width = 0;
        int dest_height = 0;
        int offset_x = 0;
        int offset_y = 0;
        // Uses the same centring as the full-scale copy but into 500 by 500, so a 1000 by 2000
        // image is drawn 250 wide and 125 pixels from the left.
        if( image.Width < image.Height )
        {
            dest_width = image.Width * size / image.Height;
            dest_height = size;
            offset_x = ( dest_height - dest_width ) / 2;
            offset_y = 0;
        }
        else
        {
            dest_width = size;
            dest_height = image.Height * size / image.Width;
            offset_x = 0;
            offset_y = ( dest_width - dest_height ) / 2;
        }
        this.fScenePreviewImage = new SKBitmap( size, size, false );
        using( SKCanvas canvas = new SKCanvas( this.fScenePreviewImage ) )
        {
            canvas.Clear( SKColors.Transparent );
            canvas.DrawBitmap( image, new SKRect( offset_x, offset_y, offset_x + dest_width, offset_y + dest_height ), null );
        }
        this.RaisePropertyChanged( "ScenePreviewImage" );
    }

    public void Init()
    {
    }

    public void CloseSoftware()
    {
    }

    public void Preclear()
    {
    }

    public void Save( XmlSaveFile aFile, XmlElement aElement )
    {
        string path = this.fBackgroundPath;
        // If the path has an entry in this save context's changed resources, the mapped path is
        // written instead, relative to the saved file where possible.
        if( aFile.Context.ChangedResources.ContainsKey( path ) )
            path = aFile.Context.ChangedResources[ path ];
        XmlUtils.StoreRelativePathIfPossible( aFile.XmlDoc, aElement, "BackgroundImage", path, aFile.FileName );
        XmlUtils.AppendElement( ( XmlDocument )aFile, aElement, "BackgrIntensity", this.fBackgroundIntensity.ToString() );
    }

    public void Load( XmlLoadFile aFile, XmlNode aNode )
    {
        // Clear first resets the path to empty and the intensity to 1, so elements that are absent
        // keep those defaults.
        this.Clear();
        foreach( XmlNode node in aNode.ChildNodes )
        {
            if( node.Name == "BackgroundImage" )
            {
                // Fields are set directly, so the setters' notifications and bitmap rebuilds don't
                // run for each element; the bitmaps are rebuilt once after the loop.
                this.fBackgroundPath = node.InnerText;
                continue;
            }
            if( node.Name == "BackgrIntensity" )
            {
                // Read through ref with bounds 0 and 1, on top of the default of 1 set by Clear.
                XmlUtils.TryToLoadFloat( node, node.Name, 0f, 1f, ref this.fBackgroundIntensity );
            }
        }
        this.UpdatePreviewImages();
        this.UpdateScenePreviewImage();
    }

    public void Clear()
    {
        this.fBackgroundPath = "";
        this.fBackgroundIntensity = 1f;
        this.fScenePreviewImage = null;
        this.UpdatePreviewImages();
        this.UpdateScenePreviewImage();
    }

    public void Copy( IModule aSource )
    {
        // Only the path and intensity are taken from the source; the bitmaps are decoded again
        // from the file rather than shared.
        this.Clear();
        PreviewViews source = aSource as PreviewViews;
        this.fBackgroundPath = source.fBackgroundPath;
        this.fBackgroundIntensity = source.fBackgroundIntensity;
        this.UpdatePreviewImages();
        this.UpdateScenePreviewImage();
    }
}

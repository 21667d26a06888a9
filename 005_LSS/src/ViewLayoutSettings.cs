/*
 * Holds the view layout settings module: window geometry, scene and track sizes, video preview
 * options, the audio strip width and the strip renderer switch. Each public setter ignores an
 * equal value, otherwise stores it and raises change notifications for itself and its Readonly
 * companion. Clear, Copy and Load write the backing fields directly, so they raise no
 * notifications; Copy and Load call Clear first. Save writes one XML element per setting, with
 * window geometry only when SaveWindowPosition is set, and Load reads child nodes back by name,
 * keeping defaults for anything missing.
 */
global using ViewSettings = ViewLayoutSettings;
using Avalonia;
using FenbeRa.Xml;
using ReactiveUI;
using System;
using System.Xml;

public sealed class ViewLayoutSettings : ReactiveObject, IModule
{
    #region Default Values
    /// <summary>
    /// These defaults are static and writable; field initializers and Clear read them, so changing
    /// one changes what later instances and Clear calls start with.
    /// </summary>
    public static int DefaultSceneWidth = 100;
    public static int DefaultSceneHeight = 100;
    public static int DefaultTrackHeight = 40;
    public static float DefaultPreviewOpacity = 0.40f;
    public static bool DefaultDisplayBlackDots = true;
    public static bool DefaultSaveWindowPosition = false;
    public static float DefaultStripWidth = 0.0042f;
    public static bool DefaultNewStripRenderer = true;
    #endregion

    #region Properties 
    public string Name => "Settings";

    #region Properties - Window Geometry
    private bool _SaveWindowPosition = DefaultSaveWindowPosition;
    public bool SaveWindowPosition
    {
        get { return _SaveWindowPosition; }
        set 
        { 
            // Returning early on an equal value keeps bindings from seeing a change notification
            // when nothing changed.
            if (_SaveWindowPosition == value) return;
            _SaveWindowPosition = value;
            this.RaisePropertyChanged("SaveWindowPosition");
            // The Readonly companion returns the same field, so it is notified together with the
            // main property.
            this.RaisePropertyChanged("SaveWindowPositionReadonly");
        }
    }

    public bool SaveWindowPositionReadonly => _SaveWindowPosition;

    // Whether the main window puts back the position and size it opened with before the layout is
    // saved, when window positions are not saved (written by area start; nothing sets it yet).
    public bool UseLastPositionAndSize { get; set; }

    private Point _WindowPosition;
    public Point WindowPosition
    {
        get { return _WindowPosition; }
        set 
        { 
            // Avalonia Point compares by value, so setting the same coordinates raises nothing.
            if (_WindowPosition == value) return;
            _WindowPosition = value;
            this.RaisePropertyChanged("WindowPosition");
            this.RaisePropertyChanged("WindowPositionReadonly");
        }
     }

    public Point WindowPositionReadonly => _WindowPosition;

    private Size _WindowSize;
    public Size WindowSize
    {
        get { return _WindowSize; }
        set 
        { 
            if (_WindowSize == value) return;
            _WindowSize = value;
            this.RaisePropertyChanged("WindowSize");
            this.RaisePropertyChanged("WindowSizeReadonly");
        }
    }

    public Size WindowSizeReadonly => _WindowSize;

    #endregion

    #region Properties - Scene
    private int _SceneWidth = DefaultSceneWidth;
    public int SceneWidth
    {
        get { return _SceneWidth; }
        set 
        { 
            if (_SceneWidth == value) return;
            _SceneWidth = value;
            this.RaisePropertyChanged("SceneWidth");
            this.RaisePropertyChanged("SceneWidthReadonly");
        }
    }

    public int SceneWidthReadonly => _SceneWidth;

    private int _SceneHeight = DefaultSceneHeight;
    public int SceneHeight
    {
        get { return _SceneHeight; }
        set 
        { 
            if (_SceneHeight == value) return;
            _SceneHeight = value;
            this.RaisePropertyChanged("SceneHeight");
            this.RaisePropertyChanged("SceneHeightReadonly");
        }
    }

    public int SceneHeightReadonly => _SceneHeight;
    #endregion

    #region Properties - Tracks
    private int _TrackHeight = DefaultTrackHeight;
    public int TrackHeight
    {
        get { return _TrackHeight; }
        set 
        { 
            if (_TrackHeight == value) return;
            _TrackHeight = value;
            this.RaisePropertyChanged("TrackHeight");
            this.RaisePropertyChanged("TrackHeightReadonly");
        }
    }

    /// <summary>
    /// Exposes the int height widened to double, for consumers that expect a double.
    /// </summary>
    public double TrackHeightReadonly => _TrackHeight;
    #endregion

    #region Properties - Video
    private float _VideoScenePreviewOpacity = DefaultPreviewOpacity;
    public float VideoScenePreviewOpacity
    {
        get { return _VideoScenePreviewOpacity; }
        set
        {
            if (_VideoScenePreviewOpacity == value) return;
            _VideoScenePreviewOpacity = value;
            this.RaisePropertyChanged("VideoScenePreviewOpacity");
            // Opacity has no Readonly companion; the percentage view is the one notified instead.
            this.RaisePropertyChanged("VideoScenePreviewOpacityPerc");
        }
    }

    /// <summary>
    /// Scales the 0–1 opacity to a whole percent, e.g. the default 0.40 gives 40 and 0.456 gives
    /// 46.
    /// </summary>
    public int VideoScenePreviewOpacityPerc => (int)MathF.Round(_VideoScenePreviewOpacity * 100f);

    private bool _DisplayBlackDots = DefaultDisplayBlackDots;
    public bool DisplayBlackDots
    {
        get { return _DisplayBlackDots; }
        set 
        { 
            if (_DisplayBlackDots == value) return;
            _DisplayBlackDots = value;
            this.RaisePropertyChanged("DisplayBlackDots");
            this.RaisePropertyChanged("DisplayBlackDotsReadonly");
        }
    }

    public bool DisplayBlackDotsReadonly => _DisplayBlackDots;
    #endregion

    #region Properties - Audio
    private float _StripWidth = DefaultStripWidth;
    public float StripWidth
    {
        get { return _StripWidth; }
        set
        {
            if (_StripWidth == value) return;
            _StripWidth = value;
            this.RaisePropertyChanged("StripWidth");
            this.RaisePropertyChanged("StripWidthReadonly");
        }
    }

    public float StripWidthReadonly => _StripWidth;
    #endregion


    #region Properties - User Interface
    private bool _IsNewStripRendererEnabled = DefaultNewStripRenderer;
    public bool IsNewStripRendererEnabled
    {
        get { return _IsNewStripRendererEnabled; }
        set
        {
            if (_IsNewStripRendererEnabled == value) return;
            _IsNewStripRendererEnabled = value;
            this.RaisePropertyChanged("IsNewStripRendererEnabled");
            this.RaisePropertyChanged("IsNewStripRendererEnabledReadonly");
        }
    }

    public bool IsNewStripRendererEnabledReadonly => _IsNewStripRendererEnabled;
    #endregion
    #endregion

    #region Methods - Initial Stuff
    /// <summary>
    /// Init, CloseSoftware and Preclear have empty bodies, so these module steps do nothing for the
    /// settings.
    /// </summary>
    public void Init()
    {

    }

    public void CloseSoftware()
    {

    }

    public void Preclear()
    {

    }

    /// <summary>
    /// Assigns fields instead of properties, so no change notifications are raised; window position
    /// and size become zero, and UseLastPositionAndSize is left as it is.
    /// </summary>
    public void Clear()
    {
        _SaveWindowPosition = DefaultSaveWindowPosition;
        _WindowPosition = new();
        _WindowSize = new();

        _SceneWidth = DefaultSceneWidth;
        _SceneHeight = DefaultSceneHeight;

        _TrackHeight = DefaultTrackHeight;

        _VideoScenePreviewOpacity = DefaultPreviewOpacity;
        _DisplayBlackDots = DefaultDisplayBlackDots;

        _StripWidth = DefaultStripWidth;

        _IsNewStripRendererEnabled = DefaultNewStripRenderer;
    }
    #endregion

    #region Methods - Copy / Save / Load
    /// <summary>
    /// b must be a ViewLayoutSettings; for any other module stg is null and the first field read
    /// throws. UseLastPositionAndSize is not copied.
    /// </summary>
    public void Copy(IModule b)
    {
        ViewLayoutSettings stg;
        Clear();

        stg = b as ViewLayoutSettings;

        _SaveWindowPosition = stg._SaveWindowPosition;
        _WindowPosition = stg._WindowPosition;
        _WindowSize = stg._WindowSize;

        _SceneWidth = stg._SceneWidth;
        _SceneHeight = stg._SceneHeight;
        _TrackHeight = stg._TrackHeight;

        _VideoScenePreviewOpacity = stg._VideoScenePreviewOpacity;
        _DisplayBlackDots = stg._DisplayBlackDots;

        _StripWidth = stg._StripWidth;

        _IsNewStripRendererEnabled = stg._IsNewStripRendererEnabled;
    }

    public void Save(XmlSaveFile s, XmlElement xRoot)
    {
        // The geometry element is written only when saving is enabled, so its SaveWindowPos
        // attribute always reads "True" here; Load treats a file without it as positions not
        // saved.
        if (_SaveWindowPosition)
        {
            XmlElement xWindowPosition = s.XmlDoc.CreateElement("WindowPosition");
            XmlUtils.AppendAttribute(s.XmlDoc, xWindowPosition, "SaveWindowPos", _SaveWindowPosition.ToString());

            // The coordinates and size are cut to whole numbers before saving, e.g. an X of 120.7
            // is stored as 120.
            Point po = new Point((int)_WindowPosition.X, (int)_WindowPosition.Y);
            XmlUtils.SavePoint(s.XmlDoc, xWindowPosition, "Position", po);

            Size si = new Size((int)_WindowSize.Width, (int)_WindowSize.Height);
            XmlUtils.SaveSize(s.XmlDoc, xWindowPosition, "Size", si);

            xRoot.AppendChild(xWindowPosition);
        }

        #region Tracks
        {
            // Booleans are written by ToString as "True" or "False"; Load compares
            // case-insensitively for the window flag.
            XmlUtils.AppendElement(s.XmlDoc, xRoot, "TrackHeight", _TrackHeight.ToString());
        }
        #endregion

        #region Scene
        {
            XmlUtils.AppendElement(s.XmlDoc, xRoot, "SceneWidth", _SceneWidth.ToString());
            XmlUtils.AppendElement(s.XmlDoc, xRoot, "SceneHeight", _SceneHeight.ToString());
        }
        #endregion

        #region Video
        {
            XmlUtils.AppendElement(s.XmlDoc, xRoot, "DisplayBlackDots", _DisplayBlackDots.ToString());
            XmlUtils.AppendElement(s.XmlDoc, xRoot, "VideoScenePreviewOpacity", _VideoScenePreviewOpacity.ToString());
        }
        #endregion

        #region Audio
        {
            XmlUtils.AppendElement(s.XmlDoc, xRoot, "StripWidth", _StripWidth.ToString());
        }
        #endregion

        #region User Interface
        {
            XmlUtils.AppendElement(s.XmlDoc, xRoot, "IsNewStripRendererEnabled", _IsNewStripRendererEnabled.ToString());
        }
        #endregion

        {
            // An empty LSSSPI element is appended on every save.
            XmlElement xSPI = s.XmlDoc.CreateElement("LSSSPI");
            xRoot.AppendChild(xSPI);
        }
    }

    public void Load(XmlLoadFile l, XmlNode xRoot)
    {
        // Clearing first means any setting absent from the file keeps its default value.
        Clear();

        foreach (XmlNode node in xRoot.ChildNodes)
        {
            #region Window Position
            if (node.Name == "WindowPosition")
            {
                // Without the attribute, or with any value other than true, the window position
                // stays unsaved and the geometry keeps the zero values set by Clear.
                if (XmlUtils.GetNodeAttribute(node, "SaveWindowPos", out string attrHash))
                {
                    _SaveWindowPosition = false;
                    if (attrHash.ToLower() == "true")
                    {
                        _SaveWindowPosition = true;

                        SetWindowGeometryFromXml(node);
                    }
                }
            }
            #endregion

            #region Tracks
            // This chain stops at the first loader that accepts the node, so each node sets at
            // most one of these settings; each int is loaded with a lower bound of 1.
            if (XmlUtils.TryToLoadInt(node, "TrackHeight", 1, int.MaxValue, ref _TrackHeight)) { }
            #endregion

            #region Scene
            else if (XmlUtils.TryToLoadInt(node, "SceneWidth", 1, int.MaxValue, ref _SceneWidth)) { }
            else if (XmlUtils.TryToLoadInt(node, "SceneHeight", 1, int.MaxValue, ref _SceneHeight)) { }
            #endregion

            #region Video
            else if (XmlUtils.TryToLoadBool(node, "DisplayBlackDots", ref _DisplayBlackDots)) { }
            else if (XmlUtils.TryToLoadFloat(node, "VideoScenePreviewOpacity", ref _VideoScenePreviewOpacity)) { }
            #endregion

            #region Audio
            else if (XmlUtils.TryToLoadFloat(node, "StripWidth", ref _StripWidth))
            {
                // A stored width of zero or less is replaced by the default 0.0042.
                if (_StripWidth <= 0f)
                {
                    _StripWidth = DefaultStripWidth;
                }
            }
            #endregion

            #region User Interface
            else if (XmlUtils.TryToLoadBool(node, "IsNewStripRendererEnabled", ref _IsNewStripRendererEnabled)) { }
            else if (node.Name == "IsNewStripRendererEnabled")
            {
                // Reached when a node has this name but TryToLoadBool returned false, so an
                // unreadable value falls back to the default of true.
                _IsNewStripRendererEnabled = DefaultNewStripRenderer;
            }
            #endregion
        }
    }
    #endregion

    #region Methods - Utils
    private void SetWindowGeometryFromXml(XmlNode node)
    {
        Point po = new();
        Size si = new();
        // Counts successful loads; geometry is accepted only when it reaches two, e.g. a node
        // holding only Position gives 1 and both values are reset to zero.
        int count = 0;

        foreach (XmlNode child in node.ChildNodes)
        {
            // The count does not check which value loaded, so two Position children and no Size
            // also reach 2, giving the saved position and a zero size.
            if (XmlUtils.TryToLoadAvaloniaPoint(child, "Position", ref po)) count++;
            if (XmlUtils.TryToLoadAvaloniaSize(child, "Size", ref si)) count++;
        }

        if (count == 2)
        {
            _WindowPosition = new Point(po.X, po.Y);
            _WindowSize = new Size(si.Width, si.Height);
        }
        else
        {
            _WindowPosition = new();
            _WindowSize = new();
        }
    }
    #endregion
}

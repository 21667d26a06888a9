/*
 * Holds the view preferences (scene size, track height, preview opacity, black dots, and the
 * window position and size) as reactive properties. Every setter ignores an unchanged value and
 * otherwise raises notifications for the property and its paired read-only or percentage property.
 * Clear, Copy and Load assign the fields directly, so they raise no notifications. Load clears
 * first, so values missing from the XML fall back to the static defaults. Save writes the window
 * data only when SaveWindowPosition is set.
 */
using System;
using System.Xml;
using Avalonia;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class ViewSettings : ReactiveObject, IModule
{
    /// <summary>
    /// These are mutable statics, and Clear reads them at call time, so changing one affects every
    /// later reset.
    /// </summary>
    public static int DefaultSceneWidth = 100;
    public static int DefaultSceneHeight = 100;
    public static int DefaultTrackHeight = 40;
    public static float DefaultPreviewOpacity = 0.4F;
    public static bool DefaultDisplayBlackDots = true;
    public static bool DefaultSaveWindowPosition = false;

    /// <summary>
    /// Stays at the default zero point and size until it is set, copied or loaded.
    /// </summary>
    private Point _windowPosition;
    private Size _windowSize;
    private bool _saveWindowPosition = DefaultSaveWindowPosition;
    private int _sceneWidth = DefaultSceneWidth;
    private int _sceneHeight = DefaultSceneHeight;
    private int _trackHeight = DefaultTrackHeight;
    private float _previewOpacity = DefaultPreviewOpacity;
    private bool _displayBlackDots = DefaultDisplayBlackDots;

    public string Name => "Settings";

    public bool SaveWindowPosition
    {
        get => _saveWindowPosition;
        set
        {
            // Returning early on an equal value keeps both notifications from firing when nothing
            // changed. Every setter below uses the same pattern.
            if (_saveWindowPosition == value)
                return;

            _saveWindowPosition = value;
            this.RaisePropertyChanged(
                "SaveWindowPosition");
            this.RaisePropertyChanged(
                "SaveWindowPositionReadonly");
        }
    }

    public bool SaveWindowPositionReadonly => _saveWindowPosition;

    public Point WindowPosition
    {
        get => _windowPosition;
        set
        {
            if (_windowPosition == value)
                return;

            _windowPosition = value;
            this.RaisePropertyChanged(
                "WindowPosition");
            this.RaisePropertyChanged(
                "WindowPositionReadonly");
        }
    }

    public Point WindowPositionReadonly => _windowPosition;

    public Size WindowSize
    {
        get => _windowSize;
        set
        {
            if (_windowSize == value)
                return;

            _windowSize = value;
            this.RaisePropertyChanged(
                "WindowSize");
            this.RaisePropertyChanged(
                "WindowSizeReadonly");
        }
    }

    public Size WindowSizeReadonly => _windowSize;

    public int SceneWidth
    {
        get => _sceneWidth;
        set
        {
            if (_sceneWidth == value)
                return;

            _sceneWidth = value;
            this.RaisePropertyChanged(
                "SceneWidth");
            this.RaisePropertyChanged(
                "SceneWidthReadonly");
        }
    }

    public int SceneWidthReadonly => _sceneWidth;

    public int SceneHeight
    {
        get => _sceneHeight;
        set
        {
            if (_sceneHeight == value)
                return;

            _sceneHeight = value;
            this.RaisePropertyChanged(
                "SceneHeight");
            this.RaisePropertyChanged(
                "SceneHeightReadonly");
        }
    }

    public int SceneHeightReadonly => _sceneHeight;

    public int TrackHeight
    {
        get => _trackHeight;
        set
        {
            if (_trackHeight == value)
                return;

            _trackHeight = value;
            this.RaisePropertyChanged(
                "TrackHeight");
            this.RaisePropertyChanged(
                "TrackHeightReadonly");
        }
    }

    /// <summary>
    /// Exposes the int track height widened to double.
    /// </summary>
    public double TrackHeightReadonly => _trackHeight;

    /// <summary>
    /// Holds a fraction, with 0.4 as the default. A change also raises
    /// VideoScenePreviewOpacityPerc, which is derived from this value.
    /// </summary>
    public float VideoScenePreviewOpacity
    {
        get => _previewOpacity;
        set
        {
            if (_previewOpacity == value)
                return;
            _previewOpacity = value;
            this.RaisePropertyChanged(
                "VideoScenePreviewOpacity");
            this.RaisePropertyChanged(
                "VideoScenePreviewOpacityPerc");
        }
    }

    /// <summary>
    /// Converts the fraction to a whole percent, so 0.4 becomes 40. MathF.Round sends exact
    /// midpoints to the even integer.
    /// </summary>
    public int VideoScenePreviewOpacityPerc =>
        (int)MathF.Round(_previewOpacity * 100f);

    public bool DisplayBlackDots
    {
        get => _displayBlackDots;
        set
        {
            if (_displayBlackDots == value)
                return;
            _displayBlackDots = value;
            this.RaisePropertyChanged("DisplayBlackDots");
            this.RaisePropertyChanged("DisplayBlackDotsReadonly");
        }
    }

    public bool DisplayBlackDotsReadonly => _displayBlackDots;

    public void Init()
        { }

    public void CloseSoftware()
        { }

    public void Preclear()
        { }

    /// <summary>
    /// Resets every field, including the window position and size, to its default without raising
    /// notifications.
    /// </summary>
    public void Clear()
    {
        _saveWindowPosition = DefaultSaveWindowPosition;
        _windowPosition = default;
        _windowSize = default;
        _sceneWidth = DefaultSceneWidth;
        _sceneHeight = DefaultSceneHeight;
        _trackHeight = DefaultTrackHeight;
        _previewOpacity = DefaultPreviewOpacity;
        _displayBlackDots = DefaultDisplayBlackDots;
    }

    public void Copy(IModule other)
    {
        // Clearing first means that a source of any other IModule type leaves this instance at its
        // defaults.
        Clear();

        if (other is ViewSettings source)
        {
            _saveWindowPosition = source._saveWindowPosition;
            _windowPosition = source._windowPosition;
            _windowSize = source._windowSize;

            _sceneWidth = source._sceneWidth;
            _sceneHeight = source._sceneHeight;
            _trackHeight = source._trackHeight;
            _previewOpacity = source._previewOpacity;
            _displayBlackDots = source._displayBlackDots;
        }
    }

    public void Save(XmlSaveFile saveFile, XmlElement element)
    {
        // Window data is written only when saving is enabled, so the attribute below is always
        // "True" at this point.
        if (_saveWindowPosition)
        {
            XmlElement windowElement = saveFile.XmlDoc.CreateElement("WindowPosition");

            XmlUtils.AppendAttribute((XmlDocument)saveFile, windowElement, "SaveWindowPos", _saveWindowPosition.ToString());

            // The int casts truncate the coordinates and dimensions, so an X of 12.7 is saved as
            // 12.
            Point position = new((int)_windowPosition.X, (int)_windowPosition.Y);
            XmlUtils.SavePoint((XmlDocument)saveFile, windowElement, "Position", position);

            Size size = new((int)_windowSize.Width, (int)_windowSize.Height);
            XmlUtils.SaveSize((XmlDocument)saveFile, windowElement, "Size", size);

            element.AppendChild(windowElement);
        }

        // The remaining settings are always written, each as a text child element.
        XmlUtils.AppendElement(
            saveFile.XmlDoc, element, "TrackHeight", _trackHeight.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, element,
            "SceneWidth", _sceneWidth.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, element,
            "SceneHeight", _sceneHeight.ToString());
        XmlUtils.AppendElement(
            saveFile.XmlDoc, element, "DisplayBlackDots", _displayBlackDots.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, element, "VideoScenePreviewOpacity",
            _previewOpacity.ToString());
        // An empty LSSSPI element is appended after the settings.
        XmlElement spiElement = saveFile.XmlDoc.CreateElement("LSSSPI");
        element.AppendChild(spiElement);
    }

    public void Load(XmlLoadFile loadFile, XmlNode node)
    {
        // Starting from Clear means that any element absent from the file leaves its default in
        // place.
        Clear();

        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.Name == "WindowPosition")
            {
                if (XmlUtils.GetNodeAttribute(child, "SaveWindowPos", out string value))
                {
                    // Window saving stays off unless the attribute reads "true" in any letter
                    // case, matching the "True" that Save writes. In that case both the position
                    // and the size are then read.
                    _saveWindowPosition = false;
                    if (value.ToLower() != "true")
                        continue;

                    _saveWindowPosition = true;
                    LoadWindowPosition(child);
                }
            }

            // The && operators stop at the first loader that returns true, so each child is
            // handled by the first matching loader in this order. Every child, including
            // WindowPosition, passes through this chain. The integer settings require values of at
            // least 1.
            if (!XmlUtils.TryToLoadInt(child, "TrackHeight", 1, int.MaxValue, ref _trackHeight) &&
                !XmlUtils.TryToLoadInt(child, "SceneWidth", 1, int.MaxValue, ref _sceneWidth) &&
                !XmlUtils.TryToLoadInt(child, "SceneHeight", 1, int.MaxValue, ref _sceneHeight) &&
                !XmlUtils.TryToLoadBool(child, "DisplayBlackDots", ref _displayBlackDots))
                XmlUtils.TryToLoadFloat(child, "VideoScenePreviewOpacity", ref _previewOpacity);
        }
    }

    /// <summary>
    /// Reads Position and Size from the window element's children and counts the successful loads.
    /// </summary>
    private void LoadWindowPosition(XmlNode windowNode)
    {
        int loadedCount;
        Point position;

        position = default;
        Size size;
        size = default;

        loadedCount = 0;

        foreach (XmlNode child in windowNode.ChildNodes)
        {
            if (XmlUtils.TryToLoadAvaloniaPoint(
                child, "Position", ref position))
                ++loadedCount;

            if (XmlUtils.TryToLoadAvaloniaSize(
                child, "Size", ref size))
                ++loadedCount;
        }

        // The stored window position and size are set only after two successful loads. Otherwise
        // both go back to zero, so a partial entry is never applied.
        if (loadedCount == 2)
        {
            _windowPosition = new Point(position.X, position.Y);
            _windowSize = new Size(size.Width, size.Height);
        }
        else
        {
            _windowPosition = new Point();
            _windowSize = new Size();
        }
    }
}

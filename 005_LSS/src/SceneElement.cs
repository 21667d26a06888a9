/*
 * Represents one placed item of a video scene: an image generator clip, its rectangle, X and Y
 * flips and color adjustments. The rect and flip flags raise change notifications. The element
 * links itself and its parent scene into the clip it holds, and replacing the clip disposes the
 * old one. SaveXml and LoadXml use the same element names, and ComputeChecksum combines the clip's
 * upload CRC with the flips and rect.
 */
using Avalonia;
using ReactiveUI;
using LSS.Data.Scenes.VideoScenes;
using FenbeRa.Xml;
using FenbeRa.SystemUtils.Plugins;
using System.Xml;

public sealed class SceneElement : ReactiveObject
{
  private VideoClip _IG;
  private bool _InvertX;
  private bool _InvertY;
  /// <summary>
  /// The default rect spans 0 to 1 on both axes.
  /// </summary>
  private Rect _Rect = new Rect(0, 0, 1, 1);
  private ColorAdjustments _VCS = new ColorAdjustments();

  public SceneElement() { }
  public SceneElement(VideoClip ig, VideoScene parentVS)
  {
    ig.ParentSV = parentVS;
    ig.ParentElem = this;
    _IG = ig;
  }

  public VideoClip ImageGenerator
  {
    get => _IG;
    set
    {
      // A null assignment is ignored, so this setter cannot empty the element.
      if (value == null)
        return;
      var oldIG = _IG;
      // The new clip takes over the old clip's parent scene; with no old clip it gets null.
      var parentVS = _IG?.ParentSV;

      _IG = value;
      // The old clip is disposed only after the field already points at the new one.
      oldIG?.Dispose();

      if (_IG != null)
      {
        _IG.ParentSV = parentVS;
        _IG.ParentElem = this;
      }
    }
  }

  public Rect Rect
  {
    get => _Rect;
    set
    {
      if (_Rect == value)
        return;
      _Rect = value;
      this.RaisePropertyChanged(nameof(Rect));
      // Each setter also raises the matching read-only property, because that property reads the
      // same field.
      this.RaisePropertyChanged(nameof(RectOnly));
    }
  }
  public Rect RectOnly
  {
    get => _Rect;
  }
  public bool InvertX
  {
    get => _InvertX;
    set
    {
      if (_InvertX == value)
        return;
      _InvertX = value;
      this.RaisePropertyChanged(nameof(InvertX));
      this.RaisePropertyChanged(nameof(InvertXReadonly));
    }
  }
  public bool InvertY
  {
    get => _InvertY;
    set
    {
      if (_InvertY == value)
        return;
      _InvertY = value;
      this.RaisePropertyChanged(nameof(InvertY));
      this.RaisePropertyChanged(nameof(InvertYReadonly));
    }
  }
  public bool InvertXReadonly
  {
    get => _InvertX;
  }
  public bool InvertYReadonly
  {
    get => _InvertY;
  }

  public ColorAdjustments ColorSettings
  {
    get => _VCS;
    set => _VCS = value;
  }

  /// <summary>
  /// Sets the fields directly, so no property-change notifications are raised. The clip is cleared
  /// and disposed, but the field still references it.
  /// </summary>
  internal void ResetToDefaults()
  {
    _VCS.ResetToDefaults();
    _Rect = new Rect(0, 0, 1, 1);
    _InvertX = false;
    _InvertY = false;
    if (_IG != null)
    {
      _IG.Clear();
      _IG.Dispose();
    }
  }

  public SceneElement CloneElement()
  {
    // The constructor gives the cloned clip the same parent scene and points its ParentElem at the
    // new element. This needs _IG to be set.
    SceneElement res = new SceneElement(_IG.Clone(), _IG.ParentSV)
    {
      _Rect = _Rect,
      _InvertX = _InvertX,
      _InvertY = _InvertY,
      _VCS = _VCS.Clone()
    };
    return res;
  }

  public void Placeholder()
  {
  }
  public void SaveXml(XmlSaveFile xmlSaveFile, XmlElement root)
  {
    XmlDocument xmlDoc = xmlSaveFile.XmlDoc;

    XmlUtils.SaveRect(xmlDoc, root, "Rect", _Rect);
    XmlUtils.AppendElement(xmlSaveFile.XmlDoc, root, "InvertX", _InvertX.ToString());
    XmlUtils.AppendElement(xmlSaveFile.XmlDoc, root, "InvertY", _InvertY.ToString());
    // Without a clip, neither the ImageGenerator nor the ColorSettings element is written.
    if (_IG == null)
      return;

    PluginUtils.SavePlugin("ImageGenerator", _IG, xmlSaveFile, root);

    XmlElement colorSpecs = xmlSaveFile.XmlDoc.CreateElement("ColorSettings");
    _VCS.SaveToXml(xmlSaveFile, colorSpecs);
    root.AppendChild(colorSpecs);
  }

  public bool LoadXml(XmlLoadFile xmlLoadFile, XmlNode root)
  {
    bool res = false;
    foreach (XmlNode node in root.ChildNodes)
    {
      if (XmlUtils.TryToLoadRect(node, "Rect", ref _Rect))
        continue;
      else if (XmlUtils.TryToLoadBool(node, "InvertX", ref _InvertX))
        continue;
      else if (XmlUtils.TryToLoadBool(node, "InvertY", ref _InvertY))
        continue;
      else
      {
        // The warning count is taken before the plugin load. The "not supported" warning is then
        // added only when the load did not already log a warning of its own.
        int oldWarnings = ApplicationHost.GetInstance().TaskMachine.LoadingImportingTask.WarningsLines;
        if (node.Name == "ImageGenerator")
        {
          if (PluginUtils.TryToLoadPlugin("ImageGenerator", xmlLoadFile, node, typeof(VideoClip), System.Reflection.Assembly.GetExecutingAssembly(), out IPlugin plugin) == true)
          {
            _IG = (VideoClip)plugin;
            // LoadXml returns true only when an image generator was loaded; child nodes with other
            // names are skipped.
            res = true;
          }
          else if (XmlUtils.GetNodeAttribute(node, "Type", out string typeName))
          {
            if (oldWarnings == ApplicationHost.GetInstance().TaskMachine.LoadingImportingTask.WarningsLines)
              ApplicationHost.GetInstance().TaskMachine.LoadingImportingTask.Warning(typeName + " is not supported in current version");

          }
        }
        else if (node.Name == "ColorSettings")
          _VCS.LoadFromXml(xmlLoadFile, node);
      }
    }
    return res;
  }

  public override string ToString()
  {
    return _IG.ToString() + ", " + _Rect;
  }

  public long ComputeChecksum()
  {
    // Uses a seed of 19 and a multiplier of 31 for each field, in long arithmetic. Color settings
    // are not part of the checksum.
    long crc = 19;
    if (_IG != null)
      crc = crc * 31 + _IG.GetUploadCRC();
    crc = crc * 31 + HashUtils.Hash(_InvertX);
    crc = crc * 31 + HashUtils.Hash(_InvertY);
    crc = crc * 31 + HashUtils.Hash(_Rect);

    return crc;
  }
}

/*
 * Holds one placed element of a video scene: a timed image generator, its rectangle, X/Y inversion
 * flags and color adjustment. It works as a ReactiveUI object for the UI, and each setter that
 * notifies also raises the matching read-only mirror property. The element owns its generator:
 * replacing or resetting the generator disposes the old one, and the setter passes on the parent
 * scene and this element as back-references. The class saves and loads its state as XML, with the
 * generator stored as a plugin. ComputeHash combines the saved fields into one value.
 */
global using VideoSceneElement = SceneElement;
using System.Xml;
using Avalonia;
using LSS.Data.Scenes.VideoScenes;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class SceneElement : ReactiveObject
{
    private TimedSceneElement iImageGenerator;
    private bool iInvertXReal;
    private bool iInvertYReal;
    /// <summary>
    /// The default rectangle is the unit square (0, 0, 1, 1); Reset returns it to this value.
    /// </summary>
    private Rect iRect = new Rect(0, 0, 1, 1);
    private ColorAdjustment imageColorSettings = new ColorAdjustment();

    public SceneElement()
    {
    }

    public SceneElement(TimedSceneElement aGen, VideoScene aVideoScene)
    {
        // The generator gets its back-references before it is stored, so it already knows its
        // scene and element when the constructor finishes.
        aGen.ParentSV = aVideoScene;
        aGen.ParentElem = this;
        iImageGenerator = aGen;
    }

    public Rect Rect
    {
        get { return iRect; }
        set
        {
            if (iRect == value)
            {
                return;
            }

            iRect = value;
            // The second notification keeps bindings to the read-only RectOnly in step, because
            // that property has no change event of its own.
            this.RaisePropertyChanged(nameof(Rect));
            this.RaisePropertyChanged(nameof(RectOnly));
        }
    }
    
    public Rect RectOnly => iRect;
    
    public bool InvertX
    {
        get { return iInvertXReal; }
        set
        {
            if (iInvertXReal == value)
            {
                return;
            }

            iInvertXReal = value;
            this.RaisePropertyChanged(nameof(InvertX));
            this.RaisePropertyChanged(nameof(InvertXReadonly));
        }
    }

    public bool InvertY
    {
        get { return iInvertYReal; }
        set
        {
            if (iInvertYReal == value)
            {
                return;
            }

            iInvertYReal = value;
            this.RaisePropertyChanged(nameof(InvertY));
            this.RaisePropertyChanged(nameof(InvertYReadonly));
        }
    }

    public bool InvertXReadonly => iInvertXReal;

    public bool InvertYReadonly => iInvertYReal;

    /// <summary>
    /// This setter raises no change notification, unlike Rect and the invert flags.
    /// </summary>
    public ColorAdjustment ColorSettings
    {
        get { return imageColorSettings; }
        set { imageColorSettings = value; }
    }

    public TimedSceneElement Generator
    {
        get { return iImageGenerator; }
        set
        {
            // Null is ignored, so the generator cannot be cleared through this property.
            if (value == null)
            {
                return;
            }

            TimedSceneElement old = iImageGenerator;
            // The parent scene is read from the outgoing generator before disposal, so the new
            // generator inherits it; when there was no previous generator the parent becomes null.
            VideoScene videoScene = (iImageGenerator != null)
                ? iImageGenerator.ParentSV
                : null;
            iImageGenerator = value;

            if (old != null)
            {
                old.Dispose();
            }

            if (iImageGenerator != null)
            {
                iImageGenerator.ParentSV = videoScene;
                iImageGenerator.ParentElem = this;
            }
        }
    }

    // The callers' names of the members above (the same element under the other name set).
    public TimedSceneElement IG { get => Generator; set => Generator = value; }

    public TimedSceneElement ImageGenerator { get => Generator; set => Generator = value; }

    public ColorAdjustment VCS { get => ColorSettings; set => ColorSettings = value; }

    public SceneElement GetCopy() => CloneElement();

    public void Clear() => Reset();

    internal void Reset()
    {
        imageColorSettings.ResetToDefaults();
        iRect = new Rect(0, 0, 1, 1);
        iInvertXReal = false;
        iInvertYReal = false;

        // The generator is cleared and disposed but the field still holds the reference, so a
        // later Generator assignment disposes that same object again.
        if (iImageGenerator != null)
        {
            iImageGenerator.Clear();
            iImageGenerator.Dispose();
        }
    }

    public SceneElement CloneElement()
    {
        // Throws NullReferenceException when the element has no generator. The copy is attached to
        // the same parent scene, and its color settings are cloned as well.
        SceneElement newItem = new SceneElement(iImageGenerator.Clone (), 
                                                iImageGenerator.ParentSV);
        newItem.iRect = iRect;
        newItem.iInvertXReal = iInvertXReal;
        newItem.iInvertYReal = iInvertYReal;
        newItem.imageColorSettings = imageColorSettings.Clone ();
        return newItem;
    }

    public void Finish()
    {
    }

    public void SaveXml(FenbeRa.Xml.XmlSaveFile aDoc,
                        System.Xml.XmlElement aRoot)
    {
        aDoc.XmlDoc.SaveRect(aRoot, "Rect", iRect);
        aDoc.XmlDoc.AppendElement(aRoot, "InvertX", iInvertXReal.ToString());
        aDoc.XmlDoc.AppendElement(aRoot, "InvertY", iInvertYReal.ToString());

        // Without a generator the method returns early, so neither the generator nor the
        // ColorSettings element is written for this element.
        if (iImageGenerator == null)
        {
            return;
        }

        PluginUtils.SavePlugin("ImageGenerator", iImageGenerator, aDoc, aRoot);

        XmlElement colorSettings = aDoc.XmlDoc.CreateElement("ColorSettings");
        imageColorSettings.SaveToXml(aDoc, colorSettings);
        aRoot.AppendChild(colorSettings);
    }

    public bool LoadXml(FenbeRa.Xml.XmlLoadFile aDoc,
                        System.Xml.XmlNode aRoot)
    {
        XmlNode node;
        bool gotGenerator = false;

        foreach (XmlNode mainNode in aRoot.ChildNodes)
        {
            int warnCount;
            node = mainNode;

            // Each child matches at most one of the three simple fields; the empty block only
            // stops the else-chain once a value was loaded.
            if (node.TryToLoadRect("Rect", ref iRect) ||
                node.TryToLoadBool("InvertX", ref iInvertXReal) ||
                node.TryToLoadBool("InvertY", ref iInvertYReal))
            { }
            else
            if (node.Name == "ImageGenerator")
            {
                // The warning count is taken before the plugin load, so the "not supported"
                // warning below is only added when the loader did not record a warning itself.
                warnCount = ApplicationController.GetInstance().TaskMachine.LoadingImportingTask.WarningsLines;

                if (PluginUtils.TryToLoadPlugin("ImageGenerator", aDoc, node,
                                                typeof (TimedSceneElement),
                                                System.Reflection.Assembly.GetExecutingAssembly(),
                                                out var iImageGenTemp))
                {
                    // The loaded generator is assigned directly and not through the Generator
                    // setter, so ParentSV and ParentElem are not set here and any previous
                    // generator is not disposed.
                    iImageGenerator = (TimedSceneElement) iImageGenTemp; 
                    gotGenerator = true;
                }
                else
                {
                    if (node.GetNodeAttribute("Type", out string type))
                    {
                        if (warnCount == ApplicationController.GetInstance().TaskMachine.LoadingImportingTask.WarningsLines)
                        {
                            ApplicationController.GetInstance().TaskMachine.LoadingImportingTask.AddWarning(
                                type + " is not supported in current version");
                        }
                    }
                }
            }
            else if (node.Name == "ColorSettings")
            {
                imageColorSettings.LoadFromXml(aDoc, node);
            }
        }

        // True only when an ImageGenerator node was present and its plugin loaded; a file with
        // only Rect and flags returns false.
        return gotGenerator;
    }

    public override string ToString()
    {
        // Throws when no generator is set.
        return iImageGenerator.ToString() + ", " + iRect;
    }

    //Pay attention to the fields, which are saved by the Save function
    public long ComputeHash()
    {
        // Uses the usual 19/31 scheme: with no generator the value is ((19*31 + hX)*31 + hY)*31 +
        // hRect. Long arithmetic wraps silently in the default unchecked context. The color
        // settings are not part of the hash.
        long result = 19;

        if (iImageGenerator != null)
        {
            result = result * 31 + iImageGenerator.GetUploadCRC();
        }

        result = result * 31 + CrcHelper.Hash(iInvertXReal);
        result = result * 31 + CrcHelper.Hash(iInvertYReal);
        result = result * 31 + CrcHelper.Hash(iRect);
        return result;
    }
}

/*
 * Library entry that pairs a name and an optional hotkey with a strip animation and notifies bound
 * views of changes; LibraryAnimation is an alias for the type. The Name and Key setters also raise
 * GuiTitle, since the title is built from both. Copying, saving and loading go through the held
 * animation.
 */
global using LibraryAnimation = StripSceneEntry;
using FenbeRa;
using Avalonia;
using Avalonia.Platform.Storage;

using System.Xml;

using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;
using Avalonia.Media;
using DynamicData;
using NP.Utilities;
using Avalonia.Input;
using DynamicData.Binding;
using ReactiveUI;
using System.Reactive.Linq;
using FenbeRa.Xml;
using LSS.Data.Scenes.StripScene;

public sealed class StripSceneEntry : ReactiveObject
{
    public StripSceneEntry()
    {
    }

    /// <summary>
    /// A library entry: the animation under its name.
    /// </summary>
    public StripSceneEntry(string name, StripAnimation animation)
    {
        this.name = name;
        this.animation = animation;
    }

    private string name;
    public string Name
    {
        get => name;
        set
        {
            this.RaiseAndSetIfChanged(ref name, value);
            this.RaisePropertyChanged("GuiTitle");
        }
    }
    public string GuiTitle
    {
        get
        {
            // Example: name "Fade" with a hotkey whose AsString is "F1" gives "Fade (F1)"; without
            // a hotkey the title is just "Fade".
            if (key != null) {
                return name + " (" + key.AsString + ")";
            }
            return name;
        }
    }
    private FenbeRa.SystemUtils.KeyboardUtils.Hotkey key;
    public FenbeRa.SystemUtils.KeyboardUtils.Hotkey Key
    {
        get => key;
        set
        {
            this.RaiseAndSetIfChanged(ref key, value);
            this.RaisePropertyChanged("GuiTitle");
        }
    }
    private StripAnimation animation;
    public StripAnimation Animation { get => animation; set => this.RaiseAndSetIfChanged(ref animation, value); }

    public StripSceneEntry Clone()
    {
        var b = new StripSceneEntry();
        b.CopyFrom(this);
        return b;
    }

    public void CopyFrom(StripSceneEntry source)
    {
        // With no animation yet, the source's animation is cloned; otherwise its data is copied
        // into the existing object so references to it stay valid. Only the animation and the name
        // are taken from source.
        if (animation == null)
        {
            animation = source.Animation.Clone();
        }
        else
        {
            animation.CopyDataFrom(source.animation);

        }
        // Set through the property so the Name and GuiTitle notifications fire.
        Name = source.name;
    }

    public void SaveXml(XmlSaveFile xmlSaveFile, XmlElement element)
    {
        animation.Save(xmlSaveFile, element);

    }

    /// <summary>
    /// Needs an animation to load into; an entry made with the parameterless constructor has none.
    /// </summary>
    public bool LoadXml(XmlLoadFile xmlLoadFile, XmlNode element)
    {
        bool loadOk = animation.Load(xmlLoadFile, element);

        return loadOk;
    }

}

/*
 * Pairs a named strip animation with an optional hotkey as a reactive object for the UI. GuiTitle
 * is derived from both the name and the key, so each of their setters also raises a change
 * notification for it. Copying and XML load and save pass the animation work to the wrapped
 * StripAnimation.
 */
using LSS.Data.Scenes.StripScene;
using FenbeRa.SystemUtils.KeyboardUtils;
using FenbeRa.Xml;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;
using System.Xml;

public sealed class LibraryAnimation : ReactiveObject
{
    private string name;
    private Hotkey key;
    private StripAnimation animation;

    public string Name
    {
        get => name;
        set
        {
            this.RaiseAndSetIfChanged(ref name, value);
            this.RaisePropertyChanged(nameof(GuiTitle));
        }
    }

    /// <summary>
    /// Appends the hotkey text in parentheses: name "Fade" with key text "F1" gives "Fade (F1)".
    /// </summary>
    public string GuiTitle {
        get {
            if (key != null) {
                return name + " (" + key.AsString + ")";
            }
            else return name;
        }
    }

    public Hotkey Key
    {
        get => key;
        set
        {
            this.RaiseAndSetIfChanged(ref key, value);
            this.RaisePropertyChanged(nameof(GuiTitle));
        }
    }

    public StripAnimation Animation
    {
        get => animation;
        set => this.RaiseAndSetIfChanged(ref animation, value);
    }

    public LibraryAnimation Clone()
    {
        var anim = new LibraryAnimation();
        anim.CopyFrom(this);
        return anim;
    }

    /// <summary>
    /// Copies only the animation and the name, not the key. A fresh instance gets a clone of the
    /// source animation; an existing one has the source data copied into it.
    /// </summary>
    public void CopyFrom(LibraryAnimation anim)
    {
        if (animation is null)
            animation = anim.Animation.Clone();
        else
            animation.CopyDataFrom(anim.animation);

        // Goes through the property, so Name and GuiTitle notifications fire.
        Name = anim.name;
    }

    /// <summary>
    /// Only the animation writes to the node; the name and key are not written here.
    /// </summary>
    public void SaveXml(XmlSaveFile file, XmlElement node) {
        animation.Save(file, node);
    }

    [SuppressMessage("Minor Code Smell", "S2589:Boolean expressions should not be gratuitous", Justification = "<Pending>")]
    public bool LoadXml(XmlLoadFile file, XmlNode node) {
        if (!animation.Load(file, node))
            return false;

        return true;
    }
}

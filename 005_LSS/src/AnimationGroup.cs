/*
 * Holds a named, collapsible group of library animations and saves it to and loads it from XML.
 * The Name and IsExpandedControl setters raise change notifications, and the expansion setter also
 * notifies the two flags derived from it, so bound views update together. SaveState writes an
 * IsExpanded attribute, an Effects element with one plugin entry per animation, and a Shortcuts
 * element that pairs animation names with hotkeys. LoadState clears the list and reads the same
 * layout back, so effects must be restored before shortcuts can be matched to them by name.
 */
using System.Collections.Generic;
using System.Xml;
using Avalonia.Collections;
using LSS.Data.Scenes.StripScene;
using static FenbeRa.Performance.CachePreview;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.KeyboardUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;

public sealed partial class AnimationGroup : ReactiveObject, Group 
{
    private string  mName;
    private bool    mIsExpanded;
    
    // @Avalonia
    private AvaloniaList<LibraryAnimation> mAnimations;

    /* Group interface */

    public string Name
    {
        get => mName;
        set => this.RaiseAndSetIfChanged(ref mName, value);
    }
    
    // @Avalonia [ItemsControl MainListBox.ItemsSource]
    /// <summary>
    /// Effects.
    /// </summary>
    public AvaloniaList<LibraryAnimation> Animations => mAnimations;

    public bool IsExpandedControl
    {
        get => mIsExpanded;

        set
        {
            // RaiseAndSetIfChanged notifies only for this property; the two flags below are raised
            // explicitly because they are computed from mIsExpanded and have no backing fields to
            // notify for them.
            this.RaiseAndSetIfChanged(ref mIsExpanded, value);
            
            this.RaisePropertyChanged(nameof(AnimationsAreHidden));
            this.RaisePropertyChanged(nameof(AnimationsAreShown));
        }
    }
    
    public bool AnimationsAreShown => mIsExpanded;
    public bool AnimationsAreHidden => !mIsExpanded;
    public int ItemsCount => mAnimations.Count;

    /// <summary>
    /// An unknown name is ignored without error; if two animations share a name, only the first one
    /// found gets the key.
    /// </summary>
    public void SetAnimationKey(string animation, Hotkey hotkey)
    {
        LibraryAnimation item = FindAnimation(animation);
        if (item == null)
            return;

        item.Key = hotkey;
    }

    public bool HasAnimation(string name)
    {
        foreach (var item in Animations)
        {
            if (item.Name == name)
                return true;
        }
        return false;
    }

    /* Methods */

    public void ClearAnimations()
    {
        mAnimations.Clear();
    }

    /// <summary>
    /// Returns the first animation whose name matches exactly (ordinal, case-sensitive), or null
    /// when none does; later duplicates are never returned.
    /// </summary>
    public LibraryAnimation FindAnimation(string name)
    {
        foreach (var item in mAnimations)
        {
            if (item.Name == name)
                return item;
        }

        return null;
    }

    public void SaveState(XmlSaveFile fs, XmlElement nameElement)
    {
        XmlElement animationsElement;

        // Stored as the bool's text, "True" or "False", which LoadState compares against "True".
        XmlUtils.AppendAttribute(fs.XmlDoc, nameElement, "IsExpanded", (IsExpandedControl).ToString() ?? "");

        animationsElement = fs.XmlDoc.CreateElement("Effects");
        nameElement.AppendChild(animationsElement);
        foreach (LibraryAnimation item in mAnimations)
        {
            // Each animation goes through the plugin saver under the "Effect" tag, and the library
            // entry's name is then added as an attribute on the element the saver returns.
            XmlElement animationItemElement = PluginUtils.SavePlugin("Effect", item.Animation, fs, animationsElement);
            XmlUtils.AppendAttribute(fs.XmlDoc, animationItemElement, "Name", item.Name);
        }

        XmlElement shortcutsElement = fs.XmlDoc.CreateElement("Shortcuts");
        nameElement.AppendChild(shortcutsElement);
        // Shortcuts are written in a second pass into their own element; animations without a
        // hotkey are skipped, so the Shortcuts element can be empty.
        foreach (LibraryAnimation item in mAnimations)
        {
            Hotkey hotkey = item.Key;
            if (item != null && hotkey != null)
            {
                XmlElement shortcutElement = fs.XmlDoc.CreateElement("Shortcut");
                shortcutsElement.AppendChild(shortcutElement);
                XmlUtils.AppendAttribute(fs.XmlDoc, shortcutElement, "Animation", item.Name);
                hotkey.Save(fs, shortcutElement);
            }
        }
    }

    public void LoadState(XmlLoadFile fs, XmlNode node)
    {
        // Clearing first makes loading replace the group's contents instead of adding to them.
        mAnimations.Clear();

        // Expects the IsExpanded attribute to be present; any value other than exactly "True"
        // loads the group collapsed.
        IsExpandedControl = node.Attributes["IsExpanded"].Value == "True";

        // Builds a list of TypeName strings, one per StripAnimation subclass in this assembly, by
        // creating one instance of each type; index i in animationTypeNames matches
        // animationTypes[i], which the fallback loop below depends on. Each subclass needs a
        // public parameterless constructor.
        System.Type[] animationTypes = InheritedFinder.FindInheritedTypes(typeof(StripAnimation),
            System.Reflection.Assembly.GetExecutingAssembly());
        List<string> animationTypeNames = new List<string>();
        for (int i = 0; i < animationTypes.Length; i++)
        {
            StripAnimation animationInstance = (StripAnimation)System.Activator.CreateInstance(animationTypes[i]);
            animationTypeNames.Add(animationInstance.TypeName);
        }

        foreach (XmlNode animationsNode in node.ChildNodes)
        {
            if (animationsNode.Name == "Effects")
            {
                XmlNode animationItemNode = animationsNode;

                foreach (XmlNode animItemNode in animationItemNode.ChildNodes)
                {
                    // The plugin loader is tried first; an entry it loads is added only if it has
                    // a Name attribute.
                    if(PluginUtils.TryToLoadPlugin("Effect", fs, animItemNode, typeof(StripAnimation), 
                           System.Reflection.Assembly.GetExecutingAssembly(), out var plugin))
                    {                        
                        StripAnimation stripAnimation = plugin as StripAnimation;
                        if (XmlUtils.GetNodeAttribute(animItemNode, "Name", out string animName))
                        {
                            mAnimations.Add(new LibraryAnimation(animName, stripAnimation));
                        }
                    }
                    else
                    {
                        // Fallback for entries the plugin loader rejects: the element name is
                        // matched first against the collected TypeName values, then against two
                        // fully qualified class names. Entries that match nothing are dropped, and
                        // the Name attribute is read directly here, so it must exist.
                        StripAnimation stripAnimation = null;
                        for (int i = 0; i < animationTypeNames.Count; i++)
                        {
                            if (animItemNode.Name == animationTypeNames[i])
                            {
                                stripAnimation = (StripAnimation)System.Activator.CreateInstance(animationTypes[i]);
                                break;
                            }
                        }

                        if (stripAnimation == null)
                        {
                            if (animItemNode.Name == "LSS.Data.Strips.Digital.Animation.DigitalAnim")
                            {
                                stripAnimation = new DigitalAnim();
                            }
                            else if (animItemNode.Name == "LSS.Data.Strips.Analog.AnalogAnim")
                            {
                                stripAnimation = new AnalogAnim();
                            }
                        }

                        if (stripAnimation != null)
                        {
                            stripAnimation.Load(fs, animItemNode);
                            mAnimations.Add( new LibraryAnimation(
                                animItemNode.Attributes["Name"].Value, stripAnimation
                            ));
                        }
                    }
                }
            }
        }

        // Shortcuts are read in a second pass over the children, so every animation is already in
        // the list when FindAnimation resolves a name; a shortcut naming an animation that was not
        // loaded is skipped.
        foreach (XmlNode shortcutsNode in node.ChildNodes)
        {
            if (shortcutsNode.Name == "Shortcuts")
            {
                XmlNode shortcutsVectorNode = shortcutsNode;

                foreach (XmlNode shortcutNode in shortcutsVectorNode.ChildNodes)
                {
                    string animName;
                    if (XmlUtils.GetNodeAttribute(shortcutNode, "Animation", out animName))
                    {
                        LibraryAnimation animItem = FindAnimation(animName);
                        if (animItem != null)
                        {
                            Hotkey hotkey = new();
                            hotkey.Load(fs, shortcutNode);
                            animItem.Key = hotkey;
                        }
                    }
                }
            }
        }
    }
}

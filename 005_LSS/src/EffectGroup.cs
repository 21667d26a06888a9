/*
 * Keeps a named group of strip scene entries, each with a name, an animation and an optional
 * hotkey, and raises change notifications for a bound view. SaveAnimations writes an IsExpanded
 * attribute, an Effects element with one plugin element per entry, and a Shortcuts element.
 * LoadAnimations rebuilds the entries first and then attaches shortcuts by animation name.
 * Shortcuts can only attach to entries that already exist. The global alias lets the type also be
 * used as AnimationGroup.
 */
global using AnimationGroup = EffectGroup;
using Avalonia.Collections;
using LSS.Data.Scenes.StripScene;
using static FenbeRa.Performance.CachePreview;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.KeyboardUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Avalonia.Media;

public sealed class EffectGroup : ReactiveObject, Group
{
    string _name;
    bool _isExpandedControl;
    /// <summary>
    /// Backing list for Animations; AvaloniaList notifies bound views when entries are added,
    /// removed or cleared.
    /// </summary>
    AvaloniaList<StripSceneEntry> _effects;

    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name, value);
    }

    public AvaloniaList<StripSceneEntry> Animations => _effects;

    public EffectGroup(string name)
    {
        this.Name = name;
        _effects = new();
    }


    public bool IsExpandedControl
    {
        get => _isExpandedControl;
        set
        {
            this.RaiseAndSetIfChanged(ref _isExpandedControl, value);
            // AnimationsAreHidden and AnimationsAreShown are computed from this field and raise
            // nothing on their own, so a change here notifies both.
            this.RaisePropertyChanged(nameof(AnimationsAreHidden));
            this.RaisePropertyChanged(nameof(AnimationsAreShown));
        }
    }

    public bool AnimationsAreShown => _isExpandedControl;

    public bool AnimationsAreHidden => !_isExpandedControl;

    public int ItemsCount => _effects.Count;

    // The name the library view counts a group's animations by.
    public int Count => ItemsCount;

    public void SetShortcut(string animName, Hotkey key)
    {
        // Name lookup uses the first match. Nothing here keeps names unique, so a later entry with
        // the same name never receives the key.
        var an = FindAnimation(animName);
        if (an == null)
            return;
        an.Key = key;
    }

    public bool HasAnimation(string name)
    {
        foreach (var anim in Animations)
            if (anim.Name == name)
                return true;
        return false;
    }

    // The name ALEditAnimationDialog gives HasAnimation.
    public bool Contains(string name) => HasAnimation(name);

    public void ClearAnimations()
    {
        _effects.Clear();
    }

    public StripSceneEntry FindAnimation(string name)
    {
        foreach (var anim in _effects)
            if (anim.Name == name)
                return anim;
        return null;
    }

    public void SaveAnimations(XmlSaveFile file, XmlElement elem)
    {
        // bool.ToString() writes "True" or "False", which LoadAnimations compares against "True".
        XmlUtils.AppendAttribute(file.XmlDoc, elem, "IsExpanded", IsExpandedControl.ToString());
        XmlElement effectsElem = file.XmlDoc.CreateElement("Effects");
        elem.AppendChild(effectsElem);

        //ANIMATIONEFFECT
        foreach (var effect in _effects)
        {
            // SavePlugin returns the element it created, and the entry's name is then attached to
            // it as an attribute.
            XmlElement effectElem = PluginUtils.SavePlugin("Effect", effect.Animation, file, effectsElem);
            XmlUtils.AppendAttribute(file.XmlDoc, effectElem, "Name", effect.Name);
        }

        //SHORTCUT
        XmlElement shortcuts = file.XmlDoc.CreateElement("Shortcuts");
        elem.AppendChild(shortcuts);
        foreach (var effect in _effects)
        {
            var key = effect.Key;
            // Entries without a hotkey produce no Shortcut element.
            if (effect == null || key == null)
                continue;
            var shortcut = file.XmlDoc.CreateElement("Shortcut");
            shortcuts.AppendChild(shortcut);
            XmlUtils.AppendAttribute(file.XmlDoc, shortcut, "Animation", effect.Name);
            key.Save(file, shortcut);
        }
    }

    public void LoadAnimations(XmlLoadFile file, XmlNode elem)
    {
        // Clears the entries so loading replaces the group's contents.
        _effects.Clear();

        // Only the exact text "True" expands the group; any other value collapses it.
        IsExpandedControl = elem.Attributes["IsExpanded"].Value == "True";
        //ANIMATIONEFFECT
        Type[] effTypes = InheritedFinder.FindInheritedTypes(typeof(StripAnimation), Assembly.GetExecutingAssembly());
        List<string> typeNames = new List<string>();
        foreach (var effType in effTypes)
        {
            StripAnimation eff = (StripAnimation)Activator.CreateInstance(effType);
            typeNames.Add(eff.TypeName);
        }
        foreach (XmlNode childElem in elem.ChildNodes)
        {
            if (childElem.Name == "Effects")
            {
                XmlNode effectsElem = childElem;
                foreach (XmlNode effectElem in effectsElem.ChildNodes)
                {
                    IPlugin cachePreview;
                    // Tries the generic plugin loader first. An entry that loads this way but has
                    // no Name attribute is dropped.
                    if (PluginUtils.TryToLoadPlugin("Effect", file, effectElem,
                    typeof(StripAnimation), Assembly.GetExecutingAssembly(),
                    out cachePreview))
                    {
                        var anim = cachePreview as StripAnimation;
                        if (XmlUtils.GetNodeAttribute(effectElem, "Name", out string effectName))
                        {
                            _effects.Add(new StripSceneEntry { Name = effectName, Animation = anim });
                        }
                    }
                    else
                    {
                        // Fallback path: matches the element name against typeNames, and the
                        // matching index selects the type to create from effTypes.
                        StripAnimation stripEffect = null;
                        for (int i = 0; i < typeNames.Count; i++)
                        {
                            if (effectElem.Name == typeNames[i])
                            {
                                stripEffect = (StripAnimation)Activator.CreateInstance(effTypes[i]);
                                break;
                            }
                        }
                        if (stripEffect == null)
                        {
                            // Two fixed fully qualified element names are also accepted and mapped
                            // to DigitalAnim and AnalogAnim in the StripScene namespace.
                            if (effectElem.Name == "LSS.Data.Strips.Digital.Animation.DigitalAnim")
                            {
                                stripEffect = new LSS.Data.Scenes.StripScene.DigitalAnim();
                            }
                            else if (effectElem.Name == "LSS.Data.Strips.Analog.AnalogAnim")
                            {
                                stripEffect = new LSS.Data.Scenes.StripScene.AnalogAnim();
                            }
                        }

                        // Elements whose name matches no known type are skipped without an error.
                        if (stripEffect == null)
                            continue;
                        stripEffect.Load(file, effectElem);
                        _effects.Add(new StripSceneEntry { Name = effectElem.Attributes["Name"].Value, Animation = stripEffect });
                    }
                }
            }
        }
        // Runs as a second pass after every entry is added, so each shortcut's Animation name can
        // be resolved wherever the Shortcuts element sits in the file.
        foreach (XmlNode childElem in elem.ChildNodes)
        {
            if (childElem.Name == "Shortcuts")
            {
                XmlNode shortcuts = childElem;
                foreach (XmlNode shortcut in shortcuts.ChildNodes)
                {
                    if (XmlUtils.GetNodeAttribute(shortcut, "Animation", out string anim))
                    {
                        var aln = FindAnimation(anim);
                        // A shortcut naming an animation that is not in the group is ignored.
                        // Otherwise a new Hotkey is loaded from the Shortcut element and replaces
                        // the entry's key.
                        if (aln == null)
                            continue;
                        var hk = new Hotkey();
                        hk.Load(file, shortcut);
                        aln.Key = hk;
                    }
                }
            }
        }

    }



}

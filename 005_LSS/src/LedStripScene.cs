/*
 * Holds a timed scene that maps LED strips to per-strip animations, keyed by strip id. The same
 * list of animations feeds several paths: bounds queries against the application's strip set,
 * render preparation that pairs each strip with its animation and layout, XML save/load, and scene
 * copying. Strip lookups use the id stored on each animation. ReplaceAnimation and
 * SetAnimationForStrip instead take a position in the context's strip list and resolve it to an id
 * first. Duration is kept in milliseconds and clamped to be non-negative.
 */
global using StripScene2 = LedStripScene;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LSS;
using FenbeRa;
using FenbeRa.Mathematics;
using FenbeRa.Xml;
using System.Xml;
using System.Drawing;
using Avalonia;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using System.Reflection;
using LSS.Data.Scenes.StripScene;
using ReactiveUI;

public sealed class LedStripScene : SceneItem, IXmlPersistable
{
    public LedStripScene()
    {
    }

    public override string TypeName
    {
        get { return "StripScene"; }
    }

    public PositionValue? EditPreviewTime
    {
        get { return editPreviewTime; }
        set { editPreviewTime = value; }
    }

    public override long Duration
    {
        get { return duration; }
        set 
        {
            // do nothing if value unchanged
            if (duration == value)
                return;
            
            // The value is stored first and then clamped, so -5 becomes 0, and both change
            // notifications report the clamped value.
            duration = value;
            // valid range [0..INF]
            MathUtils.PutToRange(ref duration, 0, long.MaxValue);
            this.RaisePropertyChanged("Duration");
            this.RaisePropertyChanged("DurationSeconds");
        }
    }

    public double DurationSeconds
    {
        // Converts milliseconds to seconds; for example, 2500 gives 2.5.
        get { return duration / 1000.0; }
    }

    public override bool IsReadyToRendering
    {
        get { return true; }
    }

    public List<StripAnimation> Animations
    {
        get { return m_Animations; }
    }

    public ColorRGBW LowColorLevel
    {
        get { return m_LowLevel; }
        set { m_LowLevel = value; }
    }

    /// <summary>
    /// Linear search that returns the first animation whose StripId matches, or null when none
    /// does. Later duplicates are never reached.
    /// </summary>
    public StripAnimation FindAnimationByStripId(int stripID)
    {
        StripAnimation foundAnimation = null;
        foreach (StripAnimation curAnimation in m_Animations)
        {
            if (curAnimation.StripId != stripID)
                continue;

            foundAnimation = curAnimation;
            break;
        }

        return foundAnimation;
    }

    /// <summary>
    /// Scans every strip in the application context and, for each one that has an animation, grows
    /// a box from its Bounds. Only the Source of the render state is read here.
    /// </summary>
    public override Rect GetBoundsAtTime(double time)
    {
        var context = ApplicationController.GetInstance().Context;

        var strips = context.WEStrips;
        RenderState2 e = new RenderState2
        {
            Progress = time,
            Brightness = 255,
            Source = strips
        };
        // The box starts inverted (left 1, right 0), so the first animated strip sets it. Animated
        // strips at (0.2,0.3,w0.1,h0.1) and (0.5,0.1,w0.2,h0.2) give Rect(0.2,0.1,0.5,0.3).
        var left = 1.0;
        var right = 0.0;
        var top = 1.0;
        var bottom = 0.0;
        int count = 0;
        foreach (var strip in e.Source.LEDStrips!)
        {
            if (FindAnimationByStripId(strip.Id) == null)
                continue;
            var rect = strip.Bounds;
            if (rect.Left < left)
                left = rect.Left;
            if (rect.Top < top)
                top = rect.Top;
            if (right < rect.Right)
                right = rect.Right;
            if (bottom < rect.Bottom)
                bottom = rect.Bottom;
            count++;
        }
        // With no animated strip the full unit rectangle is returned instead of the inverted start
        // values.
        if (count == 0)
            return new Rect(0, 0, 1, 1);
        return new Rect(left, top, right - left, bottom - top);
    }

    /// <summary>
    /// stripIndex is a position in the context's LEDStrips list, not a strip id, and an
    /// out-of-range index throws. The new animation is appended without setting its StripId, so the
    /// caller must set it for later lookups to find it. A null animation only removes the old one.
    /// </summary>
    public void ReplaceAnimation(int stripIndex, StripAnimation animation)
    {
        var context = ApplicationController.GetInstance().Context;
        var strips = context.WEStrips;
        LedStrip strip = strips.LEDStrips![stripIndex];
        var oldAnimation = FindAnimationByStripId(strip.Id);
        m_Animations.Remove(oldAnimation);
        if (animation != null)
            m_Animations.Add(animation);
    }

    // The callers' names of FindAnimationByStripId and ReplaceAnimation (as in StripScene2.cs).
    public StripAnimation GetAnimationForStrip(int stripId) => FindAnimationByStripId(stripId);

    public void SetAnimationForStrip(int stripIndex, StripAnimation animation) => ReplaceAnimation(stripIndex, animation);

    /// <summary>
    /// Exact runtime type comparison, so a derived type does not match.
    /// </summary>
    public override bool ContainsSceneType(Type type)
    {
        return this.GetType() == type;
    }

    /// <summary>
    /// Builds one StripRender for all strips in args.Source. Both dictionaries are keyed by strip
    /// id, so two strips sharing an id make Dictionary.Add throw.
    /// </summary>
    public override void PrepareForRender(ref List<ExtensionBase> renders, RenderState2 args)
    {
        Dictionary<int, StripAnimation> copiedAnimations = new Dictionary<int, StripAnimation>();
        Dictionary<int, StripLayout> copiedRepresentations = new Dictionary<int, StripLayout>();

        foreach (var strip in args.Source!.LEDStrips!)
        {
            if (FindAnimationByStripId(strip.Id) == null)
            {
                // Strips without an animation still get an entry, with a null animation, so the
                // renderer receives every strip's layout.
                copiedAnimations.Add(strip.Id, null);
                copiedRepresentations.Add(strip.Id, strip.LEDRepresentationSnapshot);
                continue;
            }
            // Overwritten for each animated strip, so after the loop Mapping holds the last
            // animated strip.
            args.Mapping = strip;
            // The renderer receives the result of Clone() rather than the list's own instance.
            copiedAnimations.Add(strip.Id, FindAnimationByStripId(strip.Id).Clone() as StripAnimation);
            copiedRepresentations.Add(strip.Id, strip.LEDRepresentationSnapshot);
        }

        StripRender r = new StripRender(copiedAnimations, copiedRepresentations,
                args.Progress,
                args.Brightness,
                m_LowLevel,
                args.FirstPixel, args.LastPixel);
        
        renders.Add(r);
    }

    protected override void SaveProps(XmlSaveFile save, XmlElement elem)
    {
        XmlUtils.AppendElement(save.XmlDoc, elem, "Duration", duration.ToString());
        // PreviewTime is written only when set, and LoadProps leaves editPreviewTime unchanged
        // when the element is absent.
        if (editPreviewTime.HasValue)
        {
            PositionValue.Save(save, elem, "PreviewTime", editPreviewTime.Value);
        }
        XmlUtils.SaveRGBWColor(save.XmlDoc, elem, "LowLevelColor", m_LowLevel);

        foreach (StripAnimation animation in m_Animations)
        {
            // The ID attribute links each Animation element to its strip on load. The Type
            // attribute records the runtime class name.
            XmlElement animElem = PluginUtils.SavePlugin("Animation", animation, save, elem);
            XmlUtils.AppendAttribute(save.XmlDoc, animElem, "ID", animation.StripId.ToString());
            XmlUtils.AppendAttribute(save.XmlDoc, animElem, "Type", animation.GetType().Name);
        }
    }

    /// <summary>
    /// Each pass of the loop offers the current child node to every property loader. Duration is
    /// accepted only within 0..long.MaxValue.
    /// </summary>
    protected override bool LoadProps(XmlLoadFile lf, XmlNode node)
    {
        foreach (XmlNode curNode in node.ChildNodes)
        {
            XmlNode propsElem = curNode;
            XmlUtils.TryToLoadInt64(propsElem, "Duration", 0, long.MaxValue, ref duration);
            PositionValue loadedValue = default(PositionValue);
            if (PositionValue.TryToLoad(lf, propsElem, "PreviewTime", ref loadedValue))
                editPreviewTime = loadedValue;
            XmlUtils.TryToLoadRGBWColor(propsElem, "LowLevelColor", ref m_LowLevel);

            if (propsElem.Name == "Animation")
            {
                string idStr;
                if (XmlUtils.GetNodeAttribute(propsElem, "ID", out idStr))
                {
                    int id = 0;
                    // An ID that is unparsable or zero is logged and the element is skipped.
                    if (!Int32.TryParse(idStr, out id) || id == 0)
                    {
                        EZLogger.Error("Invalid animation ID: " + idStr);
                        continue;
                    }

                    IPlugin plugin;
                    if (!PluginUtils.TryToLoadPlugin("Animation", lf, propsElem, typeof(StripAnimation), Assembly.GetExecutingAssembly(), out plugin))
                        continue;

                    // Duplicate IDs keep the first animation loaded; later ones are logged and
                    // dropped.
                    if (FindAnimationByStripId(id) != null)
                    {
                        EZLogger.Error("Scene already contains animation with ID=" + id);
                        continue;
                    }

                    StripAnimation anim = plugin as StripAnimation;
                    anim.StripId = id;
                    m_Animations.Add(anim);
                }
            }
        }
        // Returns true whatever was skipped; failures only show up in the log.
        return true;
    }

    /// <summary>
    /// Removes the animation for this strip id, if any; otherwise nothing changes.
    /// </summary>
    public override void ApplyLayer(int lstripId)
    {
        var animation = FindAnimationByStripId(lstripId);
        if (animation == null)
            return;

        m_Animations.Remove(animation);
    }

    /// <summary>
    /// Index is a position in the animations list, in insertion order; an invalid index throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void RemoveAnimationAt(int index)
    {
        m_Animations.RemoveAt(index);
    }

    /// <summary>
    /// Copies duration and low color, and fills the new list with each animation's Clone() result.
    /// </summary>
    protected override SceneItem CreateCopy()
    {
        LedStripScene newScene = new LedStripScene();

        newScene.duration = duration;
        newScene.LowColorLevel = m_LowLevel;
        foreach (StripAnimation curAnim in m_Animations)
            newScene.m_Animations.Add(curAnim.Clone() as StripAnimation);

        return newScene;
    }

    protected override void CopyMembers(SceneItem rhs)
    {
        // Anything that is not a LedStripScene is ignored.
        LedStripScene bs = rhs as LedStripScene;
        if (bs == null)
            return;

        // Assigns the list reference itself, so both scenes then share one animations list.
        m_Animations = bs.m_Animations;
        duration = bs.duration;
        editPreviewTime = bs.editPreviewTime;
    }

    /// <summary>
    /// Returns the box around every vertex of every animated strip that the provider knows, or null
    /// if there are no such strips.
    /// </summary>
    public RectangleF? GetLedBounds(ILedStripProvider parameters)
    {
        RectangleF? totalZone = null;
        foreach (StripAnimation anim in m_Animations)
        {
            LedStrip strip = parameters.GetStrip(anim.StripId);
            if (strip == null)
                continue;

            // Iterate all animated LEDs.
            RectangleF? zone = null;
            // One found strip with an empty representation makes the whole result null, even if
            // other strips have LEDs.
            if (strip.LEDRepresentation.Entries().Count == 0)
                return null;

            foreach (PixelGroup2 layer in strip.LEDRepresentation.Entries())
            {
                RectangleF lCrect = new RectangleF();
                bool lcrectIsFirst = false;
                // Each vertex becomes a zero-size rectangle, and the union spans the points.
                // Vertices (1,2) and (4,6) give x1 y2 w3 h4.
                for (int i = 0; i < layer.Vertices().Count; i++)
                {
                    Vertex led = layer.Vertices()[i];
                    if (i == 0)
                    {
                        lcrectIsFirst = true;
                        lCrect = new RectangleF(led.X, led.Y, 0, 0);
                    }
                    else
                    {
                        lCrect = RectangleF.Union(
                                lCrect,
                                new RectangleF(led.X, led.Y, 0, 0)
                                );
                    }
                }
                // Layers with no vertices leave lcrectIsFirst false and add nothing to the zone.
                if (lcrectIsFirst)
                {
                    if (zone == null)
                    {
                        zone = lCrect;
                    }
                    else
                    {
                        RectangleF tZone = zone.Value;
                        tZone = RectangleF.Union(tZone, lCrect);
                        zone = tZone;
                    }
                }
            }
            // A strip whose layers all lacked vertices leaves zone null and does not widen an
            // existing total.
            if (totalZone == null)
                totalZone = zone;
            else
            {
                RectangleF tZone = totalZone.Value;
                if (zone != null)
                    tZone = RectangleF.Union(tZone, zone.Value);
                totalZone = tZone;
            }
        }
        return totalZone;
    }

    /// <summary>
    /// Insertion order is the order used for saving, searching and RemoveAnimationAt indices.
    /// </summary>
    private List<StripAnimation> m_Animations = new List<StripAnimation>();
    private PositionValue? editPreviewTime = null;
    /// <summary>
    /// Milliseconds; a new scene lasts one second.
    /// </summary>
    private long duration = 1000;
    /// <summary>
    /// Passed to every StripRender built in PrepareForRender.
    /// </summary>
    private ColorRGBW m_LowLevel = ColorsRGBW.Transparent;
}

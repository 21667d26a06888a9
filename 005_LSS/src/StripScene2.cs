/*
 * Holds a scene made of per-strip animations, each tied to an LED strip by its StripId, along with
 * a duration in milliseconds and a low color level. Editors add, replace and remove animations by
 * strip index, strip Id or list position. PrepareForRender turns the current set into one
 * StripSceneRenderer that gets clones of the animations plus LED snapshots of every strip in the
 * render mask. Two bounds queries measure the animated strips: GetBoundsAtTime uses the strips'
 * own Bounds, and GetRenderBounds uses their LED point runs. State is saved to and loaded from
 * XML, and each animation is stored as a plugin node that carries its strip Id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Avalonia;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;
using StripAnimation = LSS.Data.Scenes.StripScene.StripAnimation;

public sealed class StripScene2 : Scene, IXmlPersistable
{
    private PreviewContext? previewTime;
    /// <summary>
    /// SetAnimationForStrip and LoadProps keep at most one animation per StripId. Lookups return
    /// the first match, so order matters if duplicates are added straight through Animations.
    /// </summary>
    private List<StripAnimation> animations = new List<StripAnimation>();
    /// <summary>
    /// Scene length in milliseconds. DurationSeconds divides it by 1000, so 1500 reads as 1.5.
    /// </summary>
    private long duration = 1000;
    private ColorRGBW lowColorLevel = ColorsRGBW.Transparent;

    public StripScene2()
    {
    }

    public override string TypeName => "StripScene";

    public PreviewContext? EditPreviewTime
    {
        get => previewTime;
        set => previewTime = value;
    }

    public override long Duration
    {
        get => duration;

        set
        {
            // The equality test sees the raw value before clamping. Setting -5 on a scene already
            // at 0 stores -5, clamps it back to 0, and still raises both notifications.
            if (duration == value)
            {
                return;
            }

            duration = value;
            MathUtils.PutToRange(ref duration, 0, long.MaxValue);
            // DurationSeconds is derived from duration, so its change is announced alongside
            // Duration.
            this.RaisePropertyChanged("Duration");
            this.RaisePropertyChanged("DurationSeconds");
        }
    }


    public double DurationSeconds => duration / 1000.0;

    public override bool IsReadyToRendering => true;

    public List<StripAnimation> Animations => animations;

    public ColorRGBW LowColorLevel
    {
        get => lowColorLevel;
        set => lowColorLevel = value;
    }

    /// <summary>
    /// Linear search for the first animation whose StripId equals stripId. Returns null when none
    /// matches.
    /// </summary>
    public StripAnimation GetAnimationForStrip(int stripId)
    {
        StripAnimation anim = null;

        foreach (var checkAnim in animations)
        {
            if (checkAnim.StripId != stripId)
            {
                continue;
            }

            anim = checkAnim;
            return anim;
        }

        return null;
    }

    /// <summary>
    /// atMs only goes into the ClipState's fadeLevel. The bounds below read just its mask, so the
    /// result is the same at any time.
    /// </summary>
    public override Rect GetBoundsAtTime(double atMs)
    {
        var context = ApplicationHost.GetInstance().Context;

        var activeStrips = context.WEStrips;

        var renderer = new ClipState
        {
            fadeLevel = atMs,
            layerOrder = 255,
            mask = activeStrips
        };

        // Union the bounds of all LED-strips that have an animation.
        double minLeft = 1.0, minTop = 1.0, maxRight = 0.0, maxBottom = 0.0;
        // The minimums start at 1 and the maximums at 0, so the first strip lying within 0..1
        // replaces them. For example, one animated strip with Left 0.2, Top 0.1, Right 0.5 and
        // Bottom 0.4 gives Rect(0.2, 0.1, 0.3, 0.3).
        int cntStrips = 0;
        foreach (var strip in renderer.mask.LEDStrips)
        {
            if (GetAnimationForStrip(strip.Id) != null)
            {
                var stripBounds = strip.Bounds;

                if (stripBounds.Left < minLeft)
                    minLeft = stripBounds.Left;

                if (stripBounds.Top < minTop)
                    minTop = stripBounds.Top;

                if (stripBounds.Right > maxRight)
                    maxRight = stripBounds.Right;

                if (stripBounds.Bottom > maxBottom)
                    maxBottom = stripBounds.Bottom;

                cntStrips++;
            }
        }

        // When no strip in the mask has an animation, the full rectangle 0,0,1,1 is returned
        // instead of an empty one.
        if (cntStrips == 0)
            return new Rect(0, 0, 1, 1);

        return new Rect(minLeft, minTop, maxRight - minLeft, maxBottom - minTop);
    }

    /// <summary>
    /// stripIndex is a position in the context's LEDStrips, not a strip Id. Any existing animation
    /// for that strip is removed, and passing null only removes it. The new animation's StripId is
    /// not set here, so it must already equal the strip's Id for GetAnimationForStrip to find it
    /// later.
    /// </summary>
    public void SetAnimationForStrip(int stripIndex, StripAnimation stripAnimation)
    {
        var settings = ApplicationHost.GetInstance().Context.WEStrips;

        var strip = settings.LEDStrips[stripIndex];
        var existAnimation = GetAnimationForStrip(strip.Id);
        animations.Remove(existAnimation);

        if (stripAnimation != null)
        {
            animations.Add(stripAnimation);
        }
    }

    public override bool ContainsSceneType(Type type)
    {
        return GetType() == type;
    }

    /// <summary>
    /// Appends one StripSceneRenderer to actions. For every strip in context.mask, the renderer
    /// gets the strip's LED snapshot and either a Clone of its animation or null, both keyed by
    /// strip Id, so the renderer is not handed the scene's own animation objects.
    /// </summary>
    public override void PrepareForRender(
        ref List<RuleBase> actions,
        ClipState context
    )
    {
        var animationsClone = new Dictionary<int, StripAnimation>();
        var stripsSnapshots = new Dictionary<int, StripPath>();

        // Dictionary.Add throws ArgumentException if two strips in the mask share an Id.
        foreach (var strip in context.mask.LEDStrips)
        {
            if (GetAnimationForStrip(strip.Id) == null)
            {
                animationsClone.Add(strip.Id, null);
                stripsSnapshots.Add(strip.Id, strip.LEDRepresentationSnapshot);
            }
            else
            {
                // context.transaction is overwritten for each animated strip, so after the loop it
                // holds the last animated strip in mask order.
                context.transaction = strip;
                animationsClone.Add(strip.Id, GetAnimationForStrip(strip.Id).Clone());
                stripsSnapshots.Add(strip.Id, strip.LEDRepresentationSnapshot);
            }
        }

        var sceneProc = new StripSceneRenderer(animationsClone, stripsSnapshots,
            context.fadeLevel, context.layerOrder, lowColorLevel, context.sourceIndex, context.sourceSubIndex);
        actions.Add(sceneProc);
    }

    protected override void SaveProps(XmlSaveFile xmlFile, System.Xml.XmlElement element)
    {
        // Written in the order Duration, optional PreviewTime, LowLevelColor, then one plugin node
        // per animation. LoadProps matches children by name, so it does not depend on this order.
        XmlUtils.AppendElement(xmlFile.XmlDoc, element, "Duration", duration.ToString());

        if (previewTime != null)
            PreviewContext.SaveDate(xmlFile, element, "PreviewTime", previewTime.Value);

        xmlFile.XmlDoc.SaveRGBWColor(element, "LowLevelColor", lowColorLevel);

        foreach (StripAnimation anim in animations)
        {
            var animNode = PluginUtils.SavePlugin("Animation", anim, xmlFile, element);
            // LoadProps reads the ID attribute back into StripId. Type records the concrete class
            // name.
            XmlUtils.AppendAttribute(xmlFile.XmlDoc, animNode, "ID", anim.StripId.ToString());
            XmlUtils.AppendAttribute(xmlFile.XmlDoc, animNode, "Type", anim.GetType().Name);
        }
    }

    /// <summary>
    /// Each child node is offered to every reader in turn, and only the reader whose name matches
    /// takes effect. Loaded animations are appended to the existing list rather than replacing it.
    /// The method returns true however many nodes were skipped.
    /// </summary>
    protected override bool LoadProps(XmlLoadFile xmlFile, System.Xml.XmlNode parentNode)
    {
        System.Xml.XmlNode node = null;
        PreviewContext date = default;

        foreach (System.Xml.XmlNode checkNode in parentNode.ChildNodes)
        {
            node = checkNode;
            XmlUtils.TryToLoadInt64(node, "Duration", 0, long.MaxValue, ref duration);

            if (PreviewContext.LoadDate(xmlFile, node, "PreviewTime", ref date))
            {
                previewTime = date;
            }

            XmlUtils.TryToLoadRGBWColor(node, "LowLevelColor", ref lowColorLevel);

            if (node.Name == "Animation" && XmlUtils.GetNodeAttribute(node, "ID", out var idAttr))
            {
                int id = 0;

                // An ID that does not parse, or an ID of 0, is logged and that node is skipped.
                if (!int.TryParse(idAttr, out id) || id == 0)
                {
                    EZLogger.Error("Invalid animation ID: " + idAttr);
                    continue;
                }

                if (PluginUtils.TryToLoadPlugin("Animation", xmlFile, node,
                        typeof(StripAnimation), System.Reflection.Assembly.GetExecutingAssembly(),
                        out var anim))
                {
                    // A second animation for an Id already in the list is logged and dropped,
                    // which keeps one animation per strip.
                    if (GetAnimationForStrip(id) != null)
                    {
                        EZLogger.Error("Scene already contains animation with ID=" + id);
                        continue;
                    }

                    var newAnim = anim as StripAnimation;
                    // StripId is taken from the node's ID attribute and overrides whatever the
                    // plugin loaded.
                    newAnim.StripId = id;
                    animations.Add(newAnim);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Looks up by strip Id. An Id with no animation is ignored.
    /// </summary>
    public override void RemoveAnimation(int id)
    {
        var stripAnim = GetAnimationForStrip(id);

        if (stripAnim == null)
            return;

        animations.Remove(stripAnim);
    }

    /// <summary>
    /// Removes by list position, unlike RemoveAnimation, which takes a strip Id. An index outside
    /// the list throws ArgumentOutOfRangeException.
    /// </summary>
    public void RemoveAnimationAt(int i)
    {
        animations.RemoveAt(i);
    }

    /// <summary>
    /// Copies duration and low color and clones each animation into the new scene's list.
    /// previewTime is not carried over.
    /// </summary>
    protected override Scene CreateCopy()
    {
        var result = new StripScene2();
        result.duration = duration;
        result.LowColorLevel = lowColorLevel;

        foreach (StripAnimation anim in animations)
        {
            result.animations.Add(anim.Clone());
        }

        return result;
    }

    /// <summary>
    /// Assigns the source's animation list itself, so both scenes then share one list. It also
    /// copies previewTime and duration but leaves lowColorLevel unchanged. Sources of another type
    /// are ignored.
    /// </summary>
    protected override void CopyMembers(Scene src)
    {
        if (src is not StripScene2 orig)
            return;

        animations = orig.animations;
        previewTime = orig.previewTime;
        duration = orig.duration;
    }

    /// <summary>
    /// Get the bounds of the animated strips (in index space)
    /// </summary>
    /// <param name="context"></param>
    /// <returns>The united bounds of the animated strips, or null, if there is nothing to measure</returns>
    public RectangleF? GetRenderBounds(ILedController context)
    {
        RectangleF? total = null;

        foreach (var anim in Animations)
        {
            var strip = context.GetLedStrip(anim.StripId);

            if (strip == null)
            {
                continue;
            }

            RectangleF? stripBounds = null;

            // A strip with no runs ends the whole call with null, even if other strips were
            // already measured.
            if (strip.LEDRepresentation.GetRuns().Count == 0)
            {
                return null;
            }

            foreach (var group in strip.LEDRepresentation.GetRuns())
            {
                RectangleF groupBounds = default;
                bool any = false;

                // Each point becomes a zero-size rectangle, so the union spans the points. For
                // example, (2,3) and (5,1) give X 2, Y 1, Width 3, Height 2. A run with no points
                // leaves any false and is skipped.
                for (int index = 0; index < group.GetPoints().Count; index++)
                {
                    var loc = group.GetPoints()[index];

                    if (index == 0)
                    {
                        any = true;
                        groupBounds = new RectangleF(loc.X, loc.Y, 0, 0);
                    }
                    else
                    {
                        groupBounds = RectangleF.Union(groupBounds, new RectangleF(loc.X, loc.Y, 0, 0));
                    }
                }

                if (any)
                {
                    if (stripBounds == null)
                        stripBounds = groupBounds;
                    else
                    {
                        var val = stripBounds.Value;
                        var merge = RectangleF.Union(val, groupBounds);
                        stripBounds = merge;
                    }
                }
            }

            // stripBounds is still null when every run was empty. In that case total keeps its
            // previous value, or stays null if this is the first strip measured.
            if (!total.HasValue)
            {
                total = stripBounds;
            }
            else
            {
                var val = total.Value;

                if (stripBounds.HasValue)
                {
                    val = RectangleF.Union(val, stripBounds.Value);
                }

                total = val;
            }
        }

        return total;
    }
}

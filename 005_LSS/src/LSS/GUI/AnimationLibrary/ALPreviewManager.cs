/*
 * Keeps a process-wide cache of SkiaSharp image previews, one per library animation. Each preview
 * is rendered at 400 by 100 pixels from the animation library of the application context.
 * RefreshPreviews rebuilds the whole cache from every group. The other methods look up, insert,
 * replace or drop single entries, turning addresses into animations through the library's
 * GetAnimationAt. All state lives in one static dictionary keyed by the animation objects, so
 * lookups depend on the equality of those objects.
 */
using System.Collections.Generic;
using FenbeRa.SystemUtils;
using SkiaSharp;


namespace LSS.GUI.AnimationLibrary;

public class ALPreviewManager
{
    static private Dictionary<LibraryAnimation, SKImage> previews
            = new Dictionary<LibraryAnimation, SKImage>();

    public static int PreviewWidth => 400;

    public static int PreviewHeight => 100;

    public static void RefreshPreviews()
    {
        // Clearing first keeps Add below from throwing on keys left by an earlier refresh. Within
        // a single refresh, the same animation listed twice would still make Add throw.
        previews.Clear();

        AnimationGroup group;
        ActionContext context = ApplicationController.GetInstance().Context;
        AnimationLibrary2 liberary = context.Library;
        foreach (AnimationGroup g in liberary.Groups)
        {
            group = g;

            foreach (LibraryAnimation anim in group.Animations)
            {
                // Every preview uses the fixed size above: 400 wide, 100 high.
                var bitmap = anim.Animation.GenerateGuiControlPreview(PreviewWidth, PreviewHeight);
                SKImage preview = SKImage.FromBitmap(bitmap);
                previews.Add(anim, preview);
            }
        }
    }

    public static SKImage GetPreview(AddressKind addr)
    {
        ActionContext context = ApplicationController.GetInstance().Context;
        var lib = context.Library;
        LibraryAnimation a = lib.GetAnimationAt(addr);
        // Gives null when nothing is cached for the animation, for example before the first
        // refresh or after a removal.
        if (!previews.ContainsKey(a))
            return null;
        else
            return previews[a];
    }

    public static SKImage GetPreview(LibraryAnimation libAnim)
    {
        if (!previews.ContainsKey(libAnim))
            return null;
        else
            return previews[libAnim];
    }

    public static void UpdatePreview(AddressKind addr, SKImage preview)
    {
        ActionContext context = ApplicationController.GetInstance().Context;
        LibraryAnimation a = context.Library.GetAnimationAt(addr);
        // Works as insert-or-replace, so it can also add the first preview for a new animation.
        if (previews.ContainsKey (a)) 
            previews[a] = preview;
        else
            previews.Add(a, preview); 
    }

    public static void UpdatePreview(AddressKind addr)
    {
        ActionContext context = ApplicationController.GetInstance().Context;
        var wnd = context.LastOpenedWindow;
        var lib = context.Library;
        LibraryAnimation a = lib.GetAnimationAt(addr);

    }

    public static void RemovePreview(AddressKind addr)
    {
        ActionContext context = ApplicationController.GetInstance().Context;
        LibraryAnimation a = context.Library.GetAnimationAt(addr);
        // Dictionary.Remove returns false for a missing key, so removing the same address twice
        // does nothing extra.
        previews.Remove(a);
    }

    public static void RemoveAllPreviewsForGroup(int groupIndex)
    {
        ActionContext context = ApplicationController.GetInstance().Context;
        // groupIndex must be a valid index into Groups. Only the cache entries are dropped; the
        // group stays in the library.
        AnimationGroup g = context.Library.Groups[groupIndex];
        foreach (LibraryAnimation a in g.Animations)
            previews.Remove(a);
    }

    public static void DeleteAllUnusedPreviews()
    {

        ActionContext context = ApplicationController.GetInstance().Context;
        AnimationLibrary2 lib = context.Library;
        var libAnims = new List<LibraryAnimation>();
        
        foreach (var group in lib.Groups)
        {
            foreach(var a in group.Animations)
                libAnims.Add(a);
        }

        // Stale keys are collected first and removed after the loop, because removing from the
        // dictionary while enumerating Keys would invalidate the enumerator.
        var removeKeys = new List<LibraryAnimation>();
        foreach (var key in previews.Keys)
        {
            // List.Contains is a linear scan, so this check costs about previews times library
            // animations.
            if (!libAnims.Contains (key))
                removeKeys.Add(key);
        }
        foreach (var key in removeKeys)
            previews.Remove(key);
    }

    public static void DeleteAllPreviewFiles()
    {
        // Empties only the in-memory dictionary, the same step RefreshPreviews takes before
        // rebuilding.
        previews.Clear();
    }
}

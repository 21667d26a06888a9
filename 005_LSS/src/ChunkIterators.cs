/*
 * Splits lists of strip layouts, color cells and LED strips into consecutive pages of at most
 * ItemsPerPage items, lazily through iterators. Some methods yield each page with its starting
 * offset, while others replace each item's key with its absolute index in the source list. The
 * global alias makes these helpers reachable under a second name throughout the program.
 */
global using ParallelHelper = ChunkIterators;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Avalonia.Collections;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using Newtonsoft.Json;
using ReactiveUI;
using static System.Math;

public static class ChunkIterators
{
    /// <summary>
    /// This is a mutable static field, and hla reads it on every access, so a change affects all
    /// later callers.
    /// </summary>
    public static int DefaultChunkSize = 32;

    // The names ParallelHelper's callers use (ParallelHelper is this class under another name,
    // issue 6: TextAnimationRenderer ~ TextRenderTask chunk their strips the same way).
    public static int hla => DefaultChunkSize;

    public static IEnumerable<(IList<KeyValuePair<int, StripLayout>>, int)> hlc(List<KeyValuePair<int, StripLayout>> list, int ItemsPerPage) => ChunkKeyValueTuples(list, ItemsPerPage);

    public static IEnumerable<List<KeyValuePair<int, StripLayout>>> ChunkKeyValueRanges(List<KeyValuePair<int, StripLayout>> list, int ItemsPerPage)
    {
        // ItemsPerPage must be positive, because with zero i never advances. For example, 70 items
        // with a page size of 32 give GetRange(0,32), GetRange(32,32) and GetRange(64,6).
        for (var i = 0; i < list.Count; i += ItemsPerPage)
            yield return list.GetRange(i, Min(ItemsPerPage, list.Count - i));
    }
    
    public static IEnumerable<(IList<KeyValuePair<int, StripLayout>>, int)> ChunkKeyValueTuples(List<KeyValuePair<int, StripLayout>> list, int ItemsPerPage)
    {
        // The int in each tuple is the page's start offset in the source, so the second page
        // carries 32.
        for (var i = 0; i < list.Count; i += ItemsPerPage)
            yield return (list.GetRange(i, Min(ItemsPerPage, list.Count - i)), i);
    }
    
    public static IEnumerable<(IList<ColorCell>, int)> ChunkAihTuples(List<ColorCell> list, int ItemsPerPage)
    {
        for (var i = 0; i < list.Count; i += ItemsPerPage) 
            yield return (list.GetRange(i, Min(ItemsPerPage, list.Count - i)), i);
    }
    
    public static IEnumerable<(IList<LedStrip>, int)> ChunkAmaTuples(List<LedStrip> list, int ItemsPerPage)
    {
        for (var i = 0; i < list.Count; i += ItemsPerPage) 
            yield return (list.GetRange(i, Min(ItemsPerPage, list.Count - i)), i);
    }
    
    public static IEnumerable<List<KeyValuePair<int, StripLayout>>> ChunkIndexedKeyValues(List<KeyValuePair<int, StripLayout>> list, int ItemsPerPage)
    {
        for (var i = 0; i < list.Count; i += ItemsPerPage)
        {
            var page = new List<KeyValuePair<int, StripLayout>>();
            // Original keys are discarded, so the item at position 40 gets key 40 whatever its old
            // key was.
            for (var j = i; j < Min(i + ItemsPerPage, list.Count); j++)
                page.Add(new KeyValuePair<int, StripLayout>(j, list[j].Value));
            yield return page;
        }
    }
    
    /// <summary>
    /// An empty list yields no pages.
    /// </summary>
    public static IEnumerable<AvaloniaList<KeyValuePair<int, LedStrip>>> ChunkIndexedAvaloniaLists(AvaloniaList<LedStrip> list, int ItemsPerPage)
    {
        for (var i = 0; i < list.Count; i += ItemsPerPage)
        {
            var page = new AvaloniaList<KeyValuePair<int, LedStrip>>();
            for (var j = i; j < Min(i + ItemsPerPage, list.Count); j++)
                page.Add(new KeyValuePair<int, LedStrip>(j, list[j]));
            yield return page;
        }
    }
};

/*
 * A Dictionary whose helpers copy the current keys or values into new lists, which stay unchanged
 * when the dictionary changes later.
 */
using System.Collections.Generic;

namespace FenbeRa.SystemUtils;
public class EnhancedDictionary<T, TV> : Dictionary<T, TV>
{
    public List<T> GetListOfKeys()
    {
        List<T> l = new List<T>();
        foreach (var x in this.Keys)
        {
            l.Add(x);
        }
        return l;
    }

    public List<TV> GetListOfValues()
    {
        List<TV> l = new List<TV>();
        foreach (var x in this.Values)
        {
            l.Add(x);
        }
        return l;
    }
}

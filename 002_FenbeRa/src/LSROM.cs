/*
 * Returns an assembly's manifest resource names. For this class's own assembly, it also appends
 * the entries of a '|'-separated string from dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.
 * GetMyResources only forwards to Filter.
 */
using System;
using System.Reflection;

internal static class LSROM
{
    private static readonly Assembly ownAssembly;
    static LSROM()
    {
        LSROM.ownAssembly = typeof(LSROM).Assembly;
    }
    private static string[] Filter(Assembly myAssembly)
    {
        string[] array = myAssembly.GetManifestResourceNames();
        // Any other assembly gets its real names unchanged, and only the own assembly gets the
        // extra entries.
        bool flag = myAssembly != LSROM.ownAssembly;
        string[] result;
        if (flag)
        {
            result = array;
        }
        else
        {
            string[] array2 = dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032088404).Split(new char[]
            {
                '|'
            });
            int num = array.Length;
            int num2 = array2.Length;
            // Example: 3 real names and 2 split entries grow the array to 5, and the entries are
            // copied into indices 3 and 4.
            Array.Resize<string>(ref array, num + num2);
            for (int i = 0; i != num2; i++)
            {
                array[num + i] = array2[i];
            }
            result = array;
        }
        return result;
    }
    internal static string[] GetMyResources(Assembly Assembly)
    {
        string[] result = LSROM.Filter(Assembly);
        return result;
    }
}

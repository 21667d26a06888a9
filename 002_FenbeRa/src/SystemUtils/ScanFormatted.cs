using System.Collections.Generic;
using System.Globalization;

namespace FenbeRa.SystemUtils;

/// <summary>
/// Finds a scanf-style pattern in a line of text: %d reads an int, %f a float, both after any
/// whitespace; whitespace in the pattern matches any run of whitespace (or none); other
/// characters must match exactly. The pattern is searched for along the line: the first place
/// where all of it matches wins, else the first place where at least one value was read. A value
/// counts only when the pattern text after it (up to the next value or the end) matched too, so
/// "%dx" reads 320 from "320x240" and nothing from "59.37".
/// </summary>
public class ScanFormatted
{
    private readonly List<object> results = new List<object>();

    /// <summary>
    /// The values read by the last Parse, in pattern order.
    /// </summary>
    public List<object> Results => results;

    /// <summary>
    /// Returns how many values were read (0 when the pattern is found nowhere).
    /// </summary>
    public int Parse(string input, string format)
    {
        results.Clear();
        List<object> firstPartial = null;

        for (int start = 0; start < input.Length; start++)
        {
            var values = new List<object>();
            bool complete = Match(input, start, format, values);
            if (complete)
            {
                results.AddRange(values);
                return results.Count;
            }
            if (firstPartial == null && values.Count > 0)
            {
                firstPartial = values;
            }
        }

        if (firstPartial != null)
        {
            results.AddRange(firstPartial);
        }
        return results.Count;
    }

    private static bool Match(string input, int pos, string format, List<object> values)
    {
        int f = 0;
        object? pending = null;
        while (f < format.Length)
        {
            char fc = format[f];
            if (fc == '%' && f + 1 < format.Length && (format[f + 1] == 'd' || format[f + 1] == 'f'))
            {
                if (pending != null)
                {
                    values.Add(pending);
                    pending = null;
                }

                while (pos < input.Length && char.IsWhiteSpace(input[pos]))
                {
                    pos++;
                }

                int end = ScanNumber(input, pos, format[f + 1] == 'f');
                if (end == pos)
                {
                    return false;
                }

                string text = input.Substring(pos, end - pos);
                if (format[f + 1] == 'd')
                {
                    if (!int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int i))
                    {
                        return false;
                    }
                    pending = i;
                }
                else
                {
                    if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
                    {
                        return false;
                    }
                    pending = v;
                }

                pos = end;
                f += 2;
            }
            else if (char.IsWhiteSpace(fc))
            {
                while (pos < input.Length && char.IsWhiteSpace(input[pos]))
                {
                    pos++;
                }
                f++;
            }
            else
            {
                if (pos >= input.Length || input[pos] != fc)
                {
                    return false;
                }
                pos++;
                f++;
            }
        }

        if (pending != null)
        {
            values.Add(pending);
        }
        return true;
    }

    /// <summary>
    /// The end of the number starting at pos: an optional sign and digits, and for a float one
    /// decimal point.
    /// </summary>
    private static int ScanNumber(string input, int pos, bool allowPoint)
    {
        int i = pos;
        if (i < input.Length && (input[i] == '-' || input[i] == '+'))
        {
            i++;
        }

        int digitsStart = i;
        bool point = false;
        while (i < input.Length && (char.IsDigit(input[i]) || (allowPoint && !point && input[i] == '.')))
        {
            point |= input[i] == '.';
            i++;
        }

        return i > digitsStart ? i : pos;
    }
}

/*
 * Expands a repeat expression such as "2x(1 3) 4" into a flat list of ints. TryParse resets the
 * stored values and calls the recursive Parse. Parse reads digit runs, 'x' multipliers, spaces and
 * parenthesised groups. It recurses for each group and uses endlen to hand back the position just
 * after that group. Any error is thrown inside Parse, and TryParse turns it into a false result
 * with the exception's message stored. RepeatPatternParser is a global alias for this same type.
 */
global using RepeatPatternParser = ElementSequenceParser;
using System.Collections.Generic;
using System.Linq;

internal sealed class ElementSequenceParser
{
    private string _errorMessage;
    private List<int> _values;

    public string GetErrorMessage()
    {
        return _errorMessage;
    }

    private void SetErrorMessage(string message)
    {
        _errorMessage = message;
    }

    public List<int> GetValues()
    {
        return _values;
    }

    private void SetValues(List<int> values)
    {
        _values = values;
    }

    public bool TryParse(string sExpr)
    {
        int i = 0;
        SetValues(new List<int>());
        // A null or empty expression returns false with an empty list, before the error message is
        // cleared, so any earlier message remains.
        if (string.IsNullOrEmpty(sExpr))
            return false;
        SetErrorMessage("");
        try
        {
            int p = sExpr.Length;
            SetValues(Parse(sExpr, ref i, ref p));
        }
        catch (System.Exception exc)
        {
            SetErrorMessage(exc.Message);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Parses a sequence such as "2x(1 3) 4" into a flat list of values.
    /// "NxV" repeats the value or group V N times.
    /// </summary>
    /// <param name="expr">Expression.</param>
    /// <param name="index">Start index.</param>
    /// <param name="endlen">End index; receives the position after the parsed part.</param>
    /// <returns>Values.</returns>
    private List<int> Parse(string expr, ref int index, ref int endlen)
    {
        // A start position at or beyond the end limit yields an empty list.
        if (index >= endlen) return new List<int>();
        int pos = index;
        var values = new List<int>();
        int repeat = 1;
        // The scan is bounded by the string length, not by endlen.
        while (pos < expr.Length)
        {
            List<int> results;
            results = null;
            int? number = null;
            if (System.Char.IsDigit(expr[pos]))
            {
                string str = expr[pos++].ToString();
                while (pos < expr.Length && System.Char.IsDigit(expr[pos]))
                    str += expr[pos++];
                number = new System.Nullable<int>(System.Int32.Parse(str));
                // A number followed by the end of the string, a space or ')' is added repeat
                // times, and repeat then drops back to 1. For example, "3x5 2" yields [5,5,5,2].
                if (pos >= expr.Length || expr[pos] == ' ' || expr[pos] == ')')
                {
                    for (var i = 0; i < repeat; i++)
                        values.Add(number.Value);
                    number = null;
                    repeat = 1;
                    if (pos >= expr.Length)
                    {
                        endlen = expr.Length;
                        return values;
                    }
                    else if (expr[pos] == ')')
                    {
                        // Sets endlen past the ')' so the caller resumes after the group.
                        endlen = pos + 1;
                        return values;
                    }
                    else pos++;
                }
                else if (expr[pos] == 'x' || expr[pos] == 'X')
                {
                    // Digits followed by x or X become the multiplier for the next number or group
                    // instead of a value.
                    repeat = number.Value;
                    number = null;
                    pos++;
                }
                else throw new System.Exception("Invalid character at " + pos.ToString());
            }
            else if (expr[pos] == ' ')
            {
                pos++;
                continue;
            }
            else if (expr[pos] == ')')
            {
                // At top level, a stray ')' stops parsing here, and TryParse still reports success
                // with the values read so far.
                endlen = pos + 1;
                return values;
            }
            else if (expr[pos] == '(')
            {
                int i;
                int groupStart = pos + 1;
                int groupEnd = expr.Length;
                // Recursion starts just after '(' and receives in groupEnd the position after the
                // matching ')', or the string length if there is none. For example, "2x(1 3) 4"
                // copies [1,3] twice and then adds 4, giving [1,3,1,3,4].
                results = Parse(expr, ref groupStart, ref groupEnd);
                pos = groupEnd;
                // An empty group such as "()" is rejected.
                if (results == null || results.Count <= 0)
                    throw new System.Exception("Error parsing at " + pos.ToString());
                for (i = 0; i < repeat; i++)
                    for (var j = 0; j < results.Count; j++)
                        values.Add(results[j]);
                repeat = 1;
                number = null;
            }
            else throw new System.Exception("Error parsing at " + pos.ToString());
        }
        // Reached when the input ends after a space or a group, so endlen becomes the string
        // length.
        endlen = pos;
        return values;
    }
}

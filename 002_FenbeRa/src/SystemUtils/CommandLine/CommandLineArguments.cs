using System.Collections.Generic;
using System.Text;

namespace FenbeRa.SystemUtils.CommandLine;

/// <summary>
/// The command line split into named parameters. A token starting with '-' or '/' is a name (kept
/// with its prefix, as CLParam and ICLCommand name them); the token after it, when it is not a
/// name, is its value. Each occurrence of a name adds one value, so "-of a -of b" gives a and b.
/// </summary>
public class CommandLineArguments
{
    private readonly Dictionary<string, List<string>> parameters = new Dictionary<string, List<string>>();

    public CommandLineArguments(string[] args)
    {
        string currentName = null;
        foreach (string arg in args)
        {
            if (IsName(arg))
            {
                currentName = arg;
                if (!parameters.ContainsKey(arg))
                {
                    parameters[arg] = new List<string>();
                }
            }
            else if (currentName != null)
            {
                parameters[currentName].Add(arg);
                currentName = null;
            }
        }
    }

    public bool Exists(string name)
    {
        return parameters.ContainsKey(name);
    }

    /// <summary>
    /// The values given to the name, one per occurrence; empty for a parameterless one.
    /// </summary>
    public List<string> this[string name] => parameters.TryGetValue(name, out var values) ? values : new List<string>();

    /// <summary>
    /// Splits a command line at spaces outside double quotes; the quotes are removed.
    /// </summary>
    public static string[] SplitCommandLine(string commandLine)
    {
        var result = new List<string>();
        var current = new StringBuilder();
        bool inQuotes = false;
        bool hasToken = false;

        foreach (char c in commandLine ?? string.Empty)
        {
            if (c == '"')
            {
                inQuotes = !inQuotes;
                hasToken = true;
            }
            else if (char.IsWhiteSpace(c) && !inQuotes)
            {
                if (hasToken)
                {
                    result.Add(current.ToString());
                    current.Clear();
                    hasToken = false;
                }
            }
            else
            {
                current.Append(c);
                hasToken = true;
            }
        }

        if (hasToken)
        {
            result.Add(current.ToString());
        }

        return result.ToArray();
    }

    private static bool IsName(string arg)
    {
        return arg.Length > 1 && (arg[0] == '-' || arg[0] == '/');
    }
}

using System.Collections.Generic;

namespace FenbeRa.SystemUtils.CommandLine;

/// <summary>
/// A command CLCommandsExecutor finds by reflection: it runs once for each of its names present on
/// the command line, with the shared context and that name's values.
/// </summary>
public interface ICLCommand<T>
{
    IEnumerable<string> CommandLineParam { get; }

    void Run(T context, string param, List<string> values);
}

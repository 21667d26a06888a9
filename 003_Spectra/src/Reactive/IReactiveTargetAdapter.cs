/*
 * Lists reactive targets, gives their authored scalar values by string key, and applies evaluation
 * frames.
 */
using System.Collections.Generic;

namespace Spectra.Reactive;

public interface IReactiveTargetAdapter
{
    IReadOnlyList<ReactiveTargetDescriptor> GetTargets();

    IReadOnlyDictionary<string, double> GetAuthoredScalarValues();

    void Apply(ReactiveEvaluationFrame frame);
}

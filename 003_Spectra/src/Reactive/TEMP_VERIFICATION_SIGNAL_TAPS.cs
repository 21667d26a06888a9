/*
 * Holds reactive signal readings that cannot be changed once built. ReactiveSignalValue checks and
 * stores one reading, and ReactiveSignalFrame groups readings under one timestamp, keyed by signal
 * ID for lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spectra.Reactive
{
    public sealed class ReactiveSignalValue
    {
        public ReactiveSignalValue(string signalId, ReactiveSignalKind kind, long timestamp, bool isAvailable, double confidence, double scalar, IReadOnlyList<double> vector = null, long eventId = -1L)
        {
            if (string.IsNullOrWhiteSpace(signalId))
            {
                throw new ArgumentException("A stable signal ID is required.", nameof(signalId));
            }
            // Confidence must be finite and within [0, 1]; NaN fails IsFinite, so values such as
            // 1.2 or NaN throw.
            if (!double.IsFinite(confidence) || confidence < 0d || confidence > 1d)
            {
                throw new ArgumentOutOfRangeException(nameof(confidence));
            }
            if (!double.IsFinite(scalar))
            {
                throw new ArgumentOutOfRangeException(nameof(scalar));
            }
            SignalId = signalId;
            Kind = kind;
            Timestamp = timestamp;
            IsAvailable = isAvailable;
            Confidence = confidence;
            Scalar = scalar;
            // Copies the caller's list into a new array so later changes to that list cannot alter
            // this value; a null vector becomes an empty array.
            Vector = vector?.ToArray() ?? Array.Empty<double>();
            EventId = eventId;
        }

        public string SignalId { get; }

        public ReactiveSignalKind Kind { get; }

        public long Timestamp { get; }

        public bool IsAvailable { get; }

        public double Confidence { get; }

        public double Scalar { get; }

        public IReadOnlyList<double> Vector { get; }

        public long EventId { get; }
    }

    public sealed class ReactiveSignalFrame
    {
        private readonly IReadOnlyDictionary<string, ReactiveSignalValue> _signals;

        public ReactiveSignalFrame(long timestamp, IEnumerable<ReactiveSignalValue> signals)
        {
            Timestamp = timestamp;
            // ToDictionary throws ArgumentException if two signals share an ID under ordinal,
            // case-sensitive comparison, so each ID may appear only once per frame.
            _signals = (signals ?? throw new ArgumentNullException(nameof(signals)))
                .ToDictionary(signal => signal.SignalId, StringComparer.Ordinal);
        }

        public long Timestamp { get; }

        public IReadOnlyDictionary<string, ReactiveSignalValue> Signals => _signals;

        /// <summary>
        /// A null id throws ArgumentNullException from the dictionary rather than returning false.
        /// </summary>
        public bool TryGetSignal(string id, out ReactiveSignalValue value)
        {
            return _signals.TryGetValue(id, out value);
        }
    }
}

/*
 * Computes a forward complex FFT in place for one fixed power-of-two size. The constructor builds
 * the index permutation and the twiddle tables once. Transform then swaps inputs into bit-reversed
 * order and combines them in log2(N) butterfly stages. The output is not normalised.
 */
using System;

namespace Spectra.Audio.Internal;

/// <summary>
/// In-place iterative radix-2 FFT with precomputed bit-reversal table and twiddle factors.
/// </summary>
internal sealed class Radix2Fft
{
    private readonly int[] _bitReversed;
    private readonly double[] _cosines;
    private readonly double[] _sines;

    public Radix2Fft(int size)
    {
        // size & (size − 1) is zero only for powers of two. For example, 8 & 7 is 0, while 12 & 11
        // is 8.
        if (size < 2 || (size & (size - 1)) != 0)
            throw new ArgumentOutOfRangeException(nameof(size), "FFT size must be a power of two.");
        Size = size;
        _bitReversed = new int[size];
        _cosines = new double[size / 2];
        _sines = new double[size / 2];
        int bits = (int)Math.Log2(size);
        for (int index = 0; index < size; index++)
        {
            int remaining = index;
            int reversed = 0;
            // Reverses the low log2(size) bits. For size 8, index 1 (001) maps to 4 (100) and
            // index 6 (110) maps to 3 (011).
            for (int bit = 0; bit < bits; bit++)
            {
                reversed = (reversed << 1) | (remaining & 1);
                remaining >>= 1;
            }
            _bitReversed[index] = reversed;
        }
        for (int index = 0; index < size / 2; index++)
        {
            // The negative angle gives the twiddle factors e^(−2πik/N) of a forward transform.
            // Only k < N/2 is needed.
            double angle = -2.0 * Math.PI * index / size;
            _cosines[index] = Math.Cos(angle);
            _sines[index] = Math.Sin(angle);
        }
    }

    public int Size { get; }

    public void Transform(double[] real, double[] imaginary)
    {
        ArgumentNullException.ThrowIfNull(real);
        ArgumentNullException.ThrowIfNull(imaginary);
        if (real.Length != Size || imaginary.Length != Size)
            throw new ArgumentException("FFT arrays must match the configured FFT size.");
        for (int index = 0; index < Size; index++)
        {
            int swap = _bitReversed[index];
            // Swapping only when swap > index exchanges each pair once, since a second swap would
            // undo the first.
            if (swap > index)
            {
                (real[index], real[swap]) = (real[swap], real[index]);
                (imaginary[index], imaginary[swap]) = (imaginary[swap], imaginary[index]);
            }
        }
        for (int length = 2; length <= Size; length <<= 1)
        {
            int half = length / 2;
            // Later stages reuse the N-point table by striding through it. With N = 8 and length 4
            // the step is 2, so k = 0 and 2 are used.
            int twiddleStep = Size / length;
            for (int start = 0; start < Size; start += length)
            {
                int twiddle = 0;
                for (int offset = 0; offset < half; offset++, twiddle += twiddleStep)
                {
                    int even = start + offset;
                    int odd = even + half;
                    double oddReal = real[odd] * _cosines[twiddle] - imaginary[odd] * _sines[twiddle];
                    double oddImaginary = real[odd] * _sines[twiddle] + imaginary[odd] * _cosines[twiddle];
                    real[odd] = real[even] - oddReal;
                    imaginary[odd] = imaginary[even] - oddImaginary;
                    real[even] += oddReal;
                    imaginary[even] += oddImaginary;
                }
            }
        }
    }
}

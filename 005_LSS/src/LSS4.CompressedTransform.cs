using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using FenbeRa.Xml;
using ReactiveUI;

internal sealed class CompressedTransform : IBlockTransform, IDisposable
{
    private readonly SourceInfo sourceInfo;

    private readonly bool inverted;

    private readonly bool useDefaultOnly;

    private readonly int inputBlockSize;

    private readonly int outputBlockSize;

    private sealed class Slot
    {
        public bool IsFallback;

        public IBlockTransform Inner;
    }

    private Slot slot;

    private bool initialized;

    private readonly object syncRoot = new object();

    public CompressedTransform(bool inverted, SourceInfo sourceInfo, bool useDefaultOnly = false)
    {
        this.inverted = inverted;
        this.sourceInfo = sourceInfo;
        this.useDefaultOnly = useDefaultOnly;
        // Overrides the parameter just stored, so the alternate engine is never tried and the
        // fallback path below stays inactive whatever the caller passes.
        this.useDefaultOnly = true;
        int bitLength = sourceInfo.GetKey().GetBitLength();
        inputBlockSize = ComputeInputBlockSize(bitLength, inverted);
        outputBlockSize = ComputeOutputBlockSize(bitLength, inverted);
    }

    public bool IsInverted()
    {
        return inverted;
    }

    public int GetInputBlockSize()
    {
        return inputBlockSize;
    }

    public int GetOutputBlockSize()
    {
        return outputBlockSize;
    }

    private static int ComputeInputBlockSize(int bitLength, bool inverted)
    {
        if (inverted)
        {
            // Example: a 2048-bit key gives 255 input bytes when inverted and 256 output bytes, so
            // one block in this direction is always one byte shorter than the key length.
            return (bitLength - 1) / 8;
        }

        return (bitLength + 7) / 8;
    }

    private static int ComputeOutputBlockSize(int bitLength, bool inverted)
    {
        if (inverted)
        {
            return (bitLength + 7) / 8;
        }

        // Mirror of the input size: the direction that reads whole key-length blocks writes blocks
        // one byte short, e.g. 256 in and 255 out for 2048 bits.
        return (bitLength - 1) / 8;
    }

    public int TransformBlock(byte[] input, int inputOffset, int length, byte[] output, int outputOffset, RandomNumberGenerator random)
    {
        EnsureInitialized();
        // The slot is read once into a local so a concurrent switch cannot change which engine
        // this call uses or whether the catch filter applies.
        Slot current = slot;
        try
        {
            return current.Inner.TransformBlock(input, inputOffset, length, output, outputOffset, random);
        }
        catch when (current.IsFallback)
        {
            SwitchToDefault();
            current = slot;
            return current.Inner.TransformBlock(input, inputOffset, length, output, outputOffset, random);
        }
    }

    /// <summary>
    /// Replaces the alternate engine with the default one under the lock; several threads may fail
    /// at once, and only the first one swaps, the rest see a non-fallback slot and return.
    /// </summary>
    private void SwitchToDefault()
    {
        lock (syncRoot)
        {
            Slot current = slot;
            if (!current.IsFallback)
            {
                return;
            }

            // Disposal errors of the failed engine are swallowed so the replacement is still
            // installed.
            try
            {
                IDisposable disposable = current.Inner as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            catch
            {
            }

            IBlockTransform replacement = CreateDefaultCipher(inverted, sourceInfo);
            if (replacement == null)
            {
                throw new InvalidOperationException();
            }

            Slot next = new Slot();
            next.IsFallback = false;
            next.Inner = replacement;
            // A new Slot is published rather than mutating the old one, so readers holding the old
            // reference keep a consistent IsFallback/Inner pair.
            slot = next;
        }
    }

    /// <summary>
    /// Double-checked lazy creation: the outer check avoids locking on every block, the inner one
    /// stops two threads from both building an engine.
    /// </summary>
    private void EnsureInitialized()
    {
        if (initialized)
        {
            return;
        }

        lock (syncRoot)
        {
            if (initialized)
            {
                return;
            }

            IBlockTransform cipher;
            if (!useDefaultOnly)
            {
                if ((cipher = CreateAlternateCipher(inverted, sourceInfo)) != null)
                {
                    Slot alternate = new Slot();
                    alternate.IsFallback = true;
                    alternate.Inner = cipher;
                    slot = alternate;
                    // initialized is set only after slot is assigned, so a thread passing the
                    // unlocked check sees a ready slot.
                    initialized = true;
                    return;
                }
            }

            cipher = CreateDefaultCipher(inverted, sourceInfo);
            if (cipher == null)
            {
                // A null default engine leaves initialized false, so the next call tries again and
                // throws again.
                throw new InvalidOperationException();
            }

            Slot standard = new Slot();
            standard.IsFallback = false;
            standard.Inner = cipher;
            slot = standard;
            initialized = true;
        }
    }

    protected IBlockTransform CreateDefaultCipher(bool inverted, SourceInfo sourceInfo)
    {
        return new DefaultBlockTransform(inverted, sourceInfo);
    }

    protected IBlockTransform CreateAlternateCipher(bool inverted, SourceInfo sourceInfo)
    {
        return AlternateTransform.Create(inverted, sourceInfo);
    }

    public void Dispose()
    {
        // Only a disposable engine clears the slot; otherwise the slot is kept as is.
        IDisposable disposable = slot?.Inner as IDisposable;
        if (disposable == null)
        {
            return;
        }

        disposable.Dispose();
        slot = null;
    }
}

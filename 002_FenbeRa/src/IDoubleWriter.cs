/*
 * Disposable sink that accepts double values one at a time.
 */
using System;

internal interface IDoubleWriter : IDisposable
{
    void Write(double value);
}

/*
 * Disposable child widget that reports its type name as a string.
 */
using System;

namespace LSS.GUI
{
    public interface IChildWidget : IDisposable
    {
        string TypeName { get; }
    }
}

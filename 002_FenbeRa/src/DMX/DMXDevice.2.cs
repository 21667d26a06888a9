/*
 * Abstract base for DMX devices: subclasses list connected hardware, open, send or read channel
 * byte arrays, and close, while both disposal and the finalizer end up calling Close.
 */
using System;
using System.Collections.Generic;

namespace FenbeRa.DMX;

public abstract class DMXDevice : IDisposable {
    protected bool disposed;

    protected DMXDevice() { }

    ~DMXDevice() {
        Dispose();
    }

    public abstract bool GetConnectedDevices(out List<DMXDevice> devices);
    public abstract bool Open();
    public abstract bool SendDMX(byte[] dmxChannels);
    public abstract bool GetDMX(byte[] dmxChannels);
    public abstract void Close();
    public void Dispose() {
        // Close runs only while disposed is false; finalization is suppressed only on a call made
        // once disposed is true.
        if (!disposed) {
            Close();
        } else {
            GC.SuppressFinalize(this);
        }
    }

    public abstract string Identifier { get; }
}

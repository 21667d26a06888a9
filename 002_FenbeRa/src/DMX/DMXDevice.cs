/*
 * Abstract base for DMX output devices: subclasses enumerate hardware, open, send and read channel
 * frames, and close, and both disposal and finalization route to Close.
 */
using System;
using System.Collections.Generic;

namespace FenbeRa.DMX
{
    public abstract class DMXDevice : IDisposable
    {
        protected bool disposed = false;
        /// <summary>
        /// DMXDeviceLocator calls this on a throwaway instance to obtain ready device objects.
        /// </summary>
        public abstract bool GetConnectedDevices(out List<DMXDevice> devices);
        public abstract bool Open();
        public abstract bool SendDMX(byte[] dmxChannels);
        public abstract bool GetDMX(byte[] dmxChannels);
        public abstract void Close();
        public abstract string Identifier { get; }

        ~DMXDevice()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (disposed == false)
            {
                Close();
                return;
            }
            GC.SuppressFinalize(this);
        }
    }
}

/*
 * Drives FTDI-based Enttec serial widgets as DMX outputs. GetConnectedDevices, called on an
 * instance built with the public constructor, scans for FTDI devices whose description contains
 * "Enttec". It opens and configures each one and wraps it in a new instance through the private
 * constructor. SendDMX reconfigures the port, sends a break, and writes a 513-byte frame whose
 * first byte stays zero as the start code, followed by up to 512 channels. After Close releases
 * the handle, Open and SendDMX return false.
 */
using FTD2XX_NET;
using System.Collections.Generic;

namespace FenbeRa.DMX.Entec
{
    public class OpenDMX : DMXDevice
    {
        /// <summary>
        /// Index 0 is never written, so it stays zero, and channels occupy indexes 1 to 512. Values
        /// persist between sends, so a shorter input leaves the later channels at their previous
        /// values.
        /// </summary>
        byte[] dmxChannels = new byte[513];
        FTDI widget = null;

        public OpenDMX() : base()
        {
            
        }

        private OpenDMX(FTDI widget)
        {
            this.widget = widget;
        }

        public override bool GetConnectedDevices(out List<DMXDevice> devices)
        {
            devices = new List<DMXDevice>();
            FTDI widget = new FTDI();
            uint ftdiDeviceCount = 0;
            widget.GetNumberOfDevices(ref ftdiDeviceCount);
            FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[ftdiDeviceCount];
            widget.GetDeviceList(ftdiDeviceList);
            for (uint i = 0; i < ftdiDeviceCount; i++)
            {
                if (ftdiDeviceList[i].Description.Contains("Enttec"))
                {
                    FTDI ftDevice = new FTDI();
                    // A device that fails to open or to be configured is left out of the list
                    // without error, and the method still returns true.
                    if (ftDevice.OpenByIndex(i) == FTDI.FT_STATUS.FT_OK)
                    {
                        if (SetupWidget(ftDevice) == false)
                        {
                            continue; // Skip this device as there was an error during setup.
                        }
                        devices.Add(new OpenDMX(ftDevice));
                    }
                }
            }
            return true;
        }

        public override bool Open()
        {
            if (widget == null)
            {
                return false;
            }
            return widget.IsOpen;
        }

        public override bool SendDMX(byte[] dmxChannels)
        {
            if (widget == null)
            {
                return false;
            }

            if (SetupWidget(widget) == false)
            {
                return false;
            }
            // Setting and then clearing break produces the line break that marks the start of a
            // DMX frame, ahead of the data bytes.
            widget.SetBreak(true);
            widget.SetBreak(false);
            // The input is copied shifted up by one index, so an input longer than 512 bytes runs
            // past the buffer and throws.
            for (int i = 0; i < dmxChannels.Length; i++)
            {
                this.dmxChannels[i + 1] = dmxChannels[i];
            }
            uint bytesWritten = 0;
            if (widget.Write(this.dmxChannels, 513, ref bytesWritten) != FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }
            return bytesWritten == dmxChannels.Length;
        }

        public override bool GetDMX(byte[] dmxChannels)
        {
            return false;
        }

        public override void Close()
        {
            if (widget == null)
            {
                return;
            }
            widget.Close();
            widget = null;
        }

        public override string Identifier
        {
            get
            {
                return "OpenDMX";
            }
        }

        /// <summary>
        /// Each step must return FT_OK or setup stops and returns false. Purging both buffers
        /// discards stale bytes left from earlier traffic.
        /// </summary>
        private static bool SetupWidget(FTDI widget)
        {
            if (widget == null)
            {
                return false;
            }
            if (!widget.IsOpen)
            {
                return false;
            }
            if (widget.ResetDevice() != FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }
            // 250000 baud, 8 data bits, 2 stop bits and no parity match DMX512 serial framing.
            if (widget.SetBaudRate(250000) != FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }
            if (widget.SetDataCharacteristics(FTDI.FT_DATA_BITS.FT_BITS_8, FTDI.FT_STOP_BITS.FT_STOP_BITS_2, FTDI.FT_PARITY.FT_PARITY_NONE) != FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }
            if (widget.SetFlowControl(FTDI.FT_FLOW_CONTROL.FT_FLOW_NONE, 0x0, 0x0) != FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }
            if (widget.SetRTS(false) != FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }
            if (widget.Purge(FTDI.FT_PURGE.FT_PURGE_TX) != FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }
            if (widget.Purge(FTDI.FT_PURGE.FT_PURGE_RX) != FTDI.FT_STATUS.FT_OK)
            {
                return false;
            }
            return true;
        }
    }
}

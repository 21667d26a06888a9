// Stand-in for FTD2XX_NET's FTDI class (the FTDI USB serial driver), written from the program's callers.
// No FTDI driver is present here: the stand-in reports no device, and opening one fails, as the real
// driver does with nothing plugged in.
namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED
        }

        public enum FT_DATA_BITS : byte { FT_BITS_8 }

        public enum FT_STOP_BITS : byte { FT_STOP_BITS_2 }

        public enum FT_PARITY : byte { FT_PARITY_NONE }

        public enum FT_FLOW_CONTROL : ushort { FT_FLOW_NONE }

        public enum FT_PURGE : uint { FT_PURGE_RX, FT_PURGE_TX }

        /// <summary>One entry of the device list.</summary>
        public class FT_DEVICE_INFO_NODE
        {
            public string Description = string.Empty;
        }

        /// <summary>True once a device has been opened; never, here.</summary>
        public bool IsOpen { get; private set; }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = 0;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            // No device: the list the caller sized from GetNumberOfDevices stays as given.
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenByIndex(uint index) => FT_STATUS.FT_DEVICE_NOT_FOUND;

        public FT_STATUS Close()
        {
            IsOpen = false;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS ResetDevice() => NotOpened();
        public FT_STATUS SetBaudRate(uint baudRate) => NotOpened();
        public FT_STATUS SetDataCharacteristics(FT_DATA_BITS dataBits, FT_STOP_BITS stopBits, FT_PARITY parity) => NotOpened();
        public FT_STATUS SetFlowControl(FT_FLOW_CONTROL flowControl, byte xon, byte xoff) => NotOpened();
        public FT_STATUS SetRTS(bool enable) => NotOpened();
        public FT_STATUS SetBreak(bool enable) => NotOpened();
        public FT_STATUS Purge(FT_PURGE purgeMask) => NotOpened();

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            return NotOpened();
        }

        private FT_STATUS NotOpened() => IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
    }
}

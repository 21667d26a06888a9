namespace FenbeRa.LEDNET3
{
    /// <summary>
    /// One request in LEC3Device's send queue: a command and its data, or raw bytes written as
    /// they are. The worker marks it sent, which SendCommand can wait for.
    /// </summary>
    internal sealed class Data2SnedClass
    {
        private readonly LEC3Command.Commands dataType;
        private readonly byte[] data;
        private volatile bool sendFinished;

        public Data2SnedClass(byte[] rawData)
            : this(LEC3Command.Commands.Raw, rawData)
        {
        }

        public Data2SnedClass(LEC3Command.Commands cmd, byte[] data)
        {
            dataType = cmd;
            this.data = data;
        }

        public LEC3Command.Commands DataType()
        {
            return dataType;
        }

        public byte[] Data()
        {
            return data;
        }

        public void CmdSended(bool finished)
        {
            sendFinished = finished;
        }

        public bool IsSendFinished()
        {
            return sendFinished;
        }
    }
}

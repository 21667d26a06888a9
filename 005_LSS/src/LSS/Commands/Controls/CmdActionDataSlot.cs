namespace LSS.Commands.Controls
{
    /// <summary>
    /// The property slots that the command editors set through CommandRequest, as the commands'
    /// TestOption numbers them (PlaySound: 0 is the sound file path).
    /// </summary>
    public static class CmdActionDataSlot
    {
        public const int SoundFilePath = 0;
    }
}

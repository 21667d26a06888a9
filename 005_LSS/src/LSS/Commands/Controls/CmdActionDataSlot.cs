namespace LSS.Commands.Controls
{
    /// <summary>
    /// The property slots that the command editors set through CommandRequest, as the commands'
    /// TestOption numbers them (PlaySound: 0 is the sound file path; ExecuteProgram: 0 the program, 1 its arguments).
    /// </summary>
    public static class CmdActionDataSlot
    {
        public const int SoundFilePath = 0;
        public const int ProgramPath = 0;
        public const int Arguments = 1;
    }
}

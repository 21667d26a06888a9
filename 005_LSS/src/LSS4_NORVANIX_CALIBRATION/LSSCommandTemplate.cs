// Stand-in for the licence and activation engine that AppState queries (the program's licence
// server side, which is not rebuilt): every command is refused. A query answers false, so the copy
// stays unactivated (AppState's level None, no ArtNet universes, the demo watermark), and no key,
// setting or start passes it; the command window it would open is never opened.
using LSS.GUI;

namespace LSS4_NORVANIX_CALIBRATION
{
    /// <summary>
    /// The commands AppState sends, in the order AppState names them (nothing fixes their numbers).
    /// </summary>
    internal enum MainCommand
    {
        Custom_Pre,
        Set_norvanix_preset,
        Go_norvanix_preset,
        Refresh_clicked_custom_selected_preset,
        Select_norvanix_background,
        Go_full_screen,
        Go_hls_video_live,
        Set_norvanix_values,
        Is_norvanix,
    }

    internal static class LSSCommandTemplate
    {
        /// <summary>
        /// Refuses every command: the answer is false whatever the command and its argument.
        /// </summary>
        public static object GetMainCommand(MainCommand command, object? argument)
        {
            return false;
        }

        public static void CloseCommandWindow(LSSCommandWindow? window)
        {
            window?.Close();
        }
    }
}

namespace LSS.GUI
{
    /// <summary>
    /// The licence engine's command window (part of the stand-in above: it is never opened).
    /// </summary>
    public class LSSCommandWindow : Avalonia.Controls.Window
    {
    }
}

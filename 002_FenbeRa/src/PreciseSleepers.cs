using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

/// <summary>
/// The sleeper contract as tempCodeRunnerFile_1_.cs names it: a name and a sleep in fractional
/// milliseconds. It is FenbeRa.SystemUtils.IPreciseSleeper, so PreciseTiming uses its sleepers.
/// </summary>
internal interface dje_zQUK6MVD6WEHGYZUHEU266LP8NYJPM8Z86C6XLXD5_ejd : FenbeRa.SystemUtils.IPreciseSleeper
{
    string dje_zUE6A9YX5_ejd { get; }

    void dje_zHG6XZZK7_ejd(double milliseconds);

    void FenbeRa.SystemUtils.IPreciseSleeper.Sleep(double milliseconds) => dje_zHG6XZZK7_ejd(milliseconds);

    string FenbeRa.SystemUtils.IPreciseSleeper.GetName() => dje_zUE6A9YX5_ejd;
}

/// <summary>
/// The timer's making and freeing: a high-resolution waitable timer where Windows has one, else
/// a plain one. The constructor throws when neither can be made, and PreciseTiming then falls back
/// to Thread.Sleep.
/// </summary>
internal sealed partial class WindowsPreciseSleeper
{
    private const uint CREATE_WAITABLE_TIMER_HIGH_RESOLUTION = 0x00000002;
    private const uint TIMER_ALL_ACCESS = 0x001F0003;

    public WindowsPreciseSleeper()
    {
        timerHandle = CreateWaitableTimerEx(IntPtr.Zero, null, CREATE_WAITABLE_TIMER_HIGH_RESOLUTION, TIMER_ALL_ACCESS);
        isHighResolution = timerHandle != IntPtr.Zero;
        if (!isHighResolution)
        {
            timerHandle = CreateWaitableTimerEx(IntPtr.Zero, null, 0, TIMER_ALL_ACCESS);
        }
        if (timerHandle == IntPtr.Zero)
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }
        disposed = true;
        CloseHandle(timerHandle);
    }
}

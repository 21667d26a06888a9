using LSS4_NORVANIX_CALIBRATION;
using Xunit;

namespace LSS4.Tests.LSS;

// Job 10 of the start: the licence stays in force. ApplicationHost.StartSubsystems asks AppState
// for the activation (SendBoolSetting(false)); nothing activates the copy, so its level stays None
// and it has no ArtNet universes (GetErrorCount, which the universe allocator reads).
public class StartLicenceTests
{
    [Fact]
    public void TheStartsActivationQueryIsRefusedAndTheCopyStaysUnactivated()
    {
        Assert.False(AppState.SendBoolSetting(false));
        Assert.False(AppState.ReadStatus());
        Assert.False(AppState.IsLicensed());
        Assert.Equal(AppState.LogLevel.None, AppState.GetCurrentLevel());
        Assert.Equal(0, AppState.GetErrorCount());
    }
}

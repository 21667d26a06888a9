using Xunit;

namespace LSS4.Tests.LSS;

// Job 5: the server registry the main window starts (InitTextureServer) asks Spectra's receiver for
// texture servers; on a system without Syphon or Spout it lists none, instead of
// throwing out of the workspace load that refreshes it.
[Collection("ApplicationHost")]
public class LooseSZTextureShareTests
{
    [Fact]
    public void TheRegistryListsNoServerWhereTextureSharingIsMissing()
    {
        var app = ApplicationHost.GetInstance();
        app.StartSubsystems();
        var previous = app.SynchronizationContext;
        app.InitTextureServer();
        app.SynchronizationContext = previous;

        app.TextureServerManager.Restart();

        Assert.False(app.TextureServerManager.HasServers);
    }
}

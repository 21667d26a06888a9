using Xunit;

namespace LSS4.Tests.LSS;

public class NameJoinTests
{
    // MjpegMemoryPlugin is written with the IPluginController names (Initialize, Start, Stop,
    // Duplicate); the callers of IMappingPlugin, its other name, configure it with Configure,
    // Activate and CreateCopy.
    [Fact]
    public void MemoryPluginConfiguredByItsOtherNamesSetsUpAndClearsItsPools()
    {
        var plugin = new MjpegMemoryPlugin();
        IMappingPlugin asMapping = plugin;
        // Idle pools would otherwise expire at the first request, as they never were unlocked.
        plugin.GetMemoryPoolHandler().PoolDeathTimeoutMs = long.MaxValue;

        asMapping.Configure();
        var pool = plugin.GetMemoryPoolHandler().GetAndLockPool(100);
        Assert.Equal(3840 * 2160, pool.Length);

        asMapping.Activate();
        var fresh = plugin.GetMemoryPoolHandler().GetAndLockPool(100);
        Assert.Equal(100, fresh.Length);

        Assert.Same(plugin, asMapping.CreateCopy());
    }
}

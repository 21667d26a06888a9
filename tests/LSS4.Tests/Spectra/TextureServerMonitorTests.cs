using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Spectra.Capture.TextureShare;
using Xunit;

namespace LSS4.Tests.Spectra;

public class TextureServerMonitorTests
{
    [Fact]
    public void ServersAreAnnouncedWhenTheyAppearAndTheListFollowsRemovals()
    {
        var a = new AvailableTextureServer("Resolume", "Main", "1");
        var b = new AvailableTextureServer("Resolume", "Preview", "2");
        IReadOnlyList<AvailableTextureServer> current = new[] { a };
        var polls = 0;
        var changes = new BlockingCollection<IReadOnlyList<AvailableTextureServer>>();
        var discovered = new ConcurrentQueue<AvailableTextureServer>();
        using var monitor = new TextureServerMonitor(
            () => { Interlocked.Increment(ref polls); return Volatile.Read(ref current); },
            TimeSpan.FromMilliseconds(5));
        monitor.ServersChanged += changes.Add;
        monitor.ServerDiscovered += discovered.Enqueue;

        IReadOnlyList<AvailableTextureServer> Next() =>
            changes.TryTake(out var list, TimeSpan.FromSeconds(5)) ? list : null;

        monitor.Start();
        Assert.Equal(new[] { a }, Next());
        var seen = Volatile.Read(ref polls);
        Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref polls) > seen + 2, TimeSpan.FromSeconds(5)));
        Assert.Empty(changes);

        Volatile.Write(ref current, new[] { b, a });
        Assert.Equal(new[] { b, a }, Next());
        Volatile.Write(ref current, new[] { b });
        Assert.Equal(new[] { b }, Next());
        Assert.Equal(new[] { b }, monitor.CurrentServers);
        Assert.Equal(new[] { a, b }, discovered);
    }
}

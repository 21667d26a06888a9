using System.Linq;
using FenbeRa.Performance;
using FenbeRa.Performance.Memory;
using Xunit;

namespace LSS4.Tests.FenbeRa;

public class PerformanceCollectionsTests
{
    [Fact]
    public void QueueEnumerationStartsWithTheFirstItem()
    {
        var queue = new QueueFixedArray<int>();
        queue.Add(10);
        queue.Add(20);
        queue.Add(30);

        Assert.Equal(new[] { 10, 20, 30 }, queue.ToArray());
    }

    [Fact]
    public void AnUnlockedPoolIsReusedBeforeItsDeathTimeout()
    {
        var handler = new MemoryPoolHandler();
        IMemoryPool first = handler.GetAndLockPool(100);
        handler.UnlockPool(first);

        // Unlocking stamps the time, so the pool is still alive well inside the 10 s timeout.
        Assert.Same(first, handler.GetAndLockPool(50));
    }
}

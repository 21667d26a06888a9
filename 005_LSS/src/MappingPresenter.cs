/*
 * Hands each rendered frame to every network mapping held by the NetMappingManager. Present runs
 * ApplyMappings on all mappings concurrently with the same render context, and SendBlackFrame
 * calls PrepareMappings on each in turn.
 */
#nullable disable

using FenbeRa.SystemUtils;

/// <summary>
/// Passes each frame on to the network mappings, which handle the communication
/// </summary>
internal sealed class MappingPresenter : IFrameOutput
{
    private NetMappingManager  netMappingManager_;
    private LedStripCollection ledStrips_;

    public IEnumerable<NetworkDevice> EnumerateMappings()
    {
        foreach (var mapping in netMappingManager_.NetMappings)
        {
            yield return mapping;
        }
    }

    public bool IsActive => true;

    public void Present(RenderContext renderContext, LayerTransitionRenderer transitionRenderer, ClipState clipState, long timePassedMs)
    {
        using (LockManager.Instance.ReadLock())
        {
            // Parallel.ForEach returns only after every mapping has finished, so the read lock
            // covers all of them.
            Parallel.ForEach(
                netMappingManager_.NetMappings,
                mapping =>
                {
                    mapping.ApplyMappings(renderContext, mapping.UsedStrips, clipState.isFrozen);
                });
        }
    }

    public void SendBlackFrame()
    {
        foreach (var mapping in netMappingManager_.NetMappings)
        {
            mapping.PrepareMappings();
        }
    }

    public void Close()
    {
    }
}

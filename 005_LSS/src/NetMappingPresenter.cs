/*
 * Presenter that renders each network mapping of the mapping context onto the LED strip set.
 * Rendering runs in parallel over the mappings while the global read lock is held.
 * EnumerateMappings also yields under that lock, and SendBlackFrame stops each mapping's output.
 */
global using MappingPresenter = NetMappingPresenter;
using System.Collections.Generic;
using FenbeRa.SystemUtils;
using System.Threading.Tasks;
using Avalonia.Collections;

/// <summary>
/// Handles presentation of controller devices.
/// </summary>
internal sealed class NetMappingPresenter : IPresenter
{
  MappingContext _Devs;
  StripCollection _Strips;

  public IEnumerable<NetMapping> EnumerateMappings()
  {
    // The read lock stays taken across yields until the caller finishes or disposes the
    // enumeration.
    using (var l = LockManager.Instance.ReadLock())
    foreach (var m in _Devs.NetMappings)
      yield return m;
  }

  /// <summary>
  /// Constructor.
  /// </summary>
  public NetMappingPresenter()
  {
  }

  public NetMappingPresenter(MappingContext devs, StripCollection strips)
  {
    _Devs = devs;
    _Strips = strips;
  }

  /// <summary>
  /// Indicate whether this component is active.
  /// </summary>
  public bool IsActive
  {
    get
    {
      return true;
    }
  }

  public void Present(LedStripSet ledWin, FrameQueue USFB, RenderState2 renderState, long tsTime)
  {
    using (LockManager.Instance.ReadLock())
    {
      Parallel.ForEach(_Devs.NetMappings,
        m =>
        {
          // Each mapping renders only its own UsedStrips and receives the render state's hidden
          // flag.
          m.Render(ledWin, m.UsedStrips, renderState.IsHidden);
        }
      );
    }
  }

  public void SendBlackFrame()
  {
    foreach (var m in _Devs.NetMappings)
    {
      m.StopMappings();
    }
  }

  public void Close()
  {
  }
}

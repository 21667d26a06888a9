/*
 * Holds a window's selection state, such as highlighted list indices, a highlighted effect of any
 * type and a flag for detected changes, as freely settable properties.
 */
namespace LSS.GUI.NewDesign;

public class WindowContext2
{
  // highlighed selection indices
  public int SelMIDIDeviceIndex { get; set; }
  /// <summary>
  /// No range check is made, so any int, including negatives, is stored as given.
  /// </summary>
  public int SelMTCShowIndex { get; set; } 
  public int SelDemoIndex { get; set; }

  public object? HighlightEffect { get; set; }

  /// <summary>
  /// Nothing in this class sets or clears this flag, so callers own its value.
  /// </summary>
  public bool ChangesDetected {get;set;}

  public MidiDevice2? SelMIDIDevice { 
    get; 
  }

  public void ExecuteCommand(IEditCommand command, bool explicitRemember)
  {
    return;
  }

  public void Select(object item)
  {
    return;
  }
  
  public void SelectOnly(object item)
  {
    return;
  }
  
  public void ClearCommands()
  {
    return;
  }

  public void EnableCommands()
  {
    return;
  }
    
  public void UpdateTitle()
  {
    return;
  }
  
}

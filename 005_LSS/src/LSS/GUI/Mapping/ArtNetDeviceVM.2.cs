/*
 * Wraps a ControllerSettings model for the mapping GUI, keeping one ArtNetStripVM per strip the
 * model returns from GetStrips(). Assigning Model either rebuilds the strip list or re-points the
 * existing strip view models in place, then announces IP and AStrips as changed. IP reads and
 * writes through to the model, and Description is tied to IP through the AutoDependsOn wiring done
 * in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Avalonia.Collections;
using FenbeRa.GUIUtils;
using ReactiveUI;

namespace LSS.GUI.Mapping
{
  public class ArtNetDeviceVM : ReactiveObject
  {
    private List<uint> _usedUniverses = new List<uint>();
    private bool _isValid = true;
    private ArtNetStripVM? selectedStrip;
    private AvaloniaList<ArtNetStripVM> _aStrips = new AvaloniaList<ArtNetStripVM>();
    private ControllerSettings _model = new ControllerSettings();


    public ArtNetDeviceVM()
    {
      this.WireAutoDependsOn();
    }

    public ControllerSettings Model
    {
      get => _model;
      set
      {
        try
        {
          _model = value;

          // If the counts differ, for example 3 strip VMs against a model with 4 strips, a fresh
          // list of 4 is built and the method returns early, so UsedUniverses is not cleared on
          // this path.
          if (AStrips.Count != _model.GetStrips().Count)
          {
            AStrips = new AvaloniaList<ArtNetStripVM>(_model.GetStrips().Select(s => new ArtNetStripVM()
                                                                                    {
                                                                                      Model = s
                                                                                    }));
            return;
          }

          UsedUniverses.Clear();
          for (int i = 0; i < AStrips.Count; i++)
          {
            // Counts match here, so index i pairs each existing VM with the model's strip i and
            // the same VM instances stay in the list.
            AStrips[i].Model = _model.GetStrips()[i];
          }
        }
        finally
        {
          // Raised in finally, so listeners refresh after the early return and also when a strip
          // assignment throws.
          this.RaisePropertyChanged("IP");
          this.RaisePropertyChanged(nameof(AStrips));
        }
      }
    }

    public List<uint> UsedUniverses
    {
      get => _usedUniverses;
      private set => _usedUniverses = value;
    }

    public bool IsValid
    {
      get => _isValid;
      set => _isValid = value;
    }

    public ArtNetStripVM? SelectedStrip
    {
      get => selectedStrip;
      set
      {
        selectedStrip = value;
        this.RaisePropertyChanged(nameof(SelectedStrip));
      }
    }

    public AvaloniaList<ArtNetStripVM> AStrips
    {
      get => _aStrips;
      private set => _aStrips = value;
    }

    public IPAddress IP
    {
      get => Model.GetIpAddress();
      set
      {
        Model.SetIpAddress(value);
        this.RaisePropertyChanged(nameof(IP));
      }
    }

    [AutoDependsOn("IP")]
    public string Description => "Device " + IP.ToString();

    public override string ToString()
    {
      return Model.ToString();
    }
  }
}

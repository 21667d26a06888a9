/*
 * Presents one ControllerConfig to the GUI as a ReactiveUI view model, keeping one ArtNetStripVM
 * per strip in AStrips. Assigning Model either rebuilds that list or re-points the existing strip
 * view models, then notifies IP and AStrips.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Avalonia.Collections;
using FenbeRa.GUIUtils;
using ReactiveUI;

namespace LSS.GUI.Mapping;

public class ArtNetDeviceVM : ReactiveObject
{
    public ArtNetDeviceVM()
    {
        this.WireAutoDependsOn();
    }

    /// <summary>
    /// Chains to the parameterless constructor so the dependency wiring runs before the first Model
    /// assignment.
    /// </summary>
    public ArtNetDeviceVM(ControllerConfig model) : this()
    {
        Model = model;
    }

    List<uint> usedUniverses = new List<uint>();
    public List<uint> UsedUniverses
    {
        get => usedUniverses;
        private set => usedUniverses = value;
    }

    bool isValid = true;
    public bool IsValid
    {
        get => isValid;
        set => isValid = value;
    }

    ArtNetStripVM selectedStrip;
    public ArtNetStripVM SelectedStrip
    {
        get => selectedStrip;
        set
        {
            selectedStrip = value;
            this.RaisePropertyChanged(nameof(SelectedStrip));
        }
    }

    AvaloniaList<ArtNetStripVM> aStrips = new AvaloniaList<ArtNetStripVM>();
    public AvaloniaList<ArtNetStripVM> AStrips
    {
        get => aStrips;
        private set => aStrips = value;
    }

    ControllerConfig model = new ControllerConfig();

    public ControllerConfig Model
    {
        get => model;
        set
        {
            try
            {
                model = value;

                // A count mismatch rebuilds the list. For example, a config with 4 strips
                // replacing one with 3 rebuilds it, while 3 replacing 3 reuses the existing view
                // models.
                if (AStrips.Count != model.GetStrips().Count)
                {
                    AStrips = new AvaloniaList<ArtNetStripVM>(
                        model
                        .GetStrips()
                        .Select(s =>
                            {
                                ArtNetStripVM stripVM = new ArtNetStripVM();
                                stripVM.Model = s;
                                return stripVM;
                            }
                            ));

                    // Returning here still runs the finally block, so listeners are notified in
                    // both branches.
                    return;
                }

                UsedUniverses.Clear();

                for(int i = 0; i < AStrips.Count; i++)
                {
                    // Strips are paired by index, relying on the equal counts checked above.
                    AStrips[i].Model = model.GetStrips()[i];
                }
            }
            finally
            {
                this.RaisePropertyChanged(nameof(IP));
                this.RaisePropertyChanged(nameof(AStrips));
            }
        }
    }

    public IPAddress IP
    {
        // Reads from the current model each time, so the IP notification after a Model swap yields
        // the new address.
        get => Model.GetIpAddress();

        set
        {
            Model.SetIpAddress(value);
            this.RaisePropertyChanged(nameof(IP));
        }
    }

    [AutoDependsOn(nameof(IP))]
    public string Description
    {
        get => "Device " + IP.ToString();
    }

    public override string ToString()
    {
        return Model.ToString();
    }
}

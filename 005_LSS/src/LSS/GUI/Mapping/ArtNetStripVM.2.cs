using System.Linq;
using FenbeRa.GUIUtils;
using ReactiveUI;

namespace LSS.GUI.Mapping;

public partial class ArtNetStripVM : ReactiveObject
{
    bool isValid;
    bool isDigital = true;
    ArtNetStrip model = new ArtNetStrip();

    public ArtNetStripVM ()
    {
        this.WireAutoDependsOn();
    }

    public ArtNetStrip Model => model;

    public int StripID => Model.GetStripId();


    [AutoDependsOn(nameof(Model))]
    public bool IsDigital
    {
        // IsDigital has no public setter and nothing here changes it, so it stays true unless the
        // other part of this partial class assigns it.
        get => isDigital;
        private set => isDigital = value;
    }

    [AutoDependsOn(nameof(Model))]
    public ushort StartDMXAddress
    {
        get => Model.GetStartDmxAddress();

        set
        {
            // Skipping equal values avoids raising a change notification, which would recompute
            // StartAdd and the absolute channels for nothing.
            if (Model.GetStartDmxAddress() != value)
            {
                Model.SetStartDmxAddress(value);
                this.RaisePropertyChanged(nameof(StartDMXAddress));
            }
        }
    }

    [AutoDependsOn(nameof(Model))]
    public uint Universe
    {
        get => Model.GetUniverse();

        set
        {
            if (Model.GetUniverse() != value)
            {
                Model.SetUniverse(value);
                this.RaisePropertyChanged(nameof(Universe));
            }
        }
    }

    [AutoDependsOn(nameof(Model))]
    public bool SkipLast2Channels
    {
        get => Model.GetSkipLast2Channels();

        set
        {
            if (Model.GetSkipLast2Channels() != value)
            {
                Model.SetSkipLast2Channels(value); 
                this.RaisePropertyChanged(nameof(SkipLast2Channels));
            }
        }
    }

    [AutoDependsOn(nameof(Model))]
    public ChannelMapping OutputChannels
    {
        get => Model.GetOutputChannels();

        set
        {
            // Unlike the other setters this one never compares, so every assignment writes the
            // model and raises a notification.
            Model.SetOutputChannels(value);            
            this.RaisePropertyChanged(nameof(OutputChannels));            
        }
    }

    [AutoDependsOn(nameof(Model))]
    public bool IsValid
    {
        get => isValid;
        set
        {
            isValid = value;
            this.RaisePropertyChanged(nameof(IsValid));
        }
    }

    [AutoDependsOn(nameof(Strip))]
    public string Title => Strip is { } ? Strip.Name : "N/A";

    [AutoDependsOn(nameof(StartDMXAddress), nameof(Universe))]
    public string StartAdd => $"{this.StartDMXAddress + 1} / {Universe + 1}";

    [AutoDependsOn(nameof(EndAbsoluteDMXChannel))]
    public string EndAdd
    {
        get
        {
            // Zero-based absolute channel to one-based channel and universe, 512 channels per
            // universe: 1029 gives channel 6 of universe 3.
            uint chNum = EndAbsoluteDMXChannel % 512u + 1;

            return $"{chNum}" +
                "/" +
                $"{EndAbsoluteDMXChannel / 512u + 1}";
        }
    }

    [AutoDependsOn(nameof(StartDMXAddress), nameof(Universe))]
    public uint StartAbsoluteDMXChannel =>
        this.Universe * 512u + this.StartDMXAddress;

    [AutoDependsOn(nameof(StartDMXAddress), nameof(Universe), nameof(Strip))]
    public uint EndAbsoluteDMXChannel
    {
        get
        {
            var lastDMXChannel = DmxRangeCalculator.GetLastDMXChannel(
                Model,
                Model.GetLedCount(),
                out uint lastChannel);

            // With no DMX range the end falls back to the start, so an empty strip shows equal
            // start and end.
            if (lastDMXChannel.Count == 0)
                return this.StartAbsoluteDMXChannel;

            var lastDMXChannelVal
                = lastDMXChannel.Last();

            // The last universe of the range combined with the channel reported through the out
            // parameter.
            return lastDMXChannelVal * 512u + lastChannel;
        }
    }
    [AutoDependsOn(nameof(StartDMXAddress))]
    public ushort StartDMXAddressOne
    {
        get
        {
            return (ushort)(this.StartDMXAddress + 1);
        }

        set
        {
            // Input is one-based; 0 is clamped to address 0 instead of wrapping to 65535.
            this.StartDMXAddress = (ushort)(value > 0 ? value - 1 : 0);
        }        
    }

    [AutoDependsOn(nameof(Universe))]
    public uint UniversePlusOne
    {
        get
        {
            return Universe + 1;
        }

        set
        {
            // Same clamp as the address: 0 maps to universe 0 instead of wrapping to
            // uint.MaxValue.
            this.Universe = (uint)(value > 0 ? value - 1 : 0);
        }
    }

    public override string ToString()
    {
        return $"{Model} / End: {this.EndAbsoluteDMXChannel}";
    }
}

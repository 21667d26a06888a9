/*
 * View model that exposes an ArtNetStrip model to the mapping GUI as bindable properties. Setters
 * write through to the model and raise change notifications. The AutoDependsOn attributes list
 * each derived property's source properties and are wired up in the constructor, so replacing
 * Model refreshes everything tagged with it. Addresses are held 0-based in the model and shown
 * 1-based, with 512 channels per universe.
 */
using System.Linq;
using ReactiveUI;

using FenbeRa;
using FenbeRa.GUIUtils;

namespace LSS.GUI.Mapping
{
    public partial class ArtNetStripVM : ReactiveObject
    {
        public ArtNetStripVM() => this.WireAutoDependsOn();

        private bool isValid = false;

        private bool isDigital = true;

        ArtNetStrip model = new ArtNetStrip();

        public ArtNetStrip Model { get => model; set => this.RaiseAndSetIfChanged(ref model, value); }
        public int StripID => Model.GetStripId();

        // The workspace's LED strip that the Art-Net strip outputs, or null when none has its id.
        [AutoDependsOn(nameof(Model))]
        public LedStrip? Strip => ApplicationController.GetInstance().Context.WEStrips.GetLedStrip(StripID);

        [AutoDependsOn(nameof(Model))]
        public bool IsDigital { get => isDigital; private set => isDigital = value; }

        [AutoDependsOn(nameof(Model))]
        public ushort StartDMXAddress 
        {            
            get => Model.GetStartAddress();
            set
            {
                // Writes and notifies only on a real change, so binding round-trips raise no
                // redundant notifications.
                if (Model.GetStartAddress() != value)
                {
                    Model.SetStartAddress(value);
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
        public ChannelSetup OutputChannels
        {            
            get => Model.GetOutputChannels();
            set 
            {
                // Unlike the other setters, this writes and notifies even when the value is
                // unchanged.
                Model.SetOutputChannels(value);
                this.RaisePropertyChanged(nameof(OutputChannels));
            }
        }

        //General VM
        [AutoDependsOn(nameof(Model))]
        public bool IsValid
        {
            get => isValid;
            // IsValid lives only in the view model and is not stored in the model.
            set
            {
                isValid = value;
                this.RaisePropertyChanged();
            }
        }

        [AutoDependsOn(nameof(Strip))]
        public string Title => Strip == null ? "N/A" : Strip.Name;
        [AutoDependsOn(nameof(StartDMXAddress), nameof(Universe))]
        public string StartAdd => $"{StartDMXAddress + 1} / {Universe + 1}";
        [AutoDependsOn(nameof(EndAbsoluteDMXChannel))]
        public string EndAdd => $"{(EndAbsoluteDMXChannel % 512) + 1}" + 
            $"/{EndAbsoluteDMXChannel / 512 + 1}";
        [AutoDependsOn(nameof(StartDMXAddress), nameof(Universe))]
        public uint StartAbsoluteDMXChannel => Universe * 512 + StartDMXAddress;

        [AutoDependsOn(
            nameof(StartDMXAddress), 
            nameof(Universe), 
            nameof(Strip))]
        public uint EndAbsoluteDMXChannel
        {
            get
            {
                uint offset;
                // The allocator returns the universes used and an offset within the last one, e.g.
                // last universe 3 with offset 40 gives 1576; an empty list falls back to the start
                // channel.
                var universes = 
                    ArtNetUniverseAllocator.AllocateUniverses(Model, Model.GetChannelCount(), out offset);

                if (universes.Count == 0)
                {
                    return StartAbsoluteDMXChannel;
                }

                return (uint)(
                    universes.Last()       //the ending universe
                    * 512                  //times the number of chnls per u
                    + offset);             //plus offset
            }
        }
      
        //conversion for wrapping the 0-based address and converting into the
        //1-based GUI guy
        [AutoDependsOn(nameof(StartDMXAddress))]
        public ushort StartDMXAddressOne 
        { 
            get => (ushort)(StartDMXAddress + 1);
            // Input 0 maps to 0 instead of subtracting, since 0 - 1 would become 65535 when cast
            // to ushort.
            set => StartDMXAddress = (ushort)(value > 0 ? value - 1 : 0);
        }

        [AutoDependsOn(nameof(Universe))]
        public uint UniversePlusOne
        {
            get => Universe + 1;
            // Same clamp: 0 - 1 on a uint would wrap to uint.MaxValue.
            set => Universe = 
                (uint) (value > 0 ? value - 1 : 0);
        }

        /// <summary>
        /// Runs the universe allocation on every call to report the end channel.
        /// </summary>
        public override string ToString() =>
            Model.ToString() + $" / End: {EndAbsoluteDMXChannel}";
    }
}

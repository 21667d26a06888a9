/*
 * Holds the state of a window that exports an SD card's device data to files, built from an export
 * mode and an SdCard. The constructor takes a one-time snapshot of the card's device slots as
 * ConnectedDevice rows, while CanExport reads the card again on every get. Upload progress lives
 * in two de-duplicated lists: callers register slots with AddUploadingDevice and report them with
 * DetectFinishedDevice. The completion flags compare the counts of these lists once
 * NoUploadProcessIsWaiting is set. The setters raise ReactiveUI change notifications only when the
 * value actually changes.
 */
using Avalonia.Collections;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive;

namespace LSS.GUI.SDCards
{
    public class ExportingToFilesWindowModel : WindowModel
    {
        private SdCardExportJob.ExportMode type;
        private SdCard sdCard;

        bool noUploadProcessIsWaiting;
        private bool someTaskIsRunning;
        bool isWaitingForStart = true;

        AvaloniaList<ConnectedDevice> connectedDevices = new AvaloniaList<ConnectedDevice>();
        AvaloniaList<DeviceSlot> uploadingDevices = new AvaloniaList<DeviceSlot>();
        AvaloniaList<DeviceSlot> finishedDevices = new AvaloniaList<DeviceSlot>();
        
        public ExportingToFilesWindowModel(SdCardExportJob.ExportMode type, SdCard sdCard)
        {
            this.type = type;
            this.sdCard = sdCard;

            // The rows are built once, so devices added to the card later do not appear in
            // ConnectedDevices.
            foreach (var device in sdCard.Devices)
            {
                connectedDevices.Add(new ConnectedDevice(device));
            }
        }

        public SdCardExportJob.ExportMode Type { get => type; }
        public SdCard SDCard { get => sdCard; }
        /// <summary>
        /// True only when the card reports a non-empty output directory and at least one device is
        /// active; an empty device list gives false. Nothing here raises a change notification for
        /// this property.
        /// </summary>
        public bool CanExport
        {
            get
            {
                if (!SDCard.OutputDirPathIsNotEmpty)
                    return false;

                foreach (var device in SDCard.Devices)
                    if (device.IsActive)
                        return true;

                return false;
            }
        }

        public bool IsWaitingForStart { get => isWaitingForStart; set 
            {
                if (isWaitingForStart == value)
                    return;

                isWaitingForStart = value;
                this.RaisePropertyChanged(nameof(IsWaitingForStart));
            } 
        }


        /// <summary>
        /// Both flags stay false until NoUploadProcessIsWaiting is true. After that, 3 uploading
        /// and 2 finished makes the first flag true, and 3 and 3 makes the second true. Zero of
        /// each also counts as successfully finished.
        /// </summary>
        public bool NoUploadProcessesAreWaitingAndHaveNotBeenFinished => NoUploadProcessIsWaiting && finishedDevices.Count != uploadingDevices.Count;
        public bool AllUploadProcessAreSuccessfullyFinished => NoUploadProcessIsWaiting && finishedDevices.Count == uploadingDevices.Count;
        public bool NoUploadProcessIsWaiting 
        { 
            get => noUploadProcessIsWaiting; 
            set 
            {
                if (noUploadProcessIsWaiting != value)
                {
                    noUploadProcessIsWaiting = value;
                    // The two derived flags read this value, so they are notified together with
                    // it.
                    this.RaisePropertyChanged(nameof(NoUploadProcessIsWaiting));
                    this.RaisePropertyChanged(nameof(NoUploadProcessesAreWaitingAndHaveNotBeenFinished));
                    this.RaisePropertyChanged(nameof(AllUploadProcessAreSuccessfullyFinished));
                }
            } 
        }

        public bool SomeTaskIsRunning { get => someTaskIsRunning; set
            {
                if (someTaskIsRunning == value)
                    return;

                someTaskIsRunning = value;
                this.RaisePropertyChanged(nameof(SomeTaskIsRunning));
            }
        }

        public IAvaloniaReadOnlyList<ConnectedDevice> ConnectedDevices => connectedDevices;
        public IAvaloniaReadOnlyList<DeviceSlot> UploadingDevices => uploadingDevices;

        public IAvaloniaReadOnlyList<DeviceSlot> FinishedDevices => finishedDevices;

        /// <summary>
        /// A slot already in the list is ignored. No notification is raised, so bound completion
        /// flags refresh only on the next finished device or flag change.
        /// </summary>
        public void AddUploadingDevice(DeviceSlot device)
        {
            if (uploadingDevices.Contains(device))
                return;

            uploadingDevices.Add(device);
        }

        public void DetectFinishedDevice(DeviceSlot device)
        {
            if (finishedDevices.Contains(device))
                return;

            finishedDevices.Add(device);

            // A new finished slot changes the count that both completion flags compare, so
            // bindings are told to re-evaluate them.
            this.RaisePropertyChanged(nameof(NoUploadProcessIsWaiting));
            this.RaisePropertyChanged(nameof(NoUploadProcessesAreWaitingAndHaveNotBeenFinished));
            this.RaisePropertyChanged(nameof(AllUploadProcessAreSuccessfullyFinished));
        }

        public struct ConnectedDevice
        {
            public DeviceSlot device;
            public string deviceType;
            public string firmwareVersion;
            public int tcpPort;

            public ConnectedDevice()
            {
                device = null;
                deviceType = "";
                firmwareVersion = "";
                tcpPort = -1;
            }

            public ConnectedDevice(DeviceSlot device)
            {
                // Fields get the same defaults as the parameterless constructor and are then
                // overwritten from the slot. A null slot throws when device.Device is read.
                this.device = null;
                deviceType = "";
                firmwareVersion = "";
                tcpPort = -1;

                this.device = device;
                deviceType = device.Device.DeviceTypeName;
                firmwareVersion = device.Device.FirmwareVersion;
                tcpPort = device.Device.OutputDevice.TcpPort;
            }
        }
    }
}

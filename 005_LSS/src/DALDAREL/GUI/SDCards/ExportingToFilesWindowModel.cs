/*
 * View model for an export window. At construction it copies the export settings' devices into
 * ConnectedDevice records, reports whether an export can start, and tracks which device slots have
 * begun and finished uploading. Callers register slots with AddUploadingDevice and report
 * completion with DetectFinishedDevice. The two derived completion flags compare the sizes of
 * those two lists, and both return false until NoUploadProcessIsWaiting is set. Setters raise
 * change notifications only when the value actually changes.
 */
using System;
using System.Linq;
using Avalonia.Collections;
using ReactiveUI;

namespace LSS.GUI.SDCards;

public class ExportingToFilesWindowModel : WindowModel
{
    private FileUploadJob.ExportFormat type;
    private ExportSettings sdCard;
    
    private bool noUploadProcessIsWaiting;
    private bool someTaskIsRunning;
    private bool isWaitingForStart = true;

    private AvaloniaList<ConnectedDevice> connectedDevices 
        = new AvaloniaList<ConnectedDevice>();

    private AvaloniaList<DeviceSlot> uploadingDevices
        = new AvaloniaList<DeviceSlot>();

    private AvaloniaList<DeviceSlot> finishedDevices
        = new AvaloniaList<DeviceSlot>();
    
    public struct ConnectedDevice
    {
        public DeviceSlot device;
        public string deviceType;
        public string firmwareVersion;
        public int tcpPort; 
        // -1 if it is not enabled

        public ConnectedDevice()
        {
            device = null;
            deviceType = "";
            firmwareVersion = "";
            tcpPort = -1;
        }

        /// <summary>
        /// The port stays -1 unless the slot's output device is a Spectra.TCPOutputDevice, in which
        /// case that device's port is copied.
        /// </summary>
        public ConnectedDevice(DeviceSlot device)
        {
            this.device = null;
            this.deviceType = "";
            this.firmwareVersion = "";
            tcpPort = -1;

            this.device = device;
            deviceType = device.Device.DeviceTypeName;
            firmwareVersion = device.Device.FirmwareVersion;
            if (device.Device.OutputDevice is Spectra.TCPOutputDevice d)
                tcpPort = d.Port;
        }
    }

    public ExportingToFilesWindowModel(
        FileUploadJob.ExportFormat type, ExportSettings sdCard)
    {
        this.type = type;
        this.sdCard = sdCard;

        // The list is filled once here, so later changes to sdCard.Devices do not show up in
        // ConnectedDevices.
        foreach (var d in sdCard.Devices)
        {
            connectedDevices.Add(new ConnectedDevice(d));
        }
    }

    public FileUploadJob.ExportFormat Type => type;
    public bool IsLN2Export => type == FileUploadJob.ExportFormat.LN2;

    public ExportSettings SDCard => sdCard;

    /// <summary>
    /// True only when an output directory is set and at least one device is active. Two inactive
    /// devices give false, and an empty device list also gives false.
    /// </summary>
    public bool CanExport
    {
        get
        {
            if (!sdCard.OutputDirPathIsNotEmpty)
                return false;

            foreach (var d in sdCard.Devices)
            {
                if (!d.IsActive) continue;

                return true;
            }

            return false; 
        }
    }

    public bool IsWaitingForStart
    {
        get => isWaitingForStart;
        set
        {
            if (isWaitingForStart == value) 
                return; 

            isWaitingForStart = value; 
            this.RaisePropertyChanged(nameof(IsWaitingForStart)); 
        }
    }

    public bool NoUploadProcessesAreWaitingAndHaveNotBeenFinished 
    {
        get 
        {
            if (!NoUploadProcessIsWaiting)
                return false;

            // With 3 uploading and 2 finished this is true. Only the counts are compared, not
            // which slots they hold.
            return finishedDevices.Count != uploadingDevices.Count; 
        }
    }

    public bool AllUploadProcessAreSuccessfullyFinished
    {
        get 
        {
            if (!NoUploadProcessIsWaiting)
                return false;

            return finishedDevices.Count == uploadingDevices.Count; 
        }
    }

    public bool NoUploadProcessIsWaiting 
    {
        get => noUploadProcessIsWaiting;
        set
        {
            if (noUploadProcessIsWaiting == value) 
                return; 

            noUploadProcessIsWaiting = value; 
            // The two derived properties read this flag, so their change notifications are raised
            // here too.
            this.RaisePropertyChanged(nameof(NoUploadProcessIsWaiting)); 
            this.RaisePropertyChanged(nameof(NoUploadProcessesAreWaitingAndHaveNotBeenFinished));
            this.RaisePropertyChanged(nameof(AllUploadProcessAreSuccessfullyFinished));
        }
    }

    public bool SomeTaskIsRunning
    {
        get => someTaskIsRunning;
        set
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

    public void AddUploadingDevice(DeviceSlot device)
    {
        // Duplicates are ignored so that each slot is counted once in the count comparisons.
        if (uploadingDevices.Contains(device))
            return;

        uploadingDevices.Add(device);
    }

    public void DetectFinishedDevice(DeviceSlot device)
    {
        if (finishedDevices.Contains(device))
            return;

        finishedDevices.Add(device);

        // Adding a finished device changes the count comparison, so the derived flags are
        // announced again. AddUploadingDevice raises no such notifications.
        this.RaisePropertyChanged(nameof(NoUploadProcessIsWaiting)); 
        this.RaisePropertyChanged(nameof(NoUploadProcessesAreWaitingAndHaveNotBeenFinished)); 
        this.RaisePropertyChanged(nameof(AllUploadProcessAreSuccessfullyFinished));
    }
} 

/*
 * Runs an export window that renders an SD card's devices to files in LN2 or LDM format and can
 * also upload the results to connected devices. The constructor loads the task machine and turns
 * off global and per-device rendering, and OnClosing turns it back on. The export button queues
 * one SdCardExportJob per active device. Each job's state changes, and changes in the task
 * machine's task counts, are posted to the UI thread, where UpdateControls recomputes the model
 * flags and the status text. A one-second timer shows elapsed time, and every handler that changes
 * the model does so under the LockManager write lock.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using FenbeRa.SystemUtils;
using ReactiveUI;


namespace LSS.GUI.SDCards;


public partial class ExportingToFilesWindow : DALDARELWindow
{
    /// <summary>
    /// Ticks once per second only to refresh the elapsed-time label; export starts it, and stop, an
    /// error or successful completion stops it.
    /// </summary>
    DispatcherTimer renderAndUploadTimer;
    /// <summary>
    /// Set when export starts; every elapsed-time string is measured from it.
    /// </summary>
    DateTime renderAndUploadStartTime;
    public ExportingToFilesWindow(SdCardExportJob.ExportFormat type, SdCard sdCard)
    {
        // The model is assigned before Init and before StopRendering, which reads the card's
        // devices through ExportingToFilesWindowModel.
        model = new ExportingToFilesWindowModel(type, sdCard);
        Init();

        ApplicationController.GetInstance().TaskMachine.Load();

        InitializeComponent();
        UpdateControls();        

        // Rendering stays suspended while the window is open, so exports run without live
        // rendering; OnClosing re-enables it.
        StopRendering();

        // Any other format keeps the default title.
        if (type == SdCardExportJob.ExportFormat.LN2)
            Title = "Export LN2 to SD Card";
        else if (type == SdCardExportJob.ExportFormat.LDM)
            Title = "Export LDM to SD Card";

        renderAndUploadTimer = new DispatcherTimer(){
                Interval = TimeSpan.FromSeconds(1)
            };
        renderAndUploadTimer.Tick += (a, _) => {
            messageLabel.Text = "Time elapsed: " + RenderAndUploadElapsedTimeStr;
        };

    }

    public override NP.Ava.UniDock.RootDockGroup? RootDockGroup => null;
    public override bool AllowSavingWindowsGeometries => false;

    /// <summary>
    /// The as-cast gives null when WindowModel is of another type.
    /// </summary>
    public ExportingToFilesWindowModel ExportingToFilesWindowModel => WindowModel as ExportingToFilesWindowModel;

    /// <summary>
    /// Never cancels the close; it only restores the rendering the constructor stopped, under the
    /// lock so it cannot interleave with export or stop handlers.
    /// </summary>
    protected override async Task<bool> OnClosing()
    {
        using(LockManager.Instance.WriteLock())
        {
            StartRendering();
        }

        return true;
    }

    void StopRendering()
    {
        ApplicationController.GetInstance().RenderingMachine.AllowRender = false;
        var model = ExportingToFilesWindowModel;
        foreach (var device in model.SDCard.Devices)
            device.Device.StopRendering();
    }

    void StartRendering()
    {
        ApplicationController.GetInstance().RenderingMachine.AllowRender = true;
        var model = ExportingToFilesWindowModel;
        foreach (var device in model.SDCard.Devices)
            device.Device.StartRendering();
    }

    string RenderAndUploadElapsedTimeStr
    {
        get {
            // Zero components are skipped, so 1h 0m 5s gives "1h 5s". Only spans under one second
            // fall through to milliseconds, such as "250ms". TrimEnd removes the trailing space
            // left by the last appended part.
            TimeSpan elapsedTime = DateTime.Now - renderAndUploadStartTime;

            var sb = new StringBuilder();

            if (elapsedTime.Days > 0)
                sb.Append($"{elapsedTime.Days}d ");
            if (elapsedTime.Hours > 0)
                sb.Append($"{elapsedTime.Hours}h ");
            if (elapsedTime.Minutes > 0)
                sb.Append($"{elapsedTime.Minutes}m ");            
            if (elapsedTime.Seconds > 0)
                sb.Append($"{elapsedTime.Seconds}s ");   
            if (sb.Length == 0)
                sb.Append($"{elapsedTime.Milliseconds}ms");

            string s = sb.ToString().TrimEnd();
            return s;
        }
    }

    async void browseButton_OnClick(object? sender, RoutedEventArgs e)
    {        
        OpenFolderDialog dlg = new OpenFolderDialog(){
                Title = "Select Destination"
            };

        // Gives null when the dialog is cancelled; the path is then unchanged, but CanExport is
        // still re-raised.
        var selectedDir = await dlg.ShowAsync(this);


        using(LockManager.Instance.WriteLock())
        {
            var model = ExportingToFilesWindowModel;
            if (selectedDir != null)
            {
                model.SDCard.OutputDirPath = selectedDir;
                UpdateControls();
            }

            model.RaisePropertyChanged("CanExport");
        }
    }

    /// <summary>
    /// Does nothing until export has added at least one uploading device. It is called both by
    /// handlers and by callbacks posted from job and task-machine subscriptions.
    /// </summary>
    public override void UpdateControls()
    {
        var model = ExportingToFilesWindowModel;

        if (model.UploadingDevices.Count > 0)
        {
            // Disconnect Checking

            if (model.SDCard.UploadToDevice)
            {
                // In upload mode, a card device absent from ConnectedDevices gets its existing
                // task marked with an error. The error check below then counts it.
                foreach (var device in model.SDCard.Devices)
                {
                    bool b = false;

                    foreach (var d in model.ConnectedDevices)
                    {
                        if (d.device == device)
                        {
                            b = true;
                            break;
                        }
                    }

                    if (!b && device.Task != null)
                    {
                        device.Task.SetError("Device is disconnected");
                    }
                }                     
            }           

            // NoTaskIsWaiting

            bool allFinished = true;

            // True only if every uploading device has a task and that task is finished; a device
            // with no task yet counts as still waiting.
            foreach(var d in model.UploadingDevices)
            {
                if (d.Task == null)
                {
                    allFinished = false; break;
                }

                if (!d.Task.IsFinished)
                {
                    allFinished = false; break;
                }
            }          

            model.NoUploadProcessIsWaiting = allFinished;

            // SomeTaskIsRunning            

            bool b1 = false;
            bool b2 = false;

            // Looks only at active devices. The first running task sets b1 and ends the scan. A
            // task with a non-empty Error sets b2 and is skipped. Any other task is neither
            // running nor errored and goes to DetectFinishedDevice.
            foreach(var d in model.UploadingDevices)
            {
                if (d.IsActive)
                {
                    if (d.Task != null)
                    {
                        if (d.Task.IsRunning)
                        {
                            b1 = true;
                            break;
                        }
                        if (d.Task.Error != "")
                        {
                            b2 = true;
                            continue;
                        }

                        model.DetectFinishedDevice(d);                        
                    }                    
                }
            }

            model.SomeTaskIsRunning = b1;

            // AllUploadProcessAreSuccessfullyFinished

            if (model.AllUploadProcessAreSuccessfullyFinished)
            {
                // Success is checked first and returns, so the error branch below never overwrites
                // a completed message.
                if (renderAndUploadTimer.IsEnabled)
                    renderAndUploadTimer.Stop();

                if (model.SDCard.UploadToDevice)
                    messageLabel.Text = "Render & upload process is completed (Time elapsed: " + RenderAndUploadElapsedTimeStr + ")";
                else
                    messageLabel.Text = "Render process is completed. (Time elapsed: " + RenderAndUploadElapsedTimeStr + ")";

                return;
            }

            // On error the timer stops. If no task is still pending, the window switches back to
            // waiting-for-start so the user can export again.
            if (b2)
            {
                if (renderAndUploadTimer.IsEnabled)
                    renderAndUploadTimer.Stop();

                messageLabel.Text = "Error occurred";

                if (model.NoUploadProcessIsWaiting)
                {
                    model.NoUploadProcessIsWaiting = false;
                    model.IsWaitingForStart = true;
                }
            }
        }
    }

    void exportButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var _ = LockManager.Instance.WriteLock();

        // The start time is reset before the timer starts, so the first tick shows about one
        // second.
        renderAndUploadStartTime = DateTime.Now;
        renderAndUploadTimer.Start();

        var model = ExportingToFilesWindowModel;

        // Set Uploading Devices

        foreach(var device in model.SDCard.Devices)
        {
            // Only active devices are exported; inactive ones keep no job from this run.
            if (!device.IsActive) continue;
            model.AddUploadingDevice(device);
        }

        // Start Processing

        model.IsWaitingForStart = false;        

        foreach(var device in model.UploadingDevices)
        {
            // A device that is not connected keeps these defaults (port -1, empty type and
            // version), and a job is still created for it.
            int tcpPort = -1;
            string type = "";
            string host = "";

            foreach(var d in model.ConnectedDevices)
            {
                if (d.device == device)
                {
                    tcpPort = d.tcpPort;
                    type = d.deviceType;
                    host = d.firmwareVersion;

                    // The firmware version is passed in the host position; an empty version is
                    // replaced by the job's minimum firmware version.
                    if (host == "") host = SdCardExportJob.GetMinFirmwareVersion();

                    break;
                }
            }

            var task = new SdCardExportJob(model.Type, model.SDCard, device, model.SDCard.UploadToDevice, type, host, tcpPort);

            // WhenAnyValue also emits the current value on subscribe, so each job triggers an
            // immediate refresh. Posting through UiDispatcher ensures UpdateControls touches
            // controls on the UI thread.
            task.WhenAnyValue(_ => _.IsFinished)
                .Subscribe(_ => {
                    UiDispatcher.Post2(state => {
                            UpdateControls();
                        }, null);
                });

            task.WhenAnyValue(_ => _.IsRunning).Subscribe(_ => {
                UiDispatcher.Post2(state => {
                    UpdateControls();
                }, null);
            });

            // Adding or closing any task in the machine re-raises Task and ProgressValue for this
            // device, so its bindings pick up a newly attached task and its progress. Each export
            // adds another pair of these subscriptions per device.
            ApplicationController.GetInstance().TaskMachine.WhenAnyValue(_ => _.Tasks.Count)
                .Subscribe(_ => {
                    UiDispatcher.Post2(state => {
                            device.RaisePropertyChanged("Task");
                            device.Task?.RaisePropertyChanged("ProgressValue");
                        }, null);
                });

            ApplicationController.GetInstance().TaskMachine.WhenAnyValue(_ => _.ClosedTasks.Count)
                .Subscribe(_ => {
                    UiDispatcher.Post2(state => {
                            device.RaisePropertyChanged("Task");
                            device.Task?.RaisePropertyChanged("ProgressValue");
                        }, null);
                });

            // The job is queued only after its observers are wired, so its first state changes are
            // not missed.
            ApplicationController.GetInstance().TaskMachine.AddTask(task);
        }

        UpdateControls();
    }

    void stopButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var _ = LockManager.Instance.WriteLock();

        // The timer stops at once; only active devices that have a task are terminated.
        renderAndUploadTimer.Stop();

        var model = ExportingToFilesWindowModel;

        foreach (var device in model.SDCard.Devices)
        {
            if (device.IsActive)
                device.Task?.Terminate();
        }
    }

    void closeButton_OnClick(object? sender, RoutedEventArgs args)
    {
        Close();
    }

    void uploadCheckbox_Checked(object? sender, RoutedEventArgs args)
    {
        using var _ = LockManager.Instance.WriteLock();
        var model = ExportingToFilesWindowModel;
        // With upload on, the next UpdateControls also runs the disconnect check against
        // ConnectedDevices.
        model.SDCard.UploadToDevice = true;

        UpdateControls();
    }

    void uploadCheckbox_Unchecked(object? sender, RoutedEventArgs args)
    {
        using var _ = LockManager.Instance.WriteLock();
        var model = ExportingToFilesWindowModel;
        model.SDCard.UploadToDevice = false;

        // Clears errors left by earlier runs, such as disconnect errors, and resets the waiting
        // flags so a new export can start cleanly.
        foreach (var device in model.SDCard.Devices)
        {
            if (device.Task == null) continue;
            device.Task.ClearError();
        }

        model.IsWaitingForStart = true;
        model.NoUploadProcessIsWaiting = false;

        UpdateControls();
    }
}

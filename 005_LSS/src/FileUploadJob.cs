/*
 * Renders the chosen scenes and shows into one export file per entry, as LN2 files or through an
 * LDM writer, under a per-device folder. When preview is enabled it then uploads those files to
 * the device over the network and reports progress to the UI. The constructor estimates the total
 * frame count. OnStarted creates the folders. Each CanStartCore call runs OnLoop in batches, and
 * OnLoop hands off to DoRendering or DoUploading according to _processPhase_. Uploading runs on a
 * background task whose callbacks update _progressValue under a read lock, and any failure goes
 * through OnError, which sets errorText and stops the loop. _progressValue is the worker-side
 * count, copied to _progressUIValue on the UI dispatcher.
 */
global using SdCardExportJob = FileUploadJob;
using LSS.Data;
using FenbeRa.LEDNET3;
using FenbeRa.LEDNET3.LNTFiles.LN2;
using FenbeRa.SystemUtils;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public sealed class FileUploadJob : TaskStateBase
{
    public enum ExportFormat
    {
        /// <summary>
        /// LN2 and LDM share their values with SD and UDisk, so checks against ExportFormat.SD also
        /// match LN2, and checks against UDisk also match LDM.
        /// </summary>
        SD = 1,
        UDisk = 2,
        LN2 = SD,
        LDM = UDisk
    }

    public static string GetMinFirmwareVersion()
    {
        return "4.3";
    }
    public enum ExportPhase
    {
        Rendering = 1,
        Uploading = 2,
        Finished = 3,
        Stopped = 4,
    }

    ExportFormat _exportMode;
    /// <summary>
    /// The renderer for the entry currently being exported. It is null between entries, and
    /// DoRendering creates the next one from _sceneElems[_currentSceneIndex].
    /// </summary>
    RenderStateBase _renderer = null;
    List<ExportFileEntry> _exportFiles = new();
    /// <summary>
    /// Upload watchdog. OnUploadedData restarts it, and DoUploading reports a disconnect once more
    /// than 5000 ms pass without a callback.
    /// </summary>
    Stopwatch _lastUploadPong = new Stopwatch();
    /// <summary>
    /// Number of progress steps run per CanStartCore call. The constructor derives it from the
    /// frame goal.
    /// </summary>
    int _renderingStep = 1;
    int _currentSceneIndex = -1;
    ExportPhase _processPhase_;
    public ExportPhase ProcessPhase_ => _processPhase_;
    DeviceSlot _sdCardDevice;
    public DeviceSlot SDCardDevice => _sdCardDevice;
    ExportSettings _movieFile;
    List<SdCardFileEntry> _sceneElems = new();
    bool _isPreviewEnabled;
    bool _isCancelled;
    /// <summary>
    /// Worker-side progress, counted in frames while rendering and in scaled upload progress while
    /// uploading. The UI sees it only after CanStartCore copies it into _progressUIValue.
    /// </summary>
    int _progressValue = -1;
    int _progressUIValue = -1;
    public int ProgressValue => _progressUIValue;
    int _progressGoal = -1;
    public int ProgressGoal 
    { 
        get => _progressGoal; 
        set
        {
            if(_progressGoal == value)
                return;
            _progressGoal = value;
            this.RaisePropertyChanged();
        }
    }
    /// <summary>
    /// With preview enabled, the constructor doubled the goal, so half of it is the render share
    /// and half the upload share. For example, 900 frames gives a goal of 1800, split 900 and 900.
    /// Without preview the whole goal is rendering.
    /// </summary>
    public int ProgressRenderGoal => _isPreviewEnabled ? ProgressGoal / 2 : ProgressGoal;
    public int ProgressUploadGoal => _isPreviewEnabled ? ProgressGoal / 2 : 0;
    /// <summary>
    /// The value is multiplied by 100 in long arithmetic and then integer-divided, so the result is
    /// truncated before MathF.Round sees it. For example, 1799 of 1800 gives 99 and 450 of 1800
    /// gives 25. A zero goal gives 0.
    /// </summary>
    public int ProgressPerc => ProgressGoal == 0 ? 0 : (int)MathF.Round((float)(((long)_progressUIValue * 100) / ProgressGoal));

    public string ProgressStr { get
        {
            string ret = "";
            ret += ProgressPerc + "%  ";
            if(ProcessPhase_ == ExportPhase.Rendering)
                ret +="( Render )";
            if(ProcessPhase_ == ExportPhase.Uploading)
                ret +="( Upload )";
            if(ProcessPhase_ == ExportPhase.Finished)
                ret +="( Finished )";
            if (ProcessPhase_ == ExportPhase.Stopped)
                ret += "( Stopped )";
            return ret;
        } }
    public static string GetDefaultFirmware()
    {
        return "3.64";
    }
    public static string GetReactivoFirmware()
    {
        return "4.3";
    }
    public static string GetSpiled2Firmware()
    {
        return "6.4";
    }
    /// <summary>
    /// Pairs of remote 8.3 host name and open read stream, handed to the uploader as one complete
    /// list.
    /// </summary>
    List<ValueTuple<string, Stream>> _filesToUpload = new();
    Task _uploadTask = null;
    ILEC3FileUploader _fileUploader = null;
    CancellationTokenSource _cancelSrc;
    private int _port;
    private string _deviceType = "";
    private string _firmwareVersion = "";

    public FileUploadJob(ExportFormat exportMode, ExportSettings movieFile, 
        DeviceSlot sdCardDevice, bool isPreviewEnabled, string deviceType, string firmwareVersion, int port)
    {
        _exportMode = exportMode;
        _movieFile = movieFile;
        _sdCardDevice = sdCardDevice;
        _isPreviewEnabled = isPreviewEnabled;
        _deviceType = deviceType;
        _firmwareVersion = firmwareVersion;
        _port = port;

        // Entries with neither a scene address nor a show index are dropped, so every kept entry
        // refers to at least one of them.
        foreach (SdCardFileEntry meElem in movieFile.FilledFiles)
        {
            if (meElem.SceneAddr == SceneKey.Unset && meElem.ShowIndex == -1)
                continue;
            _sceneElems.Add(meElem);
        }

        _currentSceneIndex = 0;

        LightAnimationState liveSettings = ApplicationHost.GetInstance().Context.LiveSettings;
        SceneBankStore banks = ApplicationHost.GetInstance().Context.WEBanks;
        WEShows shows = ApplicationHost.GetInstance().Context.WEShows;

        int framesToRender = 0;

        foreach (SdCardFileEntry elem in _sceneElems)
        {
            if (elem.SceneAddr != SceneKey.Unset)
            {
                Scene bank = banks.GetScene(elem.SceneAddr);
                long duration = bank.Duration;
                long speed = movieFile.ApplyLiveSettingsOnExport ? liveSettings.AnimationSpeedPerc : 100;
                // Scene frames at 30 fps, scaled by the live speed percentage when live settings
                // apply. For example, 10000 ms at speed 200 gives 10000*100*30/(1000*200) = 150
                // frames. A speed of 0 or less is treated as 1, and a zero duration counts as one
                // frame.
                long framesToRenderCurr = duration > 0 ? duration * 100 * 30 / (1000 * Math.Max(speed, 1)) : 1;
                framesToRender += (int)framesToRenderCurr;
            }
            else if (elem.ShowIndex != -1)
            {
                ScenePreview show = shows.GetShow(elem.ShowIndex);
                long duration = show.Duration;
                // Show frames at 30 fps with no speed scaling: 5000 ms gives 150 frames. An entry
                // that has both a scene and a show is counted here only as a scene.
                long framesToRenderCurr = duration * 30 / 1000;
                framesToRender += (int)framesToRenderCurr;
            }
        }

        if (isPreviewEnabled)
            framesToRender *= 2;

        ProgressGoal = framesToRender;
        _progressValue = 0;
        _progressUIValue = 0;
        _isCancelled = false;
        // Aims for about 100 batches, clamped to 1..1000 steps each. A goal of 1800 gives 18, a
        // goal of 50 gives 1, and a goal of 200000 gives 1000.
        _renderingStep = Math.Max(Math.Min((int)(framesToRender / 100), 1000), 1);
        this.RaisePropertyChanged(nameof(ProgressValue));
        this.RaisePropertyChanged(nameof(ProgressPerc));
        this.RaisePropertyChanged(nameof(ProgressStr));
    }

    /// <summary>
    /// A job that OnConcluded has put into the Stopped phase reports false here.
    /// </summary>
    public override bool IsFinishedSuccessfully
    {
        get => _processPhase_ == ExportPhase.Finished;
    }

    private string GetExportDirPath()
    {
        // A '/' is inserted between the output folder and the job name unless the folder already
        // ends in '/' or '\\'. The result is then resolved against the workspace directory.
        string clientPath = _movieFile.OutputDirPath + (_movieFile.OutputDirPath.Length != 0 && (_movieFile.OutputDirPath[^1] == '/' || _movieFile.OutputDirPath[^1] == '\\') ? "" : "/") + _movieFile.Name;
        FileUtils.PreparePathOSDependingPath(ref clientPath);
        clientPath = FileUtils.ToFullPath(clientPath, ApplicationHost.GetInstance().Context.Paths.WorkspaceDirectoryPath);

        return clientPath;
    }

    protected override void OnStarted(MainViewModel parent)
    {
        errorText = "";
        _currentSceneIndex = 0;
        _progressValue = 0;
        _progressUIValue = 0;
        _processPhase_ = ExportPhase.Rendering;
        this.RaisePropertyChanged("ProcessPhase");
        string clientPath = GetExportDirPath();
        try
        {
            if (!System.IO.Directory.Exists(clientPath))
            {
                System.IO.Directory.CreateDirectory(clientPath);
            }
            // The per-device subfolder named after the device IP. DoRendering and DoUploading
            // rebuild this same path, so the files written there are the ones found for upload.
            string deviceDir = clientPath + "/" + _sdCardDevice.Device.IpStr;
            FileUtils.PreparePathOSDependingPath(ref deviceDir);
            if (!System.IO.Directory.Exists(deviceDir))
            {
                System.IO.Directory.CreateDirectory(deviceDir);
            }
        }
        catch (Exception)
        {
            // With errorText set, CanStartCore does no further work and returns false.
            OnError("", 0, $"Cannot open directory \"{clientPath}\"");
        }
    }

    protected override bool CanStartCore(MainViewModel parent)
    {
        // Progress may run up to the next multiple of _renderingStep, capped at the goal. With a
        // step of 18 and a value of 40, the end is 54. Because the loop below uses <=, it stops
        // once the value reaches 55.
        int intervalEnd = Math.Min((_progressValue / _renderingStep + 1) * _renderingStep, ProgressGoal);
        if (ProcessPhase_ != ExportPhase.Finished && ProcessPhase_ != ExportPhase.Stopped)
        {
            if (errorText == "")
            {
                // During upload, DoUploading does not advance the value; only the uploader
                // callback does. This loop therefore keeps calling DoUploading until the callback
                // moves the value past intervalEnd, an error is set, or the phase becomes
                // Finished.
                while (_progressValue <= intervalEnd)
                {
                    // A false result here means the phase ended or an error was set. The method
                    // returns at once without posting the UI update, and OnFinished or OnError
                    // raise the notifications instead.
                    if (!OnLoop())
                        return false;
                }
            }
        }
        // The copy to _progressUIValue is posted to the UI dispatcher only when it changed, so
        // idle calls raise no notifications.
        if (_progressValue != _progressUIValue)
            UiDispatcher.PostWithWriteLock((object a) =>
            {
                _progressUIValue = _progressValue;
                this.RaisePropertyChanged(nameof(ProgressValue));
                this.RaisePropertyChanged(nameof(ProgressPerc));
                this.RaisePropertyChanged(nameof(ProgressStr));
            }, null);
        // Looping continues while the goal is not reached and no error is set, and during the
        // upload until DoUploading has seen the goal reached (an upload callback may reach it
        // between two of its calls) and finished the job.
        return ((_progressValue < _progressGoal || _processPhase_ == ExportPhase.Uploading) && errorText == "");
    }
    private bool OnLoop()
    {

        if (_processPhase_ == ExportPhase.Rendering)
            DoRendering();
        else if (_processPhase_ == ExportPhase.Uploading)
            DoUploading();
        // Returns true only while work remains in the Rendering or Uploading phase and no error is
        // set.
        return (_processPhase_ == ExportPhase.Rendering || _processPhase_ == ExportPhase.Uploading) && errorText == "";

    }
    protected override void OnFinished(MainViewModel parent)
    {

        if (_renderer != null)
        {
            _renderer.OnFinish();
            _renderer = null;
        }

        UiDispatcher.PostWithWriteLock((object a) => {
            // The bar is shown full on completion even when the frame estimate and the steps
            // actually taken differ.
            _progressUIValue = ProgressGoal;
            this.RaisePropertyChanged("ProcessPhase");
            this.RaisePropertyChanged(nameof(ProgressValue));
            this.RaisePropertyChanged(nameof(ProgressPerc));
            this.RaisePropertyChanged(nameof(ProgressStr));
        }, null);
    }

    protected override void OnConcluded(MainViewModel parent)
    {
        // The phase is set to Stopped before anything else. After this, OnError and OnUploadedData
        // ignore late callbacks from the upload thread, and IsFinishedSuccessfully returns false.
        _processPhase_ = ExportPhase.Stopped;

        if (_renderer != null)
        {
            _renderer.OnFinish();
            _renderer = null;
        }

        UiDispatcher.PostWithWriteLock((object a) => {
            _progressUIValue = ProgressGoal;
            this.RaisePropertyChanged("ProcessPhase");
            this.RaisePropertyChanged(nameof(ProgressValue));
            this.RaisePropertyChanged(nameof(ProgressPerc));
            this.RaisePropertyChanged(nameof(ProgressStr));
        }, null);
    }

    /// <summary>
    /// Takes one step per call: it starts a renderer for the next entry when none is active, then
    /// advances it once with TryStart. A false result from TryStart means the entry is done, so the
    /// renderer is finished and dropped. Every call adds exactly one to _progressValue.
    /// </summary>
    void DoRendering()
    {
        string workspaceDeviceDir = null;

        using (LockManager.Instance.ReadLock())
        {
            workspaceDeviceDir = GetExportDirPath();
            workspaceDeviceDir = workspaceDeviceDir + "/" + _sdCardDevice.Device.IpStr;

            FileUtils.PreparePathOSDependingPath(ref workspaceDeviceDir);

            NetworkDevice device = _sdCardDevice.Device;
            var currWEBanks = ApplicationHost.GetInstance().Context.WEBanks;
            var currWEStrips = ApplicationHost.GetInstance().Context.WEStrips;
            var worldsEnd = ApplicationHost.GetInstance().Context.WEShows;

            if (_exportMode == ExportFormat.SD)
            {
                // In SD mode, exceptions are logged and swallowed, so progress still advances and
                // the next call moves on. The UDisk branch has no such handler.
                try
                {
                    if (_renderer == null)
                    {
                        var currentMovie = _sceneElems[_currentSceneIndex];
                        _currentSceneIndex++;
                        Scene scene = currWEBanks.GetScene(currentMovie.SceneAddr);
                        ScenePreview show = worldsEnd.GetShow(currentMovie.ShowIndex);

                        FenbeRa.LEDNET3.VisualRepresentation.VREthernet deviceConf = new EthernetVisualBuilder().BuildVisualRepresentation(device.Ethernet);
                        var fileWriterLN2 = new FileWriterLN2
                        {
                            TempPath = workspaceDeviceDir,
                            FPS = 30
                        };
                        // The file is named EFFnnn.LN2 from the entry index plus one, which
                        // matches what PrepareUploadFiles later opens. A failed Init is only
                        // logged.
                        if (!fileWriterLN2.Init(GetFilenameToExport(workspaceDeviceDir, currentMovie.Index + 1), deviceConf))
                            EZLogger.Warning($"Cannot export {currentMovie.Index + 1}");

                        if (scene != null)
                        {
                            _renderer = new Ln2ExportJob(fileWriterLN2, currWEStrips, device, scene, 30, _movieFile.ApplyColorMapOnExport, _movieFile.ApplyLiveSettingsOnExport);
                            _renderer.OnStart();
                        }
                        if (show != null)
                        {
                            _renderer = new LedFrameExportJob(fileWriterLN2, currWEStrips, device, show, 30, _movieFile.ApplyColorMapOnExport, _movieFile.ApplyLiveSettingsOnExport);
                            _renderer.OnStart();
                        }
                    }

                    // TryStart is called even on the call that created the renderer, so every call
                    // advances rendering by one step.
                    if (!_renderer.TryStart())
                    {
                        _renderer.OnFinish();
                        _renderer = null;
                    }
                }
                catch (Exception exc)
                {
                    EZLogger.Error(exc.ToString());
                }
            }
            else if (_exportMode == ExportFormat.UDisk)
            {
                if (_renderer == null)
                {
                    var currentMovie = _sceneElems[_currentSceneIndex];
                    _currentSceneIndex++;
                    Scene scene = currWEBanks.GetScene(currentMovie.SceneAddr);
                    ScenePreview show = worldsEnd.GetShow(currentMovie.ShowIndex);

                    var frameTransport = new FrameTransport(new LdmFileWriter(workspaceDeviceDir));
                    if (!frameTransport.SendFrame((byte)currentMovie.Index, 30, 8))
                        EZLogger.Warning($"Cannot export {currentMovie.Index + 1}");

                    if (scene != null)
                    {
                        _renderer = new BankRenderer(frameTransport, currWEStrips, device, scene, 30, _movieFile.ApplyLiveSettingsOnExport);
                        _renderer.OnStart();
                    }
                    if (show != null)
                    {
                        _renderer = new TimelineOutputJob(frameTransport, currWEStrips, device, show, 30, _movieFile.ApplyLiveSettingsOnExport);
                        _renderer.OnStart();
                    }
                }

                if (!_renderer.TryStart())
                {
                    _renderer.OnFinish();
                    _renderer = null;
                }
            }

            // Rendering ends only when no renderer is active and every entry has been taken. With
            // preview on, the next OnLoop moves on to the upload; otherwise the job is Finished
            // and OnLoop returns false.
            if (_renderer == null && _sceneElems.Count <= _currentSceneIndex)
            {
                _progressValue++;
                if (_isPreviewEnabled)
                {
                    _processPhase_ = ExportPhase.Uploading;
                }
                else 
                {
                    _processPhase_ = ExportPhase.Finished;
                }

                UiDispatcher.PostWithWriteLock((object a) => {
                    this.RaisePropertyChanged("ProcessPhase");
                    this.RaisePropertyChanged(nameof(ProgressValue));
                    this.RaisePropertyChanged(nameof(ProgressPerc));
                    this.RaisePropertyChanged(nameof(ProgressStr));
                }, null);

                return;
            }
            _progressValue++;
        }
    }

    /// <summary>
    /// The first call in the Uploading phase prepares the files and starts the background upload.
    /// Each later call only checks the watchdog and checks whether the callback has brought
    /// progress up to the goal.
    /// </summary>
    void DoUploading()
    {
        string workspacePath = null, deviceWorkspace = null;

        using (LockManager.Instance.ReadLock())
        {
            if (_uploadTask == null)
            {
                workspacePath = GetExportDirPath();
                deviceWorkspace = workspacePath + "/" + _sdCardDevice.Device.IpStr;
                FileUtils.PreparePathOSDependingPath(ref deviceWorkspace);

                // PrepareUploadFiles runs while this method's read lock is held and takes the lock
                // again itself.
                if (PrepareUploadFiles(deviceWorkspace))
                {
                    // The watchdog starts only when preparation succeeded. On failure, errorText
                    // is already set and CanStartCore stops.
                    _lastUploadPong.Start();
                }

            }
            else
            {
                // The stopwatch starts when preparation finishes, so the first upload callback
                // must also arrive within 5000 ms.
                if (5000 < _lastUploadPong.Elapsed.TotalMilliseconds)
                {
                    OnError("", 0, "Device is disconnected");
                    return;
                }
                // The goal is reached only through OnUploadedData. On completion the streams are
                // closed before the phase becomes Finished, and the next OnLoop returns false.
                if (_progressGoal <= _progressValue)
                {
                    CleanUp();
                    _processPhase_ = ExportPhase.Finished;
                }
            }
        }
    }
    private string GetFilenameToExport(string basePath, int idx)
    {
        // Writes the index as three decimal digits: 7 gives EFF007.LN2 and 42 gives EFF042.LN2.
        // Only indices 0 to 999 map to plain digits.
        string filename = basePath + "\\EFF" + (char)('0' + idx / 100) + (char)('0' + idx % 100 / 10) + (char)('0' + idx % 10) + ".LN2";
        FileUtils.PreparePathOSDependingPath(ref filename);
        return filename;

    }
    private string GetDmlToExport(string basePath, int idx)
    {
        // Same naming as GetFilenameToExport with the .LDM extension. It is used for UDisk-mode
        // uploads.
        string filename = basePath + "\\EFF" + (char)('0' + idx / 100) + (char)('0' + idx % 100 / 10) + (char)('0' + idx % 10) + ".LDM";
        FileUtils.PreparePathOSDependingPath(ref filename);
        return filename;

    }
    bool PrepareUploadFiles(string basePath)
    {
        using (LockManager.Instance.ReadLock())
        {
            // Add all files to queue (not very elegant, but MultipleFilesUploader requires a complete queue)
            foreach (SdCardFileEntry item in _sceneElems)
            {
                string filePath = "";
                if (_exportMode == ExportFormat.SD)
                {
                    // Uses Index + 1, the same number DoRendering passes when it creates the LN2
                    // file.
                    filePath = GetFilenameToExport(basePath, item.Index + 1);
                }
                else if (_exportMode == ExportFormat.UDisk)
                {
                    filePath = GetDmlToExport(basePath, item.Index + 1);
                }

                MappingDraft fileInfo = new MappingDraft();
                // The 8.3-shortened path becomes the host name sent to the device, and the full
                // local path is kept as the label that is opened below.
                fileInfo.SetHost(FileUtils.CutFilenameTo83(filePath));
                fileInfo.SetLabel(filePath);
                fileInfo.Reset();
                ExportFileEntry ex = new ExportFileEntry();
                ex.SetFileInfo(fileInfo);
                _exportFiles.Add(ex);
            }
        }

        Thread.Sleep(10);
        foreach (ExportFileEntry exportFile in _exportFiles)
        {
            
            try
            {
                // Streams opened here stay open until CleanUp. If a later file fails, OnError runs
                // while the phase is Uploading and calls CleanUp, which closes the streams opened
                // so far.
                exportFile.SetStream(File.Open(exportFile.GetFileInfo().GetLabel(), FileMode.Open, FileAccess.Read, FileShare.Read));
            }
            catch (Exception exc)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine($"Error opening file {exportFile.GetFileInfo().GetLabel()}");
                sb.AppendLine(exc.ToString());
                exportFile.GetFileInfo().SetComment(sb.ToString());
                exportFile.GetFileInfo().SetPort(0);
                exportFile.GetFileInfo().SetIsLocked(false);
                OnError("", 0, "Error opening file");
                return false;
            }

            _filesToUpload.Add(new (exportFile.GetFileInfo().GetHost(), exportFile.GetStream()));
        }

        // The minimum firmware depends on the device type: "Reactivo" needs 4.3, "SPILED2" needs
        // 6.4, and any other type falls back to 3.64. LEC3Utils.IsMinFirmwareVersion then chooses
        // between the two uploader classes.
        string minFirmwareVersion = GetDefaultFirmware();

        switch (_deviceType)
        {
            case "Reactivo":
                minFirmwareVersion = GetReactivoFirmware();
                break;
            case "SPILED2":
                minFirmwareVersion = GetSpiled2Firmware();
                break;
        }

        if (LEC3Utils.IsMinFirmwareVersion(minFirmwareVersion, _firmwareVersion))
        {
            _fileUploader = new LEC3FileUploader2025(_sdCardDevice.Device.DeviceAddress, _port);
        }
        else
        {
            _fileUploader = new LEC3FileUploader(_sdCardDevice.Device.DeviceAddress, _port);
        }

        // Both handlers are attached before the task starts, so the first progress or error
        // callback cannot be missed.
        _fileUploader.UploadedDataEvent += OnUploadedData;
        _fileUploader.ErrorOccurredEvent += OnUploaderError;
        _cancelSrc = new CancellationTokenSource();
        // LongRunning gives the blocking upload its own thread instead of a pool thread. The token
        // only affects whether the task starts at all.
        _uploadTask = Task.Factory.StartNew(DoUploadingSync, _cancelSrc.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        return true;
  
    }
    /// <summary>
    /// Runs both after a finished upload and after an upload-phase error. It releases each file
    /// entry and closes any stream that was opened, skipping entries whose stream is null.
    /// </summary>
    void CleanUp()
    {
        foreach (ExportFileEntry ef in _exportFiles)
        {
            ef.GetFileInfo().SetIsLocked(false);
            ef.GetFileInfo().SetComment("");
            if(ef.GetStream()!=null)
                ef.GetStream().Close();
        }
    }
    void DoUploadingSync()
    {
        // Runs on the background task and blocks for the whole multi-file upload. Progress and
        // errors come back only through the two event handlers.
        _fileUploader.UploadMultipleFiles(_filesToUpload);
    }
    /// <summary>
    /// Called from the upload thread. Updates are ignored once the phase has left Uploading, which
    /// happens after Stop, Finish, or an error.
    /// </summary>
    private void OnUploadedData(int currUploaded, int toBeUploaded)
    {
        using (LockManager.Instance.ReadLock())
        {
            if (_processPhase_ != ExportPhase.Uploading)
                return;

            _lastUploadPong.Restart();
            // Maps uploader progress onto the upload half of the goal. With render and upload
            // goals of 900 each, 250 of 1000 gives 900 + 250*900/1000 = 1125. The product is
            // computed in long so large counts do not overflow int.
            _progressValue = ProgressRenderGoal + (int)(((long)currUploaded * ProgressUploadGoal) / toBeUploaded);
        }
    }
    private void OnUploaderError(string info, int currFile, string errorMessage)
    {
        OnError(info, currFile, errorMessage);
    }
    private void OnError(string info, int currFile, string errorMessage)
    {
        using (LockManager.Instance.ReadLock())
        {
            // Errors that arrive after Stopped or Finished are dropped, so a late uploader error
            // cannot overwrite a completed result.
            if (_processPhase_ == ExportPhase.Stopped || _processPhase_ == ExportPhase.Finished)
                return;
            // A non-empty errorText is what stops OnLoop and CanStartCore.
            errorText = errorMessage;
            if (_processPhase_ == ExportPhase.Uploading)
                CleanUp();
        }
        UiDispatcher.PostWithWriteLock((object a) =>
        {
            this.RaisePropertyChanged(nameof(ProgressValue));
            this.RaisePropertyChanged(nameof(ProgressPerc));
            this.RaisePropertyChanged(nameof(ProgressStr));
            this.RaisePropertyChanged(nameof(Error));
            this.RaisePropertyChanged(nameof(HasError));
        }, null);
    }
    /// <summary>
    /// Stops the job the same way any error does, by setting errorText through OnError. Once the
    /// job is Stopped or Finished, this call has no effect.
    /// </summary>
    public override void Terminate()
    {
        OnError("", 0, "Terminated");
    }

    /// <summary>
    /// Pairs the upload metadata with the local read stream. The stream stays null until
    /// PrepareUploadFiles opens it, and CleanUp checks for that.
    /// </summary>
    private sealed class ExportFileEntry
    {
        private MappingDraft _fileInfo;
        private FileStream _stream;

        public MappingDraft GetFileInfo()
        {
            return _fileInfo;
        }
        public void SetFileInfo(MappingDraft fileInfo)
        {
            _fileInfo = fileInfo;
        }
        public FileStream GetStream()
        {
            return _stream;
        }
        public void SetStream(FileStream stream)
        {
            _stream = stream;
        }
    }
}

/*
 * Renders the scenes and shows assigned to an SD card into per-device LN2 or LDM files in a local
 * output folder and, when requested, uploads those files to the device. Each CanStartCore call
 * does a batch of work through SendPacket, which dispatches on _phase: RenderProc advances one
 * frame per call across Files, then switches to Upload or Finished. The upload phase opens every
 * rendered file, hands the streams to a background uploader, and its progress callback moves
 * _renderIterationPosition. That counter is shared by rendering, the upload callback and the UI
 * snapshot handlers, and a non-empty error ends the batch loop.
 */
using FenbeRa.LEDNET3;
using FenbeRa.LEDNET3.LNTFiles.LN2;
using FenbeRa.LEDNET3.VisualRepresentation;
using FenbeRa.SystemUtils;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public sealed partial class SdCardExportJob : RunnableTask
{
    /// <summary>
    /// Threshold handed to LEC3Utils.IsMinFirmwareVersion in PrepareAnUploadQueue to choose between
    /// the two uploader implementations.
    /// </summary>
    public static string GetMinFirmwareVersion()
    {
        return "4.3";
    }


    /// <summary>
    /// Pairs an entry's EntryDetails with the stream opened for upload; the stream stays null when
    /// opening failed, which CloseListOfFiles tolerates.
    /// </summary>
    private sealed class ExportFileEntry
    {
        private EntryDetails _info;
        private FileStream _stream;

        public EntryDetails GetInfo()
        {
            return _info;
        }

        public void SetInfo(EntryDetails info)
        {
            _info = info;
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

    /// <summary>
    /// Filled once by PrepareAnUploadQueue with one entry per item in Files, for both LN2 and LDM
    /// mode.
    /// </summary>
    List<ExportFileEntry> LN2FilesForRender = new List<ExportFileEntry>();

    /// <summary>
    /// Pairs of 8.3 description and open read-only stream, passed as a whole to the uploader.
    /// </summary>
    List<(string filename, Stream stream)> LN2FilesForUpload = new();

    /// <summary>
    /// Only SD card files that have a scene or a show; file_idx walks it during rendering.
    /// </summary>
    List<SdCardFile> Files = new List<SdCardFile>();


    /// <summary>
    /// Stays null until PrepareAnUploadQueue starts the upload, so UploaderProc uses it to tell its
    /// first call from later ones.
    /// </summary>
    Task _uploadTask;
    CancellationTokenSource _UploadCancellationTokenSource;
    private ILEC3FileUploader _fileUploader;


    ExportMode _exportMode;
    ExportPhase _phase;

    SdCard _sdCard;
    ExportJobBase _exportJob;

    bool _bRenderAndUpload;
    string ProjectName = "";
    string _fwVersion = "";
    int _port;


    /// <summary>
    /// Started when the upload begins and restarted on every progress callback; UploaderProc treats
    /// more than 5000 ms since then as a lost device.
    /// </summary>
    Stopwatch _sw = new Stopwatch();

    /// <summary>
    /// Number of positions CanStartCore processes per call, set in the constructor to between 1 and
    /// 1000.
    /// </summary>
    int _progressStep = 1;

    /// <summary>
    /// Worker-side progress that covers rendered frames first and upload share second;
    /// _progressValue is the copy published to the UI.
    /// </summary>
    int _renderIterationPosition = -1;
    int _progressValue = -1;
    int file_idx = -1;


    public ExportPhase ProcessPhase_ => _phase;


    public DeviceSlot SDCardDevice { get; }


    public int ProgressValue => _progressValue;


    int _progressGoal = -1;
    public int ProgressGoal
    {
        get => _progressGoal;
        set
        {
            if (_progressGoal == value)
                return;

            _progressGoal = value;
            this.RaisePropertyChanged(nameof(ProgressGoal));
        }
    }


    /// <summary>
    /// The constructor doubles the frame count when uploading too, so half belongs to each phase:
    /// 300 frames give ProgressGoal 600, render 300 and upload 300.
    /// </summary>
    public int ProgressRenderGoal => _bRenderAndUpload ? ProgressGoal / 2 : ProgressGoal;



    public int ProgressUploadGoal => _bRenderAndUpload ? ProgressGoal / 2 : 0;

    /// <summary>
    /// Multiplies in long so large frame counts do not overflow; the division is integer, so 150 of
    /// 600 gives 15000 / 600 = 25.
    /// </summary>
    public int ProgressPerc => (int)MathF.Round((float)((long)_progressValue * 100L / ProgressGoal));

    public string ProgressStr
    {
        get
        {
            var str = $"{ProgressPerc}%  ";

            if (_phase == ExportPhase.Render)
                str += "( Render )";

            if (_phase == ExportPhase.Upload)
                str += "( Upload )";

            if (_phase == ExportPhase.Finished)
                str += "( Finished )";

            if (_phase == ExportPhase.Stopped)
                str += "( Stopped )";

            return str;
        }
    }

    public override bool IsFinishedSuccessfully => _phase == ExportPhase.Finished;

    public SdCardExportJob(ExportMode exportMode, SdCard sdCard, DeviceSlot deviceInfo, bool bRenderAndUpload, string projectName, string fwVersion, int port)
    {
        _exportMode = exportMode;

        _sdCard = sdCard;

        SDCardDevice = deviceInfo;

        _bRenderAndUpload = bRenderAndUpload;

        ProjectName = projectName;

        _fwVersion = fwVersion;

        _port = port;

        // Keeps only files bound to a valid scene address or a show index other than -1.
        var allFiles = sdCard.FilledFiles;

        for (int i = 0; i < allFiles.Count; i++)
        {
            SdCardFile fileInfo = allFiles[i];

            if (fileInfo.SceneAddr == SceneAddress.Invalid && fileInfo.ShowIndex == -1)
                continue;

            Files.Add(fileInfo);
        }

        file_idx = 0;

        var bank = ApplicationController.GetInstance().Context.WEBanks;
        var shows = ApplicationController.GetInstance().Context.WEShows;

        int iterators = 0;

        // Sums the length in frames of every file so ProgressGoal counts one position per rendered
        // frame.
        for (int i = 0; i < Files.Count; i++)
        {
            var file2Render = Files[i];
            if (file2Render.SceneAddr != SceneAddress.Invalid)
            {
                var scene_ = bank.GetScene(file2Render.SceneAddr);
                var dur_ = scene_.Duration;
                // Durations are milliseconds turned into frames at 30 per second, matching the 30
                // passed to every exporter: 10000 ms gives 300 frames.
                var durframes_ = dur_ * 30L / 1000L;
                iterators += (int)durframes_;
            }
            else if (file2Render.ShowIndex != -1)
            {
                var show_ = shows.GetShow(file2Render.ShowIndex);
                var dur_ = show_.Duration;
                var durframes_ = dur_ * 30L / 1000L;
                iterators += (int)durframes_;
            }
        }


        // Reserves an equal number of positions for the upload, which OnUploagFileListUploadedData
        // maps uploaded bytes onto.
        if (bRenderAndUpload)
            iterators *= 2;

        ProgressGoal = iterators;
        _renderIterationPosition = 0;
        _progressValue = 0;
        // About one hundredth of the total, clamped to 1..1000: 600 positions give a step of 6,
        // 250000 give 1000, 50 give 1.
        _progressStep = System.Math.Max(System.Math.Min(iterators / 100, 1000), 1);

        // update property change
        this.RaisePropertyChanged(nameof(ProgressValue));
        this.RaisePropertyChanged(nameof(ProgressPerc));
        this.RaisePropertyChanged(nameof(ProgressStr));
    }


    /// <summary>
    /// Appends the card name to OutputDirPath, adding "/" only when no separator ends it, then
    /// resolves the result against the workspace directory.
    /// </summary>
    string GetFilePathOnDevice()
    {
        var filePath = _sdCard.OutputDirPath.EndsWith("/") || _sdCard.OutputDirPath.EndsWith(@"\") ? _sdCard.OutputDirPath + _sdCard.Name : _sdCard.OutputDirPath + "/" + _sdCard.Name;

        FileUtils.PreparePathOSDependingPath(ref filePath);

        filePath = FileUtils.ToFullPath(filePath, ApplicationController.GetInstance().Context.Paths.WorkspaceDirectoryPath);

        return filePath;
    }



    /// <summary>
    /// Resets the counters so the job can run again, then creates the output folder and its
    /// per-device IP subfolder that RenderProc and UploaderProc write into and read from.
    /// </summary>
    protected override void OnStarted(ActionContext context)
    {
        error = "";

        file_idx = 0;

        _renderIterationPosition = 0;

        _progressValue = 0;

        _phase = ExportPhase.Render;
        this.RaisePropertyChanged("ProcessPhase");


        var dir = GetFilePathOnDevice();

        try
        {
            if (!System.IO.Directory.Exists(dir))
                System.IO.Directory.CreateDirectory(dir);

            var filePath = dir + "/" + SDCardDevice.Device.IpStr;
            FileUtils.PreparePathOSDependingPath(ref filePath);

            if (!System.IO.Directory.Exists(filePath))
                System.IO.Directory.CreateDirectory(filePath);
        }
        catch (System.Exception)
        {
            // Setting the error makes the first CanStartCore call skip all work and return false.
            AddProcessError("", 0, "Cannot open directory \"" + dir + "\"");
        }
    }




    /// <summary>
    /// Works up to the next multiple of _progressStep, capped at the goal: with position 7 and step
    /// 6 the snapshot is 12 and SendPacket runs until position reaches 13, unless it reports a stop
    /// first.
    /// </summary>
    protected override bool CanStartCore(ActionContext context)
    {
        var valueSnapshot = System.Math.Min(((_renderIterationPosition / _progressStep) + 1) * _progressStep, ProgressGoal);

        if (_phase != ExportPhase.Finished && _phase != ExportPhase.Stopped && error == "")
            while (_renderIterationPosition <= valueSnapshot)
                if (!SendPacket(context))
                    return false;


        // The UI copy is refreshed only when the worker counter has moved.
        if (_renderIterationPosition != _progressValue)
            UiDispatcher.Post2(OnSnapshotChanged2UI, null);

        // True while positions remain and no error is set.
        return _renderIterationPosition < _progressGoal && error == "";
    }



    /// <summary>
    /// Does one unit of work for the current phase and returns false once the phase has left Render
    /// and Upload or an error was recorded.
    /// </summary>
    bool SendPacket(ActionContext context)
    {
        if (_phase == ExportPhase.Render)
            RenderProc();
        else if (_phase == ExportPhase.Upload)
            UploaderProc();

        return (_phase == ExportPhase.Render || (_phase == ExportPhase.Upload)) && error == "";
    }



    #region RENDER 2 SDCARD


    /// <summary>
    /// Renders one frame per call under the read lock. When no exporter is active it takes the next
    /// entry of Files, creates a writer and exporter for it and starts it; when RenderNextFrame
    /// returns false the exporter is stopped and cleared so the following call opens the next file.
    /// </summary>
    void RenderProc()
    {
        using (LockManager.Instance.ReadLock())
        {
            var path = GetFilePathOnDevice() + "/" + SDCardDevice.Device.IpStr;
            FileUtils.PreparePathOSDependingPath(ref path);

            var device = SDCardDevice.Device;
            var bank = ApplicationController.GetInstance().Context.WEBanks;
            var strip = ApplicationController.GetInstance().Context.WEStrips;
            var shows = ApplicationController.GetInstance().Context.WEShows;

            if (_exportMode == ExportMode.Ln2)
            {
                try
                {
                    if (_exportJob == null)
                    {
                        var fileInfo = Files[file_idx];

                        // Advanced right away so the same entry is never opened twice.
                        file_idx++;

                        var scene_ = bank.GetScene(fileInfo.SceneAddr);
                        var show_ = shows.GetShow(fileInfo.ShowIndex);

                        VREthernet ethernet = new VisualConverter().ToVREthernet(device.Ethernet);

                        var wfetm = new FileWriterLN2() { TempPath = path };

                        // Uses Index + 1 in the file name, so index 0 is written as EFF001.LN2; an
                        // Init failure is only logged and rendering goes on.
                        if (!wfetm.Init(ExportLN2Path(path, fileInfo.Index + 1), ethernet))
                            FenbeRa.SystemUtils.EZLogger.Warning($"Cannot export {fileInfo.Index + 1}");

                        if (scene_ != null)
                        {
                            _exportJob = new LedNetFrameExportJob(wfetm, strip, device, scene_, 30);
                            _exportJob.Start();
                        }

                        if (show_ != null)
                        {
                            _exportJob = new ShowLn2Exporter(wfetm, strip, device, show_, 30);
                            _exportJob.Start();
                        }
                    }


                    if (!_exportJob.RenderNextFrame())
                    {
                        _exportJob.Stop();
                        _exportJob = null;
                    }
                }
                catch (System.Exception exc)
                {
                    FenbeRa.SystemUtils.EZLogger.Error(exc.ToString());
                }
            }
            else if (_exportMode == ExportMode.Ldm)
            {
                if (_exportJob == null)
                {
                    var fileInfo = Files[file_idx];

                    file_idx++;

                    var scene_ = bank.GetScene(fileInfo.SceneAddr);
                    var show_ = shows.GetShow(fileInfo.ShowIndex);

                    var writer = new LdmFileWriter2(new LdmFileWriter(path));

                    if (!writer.Init((byte)fileInfo.Index, 30, 8))
                        FenbeRa.SystemUtils.EZLogger.Warning($"Cannot export {fileInfo.Index + 1}");

                    if (scene_ != null)
                    {
                        _exportJob = new LightingPlayback(writer, strip, device, scene_, 30);
                        _exportJob.Start();
                    }

                    if (show_ != null)
                    {
                        _exportJob = new ShowLdmExporter(writer, strip, device, show_, 30);
                        _exportJob.Start();
                    }
                }

                if (!_exportJob.RenderNextFrame())
                {
                    _exportJob.Stop();
                    _exportJob = null;
                }
            }




            // Reached only after the last file's exporter has been stopped; rendering then ends
            // with Upload when requested and Finished otherwise.
            if (_exportJob == null && Files.Count <= file_idx)
            {
                _renderIterationPosition++;

                if (_bRenderAndUpload)
                    _phase = ExportPhase.Upload;
                else
                    _phase = ExportPhase.Finished;

                UiDispatcher.Post2(OnPhaseTerminatedSnapshotChanged2UI, null);

                return;
            }

            _renderIterationPosition++;
        }
    }



    /// <summary>
    /// The first call builds the upload queue and starts the stopwatch; later calls only watch for
    /// a stall or for completion, since the progress itself comes from the uploader callback.
    /// </summary>
    void UploaderProc()
    {
        using (LockManager.Instance.ReadLock())
        {

            if (_uploadTask == null)
            {
                var dir = GetFilePathOnDevice();

                var filePath = dir + "/" + SDCardDevice.Device.IpStr;
                FileUtils.PreparePathOSDependingPath(ref filePath);

                // On failure PrepareAnUploadQueue has already set the error, which ends the
                // CanStartCore loop.
                if (PrepareAnUploadQueue(filePath))
                    _sw.Start();

                return;
            }

            if (5000d < _sw.Elapsed.TotalMilliseconds)
            {
                AddProcessError("", 0, "Device is disconnected");
                return;
            }

            // The callback reaches the goal when uploaded equals total, since ProgressRenderGoal
            // plus ProgressUploadGoal equals ProgressGoal.
            if (_progressGoal <= _renderIterationPosition)
            {
                CloseListOfFiles();
                _phase = ExportPhase.Finished;
            }
        }
    }



    string ExportLN2Path(string basedir, int idx_)
    {

        // Builds a three-digit zero-padded number by adding each decimal digit to the character
        // code of '0': index 7 gives EFF007.LN2 and 123 gives EFF123.LN2.
        var path_ = basedir + "\\EFF" + ((char)(48 + (idx_ / 100))).ToString() + ((char)(48 + ((idx_ % 100) / 10))).ToString() + ((char)(48 + (idx_ % 10))).ToString() + ".LN2";
        FileUtils.PreparePathOSDependingPath(ref path_);
        return path_;
    }



    string ExportLDMPath(string basedir, int idx_)
    {
        // Same naming as ExportLN2Path with the .LDM extension, so the upload looks for the files
        // under matching names.
        var path_ = basedir + "\\EFF" + ((char)(48 + (idx_ / 100))).ToString() + ((char)(48 + ((idx_ % 100) / 10))).ToString() + ((char)(48 + (idx_ % 10))).ToString() + ".LDM";
        FileUtils.PreparePathOSDependingPath(ref path_);
        return path_;
    }

    /// <summary>
    /// Builds one entry per rendered file, opens each read-only, and stops with an error and false
    /// at the first file that cannot be opened. It then chooses an uploader by firmware version,
    /// subscribes to its events and starts the upload on a long-running background task.
    /// </summary>
    bool PrepareAnUploadQueue(string dir)
    {
        using (LockManager.Instance.ReadLock())
        {
            for (int i = 0; i < Files.Count; i++)
            {
                var queueFileInfo = Files[i];

                string filePath = "";

                if (_exportMode == ExportMode.Ln2)
                    filePath = ExportLN2Path(dir, queueFileInfo.Index + 1);
                else if (_exportMode == ExportMode.Ldm)
                    filePath = ExportLDMPath(dir, queueFileInfo.Index + 1);


                EntryDetails details = new EntryDetails();

                // The 8.3 form of the path is the name passed to the uploader, while the full path
                // is kept as the entry's name for opening.
                details.SetDescription(FileUtils.CutFilenameTo83(filePath));

                details.SetName(filePath);


                details.Reset();


                ExportFileEntry fileInfo = new ExportFileEntry();
                fileInfo.SetInfo(details);

                LN2FilesForRender.Add(fileInfo);
            }
        }


        Thread.Sleep(10);


        foreach (var queueFileInfo in LN2FilesForRender)
        {
            try
            {
                queueFileInfo.SetStream(System.IO.File.Open(queueFileInfo.GetInfo().GetName(), System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read));
            }
            catch (System.Exception exception)
            {
                var txtException = new StringBuilder();
                txtException.AppendLine("Error opening file " + queueFileInfo.GetInfo().GetName());
                txtException.AppendLine(exception.ToString());

                queueFileInfo.GetInfo().SetCategory(txtException.ToString());
                queueFileInfo.GetInfo().SetIndex(0);
                queueFileInfo.GetInfo().SetIsActive(false);

                AddProcessError("", 0, "Error opening file");
                return false;
            }

            // Only files opened successfully reach the upload list.
            LN2FilesForUpload.Add((queueFileInfo.GetInfo().GetDescription(), queueFileInfo.GetStream()));
        }



        // When IsMinFirmwareVersion accepts _fwVersion against the "4.3" threshold the newer
        // uploader class is used, otherwise the older one.
        if (LEC3Utils.IsMinFirmwareVersion(SdCardExportJob.GetMinFirmwareVersion(), this._fwVersion))
        {
            _fileUploader = new LEC3FileUploader2025(this.SDCardDevice.Device.IP, this._port);
        }
        else
        {
            _fileUploader = new LEC3FileUploader(this.SDCardDevice.Device.IP, this._port);
        }

        // Subscribed before the task starts so no progress or error report is lost.
        _fileUploader.UploadedDataEvent += OnUploagFileListUploadedData;
        _fileUploader.ErrorOccurredEvent += OnErrorOccuredStream;

        this._UploadCancellationTokenSource = new CancellationTokenSource();


        // LongRunning gives the blocking upload its own thread, and the token only matters if
        // cancellation comes before the task starts.
        _uploadTask = Task.Factory.StartNew(
            () =>
            {
                UploadMultiple();
            },
        _UploadCancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);


        return true;
    }



    /// <summary>
    /// Deactivates every entry and closes each stream that was opened; called on normal completion
    /// and whenever an error is recorded during upload.
    /// </summary>
    void CloseListOfFiles()
    {
        foreach (var queueFileInfo in LN2FilesForRender)
        {
            queueFileInfo.GetInfo().SetIsActive(false);
            queueFileInfo.GetInfo().SetCategory("");

            if (queueFileInfo.GetStream() == null)
                continue;

            queueFileInfo.GetStream().Close();
        }
    }



    void UploadMultiple()
    {
        this._fileUploader.UploadMultipleFiles(LN2FilesForUpload);
    }


    /// <summary>
    /// Ignores reports once the phase has left Upload. Otherwise it resets the stall timer and maps
    /// bytes onto the upload half: with 300 render and 300 upload positions, 50 of 200 bytes gives
    /// 300 + 75 = 375.
    /// </summary>
    void OnUploagFileListUploadedData(int uploaded, int total)
    {
        using (LockManager.Instance.ReadLock())
        {
            if (_phase != ExportPhase.Upload)
                return;

            _sw.Restart();

            _renderIterationPosition = this.ProgressRenderGoal + (int)(((long)uploaded * (long)this.ProgressUploadGoal) / total);
        }
    }


    void OnErrorOccuredStream(string fileName, int errorType, string errno)
    {

        AddProcessError(fileName, errorType, errno);
    }


    /// <summary>
    /// Does nothing after Finished or Stopped; otherwise the stored error ends the CanStartCore
    /// loop, and open upload streams are closed. The UI is notified after the lock is released.
    /// </summary>
    void AddProcessError(string fileName, int errorType, string errno)
    {
        using (LockManager.Instance.ReadLock())
        {

            if (_phase == ExportPhase.Finished || _phase == ExportPhase.Stopped)
                return;


            error = errno;

            if (_phase == ExportPhase.Upload)
                CloseListOfFiles();
        }


        UiDispatcher.Post2(OnProcessCrashSnapshotChanged2UI, null);
    }
    #endregion



    /// <summary>
    /// Stops any exporter still running and posts a snapshot that shows full progress.
    /// </summary>
    protected override void OnFinished(ActionContext context)
    {
        if (_exportJob != null)
        {
            _exportJob.Stop();
            _exportJob = null;
        }


        UiDispatcher.Post2(OnFinishedSnapshotChanged2UI, null);
    }


    /// <summary>
    /// Marks the job Stopped, which also makes AddProcessError ignore later uploader errors.
    /// </summary>
    protected override void OnConcluded(ActionContext context)
    {
        _phase = ExportPhase.Stopped;

        if (_exportJob != null)
        {
            _exportJob.Stop();
            _exportJob = null;
        }


        UiDispatcher.Post2(OnErrorSnapshotChanged2UI, null);
    }


    /// <summary>
    /// Stops work only by recording an error; the running upload task is not cancelled here.
    /// </summary>
    public override void Terminate()
    {
        AddProcessError("", 0, "Terminated");
    }



    /// <summary>
    /// Runs through UiDispatcher and publishes the worker counter as the value the UI binds to.
    /// </summary>
    void OnSnapshotChanged2UI(object state)
    {
        _progressValue = _renderIterationPosition;

        this.RaisePropertyChanged(nameof(ProgressValue));
        this.RaisePropertyChanged(nameof(ProgressPerc));

        this.RaisePropertyChanged(nameof(ProgressStr));
    }


    /// <summary>
    /// Shows 100% whatever the position was when the job finished.
    /// </summary>
    void OnFinishedSnapshotChanged2UI(object state)
    {
        this._progressValue = ProgressGoal;

        this.RaisePropertyChanged("ProcessPhase");
        this.RaisePropertyChanged(nameof(ProgressValue));

        this.RaisePropertyChanged(nameof(ProgressPerc));
        this.RaisePropertyChanged(nameof(ProgressStr));
    }



    /// <summary>
    /// Same as the finished snapshot: the bar shows 100% even after an error.
    /// </summary>
    void OnErrorSnapshotChanged2UI(object state)
    {
        this._progressValue = ProgressGoal;

        this.RaisePropertyChanged("ProcessPhase");
        this.RaisePropertyChanged(nameof(ProgressValue));

        this.RaisePropertyChanged(nameof(ProgressPerc));
        this.RaisePropertyChanged(nameof(ProgressStr));
    }




    void OnPhaseTerminatedSnapshotChanged2UI(object state)
    {
        this.RaisePropertyChanged("ProcessPhase");
        this.RaisePropertyChanged(nameof(ProgressValue));

        this.RaisePropertyChanged(nameof(ProgressPerc));

        this.RaisePropertyChanged(nameof(ProgressStr));
    }



    /// <summary>
    /// Leaves the progress value as it was and also raises Error and HasError so the message
    /// appears.
    /// </summary>
    void OnProcessCrashSnapshotChanged2UI(object state)
    {
        this.RaisePropertyChanged(nameof(ProgressValue));
        this.RaisePropertyChanged(nameof(ProgressPerc));

        this.RaisePropertyChanged(nameof(ProgressStr));
        this.RaisePropertyChanged("Error");
        this.RaisePropertyChanged("HasError");
    }
}

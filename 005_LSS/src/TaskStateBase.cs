/*
 * Base for a task shown in the UI that is waiting, running, finished or terminated, and that keeps
 * an error text and a newline-separated warning text. Start resets the flags and both texts.
 * Complete and Conclude end a run in the same way and differ only in the hook they call
 * afterwards. Each of these raises notifications for the derived flags before calling the subclass
 * hook. Subclasses allow starting through CanStartCore, which refuses by default, and persist
 * themselves by overriding WriteXml and ReadXml.
 */
global using RunnableTask = TaskStateBase;
using System;
using System.Linq;
using System.Xml;

using ReactiveUI;

using FenbeRa.Xml;

public abstract class TaskStateBase : ReactiveObject
{
    /// <summary>
    /// Only Start clears isTerminated; while it is set, CanStart returns false.
    /// </summary>
    bool isRunning;
    bool isFinished;
    bool isTerminated;

    protected string errorText;
    /// <summary>
    /// Start sets both texts to empty strings.
    /// </summary>
    protected string warningText;

    public bool IsWaitingForStart
    {
        get
        {
            // True only when the task is neither running nor finished. After Complete or Conclude
            // it stays false until the next Start.
            if (isRunning)
                return false;

            return !isFinished;
        }
    }

    public bool IsRunning => isRunning;

    public bool IsNotRunning => !isRunning;

    public bool IsFinished => isFinished;

    public bool IsTerminated => isTerminated;

    public bool HasError => errorText != "";

    public virtual bool IsFinishedSuccessfully => isFinished;

    public string Error => errorText;

    public string Warnings => warningText;

    /// <summary>
    /// Each AppendWarning ends its line with '\n', so WarningsLines equals the number of warnings
    /// appended. For example, "a\nb\n" counts 2.
    /// </summary>
    public int ErrorsLines => errorText.Count(ch => ch == '\n');

    public int WarningsLines => warningText.Count(ch => ch == '\n');

    public object TestObject => null;

    public void Start(MainViewModel viewModel)
    {
        isRunning = true;
        isTerminated = false;
        isFinished = false;
        errorText = "";
        warningText = "";

        this.RaisePropertyChanged(nameof(IsRunning));
        this.RaisePropertyChanged(nameof(IsNotRunning));
        this.RaisePropertyChanged(nameof(IsFinished));
        this.RaisePropertyChanged(nameof(IsWaitingForStart));
        this.RaisePropertyChanged(nameof(HasError));
        this.RaisePropertyChanged(nameof(IsFinishedSuccessfully));

        OnStarted(viewModel);
    }

    public bool CanStart(MainViewModel viewModel)
    {
        if (isTerminated)
            return false;

        return CanStartCore(viewModel);
    }

    /// <summary>
    /// HasError and IsFinishedSuccessfully are notified here even though the flag changes alone do
    /// not alter them, so overrides of IsFinishedSuccessfully get refreshed too.
    /// </summary>
    public void Complete(MainViewModel viewModel)
    {
        isRunning = false;

        this.RaisePropertyChanged(nameof(IsRunning));
        this.RaisePropertyChanged(nameof(IsNotRunning));

        isFinished = true;

        this.RaisePropertyChanged(nameof(IsFinished));
        this.RaisePropertyChanged(nameof(IsWaitingForStart));
        this.RaisePropertyChanged(nameof(HasError));
        this.RaisePropertyChanged(nameof(IsFinishedSuccessfully));

        OnFinished(viewModel);
    }

    public void Conclude(MainViewModel viewModel)
    {
        isRunning = false;

        this.RaisePropertyChanged(nameof(IsRunning));
        this.RaisePropertyChanged(nameof(IsNotRunning));

        isFinished = true;

        this.RaisePropertyChanged(nameof(IsFinished));
        this.RaisePropertyChanged(nameof(IsWaitingForStart));
        this.RaisePropertyChanged(nameof(HasError));
        this.RaisePropertyChanged(nameof(IsFinishedSuccessfully));

        OnConcluded(viewModel);
    }

    /// <summary>
    /// Sets only the flag and raises no notification; a running task keeps isRunning true.
    /// </summary>
    public virtual void Terminate()
    {
        isTerminated = true;
    }

    protected virtual void OnStarted(MainViewModel viewModel)
    {
    }

    protected virtual bool CanStartCore(MainViewModel viewModel)
    {
        return false;
    }

    protected virtual void OnFinished(MainViewModel viewModel)
    {
    }

    protected virtual void OnConcluded(MainViewModel viewModel)
    {
    }

    /// <summary>
    /// Passing "" leaves HasError false, the same as ClearError.
    /// </summary>
    public virtual void SetError(string error)
    {
        errorText = error;

        this.RaisePropertyChanged(nameof(Error));
        this.RaisePropertyChanged(nameof(HasError));
    }

    public virtual void ClearError()
    {
        errorText = "";

        this.RaisePropertyChanged(nameof(Error));
        this.RaisePropertyChanged(nameof(HasError));
    }

    public virtual void WriteXml(XmlSaveFile save_file, XmlElement cur_elem)
    {
    }

    public virtual bool ReadXml(XmlLoadFile file, XmlNode elem)
    {
        return false;
    }

    public void AppendWarning(string warning)
    {
        // Raises no Warnings or WarningsLines notification, so bindings see the new text only
        // after another property change.
        warningText = warningText + warning + "\n";
    }

    public bool HasWarning(string warning)
    {
        // Because the text ends with '\n', splitting "a\nb\n" gives "a", "b" and "". Matches are
        // whole lines, so "a" does not match a line "ab".
        string[] lines = warningText.Split('\n', StringSplitOptions.None);

        return lines.Contains(warning);
    }

    public void AddWarningOnce(string warning)
    {
        string[] lines = warningText.Split('\n', StringSplitOptions.None);

        // A warning that itself contains '\n' is split across lines, is never found as one line,
        // and so is appended on every call.
        if (!lines.Contains(warning))
            AppendWarning(warning);
    }

    // Names the RunnableTask callers use (joined from src/Uni.Display.cs).
    public bool TryStart(ActionContext exec) => CanStart(exec);
    /// <summary>
    /// Virtual wrappers: overriding WriteXml or ReadXml also changes these, unless SaveXml or
    /// LoadXml are overridden themselves.
    /// </summary>
    public virtual void SaveXml(XmlSaveFile fs, XmlElement xElem) => WriteXml(fs, xElem);
    public virtual bool LoadXml(XmlLoadFile fs, XmlNode xNode) => ReadXml(fs, xNode);

    // The names the scene loaders give AppendWarning (SceneElement.2 adds one line only when
    // WarningsLines has not moved; IGImages and MjpegImageGenerator the media warnings the import
    // warnings dialog looks for).
    public void AddWarning(string warning) => AppendWarning(warning);
    public void AddToLog(string warning) => AppendWarning(warning);
    public void dvf(string warning) => AppendWarning(warning);
    // A part of a scene that can't be read (its start or end commands) is one line of the
    // warnings the import warnings dialog lists.
    public void AddMajorError(string warning) => AddWarningOnce(warning);

    // The names the task subclasses (ImportWorkspaceTask) give the two texts.
    protected string error { get => errorText; set => errorText = value; }
    /// <summary>
    /// Assigning through these setters changes the texts without raising Error, HasError or
    /// Warnings notifications.
    /// </summary>
    protected string warnings { get => warningText; set => warningText = value; }
}

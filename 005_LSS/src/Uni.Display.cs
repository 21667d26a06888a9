/*
 * Tracks the life of a task whose state is shown through bound properties. Three flags mark
 * running, finished and terminated, and error and warning text build up as strings. Start clears
 * both texts and the flags before calling OnStarted. Stop or Complete ends the run and then calls
 * OnStopped or OnRunWithError, each raising change notifications for the derived properties.
 * TryStart starts nothing: it returns false after Terminate and otherwise returns CanStart, which
 * is false in the base.
 */
using FenbeRa.Xml;
using ReactiveUI;
using System.Linq;
using System.Xml;

public abstract class RunnableTask : ReactiveObject
{
    private bool
        bIsRunning = false,
        bIsFinished = false,
        bIsTerminated = false;

    protected string
        error = "";

    protected string
        warnings = "";

    /// <summary>
    /// Waiting means neither running nor finished. It is true before the first Start and becomes
    /// false once Stop or Complete runs, until the next Start.
    /// </summary>
    public bool IsWaitingForStart => bIsRunning == false && bIsFinished == false;
    public bool IsRunning => bIsRunning;
    public bool IsNotRunning => !bIsRunning;
    public bool IsFinished => bIsFinished;
    public bool IsTerminated => bIsTerminated;
    public bool HasError => error != "";
    public virtual bool IsFinishedSuccessfully => bIsFinished;
    public string Error => error;

    public string Warnings => warnings;

    /// <summary>
    /// Counts newline characters, so text built by appending lines, such as "a\nb\n", gives 2; a
    /// last line without a trailing newline is not counted.
    /// </summary>
    public int ErrorsLines
    {
        get
        {
            return error.Count(c => c == '\n');
        }
    }

    public int WarningsLines
    {
        get
        {
            return warnings.Count(c => c == '\n');
        }
    }

    public object? TestObject
    {
        get
        {
            return null;
        }
    }

    public void Start(ActionContext exec)
    {
        bIsRunning = true;
        bIsTerminated = false;
        bIsFinished = false;
        bIsTerminated = false;
        error = "";
        warnings = "";

        // The derived getters hold no state, so each name is raised explicitly. HasError is
        // included because error was just cleared.
        this.RaisePropertyChanged("IsRunning");
        this.RaisePropertyChanged("IsNotRunning");
        this.RaisePropertyChanged("IsFinished");
        this.RaisePropertyChanged("IsWaitingForStart");
        this.RaisePropertyChanged("HasError");
        this.RaisePropertyChanged("IsFinishedSuccessfully");

        OnStarted(exec);
    }

    public bool TryStart(ActionContext exec)
    {
        if (bIsTerminated)
            return false;
        return CanStart(exec);
    }

    public void Stop(ActionContext exec)
    {
        bIsRunning = false;
        this.RaisePropertyChanged("IsRunning");
        this.RaisePropertyChanged("IsNotRunning");

        bIsFinished = true;

        this.RaisePropertyChanged("IsFinished");
        this.RaisePropertyChanged("IsWaitingForStart");
        this.RaisePropertyChanged("HasError");
        this.RaisePropertyChanged("IsFinishedSuccessfully");

        OnStopped(exec);
    }

    /// <summary>
    /// Ends the run exactly as Stop does, but calls OnRunWithError instead of OnStopped.
    /// </summary>
    public void Complete(ActionContext exec)
    {
        bIsRunning = false;
        this.RaisePropertyChanged("IsRunning");
        this.RaisePropertyChanged("IsNotRunning");

        bIsFinished = true;

        this.RaisePropertyChanged("IsFinished");
        this.RaisePropertyChanged("IsWaitingForStart");
        this.RaisePropertyChanged("HasError");
        this.RaisePropertyChanged("IsFinishedSuccessfully");

        OnRunWithError(exec);
    }

    /// <summary>
    /// Sets the flag only and raises no notification; the flag stays set until the next Start
    /// clears it.
    /// </summary>
    public virtual void Terminate()
    {
        bIsTerminated = true;
    }

    protected virtual void OnStarted(ActionContext exec)
    {
    }

    protected virtual bool CanStart(ActionContext exec)
    {
        return false;
    }

    protected virtual void OnStopped(ActionContext exec)
    {
    }

    protected virtual void OnRunWithError(ActionContext exec)
    {
    }

    public virtual void SetError(string sError)
    {
        this.error = sError;
        this.RaisePropertyChanged("Error");
        this.RaisePropertyChanged("HasError");
    }

    public virtual void ClearError()
    {
        error = "";
        this.RaisePropertyChanged("Error");
        this.RaisePropertyChanged("HasError");
    }

    public virtual void SaveXml(XmlSaveFile fs, XmlElement xElem)
    {
    }

    public virtual bool LoadXml(XmlLoadFile fs, XmlNode xNode)
    {
        return false;
    }

    public void AppendWarning(string warn)
    {
        warnings += warn + "\n";
    }

    public bool HasWarning(string warn)
    {
        // Split leaves an empty last entry after the trailing newline, so "x\ny\n" gives x, y and
        // an empty string. A warn that contains a newline never matches a single line.
        string[] lines = warnings.Split("\n");
        return lines.Contains(warn);
    }

    public void AddWarningOnce(string warn)
    {
        // Keeps the same warning from being added twice, using the same line check as HasWarning.
        string[] lines = warnings.Split("\n");
        if (!lines.Contains(warn))
            AppendWarning(warn);
    }
}

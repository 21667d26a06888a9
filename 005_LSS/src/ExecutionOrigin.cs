/// <summary>
/// Where the command now running comes from (MainViewModel.ExecutionOrigin): nothing
/// (Unknown), a first execution (ExecFwd), an undo (BackwExec) or a redo (FwdExec), as
/// WindowContext sets it around each run; PlayShowAction plays a show once when it is run by the
/// Play button (Activation) or a GPIO input. Nothing saves the numbers: the plain order.
/// </summary>
public enum ExecutionOrigin
{
    Unknown,
    ExecFwd,
    BackwExec,
    FwdExec,
    Activation,
    GPIO,
}

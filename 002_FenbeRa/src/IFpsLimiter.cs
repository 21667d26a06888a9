/// <summary>
/// Holds a render loop to its frame rate: Wait blocks for the given milliseconds in the
/// limiter's own way, and Name says which limiter it is.
/// </summary>
internal interface IFpsLimiter : System.IDisposable
{
    string Name { get; }

    void Wait(double wait_time);
}

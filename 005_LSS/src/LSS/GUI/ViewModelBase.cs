using ReactiveUI;

namespace LSS.GUI
{
    /// <summary>
    /// The base of the windows' view models: a ReactiveObject, so their properties notify the
    /// views bound to them.
    /// </summary>
    public class ViewModelBase : ReactiveObject
    {
    }
}

// Stand-in for MsBox.Avalonia's interfaces (MsBox.Avalonia.Base), written from the program's callers.
using System.Threading.Tasks;
using Avalonia.Controls;

namespace MsBox.Avalonia.Base
{
    /// <summary>A message box ready to be shown; each Show call opens a new window and awaits its answer.</summary>
    public interface IMsBox<T>
    {
        /// <summary>Modal over the desktop's main window where there is one, else a plain window.</summary>
        Task<T> ShowAsync();

        Task<T> ShowWindowDialogAsync(Window owner);
    }

    /// <summary>What the shown box's content offers: answer it from code and close it.</summary>
    public interface IFullApi<T> : IClose
    {
        void SetButtonResult(T result);
    }

    /// <summary>Closes the shown box's window.</summary>
    public interface IClose
    {
        void Close();
    }
}

// Stand-in for NP.Ava.UniDock's FloatingWindow, written from the program's callers: the window a panel
// would float in. The stand-in never floats panels by itself.
using Avalonia.Controls;

namespace NP.Ava.UniDock
{
    public class FloatingWindow : Window
    {
    }
}

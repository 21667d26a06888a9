/*
 * Pairs a SceneLibraryRegistry instance with a ShowElement in one holder with public, mutable
 * fields, which start null unless the two-argument constructor sets them.
 */
namespace LSS.GUI;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;

using ReactiveUI;

using LSS;

using NP.Ava.UniDock;
using NP.Ava.Visuals;
using NP.Ava.Visuals.Behaviors;

public class DataInstanceProperty
{
    public SceneLibraryRegistry DataInstance = null;
    public ShowElement Property = null;

    /// <summary>
    /// Leaves both fields null.
    /// </summary>
    public DataInstanceProperty()
    {

    }

    /// <summary>
    /// Stores both references as given, with no null checks, so either field can still end up null.
    /// </summary>
    public DataInstanceProperty(SceneLibraryRegistry dataInstance, ShowElement property)
    {
        DataInstance = dataInstance;
        Property = property;
    }
}

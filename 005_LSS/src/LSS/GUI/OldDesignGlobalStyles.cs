/*
 * An Avalonia style collection that fills itself at construction by passing itself to LoadXaml.
 */
using System;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;

namespace LSS.GUI;

public partial class OldDesignGlobalStyles : Styles
{
    private static Action<object> StyleConfigurer;

    public OldDesignGlobalStyles()
    {
        LoadXaml(this);
    }
}

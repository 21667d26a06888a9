/*
 * Dock window that builds a MappingUC as its content when constructed and exposes that control,
 * typed, through the UC property.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Mixins;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using NP.Ava.UniDock;
using NP.Utilities;
using Spectra;
namespace LSS.GUI.Mapping;

public class MappingDockWindow : ParentDockWindow
{
    public MappingDockWindow()
    {
      Content = new MappingUC();
    }
    
    public MappingUC UC
    {
        get 
        {
            // Throws InvalidCastException if Content was later replaced by a non-MappingUC; a null
            // Content yields null.
            var result = (MappingUC)Content;
            return result;
        }
    }
}

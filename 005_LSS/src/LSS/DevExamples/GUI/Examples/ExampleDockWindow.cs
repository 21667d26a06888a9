/*
 * Docks an ExampleUC as the window's content and exposes it, cast back to its type, through UC.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;


namespace LSS.DevExamples.GUI.Examples
{ 
    public class ExampleDockWindow: LSS.GUI.ParentDockWindow
    {
        public ExampleDockWindow()
        {
            Content = new ExampleUC();
        }

        public ExampleUC UC => (ExampleUC)Content;   
    }
}

/*
 * Builds two controls for the settings window: an empty dock manager and a text block whose text
 * follows a Title binding; neither factory reads its service provider.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using LSS.GUI.Others;
using System;
using System.Reactive;
using FenbeRa;
using Avalonia.Markup.Xaml;
using Avalonia;
using Avalonia.Data;
using NP.Ava.UniDock;

namespace LSS.GUI.Others
{
    public partial class LSSSPISettingsWindow : LSSWindow
    {
        private static object BuildDockManager(IServiceProvider serviceProvider)
        {
            return new DockManager();
        }

        private static object BuildTitleTextBlock(IServiceProvider serviceProvider)
        {
            var titleTextBlock = new TextBlock();
            // The binding has no source, so it resolves Title against the text block's
            // DataContext.
            titleTextBlock.Bind(TextBlock.TextProperty, new Binding("Title"));
            return titleTextBlock;
        }
    }
}

/*
 * Code-behind for a style collection whose contents are defined in its XAML markup and loaded into
 * each instance when it is constructed.
 */
#pragma warning disable CA1416 // Validate platform compatibility

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Utilities;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using System.ComponentModel.Design;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using NP.Ava.Visuals.Behaviors;
using NpAttachedProperties = NP.Ava.Visuals.Controls.AttachedProperties;
using NpBoolConverters = NP.Ava.Visuals.Converters.BoolConverters;

namespace DALDAREL.GUI
{
    public partial class DockStyles : Styles
    {
        public DockStyles()
        {
            // The markup's styles are added here, so an instance built without this call would not
            // contain them.
            this.InitializeComponent();
        }

        /// <summary>
        /// Fills this instance from the XAML paired with this class, using AvaloniaXamlLoader.Load.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}

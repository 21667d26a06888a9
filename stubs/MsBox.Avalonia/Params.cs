// Stand-in for MsBox.Avalonia's parameter classes (MsBox.Avalonia.Dto), written from the program's callers.
using System.Collections.Generic;
using Avalonia.Controls;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;

namespace MsBox.Avalonia.Dto
{
    /// <summary>What every message box is given: its window's look and its text.</summary>
    public abstract class AbstractMessageBoxParams
    {
        public string ContentTitle { get; set; } = string.Empty;
        public string ContentHeader { get; set; }
        public string ContentMessage { get; set; } = string.Empty;
        public Icon Icon { get; set; } = Icon.None;
        public WindowIcon WindowIcon { get; set; }
        public WindowStartupLocation WindowStartupLocation { get; set; } = WindowStartupLocation.CenterScreen;
        public bool ShowInCenter { get; set; } = true;
        public bool Topmost { get; set; }
        public bool CanResize { get; set; }
        public SizeToContent SizeToContent { get; set; } = SizeToContent.WidthAndHeight;
        public SystemDecorations SystemDecorations { get; set; } = SystemDecorations.Full;
        public double Width { get; set; } = double.NaN;
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        /// <summary>The window that owns the box; when set, ShowAsync opens the box as its dialog.</summary>
        public Window Parent { get; set; }
    }

    /// <summary>A message box with one of the standard button sets; it answers with a ButtonResult.</summary>
    public class MessageBoxStandardParams : AbstractMessageBoxParams
    {
        public ButtonEnum ButtonDefinitions { get; set; } = ButtonEnum.Ok;
    }

    /// <summary>A message box with the caller's own buttons; it answers with the pressed button's Name.</summary>
    public class MessageBoxCustomParams : AbstractMessageBoxParams
    {
        public IEnumerable<ButtonDefinition> ButtonDefinitions { get; set; }
    }
}

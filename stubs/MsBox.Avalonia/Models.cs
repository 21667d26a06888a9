// Stand-in for MsBox.Avalonia's ButtonDefinition (MsBox.Avalonia.Models), written from the program's callers.
namespace MsBox.Avalonia.Models
{
    /// <summary>One button of a custom message box; the box answers with its Name.</summary>
    public class ButtonDefinition
    {
        public ButtonDefinition()
        {
        }

        public ButtonDefinition(string name, bool isDefault = false, bool isCancel = false)
        {
            Name = name;
            IsDefault = isDefault;
            IsCancel = isCancel;
        }

        public string Name { get; set; } = string.Empty;

        /// <summary>Pressed by Enter.</summary>
        public bool IsDefault { get; set; }

        /// <summary>Pressed by Escape.</summary>
        public bool IsCancel { get; set; }

        /// <summary>Shows the button as the primary one.</summary>
        public bool ShowAsPrimary { get; set; }

        /// <summary>A value the caller keeps with the button; the box answers with Name all the same.</summary>
        public object CommandParameter { get; set; }
    }
}

// Stand-in for NP.Ava.UniDock: its controls are named in XAML both with the assembly's own namespace and
// unprefixed, in Avalonia's.
using Avalonia.Metadata;

[assembly: XmlnsDefinition("https://github.com/avaloniaui", "NP.Ava.UniDock")]

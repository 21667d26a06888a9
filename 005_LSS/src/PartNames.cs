// Names the program's files use for classes that stand in another part (FenbeRa, Spectra, the
// stand-ins) under another name. Each line points the lesser name at the class that is built.

global using LSSSlider = FenbeRa.GUIUtils.DALDARELSlider;
global using LSSColorizedSlider = FenbeRa.GUIUtils.DALDARELColorizedSlider;
global using MsBoxCustomParams = MsBox.Avalonia.Dto.MessageBoxCustomParams;
global using MsBoxStandardParams = MsBox.Avalonia.Dto.MessageBoxStandardParams;
global using ColorPicker = FenbeRa.GUIUtils.ColorPicker;

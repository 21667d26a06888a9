/*
 * Lists LED strips and returns one by index; ILedController aliases it.
 */
global using ILedController = ILedStripProvider;
public interface ILedStripProvider
{
	Avalonia.Collections.AvaloniaList<LedStrip> LEDStrips { get; }

	LedStrip GetStrip(int index);
}

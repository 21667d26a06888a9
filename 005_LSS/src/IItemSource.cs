/*
 * Exposes an observable Avalonia list of ColorBalancePreset items.
 */
using Avalonia.Collections;

public interface IItemSource
{
	AvaloniaList<ColorBalancePreset> GetItems();
}

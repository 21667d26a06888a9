/*
 * Defines a stateless channel named and titled "W" in dark gray, also reachable under two global
 * alias names.
 */
global using PlaceholderScene = ListItemView;
global using WhiteChannel = ListItemView;
using Avalonia.Controls;
using Avalonia.Media;
using LSS;
using LSS.Commands;

public sealed class ListItemView : Channel
{
	public override string Name => "W";

	public override string Title => "W";

	public override IBrush ViewColor => Brushes.DarkGray;

	public override Channel CreateCopy()
	{
		return new ListItemView();
	}
}

/*
 * Plugin that can produce an ILedPlugin copy of itself.
 */
using FenbeRa.SystemUtils.Plugins;

public interface ILedPlugin : IPlugin
{
	ILedPlugin Copy();
}

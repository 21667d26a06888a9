namespace FenbeRa.LEDNET3
{
	/// <summary>
	/// A message hidden in the first commit, called on a marker string. It gives a placeholder
	/// made from its own name, not the hidden text.
	/// </summary>
	internal static class HiddenStringExtensions
	{
		public static string dje_zXRHBEJBK(this string marker)
		{
			return nameof(dje_zXRHBEJBK);
		}
	}
}

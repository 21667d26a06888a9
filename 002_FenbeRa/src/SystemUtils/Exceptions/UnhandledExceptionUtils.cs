using System.Text;

namespace FenbeRa.SystemUtils.Exceptions
{
	public static class UnhandledExceptionUtils
	{
		/// <summary>
		/// Uzyta DALDAREL.Util.OtherUtil.EncodeStringForHTML()
		/// <para>
		/// Encoduje jako ciąg zakodowanych i rozkodowanych stringów, które nie mogą zaburzyć kodu HTML (zamienia nieprawidłowe znaki na znaki obsługiwane przez HTML, zmienia nowe linie na '<br>')
		/// </para>
		/// </summary>
		/// <param name="whatToSend"></param>
		/// <returns></returns>
		public static string EncodeStringForHTML(string whatToSend)
		{
			// Zastępuje znak zmiany linii na tzw. BREAK LINE HTML
			whatToSend = whatToSend.Replace("\r", string.Empty);
			// Carriage returns are removed first, so "\r\n" becomes a single break and not two.
			whatToSend = whatToSend.Replace("\n", "<br />");

			// Parsuje wszystkie "\" na "/"
			whatToSend = whatToSend.Replace('\\', '/');

			// Kodowanie pozostałych znaków nieprawidłowych w HTML
			System.Text.StringBuilder encodedString = new StringBuilder();
			for (int i = 0; i < whatToSend.Length; i++)
			{
				// Characters from space up to 255 are copied as they are, including '<', '>' and
				// '&'. Control characters and anything above 255 become numeric references, for
				// example 'Ā' (256) becomes "&#256;".
				if (' ' <= whatToSend[i] && whatToSend[i] <= 255)
				{
					encodedString.Append(whatToSend[i]);
				}
				else
				{
					uint code = whatToSend[i];
					encodedString.Append("&#" + code.ToString("0#") + ";");
				}
			}
			return encodedString.ToString();
		}
	}
}

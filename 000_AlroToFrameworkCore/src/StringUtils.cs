namespace AlroTo.Framework.Core
{
	public static class StringUtils
	{
		/// <summary>
		/// The text between the first open char at or after pos and the close char that follows it;
		/// "" when either is missing.
		/// </summary>
		public static string GetSubString(string text, int pos, char open, char close)
		{
			int inicio = text.IndexOf(open, pos);
			if (inicio < 0)
				return "";
			int fim = text.IndexOf(close, inicio + 1);
			if (fim < 0)
				return "";
			return text.Substring(inicio + 1, fim - inicio - 1);
		}
	}
}

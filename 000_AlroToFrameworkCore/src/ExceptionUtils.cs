using System;
using System.Collections.Generic;

namespace AlroTo.Framework.Core
{
	public static class ExceptionUtils
	{
		/// <summary>
		/// The message of the exception followed by those of its inner exceptions, joined by the
		/// separator.
		/// </summary>
		public static string ResumeException(this Exception e, string separator)
		{
			List<string> mensagens = new List<string>();
			for (Exception atual = e; atual != null; atual = atual.InnerException)
				mensagens.Add(atual.Message);
			return string.Join(separator, mensagens);
		}
	}
}

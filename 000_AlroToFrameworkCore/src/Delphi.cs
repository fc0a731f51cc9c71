using System;
using System.IO;
using System.Text;

namespace AlroTo.Framework.Core
{
	/// <summary>
	/// Routines kept from the Delphi programs this framework works beside.
	/// </summary>
	public static class Delphi
	{
		/// <summary>
		/// Each char goes out as one byte of the same value (Latin-1), as a printer port takes it.
		/// </summary>
		public static void EscreverStringNoArquivo(string path, string text)
		{
			File.WriteAllBytes(path, Encoding.GetEncoding(28591).GetBytes(text));
		}

		/// <summary>
		/// The encoded settings are not read by this build: the plain setting is used instead.
		/// </summary>
		public static string Decodificar(string text, int key)
		{
			throw new NotSupportedException("Configurações codificadas não são lidas aqui: " +
				"remova a chave terminada em '_' e defina a chave simples (o mesmo nome sem o '_').");
		}
	}
}

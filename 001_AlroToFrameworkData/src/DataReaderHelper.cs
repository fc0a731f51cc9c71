using System;
using System.Data;

namespace AlroTo.Framework.Data
{
	/// <summary>
	/// Reads the current row of a reader by column name, whatever its case; a database NULL gives
	/// null.
	/// </summary>
	public class DataReaderHelper
	{
		private readonly IDataReader reader;

		public DataReaderHelper(IDataReader reader)
		{
			this.reader = reader;
		}

		private object Valor(string column)
		{
			for (int i = 0; i < reader.FieldCount; i++)
				if (string.Equals(reader.GetName(i), column, StringComparison.OrdinalIgnoreCase))
					return reader.IsDBNull(i) ? null : reader.GetValue(i);
			throw new IndexOutOfRangeException("Coluna <" + column + "> não encontrada");
		}

		public int? GetInt32(string column)
		{
			object valor = Valor(column);
			return valor == null ? (int?)null : Convert.ToInt32(valor);
		}

		public string GetString(string column)
		{
			object valor = Valor(column);
			return valor == null ? null : Convert.ToString(valor);
		}
	}
}

using System;
using System.Data;

namespace AlroTo.Framework.Data.DAO
{
	public static class Utils
	{
		/// <summary>
		/// What the program was doing last, such as the SQL key in use, so that errors can name it.
		/// </summary>
		public static string Context;

		/// <summary>
		/// Runs the action on an open manager, closed afterwards whatever happens.
		/// </summary>
		public static void DoAction(string connectionString, Action<Manager> action)
		{
			Manager manager = new Manager(connectionString);
			manager.OpenConnection();
			try
			{
				action(manager);
			}
			finally
			{
				manager.CloseConnection();
			}
		}

		/// <summary>
		/// Runs the action in a transaction: committed when it returns, rolled back when it throws,
		/// and the exception rethrown.
		/// </summary>
		public static void DoTransaction(string connectionString, Action<Manager> action)
		{
			Manager manager = new Manager(connectionString);
			manager.BeginTransaction();
			try
			{
				action(manager);
			}
			catch
			{
				manager.RollbackTransaction();
				throw;
			}
			manager.CommitTransaction();
		}

		/// <summary>
		/// Calls the action once a row, then closes the reader.
		/// </summary>
		public static void ReadAll(IDataReader reader, Action<DataReaderHelper> action)
		{
			try
			{
				DataReaderHelper helper = new DataReaderHelper(reader);
				while (reader.Read())
					action(helper);
			}
			finally
			{
				reader.Close();
			}
		}
	}
}

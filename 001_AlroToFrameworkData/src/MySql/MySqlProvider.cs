/*
 * Creates MySQL connections, commands and parameters behind IDatabaseProvider, and echoes each
 * command text and parameter to the debug output.
 */
using AlroTo.Framework.Data;
using System;
using System.Data;

using MySql.Data.MySqlClient;
using System.Diagnostics;


namespace AlroTo.Framework.Data.MySql
{
	public class MySqlProvider : IDatabaseProvider
	{
		public readonly string ConnectionString;
		
		public MySqlProvider(string ConnectionString)
		{
			this.ConnectionString = ConnectionString;
		}
		
		public IDbConnection NewConnection()
		{
			// The connection is returned already open; nothing here keeps or closes it.
			var conn = new MySqlConnection(ConnectionString);
			conn.Open();
			return conn;
		}
		
        public IDbCommand NewCommand(string command, IDbConnection conn, CommandType type)
		{
			// Debug.Write is compiled in only when DEBUG is defined, so release builds log
			// nothing.
			Debug.Write("\nAlroTo.Framework.Data.MySql.MySqlProvider.NewCommand():\n" + command + "\n" );
			// Throws InvalidCastException if the connection is not a MySqlConnection.
			var comm = new MySqlCommand(command, (MySqlConnection)conn);
			comm.CommandType = type;
			return comm;
		}

        public IDataParameter NewParam(string name, object value)
		{
			// Logs the untrimmed name; a null value prints as nothing after the equals sign.
			Debug.WriteLine(name + " = " + value);
			return new MySqlParameter(name.Trim(), value);
		}

        public IDataParameter NewParam(IDbCommand command, string name, object value)
		{
			Debug.WriteLine(name + " = " + value);
			var _param = new MySqlParameter(name.Trim(), value);
			command.Parameters.Add(_param);
			return _param;
		}

		
	}
}

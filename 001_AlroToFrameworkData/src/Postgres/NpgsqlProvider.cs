/*
 * Creates Npgsql connections, commands and parameters for callers that work through
 * IDatabaseProvider.
 */
using AlroTo.Framework.Data;
using System;
using System.Data;

using Npgsql;


namespace AlroTo.Framework.Data.Postgres
{
	public class NpgsqlProvider : IDatabaseProvider
	{
		public readonly string ConnectionString;
		
		public NpgsqlProvider(string ConnectionString)
		{
			this.ConnectionString = ConnectionString;
		}
		
		public IDbConnection NewConnection()
		{
			// The connection is opened before return; the caller is responsible for closing it.
			var conn = new NpgsqlConnection(ConnectionString);
			conn.Open();
			return conn;
		}
		
        public IDbCommand NewCommand(string command, IDbConnection conn, CommandType type)
		{
			// A connection from another provider makes this cast throw.
			var comm = new NpgsqlCommand(command, (NpgsqlConnection)conn);
			comm.CommandType = type;
			return comm;
		}

        public IDataParameter NewParam(string name, object value)
		{
			return new NpgsqlParameter(name.Trim(), value);
		}

        public IDataParameter NewParam(IDbCommand command, string name, object value)
		{
			// The name is trimmed, and the parameter is added to the command even if the caller
			// ignores the return value.
			var _param = new NpgsqlParameter(name.Trim(), value);
			command.Parameters.Add(_param);
			return _param;
		}

		
	}
}

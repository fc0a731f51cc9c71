/*
 * Creates Firebird connections, commands and parameters for code that works through
 * IDatabaseProvider.
 */
using AlroTo.Framework.Data;
using System;
using System.Data;

using FirebirdSql.Data.FirebirdClient;


namespace AlroTo.Framework.Data.Firebird
{
	public class FirebirdProvider : IDatabaseProvider
	{
		public readonly string ConnectionString;
		
		public FirebirdProvider(string ConnectionString)
		{
			this.ConnectionString = ConnectionString;
		}
		
		public IDbConnection NewConnection()
		{
			// The connection is returned already open; nothing here keeps or closes it.
			var conn = new FbConnection(ConnectionString);
			conn.Open();
			return conn;
		}
		
        public IDbCommand NewCommand(string command, IDbConnection conn, CommandType type)
		{
			// The cast throws InvalidCastException if a connection from another provider is
			// passed.
			var comm = new FbCommand(command, (FbConnection)conn);
			comm.CommandType = type;
			return comm;
		}

        public IDataParameter NewParam(string name, object value)
		{
			// Surrounding spaces are trimmed, so " @id " becomes "@id".
			return new FbParameter(name.Trim(), value);
		}

        public IDataParameter NewParam(IDbCommand command, string name, object value)
		{
			var _param = new FbParameter(name.Trim(), value);
			command.Parameters.Add(_param);
			return _param;
		}

		
	}
}

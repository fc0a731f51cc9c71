/*
 * Creates SQL Server connections, commands and parameters through the SqlClient classes for
 * IDatabaseProvider callers.
 */
using System;

using AlroTo.Framework.Core;

using System.Data.SqlClient;
using System.Data;

namespace AlroTo.Framework.Data.SqlServer
{
	public class SqlServerProvider : IDatabaseProvider
	{
        public readonly string ConnectionString;

		public SqlServerProvider(string ConnectionString)
		{
		    this.ConnectionString = ConnectionString;
		}
		
		public IDbConnection NewConnection()
		{
			// The connection is opened before return; the caller must close it.
			var conn = new SqlConnection(ConnectionString);
			conn.Open();
			return conn;
		}
		
        public IDbCommand NewCommand(string command, IDbConnection conn, CommandType type)
		{
			// Throws InvalidCastException unless the connection is a SqlConnection.
			var comm = new SqlCommand(command, (SqlConnection)conn);
			comm.CommandType = type;
			return comm;
		}

        public IDataParameter NewParam(string name, object value)
		{
			// Trims the name, so " @id " becomes "@id"; the value is passed unchanged.
			return new SqlParameter(name.Trim(), value);
		}

        public IDataParameter NewParam(IDbCommand command, string name, object value)
		{
			var _param = new SqlParameter(name.Trim(), value);
			command.Parameters.Add(_param);
			return _param;
		}
	}
}

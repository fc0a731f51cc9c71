/*
 * SQL Server version of the connection manager: the base class gets SqlConnection objects, and the
 * typed getters return its connection, transactional connection and transaction cast to SqlClient
 * types.
 */
using AlroTo.Framework.Data;
using AlroTo.Framework.Data.DAO;
using AlroTo.Framework.Core;

using System.Data.SqlClient;
using System.Data;

namespace AlroTo.Framework.Data.SqlServer
{
    public class SqlServerConnectionManager : BaseConnectionManager
	{
		public SqlServerConnectionManager(string connectionString) : base(connectionString) {}
		
		protected override IDbConnection GetNewConnection(string ConnectionString)
		{
			return new SqlConnection(ConnectionString);
		}

		protected override IDbConnection GetNewTransactionalConnection(string ConnectionString)
		{
			// The connection is opened with a transaction started and saved in the inherited
			// transaction field, unlike the closed one GetNewConnection returns.
			var conn = this.GetNewConnection(ConnectionString);
			conn.Open();
			transaction = conn.BeginTransaction();
			return conn;
		}

		public SqlConnection GetSqlServerConnection()
		{
			// Null when the base property is null or is not a SqlConnection.
			return this.Connection as SqlConnection;
		}

		public SqlConnection GetTransactionalSqlServerConnection()
		{
			return this.TransactionalConnection as SqlConnection;
		}

        public SqlTransaction GetSqlServerTransaction()
		{
			return this.Transaction as SqlTransaction;
		}
	}
}

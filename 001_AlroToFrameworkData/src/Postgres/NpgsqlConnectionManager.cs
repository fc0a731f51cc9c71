/*
 * PostgreSQL version of the connection manager, built on Npgsql: the base class receives
 * NpgsqlConnection objects, and the typed getters cast its connection, transactional connection
 * and transaction.
 */
using Npgsql;

namespace AlroTo.Framework.Data.Postgres
{
	public class NpgsqlConnectionManager : BaseConnectionManager
	{
		public NpgsqlConnectionManager(string connectionString) : base(connectionString) {}
		
		protected override System.Data.IDbConnection GetNewConnection(string ConnectionString)
		{
			return new NpgsqlConnection(ConnectionString);
		}

		protected override System.Data.IDbConnection GetNewTransactionalConnection(string ConnectionString)
		{
			// Opens the connection and begins a transaction kept in the inherited transaction
			// field.
			var conn = this.GetNewConnection(ConnectionString);
			conn.Open();
			transaction = conn.BeginTransaction();
			return conn;
		}

		public NpgsqlConnection GetNpgsqlConnection()
		{
			return this.Connection as NpgsqlConnection;
		}

		public NpgsqlConnection GetTransactionalNpgsqlConnection()
		{
			return this.TransactionalConnection as NpgsqlConnection;
		}

		public NpgsqlTransaction GetNpgsqlTransaction()
		{
			return this.Transaction as NpgsqlTransaction;
		}
    }
}

/*
 * Firebird version of the connection manager: it gives the base class FbConnection objects and
 * exposes the inherited connection, transactional connection and transaction under their Firebird
 * types.
 */
using FirebirdSql.Data.FirebirdClient;

namespace AlroTo.Framework.Data.Firebird
{
	public class FirebirdConnectionManager : BaseConnectionManager
	{
		public FirebirdConnectionManager(string connectionString) : base(connectionString) {}
		
		protected override System.Data.IDbConnection GetNewConnection(string ConnectionString)
		{
			return new FbConnection(ConnectionString);
		}

		protected override System.Data.IDbConnection GetNewTransactionalConnection(string ConnectionString)
		{
			// Unlike GetNewConnection, this opens the connection and starts a transaction, storing
			// it in the inherited transaction field that GetFirebirdTransaction reads.
			var conn = this.GetNewConnection(ConnectionString);
			conn.Open();
			transaction = conn.BeginTransaction();
			return conn;
		}

		/// <summary>
		/// Returns null if the current connection is not an FbConnection.
		/// </summary>
		public FbConnection GetFirebirdConnection()
		{
			return this.Connection as FbConnection;
		}

		public FbConnection GetTransactionalFirebirdConnection()
		{
			return this.TransactionalConnection as FbConnection;
		}

		public FbTransaction GetFirebirdTransaction()
		{
			return this.Transaction as FbTransaction;
		}
	}
}

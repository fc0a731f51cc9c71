/*
 * MySQL version of the connection manager: it hands the base class MySqlConnection objects and
 * returns the inherited connection, transactional connection and transaction as MySQL types.
 */
using AlroTo.Framework.Data;
using AlroTo.Framework.Data.DAO;
using AlroTo.Framework.Core;

using MySql.Data.MySqlClient;

namespace AlroTo.Framework.Data.MySql
{
	public class MySqlConnectionManager : BaseConnectionManager
	{
		public MySqlConnectionManager(string connectionString) : base(connectionString) {}
		
		protected override System.Data.IDbConnection GetNewConnection(string ConnectionString)
		{
			return new MySqlConnection(ConnectionString);
		}

		protected override System.Data.IDbConnection GetNewTransactionalConnection(string ConnectionString)
		{
			// The connection is opened and given a transaction stored in the inherited transaction
			// field; the plain GetNewConnection result stays closed.
			var conn = this.GetNewConnection(ConnectionString);
			conn.Open();
			transaction = conn.BeginTransaction();
			return conn;
		}

		public MySqlConnection GetMySqlConnection()
		{
			// The as cast yields null when the base property is null or holds another type.
			return this.Connection as MySqlConnection;
		}

		public MySqlConnection GetTransactionalMySqlConnection()
		{
			return this.TransactionalConnection as MySqlConnection;
		}

		public MySqlTransaction GetMySqlTransaction()
		{
			return this.Transaction as MySqlTransaction;
		}
    }
}

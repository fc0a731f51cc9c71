using System.Data;

namespace AlroTo.Framework.Data
{
	/// <summary>
	/// Holds one plain connection and one transactional connection for a connection string; each
	/// is made on first use and kept. The subclass opens the transactional one and begins its
	/// transaction, setting the transaction field.
	/// </summary>
	public abstract class BaseConnectionManager
	{
		private readonly string connectionString;
		private IDbConnection connection;
		private IDbConnection transactionalConnection;
		protected IDbTransaction transaction;

		public BaseConnectionManager(string connectionString)
		{
			this.connectionString = connectionString;
		}

		protected abstract IDbConnection GetNewConnection(string ConnectionString);

		protected abstract IDbConnection GetNewTransactionalConnection(string ConnectionString);

		/// <summary>
		/// Not opened here.
		/// </summary>
		public IDbConnection Connection
		{
			get { return connection ?? (connection = GetNewConnection(connectionString)); }
		}

		public IDbConnection TransactionalConnection
		{
			get { return transactionalConnection ?? (transactionalConnection = GetNewTransactionalConnection(connectionString)); }
		}

		public IDbTransaction Transaction
		{
			get { return transaction; }
		}
	}
}

using System;
using System.Data;
using AlroTo.Framework.Core;
using AlroTo.Framework.Data.Firebird;
using AlroTo.Framework.Data.MySql;
using AlroTo.Framework.Data.Postgres;
using AlroTo.Framework.Data.SqlServer;

namespace AlroTo.Framework.Data.DAO
{
	/// <summary>
	/// Runs commands on one database through the provider that the DatabaseProvider setting names:
	/// MySql (also when unset), Postgres, Firebird or SqlServer. Opening nests: the connection is
	/// closed by the CloseConnection that matches the first OpenConnection, so an open manager can
	/// be handed to code that opens and closes it again. A transaction runs on the transactional
	/// connection of a new connection manager, and the commands made meanwhile are enlisted in it.
	/// </summary>
	public class Manager : IManager
	{
		private readonly IDatabaseProvider provider;
		private readonly Func<BaseConnectionManager> newConnectionManager;
		private IDbConnection connection;
		private int aberturas;
		private BaseConnectionManager transacao;
		private AlroToPrincipal principal;
		private string lastExecutedCommand = "";

		public Manager(string connectionString)
		{
			string nome = Settings.GetString("DatabaseProvider");
			switch (nome)
			{
				case "":
				case "MySql":
					provider = new MySqlProvider(connectionString);
					newConnectionManager = () => new MySqlConnectionManager(connectionString);
					break;
				case "Postgres":
					provider = new NpgsqlProvider(connectionString);
					newConnectionManager = () => new NpgsqlConnectionManager(connectionString);
					break;
				case "Firebird":
					provider = new FirebirdProvider(connectionString);
					newConnectionManager = () => new FirebirdConnectionManager(connectionString);
					break;
				case "SqlServer":
					provider = new SqlServerProvider(connectionString);
					newConnectionManager = () => new SqlServerConnectionManager(connectionString);
					break;
				default:
					throw new DaoException("DatabaseProvider <" + nome + "> não reconhecido. Use MySql, Postgres, Firebird ou SqlServer.", null);
			}
		}

		public void OpenConnection()
		{
			if (aberturas++ == 0)
				connection = provider.NewConnection();
		}

		public void CloseConnection()
		{
			if (aberturas > 0 && --aberturas == 0)
			{
				connection.Close();
				connection = null;
			}
		}

		public bool ConnectionIsOpen()
		{
			return connection != null || transacao != null;
		}

		public void BeginTransaction()
		{
			BaseConnectionManager novo = newConnectionManager();
			// Reading TransactionalConnection opens it and begins its transaction.
			IDbConnection aberta = novo.TransactionalConnection;
			transacao = novo;
		}

		public void CommitTransaction()
		{
			EncerrarTransacao(true);
		}

		public void RollbackTransaction()
		{
			EncerrarTransacao(false);
		}

		private void EncerrarTransacao(bool commit)
		{
			try
			{
				if (commit)
					transacao.Transaction.Commit();
				else
					transacao.Transaction.Rollback();
			}
			finally
			{
				transacao.TransactionalConnection.Close();
				transacao = null;
			}
		}

		public IDbCommand NewCommand(string sql, CommandType type)
		{
			lastExecutedCommand = sql;
			if (transacao == null)
				return provider.NewCommand(sql, connection, type);
			IDbCommand command = provider.NewCommand(sql, transacao.TransactionalConnection, type);
			command.Transaction = transacao.Transaction;
			return command;
		}

		public IDataParameter NewParam(IDbCommand command, string name, object value)
		{
			return provider.NewParam(command, name, value);
		}

		public AlroToPrincipal Principal
		{
			get { return principal; }
		}

		public void SetPrincipal(AlroToPrincipal principal)
		{
			this.principal = principal;
		}

		/// <summary>
		/// The manager's commands then act on behalf of the other manager's user.
		/// </summary>
		public void setManager(IManager manager)
		{
			SetPrincipal(manager.Principal);
		}

		public string GetLastExecutedCommand()
		{
			return lastExecutedCommand;
		}

		public void ClearLastExecutedCommand()
		{
			lastExecutedCommand = "";
		}
	}
}

/*
 * Runs the MySQL, PostgreSQL and Firebird providers against real servers named in the settings.
 * Each provider must open a connection and run a command whose parameter name comes padded with
 * spaces. Through a connection manager, each must also commit one insert and roll back another.
 * SQL Server is checked only for the objects it builds, with no server involved. Executar is the
 * shared path: provider command, optional transaction, one parameter, scalar result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using AlroTo.Framework.Core;
using AlroTo.Framework.Data;
using AlroTo.Framework.Data.Firebird;
using AlroTo.Framework.Data.MySql;
using AlroTo.Framework.Data.Postgres;
using AlroTo.Framework.Data.SqlServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlroTo.Framework.Tests
{
    public class ProvidersTests
    {
        /// <summary>
        /// Any name other than MySql or Postgres falls through to Firebird in the two factories
        /// below, so a new entry here needs a branch there too.
        /// </summary>
        public static TheoryData<string> Bancos = new TheoryData<string> { "MySql", "Postgres", "Firebird" };

        private static IDatabaseProvider Provider(string banco)
        {
            string conexao = Settings.GetString(banco + "Connection");
            if (banco == "MySql") return new MySqlProvider(conexao);
            if (banco == "Postgres") return new NpgsqlProvider(conexao);
            return new FirebirdProvider(conexao);
        }

        private static BaseConnectionManager Gerenciador(string banco)
        {
            string conexao = Settings.GetString(banco + "Connection");
            if (banco == "MySql") return new MySqlConnectionManager(conexao);
            if (banco == "Postgres") return new NpgsqlConnectionManager(conexao);
            return new FirebirdConnectionManager(conexao);
        }

        private static object Executar(IDatabaseProvider provider, IDbConnection conn, IDbTransaction transacao, string sql, object valor)
        {
            IDbCommand cmd = provider.NewCommand(sql, conn, CommandType.Text);
            cmd.Transaction = transacao;
            // The name is padded on purpose; the SQL says @valor, so the command runs only if the
            // provider trims the name.
            provider.NewParam(cmd, " valor ", valor);
            return cmd.ExecuteScalar();
        }

        [Theory, MemberData(nameof(Bancos))]
        public void ProviderOpensAndRunsACommandWithATrimmedParameter(string banco)
        {
            IDatabaseProvider provider = Provider(banco);
            using (IDbConnection conn = provider.NewConnection())
            {
                // Firebird needs a FROM clause, for which rdb$database serves as its one-row
                // system table, and it needs a cast to give the parameter a type.
                string sql = banco == "Firebird" ? "select cast(@valor as integer) from rdb$database" : "select @valor";
                Assert.Equal(42, Convert.ToInt32(Executar(provider, conn, null, sql, 42)));
            }
        }

        [Theory, MemberData(nameof(Bancos))]
        public void TransactionalConnectionCommitsOrRollsBack(string banco)
        {
            IDatabaseProvider provider = Provider(banco);
            // Firebird has no create table if not exists, so an execute block looks the table up
            // in rdb$relations, where the unquoted name is stored in upper case, and creates it
            // through execute statement.
            string ddl = banco == "Firebird"
                ? "execute block as begin if (not exists(select 1 from rdb$relations where rdb$relation_name = 'FRAMEWORK_TESTE')) then " +
                  "execute statement 'create table framework_teste (valor varchar(40))'; end"
                : "create table if not exists framework_teste (valor varchar(40))";
            string mantido = Guid.NewGuid().ToString(), desfeito = Guid.NewGuid().ToString();
            using (IDbConnection conn = provider.NewConnection())
            {
                provider.NewCommand(ddl, conn, CommandType.Text).ExecuteNonQuery();
                foreach (string valor in new[] { mantido, desfeito })
                {
                    // A fresh manager is built for each value, and the test expects its
                    // transactional connection already open with a transaction begun.
                    BaseConnectionManager gerenciador = Gerenciador(banco);
                    Assert.Equal(ConnectionState.Open, gerenciador.TransactionalConnection.State);
                    Executar(provider, gerenciador.TransactionalConnection, gerenciador.Transaction,
                        "insert into framework_teste (valor) values (@valor)", valor);
                    if (valor == mantido) gerenciador.Transaction.Commit(); else gerenciador.Transaction.Rollback();
                    // Closing releases the connection, so the count below, on the plain
                    // connection, sees only committed data.
                    gerenciador.TransactionalConnection.Close();
                }
                string contar = "select count(*) from framework_teste where valor = @valor";
                // Only the committed GUID is found: 1 for the kept value and 0 for the rolled back
                // one.
                Assert.Equal(1, Convert.ToInt32(Executar(provider, conn, null, contar, mantido)));
                Assert.Equal(0, Convert.ToInt32(Executar(provider, conn, null, contar, desfeito)));
            }
        }

        [Fact]
        public void SqlServerBuildsItsCommandAndTrimmedParameterWithoutAServer()
        {
            // The connection string points at no running server, and the connection is never
            // opened.
            SqlServerProvider provider = new SqlServerProvider("Server=localhost;Database=backend");
            IDbCommand cmd = provider.NewCommand("select @valor", new SqlConnection(provider.ConnectionString), CommandType.Text);
            IDataParameter param = provider.NewParam(cmd, " valor ", 42);
            Assert.IsType<SqlCommand>(cmd);
            Assert.Equal("valor", param.ParameterName);
            Assert.Same(param, Assert.Single(cmd.Parameters));
            // SqlClient refuses to execute on a closed connection with InvalidOperationException,
            // which shows the command and parameter were built without a server.
            Assert.Throws<InvalidOperationException>(() => cmd.ExecuteScalar());
        }
    }
}

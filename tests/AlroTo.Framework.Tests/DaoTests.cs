/*
 * Checks against a live PostgreSQL database that Manager builds Npgsql commands and that nested
 * OpenConnection and CloseConnection calls leave the outer connection usable. It also checks that
 * DoTransaction commits or rolls back and rethrows, and that ReadAll maps database nulls and
 * closes the reader. Finally it checks that SQLs resolves keys and fails when its XML file is
 * missing or malformed. Tests that insert use fresh GUIDs, so rows left by earlier runs never
 * match.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using AlroTo.Framework.Core;
using AlroTo.Framework.Data.DAO;
using Npgsql;
using Xunit;

namespace AlroTo.Framework.Tests
{
    /// <summary>
    /// Manager, Utils and SQLs on PostgreSQL, the provider that App.config names.
    /// </summary>
    public class DaoTests
    {
        private static readonly string Postgres = Settings.GetString("PostgresConnection");

        private static int Contar(Manager m, string valor)
        {
            IDbCommand cmd = m.NewCommand("select count(*) from framework_teste where valor = @valor", CommandType.Text);
            m.NewParam(cmd, "valor", valor);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        private static void Inserir(Manager m, string valor)
        {
            IDbCommand cmd = m.NewCommand("insert into framework_teste (valor) values (@valor)", CommandType.Text);
            m.NewParam(cmd, "valor", valor);
            cmd.ExecuteNonQuery();
        }

        [Fact]
        public void ManagerUsesTheProviderNamedByDatabaseProviderAndNestsOpenAndClose()
        {
            Utils.DoAction(Postgres, m =>
            {
                Assert.IsType<NpgsqlCommand>(m.NewCommand("select 1", CommandType.Text));
                // A logger opens and closes the manager it is handed; its caller goes on using it.
                m.OpenConnection();
                m.CloseConnection();
                // This query runs only if the inner CloseConnection left the connection open for
                // the enclosing DoAction.
                Assert.Equal(1, Convert.ToInt32(m.NewCommand("select 1", CommandType.Text).ExecuteScalar()));
            });
        }

        [Fact]
        public void DoTransactionCommitsOrRollsBackAndRethrows()
        {
            string mantido = Guid.NewGuid().ToString(), desfeito = Guid.NewGuid().ToString();
            // The table is created in its own action first, because the transactional inserts
            // below need it to exist.
            Utils.DoAction(Postgres, m => m.NewCommand("create table if not exists framework_teste (valor varchar(40))", CommandType.Text).ExecuteNonQuery());
            Utils.DoTransaction(Postgres, m => Inserir(m, mantido));
            // The throw must reach the caller as the same exception type, after the insert made in
            // that transaction is undone.
            Assert.Throws<InvalidOperationException>(() => Utils.DoTransaction(Postgres, m =>
            {
                Inserir(m, desfeito);
                throw new InvalidOperationException("falhou");
            }));
            Utils.DoAction(Postgres, m =>
            {
                Assert.Equal(1, Contar(m, mantido));
                Assert.Equal(0, Contar(m, desfeito));
            });
        }

        [Fact]
        public void ReadAllGivesNullForDatabaseNullWhateverTheColumnCaseAndClosesTheReader()
        {
            Utils.DoAction(Postgres, m =>
            {
                // Row one is (null, 'x') and row two is (7, null). The reads ask for CODIGO and
                // nome in the other case, so lookups must ignore case: row one gives an empty
                // number then x, and row two gives 7 then null.
                IDataReader reader = m.NewCommand("select null::integer as codigo, 'x' as \"Nome\" union all select 7, null", CommandType.Text).ExecuteReader();
                List<string> linhas = new List<string>();
                Utils.ReadAll(reader, r => linhas.Add(r.GetInt32("CODIGO") + "/" + (r.GetString("nome") ?? "null")));
                Assert.Equal(new[] { "/x", "7/null" }, linhas);
                Assert.True(reader.IsClosed);
            });
        }

        [Fact]
        public void SqlsGivesTheProviderEntryOverTheDefaultAndRefusesAnUnknownKey()
        {
            // Reset drops whatever SQLs cached, so the lookup reads the file again.
            SQLs.Reset();
            // versao has a Postgres entry that wins over the default, while somente_default exists
            // only as a default.
            Assert.Equal("select 'Postgres'", SQLs.Get("versao"));
            Assert.Equal("select 1", SQLs.Get("somente_default"));
            Assert.Contains("inexistente", Assert.Throws<Exception>(() => SQLs.Get("inexistente")).Message);
        }

        [Fact]
        public void SqlsFailsWithoutItsFileOrWithABadOne()
        {
            string arquivo = Path.Combine(Path.GetDirectoryName(typeof(SQLs).Assembly.Location), "SQLs.xml");
            // The real file is set aside so the test can remove it and then replace it with broken
            // XML.
            File.Move(arquivo, arquivo + ".original");
            try
            {
                SQLs.Reset();
                Assert.Contains("SQLFile", Assert.Throws<Exception>(() => SQLs.Get("versao")).Message);
                // An unclosed root element makes the file unparsable, and the XmlException must
                // come wrapped in a DaoException.
                File.WriteAllText(arquivo, "<sqls>");
                SQLs.Reset();
                Assert.IsType<System.Xml.XmlException>(Assert.Throws<DaoException>(() => SQLs.Get("versao")).InnerException);
            }
            finally
            {
                // File.Delete does not throw when the file is absent, so the restore also works if
                // the failure happened before the broken file was written; the final Reset keeps
                // later tests from seeing cached state.
                File.Delete(arquivo);
                File.Move(arquivo + ".original", arquivo);
                SQLs.Reset();
            }
        }
    }
}

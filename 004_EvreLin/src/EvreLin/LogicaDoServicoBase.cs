/*
 * Holds a service's per-connection logic: it builds the local and global connection strings, reads
 * per-engine settings from the Engines table, keeps the last processed code and pinger timestamps,
 * and wraps database named locks. PrepararConexoes has to run first, since most other methods read
 * LocalConnection or MainConnection. Connection strings come from settings, either encoded under
 * the key name plus an underscore or plain under the key name. When both are empty they fall back
 * to decoded fields of dados.mdb, whose folder comes from terminal.mdb. Subclasses put their work
 * in Executar, which ServiceInstance calls while holding the engine lock.
 */
using System;
using System.Linq;
using System.Text;
using AlroTo.Framework.Data.DAO;
using System.Data;
using System.Data.OleDb;
using AlroTo.Framework.Core;
using System.IO;
using AlroTo.Framework.Data;

namespace EvreLin
{
    public partial class LogicaDoServicoBase
    {
        protected ServiceInstance servico;
        public string LocalConnectionKeyName;
        public string GlobalConnectionKeyName;
        public string LocalConnection;
        public string GlobalConnection;
        /// <summary>
        /// Connection used for engine settings, last code, pinger updates and the work cycle;
        /// chosen by PrepararConexoes from IsMainConnectionGlobal.
        /// </summary>
        public string MainConnection;
        /// <summary>
        /// Progress record id; AvancarProgresso and FinalizarProgresso do nothing unless it is
        /// above zero.
        /// </summary>
        public int CodigoDeProgresso;
        public bool LogarSQLs;
        public bool GlobalPing;
        public bool LocalPing;
        public string UltimoErro;
        public string ServiceName;
        /// <summary>
        /// Set from the Engines row by Obter_DadosDaEngine and used to name the database lock
        /// lock_&lt;value&gt;, so the lock methods rely on that read having found a row; until then
        /// it is null.
        /// </summary>
        public string identificacao_engine;

        /// <summary>
        /// Caches for identificacaoLocal and ObterCodigoLojaGlobal, filled on first use and then
        /// reused by this instance.
        /// </summary>
        protected string Identificacao = null;
        private string IdentificacaoGlobal = null;
        /// <summary>
        /// Written as codigoLogTransacao on every log row Logger writes for this instance; starts
        /// at -1.
        /// </summary>
        public int CodigoDaTransacao = -1;
        public bool IsMainConnectionGlobal = true;

        /// <summary>
        /// LocalConnectionKeyName and GlobalConnectionKeyName must be set before this runs, because
        /// both lookups build their setting names from them.
        /// </summary>
        public void PrepararConexoes()
        {
            LocalConnection = ObterLocalConnection();
            GlobalConnection = ObterGlobalConnection();
            ConfigVars.DefaultConnectionString = LocalConnection;
            if (IsMainConnectionGlobal)
                MainConnection = GlobalConnection;
            else
                MainConnection = LocalConnection;
        }

        public System.Data.DataTable ObterTerminalMDB()
        {
            // An empty CurrentPath setting falls back to the directory taken from the process
            // command line.
            string path = Settings.GetString("CurrentPath", "");
            if (path == "")
                path = System.IO.Path.GetDirectoryName(System.Environment.CommandLine);
            path += "\\";

            // Expects terminal.mdb in that directory, opened through the Jet OLE DB provider.
            string conn = "Provider=Microsoft.Jet.OLEDB.4.0; Jet OLEDB:Database Password=<MDB_PASSWORD>; Data Source=" + path + "terminal.mdb";
            string sql = "select * from ConfiguradorTerminal";

            OleDbConnection mdb = new OleDbConnection(conn);
            mdb.Open();
            try
            {
                OleDbCommand aCommand = new OleDbCommand(sql, mdb);
                System.Data.DataTable res = new System.Data.DataTable();
                // The rows are fully loaded before the finally closes the connection, so the
                // returned table stays usable afterwards.
                res.Load(aCommand.ExecuteReader());
                return res;
            }
            finally
            {
                mdb.Close();
            }
        }

        /// <summary>
        /// Only the first row of the terminal configuration is used, and an empty table makes
        /// Rows[0] throw; a repositorio of "0" selects the IS_Automacao data folder under
        /// caminhoservidor, any other value the SoftPleno folder.
        /// </summary>
        private string ObterCaminhoDadosMDB()
        {
            System.Data.DataTable tb = ObterTerminalMDB();
            if (tb.Rows[0]["repositorio"].ToString() == "0")
                return tb.Rows[0]["caminhoservidor"].ToString() + "\\Projetos\\IS_Automacao\\Dados\\";
            else
                return tb.Rows[0]["caminhoservidor"].ToString() + "\\Projetos\\AlroTo\\Desk\\SoftPleno\\Dados\\";
        }

        /// <summary>
        /// Reads the configurador table from dados.mdb in the folder chosen by
        /// ObterCaminhoDadosMDB; each call opens terminal.mdb and dados.mdb again.
        /// </summary>
        public System.Data.DataTable ObterDadosMDB()
        {
            string path = ObterCaminhoDadosMDB();

            string conn = "Provider=Microsoft.Jet.OLEDB.4.0; Jet OLEDB:Database Password=<MDB_PASSWORD>; Data Source=" + path + "dados.mdb";
            string sql = "select * from configurador";

            OleDbConnection mdb = new OleDbConnection(conn);
            mdb.Open();
            try
            {
                OleDbCommand aCommand = new OleDbCommand(sql, mdb);
                System.Data.DataTable res = new System.Data.DataTable();
                res.Load(aCommand.ExecuteReader());
                return res;
            }
            finally
            {
                mdb.Close();
            }
        }

        /// <summary>
        /// Decodes a stored value with the framework's Delphi routine and a fixed numeric key; used
        /// both for the encoded setting and for each mdb field.
        /// </summary>
        private string Decodificar(string aStr)
        {
            return AlroTo.Framework.Core.Delphi.Decodificar(aStr, 9635);
        }

        /// <summary>
        /// Lookup order: the encoded setting named LocalConnectionKeyName plus "_" (decoded after
        /// prefixing "&amp;"), then the plain setting LocalConnectionKeyName, then the ip, login,
        /// senha, NomeBDMySQL and porta fields of dados.mdb. With key name LocalConnection_1, the
        /// settings LocalConnection_1_ and LocalConnection_1 are tried in that order.
        /// </summary>
        private string ObterLocalConnection()
        {
            string res = Settings.GetString(LocalConnectionKeyName + '_');
            if (res != "")
                res = Decodificar("&" + res);
            else
                res = Settings.GetString(LocalConnectionKeyName);

            if (res == "")
            {
                System.Data.DataTable t = ObterDadosMDB();
                res = "server=" + Decodificar(t.Rows[0]["ip"].ToString()) +
                     "; user id=" + Decodificar(t.Rows[0]["login"].ToString()) +
                     "; password=" + Decodificar(t.Rows[0]["senha"].ToString()) +
                     "; database=" + Decodificar(t.Rows[0]["NomeBDMySQL"].ToString()) +
                     "; port=" + Decodificar(t.Rows[0]["porta"].ToString());
            }
            return res;
        }

        /// <summary>
        /// Same lookup as ObterLocalConnection, using GlobalConnectionKeyName; the mdb fallback
        /// reads isip, isuser, ispassword and isport, but the same NomeBDMySQL database name.
        /// </summary>
        private string ObterGlobalConnection()
        {
            string res = Settings.GetString(GlobalConnectionKeyName + '_');
            if (res != "")
                res = Decodificar("&" + res);
            else
                res = Settings.GetString(GlobalConnectionKeyName);

            if (res == "")
            {
                System.Data.DataTable t = ObterDadosMDB();
                res = "server=" + Decodificar(t.Rows[0]["isip"].ToString()) +
             "; user id=" + Decodificar(t.Rows[0]["isuser"].ToString()) +
             "; password=" + Decodificar(t.Rows[0]["ispassword"].ToString()) +
             "; database=" + Decodificar(t.Rows[0]["NomeBDMySQL"].ToString()) +
             "; port=" + Decodificar(t.Rows[0]["isport"].ToString());
            }
            return res;
        }

        /// <summary>
        /// Queries once and caches the result; a null result is not kept, so the next call queries
        /// again.
        /// </summary>
        private string identificacaoLocal()
        {
            if (Identificacao == null)
                Identificacao = ObterGuidIdentificadorLocal();
            return Identificacao;
        }

        /// <summary>
        /// Runs two queries on the local connection: the IDENTIFICACAO_LOJA entry of appconfigs
        /// gives the store code, which then selects that store's codigoglobal from lojas.
        /// </summary>
        private string ObterGuidIdentificadorLocal()
        {
            string res = "";
            Utils.DoAction(LocalConnection, delegate(Manager localmanager) {
                IDbCommand command = localmanager.NewCommand("select valor from appconfigs where nome = @nome", CommandType.Text);
                localmanager.NewParam(command, "nome", "IDENTIFICACAO_LOJA");
                // A missing row comes through the string cast as null.
                string codigoloja = (string)command.ExecuteScalar();

                command = localmanager.NewCommand("select codigoglobal from lojas where codigo = @codigoloja", CommandType.Text);
                localmanager.NewParam(command, "codigoloja", codigoloja);

                res = (string)command.ExecuteScalar();
            });

            return res;
        }

        /// <summary>
        /// Caches the first answer for the instance's lifetime, so later calls return it whatever
        /// aGuid they pass. When no store has that codigoglobal, ExecuteScalar gives null and an
        /// ApplicationException naming the GUID is thrown.
        /// </summary>
        public string ObterCodigoLojaGlobal(Manager globalManager, string aGuid)
        {
            if (IdentificacaoGlobal == null)
            {
                IDbCommand command = globalManager.NewCommand("select codigo from lojas where codigoglobal = @codigoglobal", CommandType.Text);
                globalManager.NewParam(command, "codigoglobal", aGuid);
                object res = command.ExecuteScalar();
                if (res == null)
                    throw new ApplicationException("GUID <" + aGuid + "> não encontrado na tabela lojas");
                IdentificacaoGlobal = res.ToString();
            }
            return IdentificacaoGlobal;
        }

        /// <summary>
        /// Not cached: each call queries appconfigs again for IDENTIFICACAO_LOJA.
        /// </summary>
        public string ObterCodigoLojaLocal(Manager localManager)
        {
            IDbCommand command = localManager.NewCommand("select valor from appconfigs where nome = @nome", CommandType.Text);
            localManager.NewParam(command, "nome", "IDENTIFICACAO_LOJA");
            return (string)command.ExecuteScalar();
        }

        /// <summary>
        /// Reads the Engines row matching the serviceID setting and codigoloja. Without a row the
        /// defaults apply: sleep 1000 ms, SQL logging off, inactive, both pings on, and
        /// identificacao_engine left unchanged. Each flag column counts as true only when its value
        /// is the character 'S'.
        /// </summary>
        public void Obter_DadosDaEngine(Manager manager, out int sleep, out bool logarSQLs, out bool ativo, out bool lPing, out bool gPing, string codigoloja)
        {
            int _retorno_sleep = 1000;
            bool _retorno_logarSQLs = false;
            bool _retorno_ativo = false;
            bool _retorno_lPing = true;
            bool _retorno_gPing = true;

            IDbCommand command = manager.NewCommand("select sleep, LogarSQLs, ativo, localping, globalPing,identificacao from Engines where identificacao = @identificacao and codigoloja = @codigoloja", CommandType.Text);
            manager.NewParam(command, "identificacao", Settings.GetString("serviceID", ""));
            manager.NewParam(command, "codigoloja", codigoloja);
            IDataReader cursor = command.ExecuteReader();
            try
            {
                if (cursor.Read())
                {
                    _retorno_sleep = cursor.GetInt32(0);
                    _retorno_logarSQLs = cursor.GetChar(1) == 'S';
                    _retorno_ativo = cursor.GetChar(2) == 'S';
                    _retorno_lPing = cursor.GetChar(3) == 'S';
                    _retorno_gPing = cursor.GetChar(4) == 'S';
                    identificacao_engine = cursor.GetString(5);
                }
            }
            finally
            {
                cursor.Close();
            }

            sleep = _retorno_sleep;
            logarSQLs = _retorno_logarSQLs;
            ativo = _retorno_ativo;
            gPing = _retorno_gPing;
            lPing = _retorno_lPing;
        }

        /// <summary>
        /// Reads ULTIMO_CODIGO for this engine and the local store code on MainConnection, inside
        /// Utils.DoAction.
        /// </summary>
        protected int ObterUltimoCodigoAcessado()
        {
            int codigo = 0;
            Utils.DoAction(MainConnection, delegate(Manager manager) {
                IDbCommand command = manager.NewCommand("select ULTIMO_CODIGO from engines where identificacao = @identificacao and codigoloja = @codigoloja", CommandType.Text);
                manager.NewParam(command, "identificacao", Settings.GetString("serviceID", ""));
                manager.NewParam(command, "codigoloja", ObterCodigoLojaLocal(manager));
                // A missing row or a NULL ULTIMO_CODIGO gives 0 rather than an exception.
                object ultimo = command.ExecuteScalar();
                codigo = Convert.IsDBNull(ultimo) ? 0 : Convert.ToInt32(ultimo ?? 0);
            });
            return codigo;
        }

        /// <summary>
        /// Writes codigo as ultimo_codigo and stamps data_ultimo_recebimento with the database
        /// time; with no matching Engines row the update changes nothing and raises no error.
        /// </summary>
        public void SalvarUltimoCodigoAcessado(int codigo)
        {
            Utils.DoAction(MainConnection, delegate(Manager manager) {
                string loja = ObterCodigoLojaLocal(manager);
                string _identificacao = Settings.GetString("serviceID", "");
                IDbCommand command = manager.NewCommand(@"update Engines set ultimo_codigo = @UltimoCodigo,data_ultimo_recebimento = now() where identificacao = @identificacao and codigoloja = @codigoloja", CommandType.Text);
                manager.NewParam(command, "ultimocodigo", codigo);
                manager.NewParam(command, "identificacao", _identificacao);
                manager.NewParam(command, "codigoloja", loja);
                command.ExecuteNonQuery();
            });
        }

        /// <summary>
        /// Stamps pinger.data_inicio for this engine and store; Ping_Final stamps data_fim the same
        /// way.
        /// </summary>
        public void Ping_Inicial()
        {
            Utils.DoAction(MainConnection, delegate(Manager manager) {
                string loja = ObterCodigoLojaLocal(manager);
                string _identificacao = Settings.GetString("serviceID", "");
                IDbCommand command = manager.NewCommand(@"update pinger set data_inicio = now() where identificacao = @identificacao and codigoloja = @codigoloja", CommandType.Text);
                manager.NewParam(command, "identificacao", _identificacao);
                manager.NewParam(command, "codigoloja", loja);
                command.ExecuteNonQuery();
            });
        }

        public void Ping_Final()
        {
            Utils.DoAction(MainConnection, delegate(Manager manager) {
                string loja = ObterCodigoLojaLocal(manager);
                string _identificacao = Settings.GetString("serviceID", "");
                IDbCommand command = manager.NewCommand(@"update pinger set data_fim = now() where identificacao = @identificacao and codigoloja = @codigoloja", CommandType.Text);
                manager.NewParam(command, "identificacao", _identificacao);
                manager.NewParam(command, "codigoloja", loja);
                command.ExecuteNonQuery();
            });
        }

        /// <summary>
        /// Takes the store code and manager from the caller, unlike the Ping_ methods, which run
        /// their own Utils.DoAction on MainConnection.
        /// </summary>
        private void SalvarUltimoEnvioDados(Manager manager, string codigoloja)
        {
            string _identificacao = Settings.GetString("serviceID", "");
            IDbCommand command = manager.NewCommand(@"update pinger set data_ultimo_envio = now() where identificacao = @identificacao and codigoloja = @codigoloja", CommandType.Text);
            manager.NewParam(command, "identificacao", _identificacao);
            manager.NewParam(command, "codigoloja", codigoloja);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Steps the progress record by one through IS_PROGRESS_STEP_BY; any error is swallowed, so
        /// reporting progress cannot interrupt the work.
        /// </summary>
        private void AvancarProgresso(Manager manager)
        {
            if (CodigoDeProgresso > 0)
            {
                try
                {
                    IDbCommand command = manager.NewCommand("CALL IS_PROGRESS_STEP_BY(@codigo, 1);", CommandType.Text);
                    manager.NewParam(command, "codigo", CodigoDeProgresso);
                    command.ExecuteNonQuery();
                }
                catch { }
            }
        }

        /// <summary>
        /// Ends the progress record through IS_PROGRESS_END, with errors swallowed as in
        /// AvancarProgresso.
        /// </summary>
        private void FinalizarProgresso(Manager manager)
        {
            if (CodigoDeProgresso > 0)
            {
                try
                {
                    IDbCommand command = manager.NewCommand("CALL IS_PROGRESS_END(@codigo);", CommandType.Text);
                    manager.NewParam(command, "codigo", CodigoDeProgresso);
                    command.ExecuteNonQuery();
                }
                catch { }
            }
        }

        /// <summary>
        /// Asks the database whether lock_&lt;identificacao_engine&gt; is free; for example
        /// identificacao_engine "X1" checks lock_X1. A null answer counts as not free.
        /// </summary>
        internal bool LockEstaLivre(Manager globalManager)
        {
            bool r;
            IDbCommand command = globalManager.NewCommand("select IS_FREE_LOCK(@nomelock)", CommandType.Text);
            globalManager.NewParam(command, "nomelock", "lock_" + identificacao_engine);
            object x = command.ExecuteScalar();
            if (x != null)
                r = System.Convert.ToInt32(x) == 1;
            else
                r = false;
            return r;
        }

        internal bool ObterLock(Manager globalManager)
        {
            bool r;
            // GET_LOCK waits up to 5 seconds; 1 means this session now holds the lock, while 0
            // (timeout) or null count as failure.
            IDbCommand command = globalManager.NewCommand("select GET_LOCK(@nomelock, 5)", CommandType.Text);
            globalManager.NewParam(command, "nomelock", "lock_" + identificacao_engine);
            object x = command.ExecuteScalar();
            if (x != null)
                r = System.Convert.ToInt32(x) == 1;
            else
                r = false;
            return r;
        }

        /// <summary>
        /// Returns true for any non-null answer, including 0 when another session holds the lock;
        /// null comes back when no such lock exists.
        /// </summary>
        internal bool LiberarLock(Manager globalManager)
        {
            IDbCommand command = globalManager.NewCommand("select RELEASE_LOCK(@nomelock)", CommandType.Text);
            globalManager.NewParam(command, "nomelock", "lock_" + identificacao_engine);
            return command.ExecuteScalar() != null;
        }

        /// <summary>
        /// Hook for a subclass's work; ServiceInstance calls it with the transaction's manager only
        /// after ObterLock succeeds, and releases the lock afterwards.
        /// </summary>
        public virtual void Executar(Manager manager)
        { }
    }
}

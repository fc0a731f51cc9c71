/*
 * Runs one pass over a print queue in impressao_fila_generica each time Processar is called. A
 * pass pings a heartbeat row and loads the unfinished partition 0 rows, limited to the configured
 * serial when one is set. Each row is handled in turn: DLL rows run as XML commands, and other
 * rows are sent, translated unless plain text, to a COM port, a file or a printer. A handled row
 * is marked finished and moved to partition 1. A row that throws is finished with its error text
 * and a notification. The constructor resolves the shared connection string that Processar and
 * Logger use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlroTo.Framework.Core;
using AlroTo.Framework.Data.DAO;
using System.Data;
using AlroTo.Framework.Data;
using AlroTo.Framework.Core.Drives.Printers;
using System.IO;
using System.Reflection;
using AlroTo.Framework.Core.Drives;

namespace MonitorDeImpressao
{
    public class LogicaDoServico : INotificator
    {
        /// <summary>
        /// Setting finalizado to 'S' and partition to 1 takes the row out of both queue selects,
        /// which match only partition 0 and finalizado 'N'.
        /// </summary>
        private static string SQL_MARCAR_COMO_PROCESSADO = "update impressao_fila_generica set finalizado = 'S',partition=1, dataFinalizado = now() where codigo = @codigo";

        //Sem o serial
        private static string SQL_REGISTROS_NAO_PROCESSADOS_SEM_SERIAL =
            "select codigo, conteudo, tipoDeConteudo, metodoDeAcesso, destino, driver, comandosIniciais, comandosFinais from impressao_fila_generica where partition=0 and finalizado = 'N'";

        //Com o serial
        private static string SQL_REGISTROS_NAO_PROCESSADOS_COM_SERIAL =
            "select codigo, conteudo, tipoDeConteudo, metodoDeAcesso, destino, driver, comandosIniciais, comandosFinais from impressao_fila_generica where partition=0 and finalizado = 'N' and serial = @serial";

        /// <summary>
        /// Reset to 1 at the start of each pass and set to 10 when a pass throws; nothing in this
        /// class reads it.
        /// </summary>
        public static int SleepMultiplicator = 1;
        /// <summary>
        /// Static, so the value resolved by the most recently constructed instance is shared by
        /// every instance and by Logger's fallback Manager.
        /// </summary>
        public static string LocalConnection;

        public LogicaDoServico()
        {
            PrepararConexoes();
        }

        /// <summary>
        /// Messages arriving through INotificator go to SalvarExcecao with codigo 0. They therefore
        /// update any queue row with codigo 0 and trigger the IS_Notificar call.
        /// </summary>
        public void Notificate(string message)
        {
            Utils.DoAction(LocalConnection, m => SalvarExcecao(m,message,0));
        }

        public void PrepararConexoes()
        {
            LocalConnection = ObterLocalConnection();
        }

        /// <summary>
        /// One queue row; Driver and MetodoDeAcesso hold the integer columns cast to the enums
        /// below.
        /// </summary>
        public class Rec_Impressao
        {
            public int Codigo;
            public string Conteudo;

            public MetodoDeAcesso MetodoDeAcesso;
            public string Destino;

            public Driver Driver;

            public string TipoDeConteudo;
            public string ComandosIniciais;
            public string ComandosFinais;
        }


        #region Funções de ObterDados

        /// <summary>
        /// The folder comes from the CurrentPath setting or, failing that, the directory part of
        /// the process command line, with a backslash added. The table is loaded fully before the
        /// finally block closes the connection, so the returned DataTable stays usable. A failing
        /// Open is outside the try and simply propagates.
        /// </summary>
        public DataTable ObterTerminalMDB()
        {
            string caminho = Settings.GetString("CurrentPath", "");
            if (caminho == "")
                caminho = System.IO.Path.GetDirectoryName(System.Environment.CommandLine);
            caminho += "\\";

            string Con = "Provider=Microsoft.Jet.OLEDB.4.0; Jet OLEDB:Database Password=<db-password>; Data Source=" + caminho + "terminal.mdb";
            string Str = "select * from ConfiguradorTerminal";
            System.Data.OleDb.OleDbConnection Conn = new System.Data.OleDb.OleDbConnection(Con);
            Conn.Open();
            try
            {
                System.Data.OleDb.OleDbCommand Cmd = new System.Data.OleDb.OleDbCommand(Str, Conn);
                System.Data.DataTable Dt = new System.Data.DataTable();
                Dt.Load(Cmd.ExecuteReader());
                return Dt;
            }
            finally
            {
                Conn.Close();
            }
        }

        private string ObterCaminhoDadosMDB()
        {
            DataTable terminal = ObterTerminalMDB();
            // Only the first row is read, and an empty table makes Rows[0] throw. A repositorio of
            // "0" selects one folder under caminhoservidor, and any other value selects the other.
            if (terminal.Rows[0]["repositorio"].ToString() == "0")
                return terminal.Rows[0]["caminhoservidor"].ToString() + "\\Projetos\\IS_Automacao\\Dados\\";
            else
                return terminal.Rows[0]["caminhoservidor"].ToString() + "\\Projetos\\AlroTo\\Desk\\CysaFen\\Dados\\";
        }

        /// <summary>
        /// The data file is located through the terminal configuration, so this opens two database
        /// files in sequence; configurador is then read the same way as in ObterTerminalMDB.
        /// </summary>
        public DataTable ObterDadosMDB()
        {
            string Con = "Provider=Microsoft.Jet.OLEDB.4.0; Jet OLEDB:Database Password=<db-password>; Data Source=" + ObterCaminhoDadosMDB() + "dados.mdb";
            System.Data.OleDb.OleDbConnection Conn = new System.Data.OleDb.OleDbConnection(Con);
            Conn.Open();
            try
            {
                System.Data.OleDb.OleDbCommand Cmd;
                System.Data.DataTable Dt;
                Cmd = new System.Data.OleDb.OleDbCommand("select * from configurador", Conn);
                Dt = new System.Data.DataTable();
                Dt.Load(Cmd.ExecuteReader());
                return Dt;
            }
            finally
            {
                Conn.Close();
            }
        }

        private string is_decodificar(string aStr)
        {
            return Delphi.Decodificar(aStr, 9635);
        }

        /// <summary>
        /// Precedence is the encoded LocalConnection_ setting, then the plain LocalConnection
        /// setting, then the fields of the configurador table; the first non-empty one wins.
        /// </summary>
        private string ObterLocalConnection()
        {

            string connStr = Settings.GetString("LocalConnection_","");

            if (connStr != "")
            {
                // The stored value has "&" put in front before it is passed to is_decodificar.
                connStr = is_decodificar("&" + connStr);
            }
            else
            {
                connStr = Settings.GetString("LocalConnection", "");
            }

            if (connStr == "") {
                // Only the first configurador row is used. Each of its five columns is passed
                // through is_decodificar and joined into a server, user id, password, database and
                // port connection string.
                DataTable data = ObterDadosMDB();
                connStr =
                    "server=" + is_decodificar(data.Rows[0]["ip"].ToString()) + "; user id=" +
                    is_decodificar(data.Rows[0]["login"].ToString()) +
                            "; password=" + is_decodificar(data.Rows[0]["senha"].ToString()) +
                                "; database=" + is_decodificar(data.Rows[0]["NomeBDMySQL"].ToString()) +
                                        "; port=" + is_decodificar(data.Rows[0]["porta"].ToString());
            }
            return connStr;
        }

        #endregion

        public void Processar()
        {
            // Debug mode skips the queue: one built-in text record is processed with a null
            // Manager. Logging is then console-only, and nothing is marked as processed or stored
            // as an error.
            if (ConfigVars.DebugMode)
            {
                List<Rec_Impressao> registros = new List<Rec_Impressao>();
                registros.Add(new Rec_Impressao()
                {
                    Conteudo = "Consolas 8.25\n1234567890\nabcdefghij\nABCDEFGHIJ\nfuncionou!!!!",
                    Driver = Driver.Texto,
                    MetodoDeAcesso =  MetodoDeAcesso.DriveProprio,
                    Destino = "HP Deskjet D2400 series",
                    TipoDeConteudo = "TEXT"
                });
                ProcessarRegistros(null, registros);
                return;
            }

            // Per-record exceptions are caught in ProcessarRegistro. Failures while connecting,
            // pinging, reading the queue or saving a record's error end up here and are logged
            // through Logger's own Manager.
            try
            {
                SleepMultiplicator = 1;
                Utils.DoAction(LocalConnection,
                    (manager) =>
                    {
                        Ping(manager);
                        var registros = ObterRegistrosNaoProcessados(manager);
                        if (registros.Count > 0)
                        {
                            ProcessarRegistros(manager, registros);
                        }
                    }
                    );

            }
            catch (Exception e)
            {
                Logger.Error(null, e);
                SleepMultiplicator = 10;
            }

        }

        /// <summary>
        /// The serial setting chooses between the two selects; with a serial set, only rows for
        /// that serial are returned. The list is filled in full before any record is handled.
        /// </summary>
        private List<Rec_Impressao> ObterRegistrosNaoProcessados(Manager manager)
        {
            List<Rec_Impressao> registrosPendentes = new List<Rec_Impressao>();

            string serial = Settings.GetString("serial", "");
            string sql = serial == "" ? SQL_REGISTROS_NAO_PROCESSADOS_SEM_SERIAL : SQL_REGISTROS_NAO_PROCESSADOS_COM_SERIAL;
            IDbCommand cmd = manager.NewCommand(sql, CommandType.Text);

            if (serial != "")
                manager.NewParam(cmd, "serial", serial);

            Utils.ReadAll(cmd.ExecuteReader(),
                r =>
                {
                    Rec_Impressao impressao = new Rec_Impressao();
                    // A null Codigo becomes 0, and null Driver or MetodoDeAcesso columns become 0,
                    // that is Texto and DriveGenerico.
                    impressao.Codigo = r.GetInt32("Codigo") ?? 0;
                    impressao.Conteudo = r.GetString("Conteudo");
                    impressao.Destino = r.GetString("Destino");
                    impressao.TipoDeConteudo = r.GetString("TipoDeConteudo");

                    impressao.ComandosIniciais = r.GetString("ComandosIniciais");
                    impressao.ComandosFinais = r.GetString("ComandosFinais");

                    impressao.Driver = (Driver)(r.GetInt32("Driver") ?? 0);
                    impressao.MetodoDeAcesso = (MetodoDeAcesso)(r.GetInt32("MetodoDeAcesso") ?? 0);

                    registrosPendentes.Add(impressao);
                });

            return registrosPendentes;
        }

        private void ProcessarRegistros(Manager manager, List<Rec_Impressao> registros)
        {
            // When a Manager is given, logging with a status other than Nulo also refreshes the
            // Engines heartbeat.
            Logger.Log(manager, registros.Count + " registro(s) a ser(em) processado(s)",Status.Processando);
            Logger.NewLine();
            
            // Records run one after another in query order. Each record handles its own
            // exceptions, so one failing record does not stop the rest.
            foreach (var impressao in registros)
            {
                ProcessarRegistro(manager, impressao);
            }
        }

        /// <summary>
        /// A true result marks the row processed. A false result, returned by the COM-port path on
        /// a send failure, leaves the row unfinished, so the next pass picks it up again. An
        /// exception finishes the row with its error text, so it is not retried.
        /// </summary>
        private void ProcessarRegistro(Manager manager, Rec_Impressao n)
        {
            try
            {
                bool processou;
                if (n.MetodoDeAcesso == MetodoDeAcesso.DLL)
                    processou = ProcessarRegistroViaComandosDeDLL(manager, n);
                else
                    processou = ProcessarRegistrosViaAcessoDiretoAoDispositivoOuViaPoolManager(manager, n);

                if (processou)
                    MarcarRegistroComoProcessado(manager, n);
            }
            catch (Exception e)
            {
                string m = ExceptionUtils.ResumeException(e, "\n");
                Console.WriteLine(m);
                SalvarExcecao(manager,m ,n.Codigo);
            }
        }

        private bool ProcessarRegistroViaComandosDeDLL(Manager manager, Rec_Impressao n)
        {
            // Hands the raw content and this object, which implements INotificator, to
            // XMLPrinterHelper; its bool result decides whether the row is marked processed.
            XMLPrinterHelper executor = new XMLPrinterHelper();
            return executor.Execute(this, n.Conteudo);
        }

        /// <summary>
        /// With a null Manager nothing is written. Otherwise the row is finished with its error and
        /// moved to partition 1 just as a success would be. IS_Notificar is then called with the
        /// message and the configured serial, which may be empty.
        /// </summary>
        private void SalvarExcecao(Manager manager, string mensagem, int codigo)
        {
            if (manager != null)
            {
                var cmdErro = manager.NewCommand("update impressao_fila_generica " +
                    "set erro = @erro, finalizado = 'S',partition=1, dataFinalizado = now() " +
                    "where codigo = @codigo", CommandType.Text);
                manager.NewParam(cmdErro, "erro", mensagem);
    manager.NewParam(cmdErro, "codigo", codigo);
                cmdErro.ExecuteNonQuery();
                string serial = Settings.GetString("serial", "");
                var cmdMsg =  manager.NewCommand("CALL IS_Notificar(@erro,null,null,@serial);", CommandType.Text);

                manager.NewParam(cmdMsg, "erro", mensagem);
                manager.NewParam(cmdMsg, "serial", serial);

                cmdMsg.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Content is logged, translated unless the driver is Texto, shown with control codes made
        /// visible, and then sent. DriveGenerico and any unlisted method go to SendStringToPrinter
        /// with the content type. Only the COM-port branch reports failure; the others return true
        /// unless they throw.
        /// </summary>
        private bool ProcessarRegistrosViaAcessoDiretoAoDispositivoOuViaPoolManager(Manager manager, Rec_Impressao n)
        {
            Logger.Log(manager,"Imprimindo registro " + n.Codigo + " em " + DateTime.Now + " em " + n.Destino, Status.Processando);
            Logger.NewLine();
            Logger.Log(manager, n.Conteudo, ConsoleColor.Gray, Status.Processando);
            Logger.NewLine();

            //Processa o pedido feito ele foi feito pelo PPLA Simulator ou por uma string crua?
            string conteudo = ProcessarConteudo(n.Conteudo, n.Driver);



            if (n.Driver != Driver.Texto)
            {
                Logger.Log(manager, "Codigo traduzido para a linguagem da impressora.", Status.Processando);
                Logger.Log(manager, "O que esta entre ( ) e o codigo decimal do caracter.", Status.Processando);
                Logger.NewLine();
                Logger.Log(manager, ToScreen(conteudo),ConsoleColor.Gray, Status.Processando);
                Logger.NewLine();
            }
            Logger.Log(manager, "Enviando a impressora ...", Status.EnviandoImpressora);

            //Existe mais de um jeito de Printar dados
            if (n.MetodoDeAcesso == MetodoDeAcesso.PortasCOM)
            {
                // The port is written at 115200. On failure, the exception PrinterHelper kept is
                // logged as an error, and the row stays unfinished.
                if (!PrinterHelper.SendStringToPort(n.Destino, conteudo, 115200,-1))
                {
                    Logger.Error(manager,PrinterHelper.LastPortException.Message);
                    return false;
                }
            }
            else if (n.MetodoDeAcesso == MetodoDeAcesso.Arquivo)
                Delphi.EscreverStringNoArquivo(n.Destino, conteudo);
            else if (n.MetodoDeAcesso == MetodoDeAcesso.DriveProprio)
                PrinterHelper.Print(n.Destino, conteudo);
            else
                PrinterHelper.SendStringToPrinter(n.Destino, conteudo, n.TipoDeConteudo);

            return true;
        }

        /// <summary>
        /// Makes control codes readable for the console log. Each byte below 32 is shown as its
        /// decimal value in parentheses, so STX appears as "(2)", and a line break follows every
        /// byte 10 or 0. Encoding.ASCII first turns characters above 127 into "?".
        /// </summary>
        private string ToScreen(string conteudo)
        {
            StringBuilder res = new StringBuilder();
            var e = Encoding.ASCII.GetBytes(conteudo);
            
            foreach (var c in e)
            {
                if (c < 32)
                    res.Append('(').Append(c.ToString()).Append(')');
                else
                    res.Append((char)c);
                
                if (c == 10 || c == 0)
                    res.AppendLine();
                
            }

            return res.ToString();
        }

        /// <summary>
        /// Renders each byte as two uppercase hex digits separated by spaces, with a line break
        /// instead of the space after byte 10 or 0. For example, "A\n" becomes "41 0A" followed by
        /// a newline.
        /// </summary>
        private string ToHex(string conteudo)
        {
            StringBuilder res = new StringBuilder();
            var e = Encoding.ASCII.GetBytes(conteudo);

            foreach (var c in e)
            {
                res.Append(c.ToString("X2"));
                if (c == 10 || c == 0)
                    res.AppendLine();
                else
                    res.Append(" ");

            }

            return res.ToString();
        }

        /// <summary>
        /// Every non-text driver goes through the same Translate call, and the driver value itself
        /// is not passed, so PPLA, DR600 and MP4200TH rows are translated alike.
        /// </summary>
        private string ProcessarConteudo(string conteudo, Driver driver)
        {
            if (driver == Driver.Texto)
                return conteudo;
            else
            {
                XMLPrinterHelper d = new XMLPrinterHelper();
                return d.Translate(conteudo);
            }
        }

        /// <summary>
        /// Skipped without a Manager; otherwise the row is updated and a Processado entry is
        /// logged, which also refreshes the heartbeat.
        /// </summary>
        private static void MarcarRegistroComoProcessado(Manager manager, Rec_Impressao n)
        {
            if (manager != null) 
            {
                var cmd = manager.NewCommand(SQL_MARCAR_COMO_PROCESSADO, CommandType.Text);
                manager.NewParam(cmd,"codigo", n.Codigo);
                cmd.ExecuteNonQuery();

                Logger.Log(manager, "Registro Processado", Status.Processado);
            }
        }

        /// <summary>
        /// Records the running assembly version and the time in the pinger row; this is separate
        /// from Logger.Ping, which updates the Engines table.
        /// </summary>
        private static void Ping(Manager manager)
        {
            if (manager != null) { 
                var cmd = manager.NewCommand("update pinger set version=@version,ultimoPing = Now() where identificacao = 'Servico.MonitorImpressao.001'", CommandType.Text);
                manager.NewParam(cmd, "version", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Values are read from the driver column as integers, so the numbers must stay as they
        /// are.
        /// </summary>
        public enum Driver
        {
            Texto = 0,
            PPLA = 1,
            DR600 = 2,
            MP4200TH = 3
        }

        /// <summary>
        /// The numbers follow the stored column values, not declaration order. DriveGenerico (0) is
        /// also what a null column yields.
        /// </summary>
        public enum MetodoDeAcesso
        {
            DriveGenerico = 0,
            DriveProprio = 4,
            PortasCOM = 1,
            Arquivo = 2,
            DLL = 3
        }
    }
}

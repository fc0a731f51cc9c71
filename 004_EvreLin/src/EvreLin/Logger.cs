/*
 * Writes service log messages to the console when console mode is on, and as rows in the
 * log_console table. Each public entry point first colours and prints the console line. It then
 * hands the text to LogarNoBanco, which opens a Manager (the caller's, or a new one on
 * LogicaDoServico.LocalConnection) and inserts the row. For statuses other than Nulo and Debug,
 * LogarNoBanco also calls LogicaDoServico.Ping. Failures inside that database step are caught and
 * printed rather than passed on. The static lastMessage and lastTimeMessage fields are shared by
 * every caller and thread.
 */
using System;
using AlroTo.Framework.Core;
using System.Drawing;
using AlroTo.Framework.Data.DAO;
using System.Data;
using AlroTo.Framework.Data;
using System.IO.Ports;
using System.Diagnostics;

namespace EvreLin
{
    /// <summary>
    /// Carries the event details that AdicionarLogNoBanco copies into the evento, tabela,
    /// codigoglobal, identificacao, ocorrencia and transaction_guid columns; Codigo is not written
    /// by this class.
    /// </summary>
    public class Evento
    {
        public int Codigo;
        public DateTime Ocorrencia;
        public TipoEvento Tipo;
        public string Tabela;
        public string CodigoGlobal;
        public string Identificacao;
        public string ID_Transacao;
    }

    public static class Logger
    {
        /// <summary>
        /// Text and time of the last message handed to LogarNoBanco; they are updated even when the
        /// database write failed.
        /// </summary>
        private static string lastMessage = "";
        private static DateTime lastTimeMessage = DateTime.Now;
        /// <summary>
        /// Fixed value written to the servico column of every log row.
        /// </summary>
        public const int ServicoDeSincronizacao = 2;
        /// <summary>
        /// When false, every console write in this class is skipped and only the database row is
        /// attempted.
        /// </summary>
        public static bool ModoConsole = false;

        /// <summary>
        /// Keeps a summary of e plus the current time in UltimoErro, then logs that summary with
        /// the stack trace appended as a red Erro row without an event and without a caller's
        /// manager.
        /// </summary>
        public static void LogarException(Exception e, LogicaDoServicoBase LogicaDoServico)
        {
            LogicaDoServico.UltimoErro = e.ResumeException("\n") + "\n\n" + "at " + DateTime.Now.ToString();
            string m = LogicaDoServico.UltimoErro + "\n\n" + e.StackTrace;
            LogarErroNoConsole(e);
            LogarNoBanco(null, m, Color.Red, Status.Erro, null, LogicaDoServico);
        }

        public static void NewLine()
        {
            if (ModoConsole)
                Console.WriteLine("");
        }

        public static void LogConsole(string message)
        {
            if (ModoConsole)
            {
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine(GetTime() + message);
            }         
        }

        public static void Log(Manager manager, string message, Status status, Evento evt, LogicaDoServicoBase LogicaDoServico)
        {
            if (ModoConsole)
            {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine(GetTime() + message);
            }

            LogarNoBanco(manager, message, Color.Green, status, evt, LogicaDoServico);
        }

        /// <summary>
        /// Only Cyan, Gray and Green map to their own console colours; any other colour, such as
        /// DarkCyan, prints gray on the console but still goes to the cor column with its own
        /// value.
        /// </summary>
        public static void Log(Manager manager, string message, System.Drawing.Color color, Status status, Evento evt, LogicaDoServicoBase LogicaDoServico)
        {
            if (ModoConsole)
            {
                if (color == Color.Cyan)
                    Console.ForegroundColor = ConsoleColor.Cyan;
                else
                if (color == Color.Gray)
                    Console.ForegroundColor = ConsoleColor.Gray;
                else
                if (color == Color.Green)
                    Console.ForegroundColor = ConsoleColor.Green;
                else
                    Console.ForegroundColor = ConsoleColor.Gray;

                Console.WriteLine(GetTime() + message);
            }
            LogarNoBanco(manager, message, color, status, evt, LogicaDoServico);
        }

        private static void LogarNoEV(string erro, string name)
        {
        }

        private static void LogarErroNoConsole(Exception e)
        {
            if (ModoConsole)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(e.ResumeException("\n"));
                Console.WriteLine();
                Console.WriteLine(e.StackTrace);
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Uses the caller's manager when given, otherwise creates one on the local connection;
        /// either way OpenConnection is called here and CloseConnection in the finally, so a passed
        /// manager is closed by this call too.
        /// </summary>
        private static void LogarNoBanco(Manager manager, string texto, Color color, Status status, Evento evt, LogicaDoServicoBase LogicaDoServico)
        {
            try
            {
                Manager m = manager ?? new Manager(LogicaDoServico.LocalConnection);
                m.OpenConnection();
                try
                {
                    AdicionarLogNoBanco(m, status, color, texto, evt, LogicaDoServico);
                    // Nulo and Debug messages are stored, but they do not update the ping status.
                    if ((status != Status.Nulo) && (status != Status.Debug))
                        LogicaDoServico.Ping(m, status, "0");
                }
                finally
                {
                    m.CloseConnection();
                }
            }
            catch (Exception ex)
            {
                // Any failure in creating the manager, opening, inserting or pinging only reaches
                // the console and LogarNoEV; the caller carries on.
                LogarErroNoConsole(ex);
                LogarNoEV(ex.ResumeException("\n"), LogicaDoServico.ServiceName);
            }


            lastMessage = texto;
            lastTimeMessage = DateTime.Now;
        }

        private static void AdicionarLogNoBanco(Manager m, Status status, Color color, string texto, Evento evt, LogicaDoServicoBase LogicaDoServico)
        {
            // The data column takes the database's NOW() at insert time, while ocorrencia holds
            // the event's own time.
            IDbCommand command = m.NewCommand("insert into log_console (codigoLogTransacao, data, servico, tipo, texto, cor, evento, tabela, codigoglobal, identificacao, ocorrencia, transaction_guid) values (@codigoLogTransacao, NOW(), @servico, @tipo, @texto, @Cor, @evento, @tabela, @codigoglobal, @identificacao, @ocorrencia, @transaction_guid)", CommandType.Text);
            m.NewParam(command, "codigoLogTransacao", LogicaDoServico.CodigoDaTransacao);
            m.NewParam(command, "servico", ServicoDeSincronizacao);
            m.NewParam(command, "tipo", status);
            m.NewParam(command, "texto", texto);
            // Stores the colour as a hex RGB string without alpha; for example Color.Red (255, 0,
            // 0) gives #FF0000.
            m.NewParam(command, "cor", string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B));

            if (evt != null)
            {
                m.NewParam(command, "evento", evt.Tipo);
                m.NewParam(command, "tabela", evt.Tabela);
                m.NewParam(command, "codigoglobal", evt.CodigoGlobal);
                m.NewParam(command, "identificacao", evt.Identificacao);
                m.NewParam(command, "ocorrencia", evt.Ocorrencia);
                m.NewParam(command, "transaction_guid", evt.ID_Transacao);
            }
            else
            {
                // Without an event, the text columns get empty strings, while evento and
                // ocorrencia get null parameters.
                m.NewParam(command, "evento", null);
                m.NewParam(command, "tabela", "");
                m.NewParam(command, "codigoglobal", "");
                m.NewParam(command, "identificacao", "");
                m.NewParam(command, "ocorrencia", null);
                m.NewParam(command, "transaction_guid", "");
            }

            command.ExecuteNonQuery();
        }

        private static string GetTime()
        {
            // Console prefix in 24-hour form; a message logged at 14:05:09 prints as "14:05:09: "
            // followed by the text.
            return DateTime.Now.ToString("HH:mm:ss") + ": ";
        }
    }
}

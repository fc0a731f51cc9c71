/*
 * Writes status messages to the console in colour and, when a Manager is supplied, also records
 * them in the log_console table. Database writes go through LogarNoBanco, which opens the
 * connection, inserts the row, and updates the Engines heartbeat for any status other than Nulo.
 * It closes the connection even when a step fails, reporting the failure only on the console.
 * Error with an exception logs to the database even without a Manager, building one from
 * LogicaDoServico.LocalConnection, so that value must be set first.
 */
using System;
using System.Text;
using AlroTo.Framework.Data.DAO;
using AlroTo.Framework.Data;
using System.Data;

namespace MonitorDeImpressao
{
    public static class Logger
    {
        private static string lastMessage = "";
        /// <summary>
        /// lastMessage and lastTimeMessage are set after each database log attempt, even a failed
        /// one, but nothing reads them.
        /// </summary>
        private static DateTime lastTimeMessage = DateTime.Now;

        public const int ServicoDeImpressao = 0;

        public static void Log(Manager manager,string message, Status status = Status.Nulo)
        {
            // The colour is not reset afterwards, so later console output keeps it until another
            // call changes it.
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(message);
            if (manager != null)
                LogarNoBanco(manager, message, status);
        }

        public static void Log(Manager manager, string message, ConsoleColor color, Status status = Status.Nulo)
        {
            Console.ForegroundColor = color;
            Console.WriteLine(message);
            if (manager != null)
                LogarNoBanco(manager, message, status);
        }

        /// <summary>
        /// Console only; an n of zero or less prints nothing.
        /// </summary>
        public static void NewLine(int n = 1)
        {
            
            for (int i = 1; i <= n; i++)
            {
                Console.WriteLine();
            }
            
        }

        public static void Error(Manager manager, string message)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(message);
            if (manager != null)
                LogarNoBanco(manager, message, Status.Erro);
        }

        public static void Error(Manager manager, Exception e)
        {
            // The exception message, stack trace and up to two levels of inner message are printed
            // and also gathered into one text; deeper inner exceptions are left out.
            StringBuilder b = new StringBuilder();
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine("  " + e.Message);
            b.AppendLine(e.Message);
            Console.WriteLine(e.StackTrace);
            b.AppendLine(e.StackTrace );
            if (e.InnerException != null)
            {
                Console.WriteLine("    " + e.InnerException.Message);
                b.AppendLine("    " + e.InnerException.Message);
                if (e.InnerException.InnerException != null)
                {
                    Console.WriteLine("      " + e.InnerException.InnerException.Message);
                    b.AppendLine("      " + e.InnerException.InnerException.Message);
                }
            }
            // Called even with a null manager; LogarNoBanco then creates a Manager of its own for
            // this one entry.
            LogarNoBanco(manager, b.ToString(), Status.Erro);
        
        }

        private static void LogarNoBanco(Manager manager,string texto, Status status)
        {
            var m = manager == null ? new Manager(LogicaDoServico.LocalConnection) : manager;
            // Failures inside this block, from opening the connection to the heartbeat update, are
            // caught and printed rather than rethrown, and the connection is closed either way.
            try
            {
                m.OpenConnection();
                AdicionarLogNoBanco(m,status, texto);
                // Nulo messages are stored but do not touch the heartbeat row.
                if (status != Status.Nulo)
                    Ping(m, status);
            }
            catch (Exception e)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Não foi possível logar a mensagem no Banco.");
                Console.WriteLine(e.Message);
                if (e.InnerException != null)
                {
                    Console.WriteLine("  " + e.InnerException.Message);
                    if (e.InnerException.InnerException != null)
                        Console.WriteLine("    " + e.InnerException.InnerException.Message);
                }
            }finally{
                m.CloseConnection();
            }
            lastMessage = texto;
            lastTimeMessage = DateTime.Now;
        }

        private static void AdicionarLogNoBanco(Manager m,Status status, string texto)
        {
            // codigoLogTransacao is always 3 and servico is always ServicoDeImpressao (0); tipo
            // carries the Status as its integer value.
            var cmd =  m.NewCommand("insert into log_console (codigoLogTransacao, data, servico, tipo, texto) values (@codigoLogTransacao, NOW(), @servico, @tipo, @texto)", CommandType.Text);
            m.NewParam(cmd, "codigoLogTransacao", 3);
            m.NewParam(cmd, "servico", ServicoDeImpressao);
            m.NewParam(cmd, "tipo", (int)status);
            m.NewParam(cmd, "texto", texto);
            cmd.ExecuteNonQuery();
        }

        public static void Ping(Manager manager, Status status)
        {
            // Uses the caller's connection; LogarNoBanco opens it before calling here.
            var cmd =  manager.NewCommand("update Engines set ultimoPing = Now(), status = @status where identificacao = 'Servico.Impressao'", CommandType.Text);
            manager.NewParam(cmd, "status", (int)status);
            cmd.ExecuteNonQuery();
        }
    }
}

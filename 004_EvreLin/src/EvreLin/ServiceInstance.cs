/*
 * Runs one LogicaDoServicoBase on a thread that repeats a work cycle until told to stop. Each
 * cycle opens a transaction on MainConnection and reloads the engine settings. When the engine is
 * active, it calls the logic's Executar under the named lock and pings the resulting status. The
 * sleep between cycles comes from the Engines row and is multiplied by ten after a failure. EmErro
 * and totalErros are static, so every instance in the process shares them.
 */
using System;
using AlroTo.Framework.Data.DAO;
using System.Threading;
using AlroTo.Framework.Data;

namespace EvreLin
{
    public class ServiceInstance
    {
        public LogicaDoServicoBase logicadoservico;
        protected Thread thread;
        protected bool terminar;
        public static bool EmErro = false;
        public static int totalErros = 0;
        /// <summary>
        /// Factor applied to the sleep: 1 after a good cycle, 10 after an exception.
        /// </summary>
        protected int multiplicador = 0;
        /// <summary>
        /// Last seen active state, "S" or "N"; it starts empty, so the first cycle always logs and
        /// pings its state.
        /// </summary>
        protected string estadoDoServico = "";

        /// <summary>
        /// The thread field is assigned before Start, so the loop's check against
        /// Thread.CurrentThread passes for the new thread.
        /// </summary>
        public void Iniciar()
        {
            try
            {
                thread = new Thread(new ThreadStart(ExecutarEmLoop));
                terminar = false;
                thread.Start();
                Logger.Log(null, "Serviço iniciado", Status.Nulo, null, logicadoservico);
            }
            catch (Exception e)
            {
                Logger.LogarException(e, logicadoservico);
            }
        }

        /// <summary>
        /// Only sets the flag; the loop sees it after its current cycle and sleep, and nothing
        /// waits for the thread to end.
        /// </summary>
        public void Parar()
        {
            terminar = true;
            Logger.Log(null, "Serviço parando ...", Status.Nulo, null, logicadoservico);
        }

        public void Continuar()
        {
            Iniciar();
        }

        public void Pausar()
        {
            Parar();
        }

        private void ExecutarEmLoop()
        {
            int Sleep = 1000;
            bool reiniciar = false;  
            // A loop left behind by Iniciar (a pause and a continue within one sleep) ends here too.
            while (!terminar && thread == Thread.CurrentThread)
            {
                EmErro = false;
                multiplicador = 1;
                logicadoservico.UltimoErro = "";
                try
                {
                    Sleep = Executar(Sleep);
                    // After more than ten failed cycles in total, the loop ends and restarts the
                    // thread. The eleventh exception makes totalErros 11, and the next cycle that
                    // completes without an exception triggers the restart.
                    if (totalErros > 10)
                    {
                        reiniciar = true;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogarException(ex, logicadoservico);
                    multiplicador = 10;
                    totalErros++;
                }
                // After a failure, Sleep keeps its last good value; with the default 1000 ms, the
                // retry comes after 10 seconds.
                Thread.Sleep(Sleep * multiplicador);
            }
            Logger.Log(null, "Serviço parado", Status.Nulo, null, logicadoservico);

            if (reiniciar)
            {
                totalErros = 0;
                Logger.Log(null, "Reiniciando Thread do Serviço...", Status.Nulo, null, logicadoservico);
                // Starts a new thread from inside the old one; the old thread then returns, and
                // the new one passes the loop check because Iniciar points thread at it.
                this.Iniciar();
            }
        }

        /// <summary>
        /// Runs a cycle inside a transaction. On an exception, the Erro ping is attempted and the
        /// exception rethrown to ExecutarEmLoop. Errors from the closing Nulo ping are ignored. The
        /// sleep read from Engines comes back through the out parameter.
        /// </summary>
        private int Executar(int sleep)
        {
            Utils.DoTransaction(logicadoservico.MainConnection, delegate(Manager manager)
            {
                try
                {
                    Executar(manager, out sleep);
                    if (!EmErro)
                        logicadoservico.Ping(manager, Status.Dormindo, "0");                    
                }
                catch
                {
                    logicadoservico.Ping(manager, Status.Erro, "0");
                    throw;
                }

                try
                {
                    logicadoservico.Ping(manager, Status.Nulo, "0");
                }
                catch { }
            });

            return sleep;
        }

        /// <summary>
        /// Refreshes the SQL logging and ping flags every cycle from the Engines row, always with
        /// store code "0".
        /// </summary>
        private void Executar(Manager manager, out int sleep)
        {
            bool logarSqls, ativo, lPing, gPing;

            logicadoservico.Obter_DadosDaEngine(manager, out sleep, out logarSqls, out ativo, out lPing, out gPing, "0");
            logicadoservico.LogarSQLs = logarSqls;
            logicadoservico.GlobalPing = gPing;
            logicadoservico.LocalPing = lPing;

            if (ativo)
            {
                // Logs and pings only when the state changes, so an engine that stays active or
                // inactive writes nothing extra per cycle.
                if (estadoDoServico != "S")
                {
                    Logger.Log(null, "Serviço " + logicadoservico.ServiceName + " ativado", System.Drawing.Color.DarkCyan, Status.Pronto, null, logicadoservico);
                    logicadoservico.Ping(manager, Status.Pronto, "0");
                    Logger.NewLine();
                }
                estadoDoServico = "S";

                // When another session keeps the lock past the 5-second wait, the work is skipped
                // for this cycle without an error.
                if (logicadoservico.ObterLock(manager))
                {
                    try
                    {
                        logicadoservico.Executar(manager);
                    }
                    finally
                    {
                        logicadoservico.LiberarLock(manager);
                    }
                }
            }
            else
            {
                if (estadoDoServico != "N")
                {
                    Logger.Log(null, "Serviço " + logicadoservico.ServiceName + " desativado", System.Drawing.Color.DarkGoldenrod, Status.Desativado, null, logicadoservico);
                    logicadoservico.Ping(manager, Status.Desativado, "0");
                    Logger.NewLine();
                }
                estadoDoServico = "N";
            }
        }
    }
}

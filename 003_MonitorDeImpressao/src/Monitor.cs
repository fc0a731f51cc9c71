using System.Threading;

namespace MonitorDeImpressao
{
    /// <summary>
    /// Runs LogicaDoServico.Processar on its own thread, waiting 1000 ms times SleepMultiplicator
    /// between cycles, until Parar; Continuar starts it again.
    /// </summary>
    public class Monitor
    {
        private LogicaDoServico logicaDoServico;
        private volatile bool terminar;

        public Monitor()
        {
            logicaDoServico = new LogicaDoServico();
        }

        public void Iniciar()
        {
            terminar = false;
            new Thread(new ThreadStart(ExecutarEmLoop)).Start();
        }

        /// <summary>
        /// Only raises the flag; the loop ends after its current wait.
        /// </summary>
        public void Parar()
        {
            terminar = true;
        }

        public void Continuar()
        {
            Iniciar();
        }

        private void ExecutarEmLoop()
        {
            while (!terminar)
            {
                logicaDoServico.Processar();
                Thread.Sleep(1000 * LogicaDoServico.SleepMultiplicator);
            }
        }
    }
}

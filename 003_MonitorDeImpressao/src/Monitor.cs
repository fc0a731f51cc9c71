using System.Threading;

namespace MonitorDeImpressao
{
    /// <summary>
    /// Runs LogicaDoServico.Processar on its own thread, waiting 1000 ms times SleepMultiplicator
    /// between cycles, until Parar; Continuar starts it again. One loop runs at a time.
    /// </summary>
    public class Monitor
    {
        private LogicaDoServico logicaDoServico;
        private volatile bool terminar;
        private bool rodando;

        public Monitor()
        {
            logicaDoServico = new LogicaDoServico();
        }

        public void Iniciar()
        {
            lock (this)
            {
                terminar = false;
                if (rodando) return;
                rodando = true;
            }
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
            while (true)
            {
                lock (this)
                    if (terminar) { rodando = false; return; }
                logicaDoServico.Processar();
                Thread.Sleep(1000 * LogicaDoServico.SleepMultiplicator);
            }
        }
    }
}

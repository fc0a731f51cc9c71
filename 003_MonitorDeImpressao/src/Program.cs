/*
 * Hosts the print monitor as a Windows service named IS-Monitor-Impressao: Main always starts it
 * through ServiceBase.Run, and the start, stop and continue callbacks forward to the Monitor
 * created in the constructor. RodarComoConsole drives the same OnStart and OnStop calls by hand,
 * waiting for the x key in between.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using AlroTo.Framework.Core;

namespace MonitorDeImpressao
{
    class Program : ServiceBase
    {
        Monitor monitor;
        static void Main(string[] args)
        {
            RodarComoServico();
        }

        private static void RodarComoServico()
        {
            Run(new Program { CanPauseAndContinue = true });
        }

        static void RodarComoConsole()
        {
            var p = new Program();

            p.OnStart(new[] { "testando..." });
            
            Console.WriteLine("Precione <x> para finalizar o Monitor");
            Console.WriteLine();

            ConsoleKeyInfo k;

            do
            {
                // ReadKey echoes each key, and the loop ends only on a lowercase x.
                k = Console.ReadKey();
            }while (k.KeyChar != 'x');
            p.OnStop();


        }

      
        public Program()
        {
            this.ServiceName = "IS-Monitor-Impressao";
            monitor = new Monitor();
        }

        protected override void OnStart(string[] args)
        {
            base.OnStart(args);
            monitor.Iniciar();
        }

        protected override void OnStop()
        {
            base.OnStop();
            monitor.Parar();
        }

        protected override void OnContinue()
        {
            base.OnContinue();
            monitor.Continuar();
            
        }

    }
}

/*
 * Registers the program as an automatic Windows service running as LocalSystem, while Main runs it
 * as a console program. Main takes a named mutex so that a single copy runs. Program builds one
 * ServiceInstance per configured connection, starts them all, and waits for Escape before stopping
 * them. Each lifecycle hook forwards to every instance.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections.Generic;
using System.ServiceProcess;
using AlroTo.Framework.Core;
using EvreLin;

namespace ProcessadorDoERP
{
    /// <summary>
    /// Found by installation tools through RunInstaller; the service name matches the mutex name
    /// used in RodarComoConsole.
    /// </summary>
    [RunInstaller(true)]
    public class MyServiceInstaller : Installer
    {
        public MyServiceInstaller()
        {
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            ServiceInstaller serviceInstaller = new ServiceInstaller();
            processInstaller.Account = ServiceAccount.LocalSystem;
            serviceInstaller.DisplayName = "IS_Processador_ERP";
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            serviceInstaller.ServiceName = "IS_Processador_ERP";
            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }
    }

    class Program : FakeServiceBase
    {
        private List<ServiceInstance> servicos;

        /// <summary>
        /// An exception during setup is printed, and the program waits for a key so the message can
        /// be read.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                RodarComoConsole();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ResumeException("\n"));
                Console.ReadKey(true);
            }
        }

        private static void RodarComoConsole()
        {
            // A second copy fails to acquire the mutex within 200 ms and exits with a message.
            System.Threading.Mutex mutex = new System.Threading.Mutex(false, "IS_Processador_ERP");
            if (mutex.WaitOne(200, true))
            {
                EvreLin.Logger.ModoConsole = true;
                Program s = new Program();
                s.OnStart(new string[] { "testando..." });
                Console.WriteLine("Pressione <ESC> para finalizar o Monitor");
                Console.WriteLine();
                while (!(Console.ReadKey(true).Key == ConsoleKey.Escape)) ;
                Console.WriteLine();
                // OnStop only sets each instance's stop flag; the worker threads are foreground
                // threads, so the process stays alive until each finishes its current cycle and
                // sleep.
                s.OnStop();
                mutex.ReleaseMutex();
            }
            else
                Console.WriteLine("saindo da segunda instancia ....");
        }

        /// <summary>
        /// Reads Total_Connections and numbers instances from 1. A value of 2 uses settings
        /// LocalConnection_1, GlobalConnection_1, LocalConnection_2 and GlobalConnection_2, with
        /// service names IS_Processador_ERP_1 and IS_Processador_ERP_2. A value of 0 creates none.
        /// </summary>
        public Program()
        {
            ServiceName = "IS_Processador_ERP";
            servicos = new List<ServiceInstance>();
            int cnxCount = AlroTo.Framework.Core.Settings.GetInt("Total_Connections");
            for (int i = 1;  i <= cnxCount; i++)
            {
                ServiceInstance servico = new ServiceInstance();
                servico.logicadoservico = new LogicaDoServicoProcessadorDoERP();
                // MainConnection becomes the local connection, so the engine, lock and work
                // queries of these instances run there.
                servico.logicadoservico.IsMainConnectionGlobal = false;
                servico.logicadoservico.LocalConnectionKeyName = "LocalConnection_" + i.ToString();
                servico.logicadoservico.GlobalConnectionKeyName = "GlobalConnection_" + i.ToString();
                servico.logicadoservico.ServiceName = "IS_Processador_ERP_" + i.ToString();
                // Connection strings are resolved in the constructor, so a missing setting or mdb
                // file fails before any instance starts.
                servico.logicadoservico.PrepararConexoes();
                servicos.Add(servico);
            }
        }

        protected override void OnStart(string[] args)
        {
            base.OnStart(args);
            foreach (ServiceInstance servico in servicos)
            {
                servico.Iniciar();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            foreach (ServiceInstance servico in servicos)
            {
                servico.Parar();
            }
        }

        /// <summary>
        /// Continuar calls Iniciar on each instance, which starts a new thread.
        /// </summary>
        protected override void OnContinue()
        {
            base.OnContinue();

            foreach (ServiceInstance servico in servicos)
            {
                servico.Continuar();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            foreach (ServiceInstance servico in servicos)
            {
                servico.Pausar();
            }
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            return base.OnPowerEvent(powerStatus);
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            base.OnSessionChange(changeDescription);
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
        }
    }
}

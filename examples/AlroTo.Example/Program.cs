using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using AlroTo.Framework.Core;
using AlroTo.Framework.Data.DAO;
using AlroTo.Framework.Templates;

namespace AlroTo.Example
{
    /// <summary>
    /// Runs the "servidor" command of SQLs.xml through a Manager and prints its rows, then
    /// processes a small template tree. The argument names the settings file, and so the database:
    /// MariaDB, Postgres or Firebird.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Uso: mono AlroTo.Example.exe MariaDB|Postgres|Firebird");
                return;
            }
            if (AppDomain.CurrentDomain.SetupInformation.ConfigurationFile.EndsWith(args[0] + ".config"))
                Executar();
            else
            {
                // Settings come from the running domain's configuration file, so the example runs
                // again in a domain that reads the file named.
                AppDomainSetup setup = new AppDomainSetup();
                setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
                setup.ConfigurationFile = Path.Combine(setup.ApplicationBase, args[0] + ".config");
                AppDomain.CreateDomain(args[0], null, setup).ExecuteAssembly(typeof(Program).Assembly.Location, args);
            }
        }

        static void Executar()
        {
            Console.WriteLine("DatabaseProvider: " + Settings.GetString("DatabaseProvider"));
            Utils.DoAction(Settings.GetString("Connection"), manager =>
            {
                IDbCommand command = manager.NewCommand(SQLs.Get("servidor"), CommandType.Text);
                Utils.ReadAll(command.ExecuteReader(), r => Console.WriteLine(r.GetString("usuario") + " | " + r.GetString("versao")));
            });

            Texto raiz = new Texto("Olá, $$$(nome)!");
            raiz.Add(new Texto("Hoje é $$$(dia); até $$$(dia) que vem, $$$(nome)."));
            raiz.Add(new Texto("Fim."));
            StringBuilder sb = new StringBuilder();
            raiz.Process(sb, 0, 1);
            Console.Write(sb);
        }
    }

    /// <summary>
    /// Writes its text and the params it names, then its children one level in.
    /// </summary>
    class Texto : BaseNode
    {
        private readonly string texto;
        private readonly List<string> parametros = new List<string>();

        public Texto(string texto)
        {
            this.texto = texto;
            InitParams(parametros, texto);
        }

        public override void Process(StringBuilder sb, int ident, int ordem)
        {
            sb.AppendLine(new string(' ', ident) + texto + "   params: " + string.Join(", ", parametros));
            ProcessChildNodes(sb, ident + 2, ordem);
        }
    }
}

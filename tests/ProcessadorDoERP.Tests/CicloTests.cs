/*
 * Integration tests for the ERP processing service on MariaDB, reached through the
 * LocalConnection_1 setting. Each test calls the non-public lifecycle methods of Program by
 * reflection: OnStart, OnStop, OnPause and OnContinue. Each run recreates the service's Engines
 * row, starts the service, then polls the database until each step's condition holds, and always
 * stops the service at the end. The Program instance is held in static state. The failure tests
 * swap the IS_Processar_Assincrono procedure for one that raises an error, then restore the
 * definition they saved.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using AlroTo.Framework.Core;
using AlroTo.Framework.Data.DAO;
using AlroTo.Framework.Tests;
using EvreLin;
using ProcessadorDoERP;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProcessadorDoERP.Tests
{
    /// <summary>
    /// Cycles of the service on MariaDB, started and stopped through Program as the console start
    /// does, on an Engines row of its own (serviceID of App.config).
    /// </summary>
    public class CicloTests
    {
        private static readonly string Conexao = Settings.GetString("LocalConnection_1");
        private const string Servico = "Servico.ProcessadorDoERP.Teste";
        /// <summary>
        /// Set by each Rodar call, so that later steps and OnStop act on the instance that was
        /// started.
        /// </summary>
        private static object programa;

        private static object Executar(string sql, params object[] valores)
        {
            return Banco.Executar(Conexao, sql, valores);
        }

        private static int NovaOperacao()
        {
            Executar("insert into operacoes (conteudo, assincrono) values ('teste', 'S')");
            // Takes the highest code as the new row's code, which is correct only while nothing
            // else inserts into operacoes between the two statements.
            return Convert.ToInt32(Executar("select max(codigo) from operacoes"));
        }

        private static string Operacao(int codigo)
        {
            // Joins both flags into two letters, so one compare checks both: "NN" means untouched
            // and "SS" means started and finished.
            return (string)Executar("select concat(iniciado, finalizado) from operacoes where codigo = @p0", codigo);
        }

        private static int UltimoLog()
        {
            // Gives 0 on an empty table, so a later Logs call with codigo > 0 counts every row.
            return Convert.ToInt32(Executar("select coalesce(max(codigo), 0) from log_console"));
        }

        private static long Logs(string texto, Status tipo, int depoisDe)
        {
            // Counts only rows after the given mark, so earlier tests' entries are ignored; texto
            // is a LIKE pattern and may hold % wildcards.
            return (long)Executar("select count(*) from log_console where texto like @p0 and tipo = @p1 and codigo > @p2", texto, (int)tipo, depoisDe);
        }

        private static bool Esperar(Func<bool> condicao)
        {
            // Up to 75 checks with a 200 ms pause after each failed check, so about 15 seconds
            // before it gives up.
            for (int i = 0; i < 75; i++, Thread.Sleep(200))
                if (condicao()) return true;
            return false;
        }

        private static object Programa(string metodo, object programa = null)
        {
            // Program is looked up by name because it is not accessible from here, and it is
            // created through its non-public constructor.
            Type tipo = typeof(LogicaDoServicoProcessadorDoERP).Assembly.GetType("ProcessadorDoERP.Program");
            programa = programa ?? Activator.CreateInstance(tipo, true);
            // OnStart receives an empty argument array, and the other methods receive none. The
            // instance is returned so calls can be chained.
            tipo.GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(programa, metodo == "OnStart" ? new object[] { new string[0] } : null);
            return programa;
        }

        /// <summary>
        /// Runs the service through Program, on a new Engines row, while each step holds in turn.
        /// </summary>
        private static bool Rodar(string ativo, params Func<bool>[] etapas)
        {
            Executar("delete from Engines where identificacao = @p0", Servico);
            Executar("insert into Engines (identificacao, codigoloja, sleep, ativo) values (@p0, '0', 20, @p1)", Servico, ativo);
            programa = Programa("OnStart");
            try
            {
                // All stops at the first step that times out, so the later steps never run.
                return etapas.All(Esperar);
            }
            finally
            {
                // Runs even when a step times out or throws, so no service loop outlives its test.
                Programa("OnStop", programa);
            }
        }

        private static int Status()
        {
            // A null status reads as 0.
            return Convert.ToInt32(Executar("select coalesce(status, 0) from Engines where identificacao = @p0", Servico));
        }

        private static string Procedimento()
        {
            string create = null;
            Utils.DoAction(Conexao, m =>
            {
                IDataReader r = m.NewCommand("show create procedure IS_Processar_Assincrono", CommandType.Text).ExecuteReader();
                r.Read();
                // Column 2 of SHOW CREATE PROCEDURE holds the full create statement.
                create = r.GetString(2);
                r.Close();
            });
            return create;
        }

        private static bool CriarProcedimento(string create)
        {
            Executar("drop procedure IS_Processar_Assincrono");
            Executar(create);
            // Returns true so that it can also serve as a step in Rodar.
            return true;
        }

        /// <summary>
        /// Starts the pending operations, then fails.
        /// </summary>
        private const string Falha = "create procedure IS_Processar_Assincrono() begin " +
            "update operacoes set iniciado = 'S' where iniciado = 'N' and assincrono = 'S'; " +
            "signal sqlstate '45000' set message_text = 'falha do teste'; end";

        [Fact]
        public void ActiveCycleProcessesTheAsynchronousOperationsAndPings()
        {
            DateTime inicio = DateTime.Now.AddSeconds(-1);
            int log = UltimoLog(), operacao = NovaOperacao();
            Assert.True(Rodar("S", () => Operacao(operacao) == "SS" && Status() == (int)EvreLin.Status.Dormindo));
            Assert.Equal(1L, Logs("Serviço IS_Processador_ERP_1 ativado", EvreLin.Status.Pronto, log));
            Assert.True((DateTime)Executar("select ultimoPing from Engines where identificacao = @p0", Servico) >= inicio);
            // IS_FREE_LOCK returns 1 only when no session holds the lock, so this shows the
            // service released it on stop.
            Assert.Equal(1, Convert.ToInt32(Executar("select IS_FREE_LOCK(@p0)", "lock_" + Servico)));
        }

        [Fact]
        public void InactiveRowProcessesNothingAndLogsDesativado()
        {
            int log = UltimoLog(), operacao = NovaOperacao();
            Assert.True(Rodar("N", () => Logs("Serviço IS_Processador_ERP_1 desativado", EvreLin.Status.Desativado, log) == 1));
            // Gives an inactive service time to touch the operation anyway, before the check that
            // it is still NN.
            Thread.Sleep(500);
            Assert.Equal("NN", Operacao(operacao));
            // Marks the operation done, so that later active runs do not pick it up.
            Executar("update operacoes set iniciado = 'S', finalizado = 'S' where codigo = @p0", operacao);
        }

        [Fact]
        public void PauseAndContinueWithinOneSleepLeaveOneLoop()
        {
            int log = 0;
            Assert.True(Rodar("S",
                () => Status() == (int)EvreLin.Status.Dormindo,
                () =>
                {
                    // By then the loops of earlier tests have logged their stop.
                    Thread.Sleep(500);
                    log = UltimoLog();
                    // Pauses and then continues the same instance. The non-null result always lets
                    // the step pass.
                    return Programa("OnContinue", Programa("OnPause", programa)) != null;
                },
                () => Logs("Serviço parado", EvreLin.Status.Nulo, log) == 1));
        }

        [Fact]
        public void FailingCycleRollsBackAndItsErrorReachesLogAndEngines()
        {
            string original = Procedimento();
            CriarProcedimento(Falha);
            try
            {
                int log = UltimoLog(), operacao = NovaOperacao();
                Assert.True(Rodar("S", () => Logs("falha do teste%", EvreLin.Status.Erro, log) > 0));
                // The procedure set iniciado before signalling, so "NN" shows the cycle's work was
                // rolled back.
                Assert.Equal("NN", Operacao(operacao));
                Assert.Equal((int)EvreLin.Status.Erro, Status());
                Assert.StartsWith("falha do teste", (string)Executar("select UltimoErro from Engines where identificacao = @p0", Servico));
            }
            finally
            {
                CriarProcedimento(original);
            }
        }

        [Fact]
        public void MoreThanTenErrorsRestartTheThread()
        {
            string original = Procedimento();
            int log = UltimoLog();
            try
            {
                // A good cycle first: the Engines sleep it reads (20 ms) paces the failing ones.
                Assert.True(Rodar("S",
                    () => Status() == (int)EvreLin.Status.Dormindo,
                    () => CriarProcedimento(Falha),
                    () => ServiceInstance.totalErros > 10,
                    () => CriarProcedimento(original),
                    () => Logs("Reiniciando Thread do Serviço...", EvreLin.Status.Nulo, log) == 1));
                // Steps: a good cycle, then the failing procedure until more than ten errors, then
                // the restored procedure until the restart is logged. A restart leaves the error
                // counter at zero.
                Assert.Equal(0, ServiceInstance.totalErros);
            }
            finally
            {
                // Restores again in case a step timed out before its own restore ran.
                CriarProcedimento(original);
            }
        }
    }
}

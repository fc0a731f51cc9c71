/*
 * Runs LogicaDoServico and Monitor against a PostgreSQL print queue. Each test inserts jobs into
 * impressao_fila_generica and then runs either one processing pass or the background monitor. It
 * then checks the row's finalizado, partition and erro columns and the log_console entries. It
 * also checks the output file, spooler folder, PDF queue or fiscal-printer file. Test parallelism
 * is off because every test shares the same queue table and output files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using AlroTo.Framework.Core;
using AlroTo.Framework.Tests;
using MonitorDeImpressao.Drivers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MonitorDeImpressao.Tests
{
    /// <summary>
    /// LogicaDoServico against PostgreSQL, with the serial TESTE of App.config.
    /// </summary>
    public class ProcessarTests
    {
        private static readonly string Conexao = Settings.GetString("LocalConnection");
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own LogicaDoServico and
        /// temporary folder.
        /// </summary>
        private readonly LogicaDoServico logica = new LogicaDoServico();
        private readonly string pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ProcessarTests()
        {
            Directory.CreateDirectory(pasta);
            // Closes every pending job left in the queue, so a pass sees only the jobs this test
            // inserts.
            Executar("update impressao_fila_generica set finalizado = 'S', partition = 1 where finalizado = 'N'");
        }

        private static object Executar(string sql, params object[] valores)
        {
            return Banco.Executar(Conexao, sql, valores);
        }

        /// <summary>
        /// Returns the new job's codigo; tipoDeConteudo is always RAW, and serial defaults to
        /// TESTE, the serial the service is configured with.
        /// </summary>
        private static int Enfileirar(string conteudo, LogicaDoServico.MetodoDeAcesso metodo, string destino,
            LogicaDoServico.Driver driver = LogicaDoServico.Driver.Texto, string serial = "TESTE")
        {
            return Convert.ToInt32(Executar("insert into impressao_fila_generica (conteudo, tipoDeConteudo, metodoDeAcesso, destino, driver, serial) " +
                "values (@p0, 'RAW', @p1, @p2, @p3, @p4) returning codigo", conteudo, (int)metodo, destino, (int)driver, serial));
        }

        private static string Situacao(int codigo)
        {
            // Packs finalizado, partition and erro into one string: S1 means closed without error,
            // N0 means still pending, and S1 followed by text means closed with that error.
            return (string)Executar("select finalizado || partition || coalesce(erro, '') from impressao_fila_generica where codigo = @p0", codigo);
        }

        [Fact]
        public void ArquivoJobOfTheConfiguredSerialIsWrittenClosedAndLogged()
        {
            string arquivo = Path.Combine(pasta, "porta.txt");
            int job = Enfileirar("linha 1\nação", LogicaDoServico.MetodoDeAcesso.Arquivo, arquivo);
            int outroSerial = Enfileirar("outro", LogicaDoServico.MetodoDeAcesso.Arquivo, arquivo, serial: "OUTRO");
            logica.Processar();
            // Reading as code page 28591 (ISO-8859-1) checks that the accented text was written
            // one byte per character.
            Assert.Equal("linha 1\nação", File.ReadAllText(arquivo, System.Text.Encoding.GetEncoding(28591)));
            Assert.Equal("S1", Situacao(job));
            // The job of another serial stays untouched and is not logged.
            Assert.Equal("N0", Situacao(outroSerial));
            Assert.Equal(1L, Tentativas(job));
            Assert.Equal(1, LogicaDoServico.SleepMultiplicator);
        }

        [Fact]
        public void FailingJobIsClosedWithItsErrorAndNotified()
        {
            // The queue says PPLA but the document names XYZ; the refusal must become the job's
            // error and a notification under serial TESTE.
            int job = Enfileirar("<PrinterDoc driver=\"XYZ\"/>", LogicaDoServico.MetodoDeAcesso.Arquivo, Path.Combine(pasta, "x"), LogicaDoServico.Driver.PPLA);
            logica.Processar();
            Assert.Equal("S1Driver de impressora <XYZ> não reconhecido", Situacao(job));
            Assert.Equal("TESTE", Executar("select serial from notificacoes where mensagem = @p0 order by codigo desc limit 1", "Driver de impressora <XYZ> não reconhecido"));
        }

        [Fact]
        public void PortasComJobToAMissingPortStaysOpen()
        {
            // A port that does not exist leaves the job pending with no error, to be tried on a
            // later pass.
            int job = Enfileirar("texto", LogicaDoServico.MetodoDeAcesso.PortasCOM, Path.Combine(pasta, "ttyS99"));
            logica.Processar();
            Assert.Equal("N0", Situacao(job));
        }

        [Fact]
        public void DriveGenericoJobReachesTheSpooler()
        {
            // WINSPOOL_DIR sends spooler output into the test folder, where the file takes the
            // queue name Balcao.
            Environment.SetEnvironmentVariable("WINSPOOL_DIR", pasta);
            int job = Enfileirar("<PrinterDoc driver=\"DR600\"><b>Total</b></PrinterDoc>", LogicaDoServico.MetodoDeAcesso.DriveGenerico, "Balcao", LogicaDoServico.Driver.DR600);
            logica.Processar();
            Assert.Equal("\u001BETotal\u001BF", File.ReadAllText(Path.Combine(pasta, "Balcao")));
            Assert.Equal("S1", Situacao(job));
        }

        [Fact]
        public void DriveProprioJobReachesTheCupsPdfQueue()
        {
            string marca = "Cupom " + DateTime.Now.Ticks;
            string saida = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            // One second of slack covers file timestamps coarser than DateTime.Now.
            DateTime inicio = DateTime.Now.AddSeconds(-1);
            int job = Enfileirar("Loja\n" + marca, LogicaDoServico.MetodoDeAcesso.DriveProprio, "PDF");
            logica.Processar();
            Assert.Equal("S1", Situacao(job));
            // Polls up to 60 times, 500 ms apart (about 30 seconds), for a recent PDF whose text
            // contains the unique marker.
            for (int espera = 0; espera < 60; espera++, Thread.Sleep(500))
                if (Directory.Exists(saida) && Directory.GetFiles(saida, "*.pdf").Where(f => File.GetLastWriteTime(f) >= inicio).Any(f => Texto(f).Contains(marca)))
                    return;
            Assert.Fail("nenhum PDF com " + marca + " em " + saida);
        }

        private static string Texto(string pdf)
        {
            // pdftotext with - as the output writes the extracted text to standard output.
            Process p = Process.Start(new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
            string texto = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return texto;
        }

        [Fact]
        public void DllJobPrintsACupomOnTheFiscalPrinter()
        {
            // The test expects the fiscal printer to write to ecf-teste.txt in the working folder,
            // so the file starts empty.
            File.WriteAllText("ecf-teste.txt", "");
            int job = Enfileirar("<ECF modelo=\"epson\" versao=\"1.8\"><cupom cpf=\"1\" nome=\"Ana\" endereco=\"Rua\" obs=\"Volte sempre\">" +
                "<item codigo=\"7\" descricao=\"Cafe\" aliquota=\"T18\" qtd=\"2\" valor=\"3\"/><efetuarPagamento forma=\"00\" valor=\"4\" desconto=\"0\"/>" +
                "<efetuarPagamento forma=\"00\" valor=\"6\" desconto=\"0\"/>" +
                "</cupom><abrirRelatorioGerencial/>A|B<fecharRelatorioGerencial/></ECF>", LogicaDoServico.MetodoDeAcesso.DLL, "");
            logica.Processar();
            Assert.Equal("S1", Situacao(job));
            string impresso = File.ReadAllText("ecf-teste.txt");
            // 2 x 3.00 gives 6.00, and payments of 4 and 6 make 10, so the total stays 6.00 and
            // the change is 4.00. The empty line is the empty footer, and A|B became two report
            // lines.
            Assert.Contains("001 7 Cafe 2 x 3.00 T18 6.00\n", impresso);
            Assert.Contains("Dinheiro R$ 4.00\nDinheiro R$ 6.00\nTOTAL R$ 6.00\nTROCO R$ 4.00\n\nVolte sempre\nFIM DO CUPOM\nRELATORIO GERENCIAL\nA\nB\nFIM DO RELATORIO\n", impresso);
        }

        [Fact]
        public void Ecf17VocabularyPrintsACupomAndDeactivatesAtTheEnd()
        {
            File.WriteAllText("ecf-teste.txt", "");
            ECF_1_7 ecf = new ECF_1_7(logica, "bematech");
            // Here set_FormaPagamento adds Cartao after Dinheiro, so it gets index 01, which the
            // payment uses. desconto 1 takes the 5.00 item to 4.00 and the change to 1.00, and the
            // two empty lines are the empty footer and observation.
            XmlReader r = XmlReader.Create(new StringReader("<ECF><set_FormaPagamento descricao=\"Cartao\"/><cupom cpf=\"\" nome=\"\" endereco=\"\" obs=\"\">" +
                "<item codigo=\"1\" descricao=\"Pao\" aliquota=\"FF\" qtd=\"1\" valor=\"5\"/><efetuaPagamento forma=\"01\" valor=\"5\" desconto=\"1\"/>" +
                "</cupom><LeituraX/></ECF>"));
            // Self-closing elements give XmlReader only an Element node, so BeginTag alone must
            // handle them; EndTag sees only cupom and ECF.
            while (r.Read())
            {
                if (r.NodeType == XmlNodeType.Element) ecf.BeginTag(r);
                else if (r.NodeType == XmlNodeType.EndElement) ecf.EndTag(r);
            }
            Assert.Contains("DESCONTO R$ 1.00\nCartao R$ 5.00\nTOTAL R$ 4.00\nTROCO R$ 1.00\n\n\nFIM DO CUPOM\nLEITURA X\n", File.ReadAllText("ecf-teste.txt"));
            // Closing the ECF element deactivated the printer, so it refuses any further command.
            Assert.Throws<InvalidOperationException>(() => ecf.AbrirRelatorioGerencial());
        }

        [Fact]
        public void NotificateStoresTheMessage()
        {
            string mensagem = "Pouco Papel " + Guid.NewGuid();
            logica.Notificate(mensagem);
            Assert.Equal("TESTE", Executar("select serial from notificacoes where mensagem = @p0", mensagem));
        }

        [Fact]
        public void MonitorPrintsUntilStoppedAndAgainWhenContinued()
        {
            Monitor monitor = new Monitor();
            string arquivo = Path.Combine(pasta, "monitor.txt");
            // Esperar gives each check about 3 seconds, so the monitor must pick a job up within
            // that time.
            monitor.Iniciar();
            int primeiro = Enfileirar("um", LogicaDoServico.MetodoDeAcesso.Arquivo, arquivo);
            Assert.True(Esperar(() => Situacao(primeiro) == "S1"));
            monitor.Parar();
            // The pause lets a pass that is already running end before the second job is queued.
            Thread.Sleep(1500);
            int segundo = Enfileirar("dois", LogicaDoServico.MetodoDeAcesso.Arquivo, arquivo);
            Assert.False(Esperar(() => Situacao(segundo) == "S1"));
            monitor.Continuar();
            Assert.True(Esperar(() => Situacao(segundo) == "S1"));
            // A second Continuar is called while already running. Over the next 4 seconds the file
            // job must be logged exactly once, and the job on the missing port is retried between
            // one and four times.
            monitor.Continuar();
            int terceiro = Enfileirar("tres", LogicaDoServico.MetodoDeAcesso.Arquivo, arquivo);
            int aberto = Enfileirar("quatro", LogicaDoServico.MetodoDeAcesso.PortasCOM, Path.Combine(pasta, "ttyS99"));
            Thread.Sleep(4000);
            Assert.Equal(1L, Tentativas(terceiro));
            Assert.InRange(Tentativas(aberto), 1L, 4L);
            monitor.Parar();
        }

        private static long Tentativas(int codigo)
        {
            // The trailing space in the pattern keeps job 12 from also counting the lines of job
            // 123.
            return (long)Executar("select count(*) from log_console where texto like @p0 and tipo = 108", "Imprimindo registro " + codigo + " %");
        }

        private static bool Esperar(Func<bool> condicao)
        {
            // Makes up to 15 checks, 200 ms apart, for about 3 seconds.
            for (int i = 0; i < 15; i++, Thread.Sleep(200))
                if (condicao()) return true;
            return false;
        }
    }
}

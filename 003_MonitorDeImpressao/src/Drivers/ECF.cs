/*
 * Turns a stream of XML commands into calls on an ACBr fiscal printer (ECF). The code reading the
 * XML passes each start element to BeginTag and each end element to EndTag. BeginTag chooses an
 * action by element name and takes its arguments from attributes by position. EndTag closes the
 * coupon on cupom and deactivates the device on ECF. The observation text from the cupom start
 * element is kept in a field until the matching end element closes the coupon, and query commands
 * print their results to the console.
 */
using ACBrFramework.ECF;
using AlroTo.Framework.Core;
using System;
using System.Xml;

namespace MonitorDeImpressao.Drivers
{
    /// <summary>
    /// Driver para ECFs. 
    /// Este driver converte os comandos da aplicação em comandos individuais para o ECF
    /// </summary>
    public class ECF
    {
        /// <summary>
        /// One device instance is shared by every command. The constructor sets its model, port and
        /// baud and then activates it, and the ECF end tag deactivates it.
        /// </summary>
        private ACBrECF dispositivo = new ACBrECF();
        /// <summary>
        /// Holds the fourth attribute of the latest cupom element until EndTag passes it to
        /// FecharCupom, and each new coupon overwrites it.
        /// </summary>
        private string observacoes;

        public int Error = 0;

        /// <summary>
        /// Cria o driver para uma ECF.
        /// </summary>
        /// <param name="Modelo">Modelo da ECF</param>
        public ECF(String Modelo)
        {
            // The comparisons are exact and case-sensitive, so "Epson" or any other string matches
            // none of them and leaves the model as the ACBrECF instance had it.
            if (Modelo == "epson")
            {
                dispositivo.Modelo = ModeloECF.Epson;
            }

            if (Modelo == "daruma")
            {
                dispositivo.Modelo = ModeloECF.Daruma;
            }

            if (Modelo == "bematech")
            {
                dispositivo.Modelo = ModeloECF.Bematech;
            }

            // Port and baud come from settings, with COM3 and 115200 used when the keys are
            // absent. They are set before Inicializar so that activation uses them.
            dispositivo.Porta = Settings.GetString("ECF_PORT", "COM3");
            dispositivo.Device.Baud = Settings.GetInt("ECF_BAUD", 115200);

            Inicializar();
        }

        /// <summary>
        /// The constructor calls this, so a new ECF is already active. After the ECF end tag has
        /// deactivated the device, this activates it again.
        /// </summary>
        public void Inicializar()
        {
            dispositivo.Ativar();
        }



        /// <summary>
        /// Attributes are read by index, not by name, so the XML must list them in the order each
        /// handler expects. decimal.Parse and Double.Parse use the current culture, so whether
        /// "1,50" or "1.50" parses depends on the machine. An element name that matches none of the
        /// branches is ignored.
        /// </summary>
        internal void BeginTag(XmlReader r)
        {
            if (r.LocalName == "cupom")
            {
                // The cupom attributes are read in order as CPF, name, address and observation
                // text.
                IniciarCupom(r.GetAttribute(0),
                    r.GetAttribute(1),
                    r.GetAttribute(2),
                    r.GetAttribute(3));
            }
            else if (r.LocalName == "item")
            {
                // The item attributes are read in order as code, description, tax rate, quantity
                // and unit price.
                AdicionarItemNoCupom(
                    r.GetAttribute(0),
                    r.GetAttribute(1),
                    r.GetAttribute(2),
                    decimal.Parse(r.GetAttribute(3)),
                    decimal.Parse(r.GetAttribute(4)));
            }
            else if (r.LocalName == "efetuaPagamento")
            {
                // The efetuaPagamento attributes are read in order as payment method code, amount
                // and discount.
                EfetuaPagamento(
                    r.GetAttribute(0),
                    decimal.Parse(r.GetAttribute(1)),
                    decimal.Parse(r.GetAttribute(2)));
            }
            else if (r.LocalName == "desconto")
            {
                SelecionarDesconto(
                    Double.Parse(r.GetAttribute(0)));
            }
            else if (r.LocalName == "LeituraX")
            {
                LeituraX();
            }
            else if (r.LocalName == "ReducaoZ")
            {
                ReducaoZ();
            }
            else if (r.LocalName == "AbrirGaveta")
            {
                AbrirGaveta();
            }
            else if (r.LocalName == "CancelaCupom")
            {
                CancelarCupom();
            }
            else if (r.LocalName == "get_FormasPagamento")
            {
                MostrarFormasPagamento();
            }
            else if (r.LocalName == "get_HorarioVerao")
            {
                Consultar_HorarioVerao();
            }
            else if (r.LocalName == "MudarHorarioVerao")
            {
                MudarHorarioVerao();
            }
            else if (r.LocalName == "get_Aliquotas")
            {
                MostraAliquotas();
            }
            else if (r.LocalName == "set_FormaPagamento")
            {
                Cadastra_FormasPagamento(r.GetAttribute(0));
            }
            else if (r.LocalName == "LeituraMFC")
            {
                // The first two attributes are parsed as dates inside LeituraMFC, and the third is
                // the output file name, passed through unchanged.
                LeituraMFC(r.GetAttribute(0), r.GetAttribute(1), r.GetAttribute(2));
            }
        }

        internal void EndTag(XmlReader r)
        {
            if (r.LocalName == "cupom")
            {
                FecharCupom(observacoes);
            }
            if (r.LocalName == "ECF")
            {
                dispositivo.Desativar();
            }
        }


        private void EfetuaPagamento(string codFormaPagto, decimal valor, decimal desconto)
        {
            try
            {
                // The discount is negated because SubtotalizaCupom takes a signed adjustment. For
                // example, a discount of 5.00 is sent as -5.00. A coupon already in payment is
                // subtotalized once only.
                if (dispositivo.Estado != EstadoECF.Pagamento)
                    dispositivo.SubtotalizaCupom(desconto * -1, ""); 
                // Each efetuaPagamento element becomes one payment, so a coupon paid several ways
                // uses several elements. Only the first of them subtotalizes.
                dispositivo.EfetuaPagamento(codFormaPagto, valor); 
            }
            catch (Exception ex)
            {
                // Cancelling before rethrowing leaves no half-built coupon open on the printer.
                // CancelarCupom swallows its own errors, so the exception rethrown here is the one
                // from the sale.
                CancelarCupom();

                throw ex;
            }
        }

        private void AdicionarItemNoCupom(string codigo, string descricao, string aliquotaICMS, decimal qtd, decimal valorUnitario)
        {
            try
            {
                dispositivo.VendeItem
                    (
                    codigo, descricao,
                    aliquotaICMS, qtd,
                    valorUnitario
                    );
            }
            catch (Exception ex)
            {
                CancelarCupom();

                throw ex;
            }
        }

        private void AbrirGaveta()
        {
            dispositivo.AbreGaveta();
        }

        private void ReducaoZ()
        {
            // No state check or console output is done here, and device errors reach the caller
            // without cancelling anything.
            dispositivo.ReducaoZ();
        }

        private void LeituraX()
        {
            dispositivo.LeituraX();
        }

        private void SelecionarDesconto(double valor)
        {
        }

        /// <summary>
        /// Se o ECF exigir uma LeituraX, ela é emitida antes de abrir o cupom.
        /// </summary>
        private void IniciarCupom(string cpf, string nome, string endereco, string obs)
        {
            try
            {
                // The observation text is stored before the device is touched, so even a failed
                // opening replaces the previous coupon's text.
                observacoes = obs;

                // Only the RequerX state triggers the extra reading; in any other state the coupon
                // opens directly.
                if (dispositivo.Estado == EstadoECF.RequerX)
                {
                    dispositivo.LeituraX();
                }

                dispositivo.AbreCupom(cpf, nome, endereco);
            }
            catch (Exception ex)
            {
                CancelarCupom();

                throw ex;
            }
        }

        private void FecharCupom(string observacao)
        {
            try
            {
                dispositivo.FechaCupom(observacao);
            }
            catch (Exception ex)
            {
                // A failed close cancels the coupon, so a sale either closes with its observations
                // or is voided.
                CancelarCupom();

                throw ex;
            }
        }

        /// <summary>
        /// Errors from cancelling are discarded. This lets the catch blocks call it without
        /// replacing their own exception, and lets a cancel be tried even when no coupon may be
        /// open.
        /// </summary>
        private void CancelarCupom()
        {
            try
            {
                dispositivo.CancelaCupom();
            }
            catch { }
        }

        private void MostrarFormasPagamento()
        {
            Console.WriteLine("Formas de Pagamento cadastradas na impressora");
            Console.WriteLine("");

            foreach (var item in dispositivo.FormasPagamento)
            {
                // Each line prints the index and the description joined by a hyphen, in the order
                // the device list holds them.
                Console.WriteLine(item.Indice + "-" + item.Descricao);
            }
        }

        private void Cadastra_FormasPagamento(string descricao)
        {
            ///obtem o tamanho da lista que existe atualmente cadastrado no ECF
            ///como a lista conta a partir de zero, o tamanho é a posição seguinte à última
            int Tamanho_Lista = dispositivo.FormasPagamento.Length;
            // The index passed is the current count, the position after the last existing
            // entry. With 5 methods registered, "5" is sent.
            dispositivo.ProgramaFormaPagamento(descricao, false, Tamanho_Lista.ToString());

            // Reloads the list from the device so that FormasPagamento includes the new entry and
            // the next registration gets the next index.
            dispositivo.CarregaFormasPagamento();
        }

        private void Consultar_HorarioVerao()
        {
            if (dispositivo.HorarioVerao == true)
            {
                Console.WriteLine("Este dispositivo está em horário de verão");
            }
            else
            {
                Console.WriteLine("Este dispositivo NÃO está em horário de verão");
            }
        }

        private void MudarHorarioVerao()
        {
            // Both branches call the same toggle. The flag read beforehand only chooses the
            // message, which describes the state after the change.
            if (dispositivo.HorarioVerao == true)
            {
                dispositivo.MudaHorarioVerao();
                Console.WriteLine("Horário configurado para 'Horário Normal' com sucesso");
            }
            else
            {
                dispositivo.MudaHorarioVerao();
                Console.WriteLine("Horário configurado para 'Horário de verão' com sucesso");
            }
        }

        private void MostraAliquotas()
        {
            foreach (var item in dispositivo.Aliquotas)
            {
                // Prints one line per tax rate, with index, rate, sequence, type and total
                // separated by hyphens.
                Console.WriteLine(item.Indice + "-" + item.Aliquota + "-" + item.Sequencia + "-" + item.Tipo + "-" + item.Total);
            }
        }

        private void LeituraMFC(string dataInicial, string dataFinal, string arquivo)
        {
            // DateTime.Parse uses the current culture. A date that cannot be parsed throws before
            // anything is sent to the device.
            dispositivo.PafMF_LMFC_Espelho(DateTime.Parse(dataInicial), DateTime.Parse(dataFinal), arquivo);
        }
    }
}

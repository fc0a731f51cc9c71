/*
 * Wraps an ACBr fiscal printer (ECF) device for the fiscal XML path. The constructor sets the
 * model, port and baud and then activates the device. The protected helpers open a coupon, sell
 * items, subtotal and pay, close or cancel, and run readings and reports. When a coupon step
 * fails, it tries to cancel the open coupon before rethrowing. EmModoDeRelatorioGerencial tracks
 * the gerencial report mode, and XMLPrinterHelper reads it to decide whether text nodes reach
 * EscreverTexto.
 */
using System;
using System.Text;
using System.Xml;

using System.Security.Cryptography;
using ACBrFramework.ECF;
using AlroTo.Framework.Core;

namespace MonitorDeImpressao.Drivers
{
    public class ECFBase
    {
        protected ACBrECF dispositivo = new ACBrECF();

        protected INotificator notificator;
        protected String observacoes;
        /// <summary>
        /// Read by XMLPrinterHelper.Execute, which reports success only when this is 0.
        /// </summary>
        public int Error;

        public Boolean EmModoDeRelatorioGerencial = false;

        /// <summary>
        /// A Modelo other than the three recognized strings leaves the device's default model. Port
        /// and baud fall back to COM3 and 115200 when the settings are absent. Init runs last, so
        /// the device is activated only after model, port, baud and the low-paper handler are in
        /// place.
        /// </summary>
        public ECFBase(INotificator notificator, string Modelo)
		
        {
            this.notificator = notificator;

            if (Modelo == "epson") dispositivo.Modelo = ModeloECF.Epson;
            if (Modelo == "daruma") dispositivo.Modelo = ModeloECF.Daruma;
            if (Modelo == "bematech") dispositivo.Modelo = ModeloECF.Bematech;


            dispositivo.Porta = Settings.GetString("ECF_PORT", "COM3");
            dispositivo.Device.Baud = Settings.GetInt("ECF_BAUD", 115200);
			
            dispositivo.OnPoucoPapel += new EventHandler(dispositivo_OnPoucoPapel);

            Init();
        }

        /// <summary>
        /// XMLPrinterHelper also calls this for each later ECF element, which reactivates the same
        /// device with the configuration set at construction.
        /// </summary>
        public void Init()
        {
            dispositivo.Ativar();
        }

        /// <summary>
        /// Empty hook for subclasses such as the ECF_1_7 and ECF_1_8 types built by
        /// XMLPrinterHelper, which receive every element after the ECF element.
        /// </summary>
        public virtual void BeginTag(System.Xml.XmlReader r)
        {

        }

        public virtual void EndTag(System.Xml.XmlReader r)
        {
 
        }

        /// <summary>
        /// Raised by the device when paper runs low; the message goes to the notificator passed at
        /// construction.
        /// </summary>
        protected void dispositivo_OnPoucoPapel(object sender, EventArgs e)
        {
            notificator.Notificate("Pouco Papel");
        }

        protected void EfetuarPagamento(String codFormaPagto, Decimal valor, Decimal desconto)
        {
            try
            {
                // The discount is passed negated, so a discount of 5.00 becomes a subtotal
                // adjustment of -5.00. A coupon already in payment is subtotalized once only.
                if (dispositivo.Estado != EstadoECF.Pagamento)
                    dispositivo.SubtotalizaCupom(desconto * -1, "");
                dispositivo.EfetuaPagamento(codFormaPagto, valor);                
            }
            catch (Exception e)
            {
                CancelarCupom();
                throw e;
            }
        }

        protected void AdicionarItemNoCupom(
                String codigo, String descricao
              , String aliquotaICMS, Decimal qtd
              , Decimal valorUnitario
            )
        {
            try
            {
                dispositivo.VendeItem(
                        codigo, descricao
                      , aliquotaICMS, qtd, valorUnitario
                    );               
            }
            catch(Exception e)
            {
                CancelarCupom();
                throw e;
            }
        }


        protected void AbrirGaveta()
        {            
            dispositivo.AbreGaveta();           
        }

        protected void RealizarReducaoZ()
        {      
            dispositivo.ReducaoZ();  
        }

        protected void RealizarLeituraX()
        {
            dispositivo.LeituraX();
        }

        /// <summary>
        /// Both dates go through DateTime.Parse, so their format follows the current culture, and
        /// an unparsable string throws before the device is called.
        /// </summary>
        protected void RealizarLeituraMFC(String dataInicial, String dataFinal, String arquivo)
        {
            dispositivo.PafMF_LMFC_Espelho(
                DateTime.Parse(dataInicial)
              , DateTime.Parse(dataFinal)
              , arquivo
            );
        }

        protected void DarDesconto(Double valor)
        {
        }

        protected void IniciarCupom(String cpf, String nome, String endereco, String obs)
        {
            try
            {
                this.observacoes = obs;
                // When the device reports that an X reading is required, the reading is taken
                // first so that the coupon can be opened.
                if(dispositivo.Estado == EstadoECF.RequerX) dispositivo.LeituraX();
                dispositivo.AbreCupom(cpf, nome, endereco);
            }
            catch (Exception e)
            {
                CancelarCupom();
                throw e;
            }
        }

        protected void FecharCupom(String observacao)
        {
            try
            {
                dispositivo.FechaCupom(observacao);
            }
            catch (Exception e)
            {
                CancelarCupom();
                throw e;
            }
        }

        /// <summary>
        /// Every exception from the device is swallowed here, so the callers' catch blocks still
        /// rethrow their own original exception rather than one raised by the cancel.
        /// </summary>
        protected void CancelarCupom()
        {
            try
            {
                dispositivo.CancelaCupom();
            }
            catch
            {

            }
            
        }

        protected void MostrarFormasPagamento()
        {
            Console.WriteLine("Formas de Pagamento cadastradas na impressora");
            Console.WriteLine("");

            foreach (ACBrECFFormaPagamento forma in dispositivo.FormasPagamento)
            {
                Console.WriteLine(forma.Indice.PadLeft(2) + ": " + forma.Descricao);
            }
        }       

        /// <summary>
        /// Programs the slot after the last: with 10 payment methods loaded, index "10" is
        /// added. The list is then reloaded so FormasPagamento shows the change.
        /// </summary>
        protected void MudarFormaPagamento(String descricao)
        {
            int indiceParaAtualizar = dispositivo.FormasPagamento.Length;

            dispositivo.ProgramaFormaPagamento(
                                                descricao
                                              , false
                                              , indiceParaAtualizar.ToString()
                                            );

            dispositivo.CarregaFormasPagamento();
        }

        protected void MostrarHorarioVerao()
        {
            Console.WriteLine("Horário de verão: " + ((dispositivo.HorarioVerao) ? "SIM" : "NAO"));
        }

        protected void MudarHorarioVerao()
        {
            // MudaHorarioVerao toggles the setting either way; the branch only picks a message
            // naming the new state, based on the value read before the toggle. For example, with
            // HorarioVerao true the message reports normal time.
            if (dispositivo.HorarioVerao)
            {
                dispositivo.MudaHorarioVerao();
                Console.WriteLine("Horário configurado para 'Horário Normal' com sucesso");
            }
            else
            {
                dispositivo.MudaHorarioVerao();
                Console.WriteLine("Horário configurado para 'Horário de Verão' com sucesso");
            }
        }


        /// <summary>
        /// Each line shows the index padded to two characters, then rate, sequence, type and total
        /// separated by dashes.
        /// </summary>
        protected void MostrarAliquotas()
        {

            foreach (ACBrECFAliquota aliquota in dispositivo.Aliquotas)
            {
                Console.WriteLine(
                      aliquota.Indice.PadLeft(2)
                   + ": " + aliquota.Aliquota
                   + "-" + aliquota.Sequencia
                   + "-" + aliquota.Tipo
                   + "-" + aliquota.Total
                );
            }
        }

        /// <summary>
        /// The flag is set only after the device call returns, so if AbreRelatorioGerencial throws,
        /// report mode stays off; closing works the same way.
        /// </summary>
        public void AbrirRelatorioGerencial()
        {
            dispositivo.AbreRelatorioGerencial(0);
            EmModoDeRelatorioGerencial = true;
        }

        public void FecharRelatorioGerencial()
        {
            dispositivo.FechaRelatorio();
            EmModoDeRelatorioGerencial = false;
        }

        /// <summary>
        /// Outside report mode the line is ignored. A line containing '|' is split and passed as
        /// several lines, so "A|B" is sent as "A" and "B".
        /// </summary>
        public void EscreverTexto(String linha)
        {
            if (EmModoDeRelatorioGerencial)
            {
                if (linha.Contains("|")) dispositivo.LinhaRelatorioGerencial(linha.Split('|'));
                else
                    dispositivo.LinhaRelatorioGerencial(linha);
            }
        }
        /// <summary>
        /// Passes 0 as the adjustment, so the subtotal carries no discount or surcharge and only
        /// sets the footer message.
        /// </summary>
        public void SubtotalizaCupom(String mensagemRodape)
        {
            dispositivo.SubtotalizaCupom(0, mensagemRodape);
        }
    }
}

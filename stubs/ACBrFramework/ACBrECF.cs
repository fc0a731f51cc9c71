// Stand-in for the ACBr fiscal-printer (ECF) library and its device, which no package registry
// serves; it has only the members that MonitorDeImpressao calls. It keeps the printer's state in
// memory and, once activated, appends what the printer would print to the file that Porta names.
// A command that the printer would refuse in its state throws.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ACBrFramework.ECF
{
    public enum ModeloECF { Nenhum, Epson, Daruma, Bematech }

    public enum EstadoECF { NaoInicializada, Livre, Venda, Pagamento, Relatorio, RequerX }

    public class ACBrDevice
    {
        /// <summary>
        /// Setting Baud has no effect in this stub, whereas the ACBr device uses it as the serial
        /// speed.
        /// </summary>
        public int Baud { get; set; }
    }

    /// <summary>
    /// Indices count from "00", the position in the printer's list.
    /// </summary>
    public class ACBrECFFormaPagamento
    {
        public string Indice { get; internal set; }
        public string Descricao { get; internal set; }
    }

    /// <summary>
    /// One tax code used in sales, with what was sold under it since the last Z reduction.
    /// </summary>
    public class ACBrECFAliquota
    {
        public string Indice { get; internal set; }
        public decimal Aliquota { get; internal set; }
        public int Sequencia { get; internal set; }
        public char Tipo { get; internal set; }
        public decimal Total { get; internal set; }
    }

    public class ACBrECF
    {
        private const int LinhasPorBobina = 3000;

        private bool ativo;
        private EstadoECF estado = EstadoECF.Livre;
        private readonly List<ACBrECFFormaPagamento> formas = new List<ACBrECFFormaPagamento>
        {
            new ACBrECFFormaPagamento { Indice = "00", Descricao = "Dinheiro" }
        };
        private readonly List<ACBrECFAliquota> aliquotas = new List<ACBrECFAliquota>();
        private readonly List<string> cupons = new List<string>();
        private int coo, itens, linhasImpressas;
        private decimal subtotal, descontoAcrescimo, pago, grandeTotal, vendaBrutaDiaria;
        private string rodape;

        public ModeloECF Modelo { get; set; }
        public string Porta { get; set; }
        public ACBrDevice Device { get; } = new ACBrDevice();
        public bool HorarioVerao { get; private set; }
        public ACBrECFFormaPagamento[] FormasPagamento { get; private set; }

        public event EventHandler OnPoucoPapel;

        public EstadoECF Estado
        {
            get { return ativo ? estado : EstadoECF.NaoInicializada; }
        }

        public ACBrECFAliquota[] Aliquotas
        {
            get { return aliquotas.ToArray(); }
        }

        private static string Valor(decimal valor)
        {
            return valor.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private void Exigir(params EstadoECF[] estados)
        {
            if (!ativo)
                throw new InvalidOperationException("ECF não ativado");
            if (estados.Length > 0 && !estados.Contains(estado))
                throw new InvalidOperationException("Comando não aceito pelo ECF no estado " + estado);
        }

        private void Imprimir(params string[] linhas)
        {
            File.AppendAllLines(Porta, linhas);
            linhasImpressas += linhas.Length;
            if (linhasImpressas > LinhasPorBobina - 100 && OnPoucoPapel != null)
                OnPoucoPapel(this, EventArgs.Empty);
        }

        public void Ativar()
        {
            if (string.IsNullOrEmpty(Porta))
                throw new InvalidOperationException("Porta do ECF não informada");
            File.AppendAllText(Porta, "");
            ativo = true;
            CarregaFormasPagamento();
        }

        public void Desativar()
        {
            ativo = false;
        }

        public void AbreCupom(string cpf, string nome, string endereco)
        {
            Exigir(EstadoECF.Livre);
            coo++;
            itens = 0;
            subtotal = descontoAcrescimo = pago = 0;
            rodape = "";
            estado = EstadoECF.Venda;
            Imprimir("CUPOM FISCAL  COO:" + coo.ToString("000000"), "CONSUMIDOR: " + cpf + " " + nome + " " + endereco);
        }

        public void VendeItem(string codigo, string descricao, string aliquotaICMS, decimal qtd, decimal valorUnitario)
        {
            Exigir(EstadoECF.Venda);
            if (qtd <= 0 || valorUnitario < 0)
                throw new ArgumentException("Quantidade ou valor do item inválido");
            decimal total = Math.Round(qtd * valorUnitario, 2);
            ACBrECFAliquota aliquota = aliquotas.FirstOrDefault(a => a.Indice == aliquotaICMS);
            if (aliquota == null)
            {
                decimal percentual;
                decimal.TryParse(aliquotaICMS.TrimStart('T', 'S'), NumberStyles.Number, CultureInfo.InvariantCulture, out percentual);
                aliquota = new ACBrECFAliquota { Indice = aliquotaICMS, Aliquota = percentual, Sequencia = aliquotas.Count + 1, Tipo = aliquotaICMS.StartsWith("S") ? 'S' : 'T' };
                aliquotas.Add(aliquota);
            }
            aliquota.Total += total;
            subtotal += total;
            itens++;
            Imprimir(itens.ToString("000") + " " + codigo + " " + descricao + " " + qtd.ToString(CultureInfo.InvariantCulture) +
                " x " + Valor(valorUnitario) + " " + aliquotaICMS + " " + Valor(total));
        }

        /// <summary>
        /// A negative value is a discount. Once the coupon is in payment, the printer refuses it.
        /// </summary>
        public void SubtotalizaCupom(decimal descontoAcrescimo, string mensagemRodape)
        {
            Exigir(EstadoECF.Venda);
            if (subtotal + descontoAcrescimo < 0)
                throw new ArgumentException("Desconto maior que o subtotal do cupom");
            this.descontoAcrescimo = descontoAcrescimo;
            rodape = mensagemRodape;
            estado = EstadoECF.Pagamento;
            Imprimir("SUBTOTAL R$ " + Valor(subtotal), (descontoAcrescimo < 0 ? "DESCONTO R$ " : "ACRESCIMO R$ ") + Valor(Math.Abs(descontoAcrescimo)));
        }

        public void EfetuaPagamento(string codFormaPagto, decimal valor)
        {
            Exigir(EstadoECF.Pagamento);
            int indice;
            if (!int.TryParse(codFormaPagto, out indice) || indice < 0 || indice >= formas.Count)
                throw new ArgumentException("Forma de pagamento <" + codFormaPagto + "> não programada");
            if (valor <= 0)
                throw new ArgumentException("Valor do pagamento inválido");
            pago += valor;
            Imprimir(formas[indice].Descricao + " R$ " + Valor(valor));
        }

        public void FechaCupom(string observacao)
        {
            Exigir(EstadoECF.Pagamento);
            decimal total = subtotal + descontoAcrescimo;
            if (pago < total)
                throw new InvalidOperationException("Cupom não totalmente pago: faltam R$ " + Valor(total - pago));
            grandeTotal += total;
            vendaBrutaDiaria += total;
            cupons.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " COO:" + coo.ToString("000000") + " R$ " + Valor(total));
            estado = EstadoECF.Livre;
            Imprimir("TOTAL R$ " + Valor(total), "TROCO R$ " + Valor(pago - total), rodape, observacao, "FIM DO CUPOM");
        }

        public void CancelaCupom()
        {
            Exigir(EstadoECF.Venda, EstadoECF.Pagamento);
            estado = EstadoECF.Livre;
            Imprimir("CUPOM CANCELADO  COO:" + coo.ToString("000000"));
        }

        /// <summary>
        /// Only checks that the stub is active; the ACBr component sends the printer the command
        /// that opens the cash drawer.
        /// </summary>
        public void AbreGaveta()
        {
            Exigir();
        }

        public void LeituraX()
        {
            Exigir(EstadoECF.Livre);
            Imprimir("LEITURA X", "COO:" + coo.ToString("000000"), "VENDA BRUTA DIARIA R$ " + Valor(vendaBrutaDiaria), "GT R$ " + Valor(grandeTotal));
        }

        public void ReducaoZ()
        {
            Exigir(EstadoECF.Livre);
            Imprimir("REDUCAO Z", "VENDA BRUTA DIARIA R$ " + Valor(vendaBrutaDiaria), "GT R$ " + Valor(grandeTotal));
            vendaBrutaDiaria = 0;
            aliquotas.Clear();
        }

        /// <summary>
        /// Programs the method at the position given; the position after the last adds one.
        /// FormasPagamento shows it after CarregaFormasPagamento.
        /// </summary>
        public void ProgramaFormaPagamento(string descricao, bool permiteVinculado, string posicao)
        {
            // permiteVinculado is ignored here, whereas ACBr passes it to the printer when
            // programming the payment method.
            Exigir(EstadoECF.Livre);
            int indice = int.Parse(posicao);
            if (indice < 0 || indice > formas.Count)
                throw new ArgumentException("Posição de forma de pagamento inválida: " + posicao);
            if (indice == formas.Count)
                formas.Add(new ACBrECFFormaPagamento { Indice = indice.ToString("00") });
            formas[indice].Descricao = descricao;
        }

        public void CarregaFormasPagamento()
        {
            Exigir();
            FormasPagamento = formas.Select(f => new ACBrECFFormaPagamento { Indice = f.Indice, Descricao = f.Descricao }).ToArray();
        }

        /// <summary>
        /// Only flips the flag in memory, whereas ACBr sends the daylight-saving change to the
        /// printer.
        /// </summary>
        public void MudaHorarioVerao()
        {
            Exigir(EstadoECF.Livre);
            HorarioVerao = !HorarioVerao;
        }

        /// <summary>
        /// Writes to the file the coupons closed between the two dates, whole days.
        /// </summary>
        public void PafMF_LMFC_Espelho(DateTime dataInicial, DateTime dataFinal, string arquivo)
        {
            Exigir(EstadoECF.Livre);
            string inicio = dataInicial.ToString("yyyy-MM-dd"), fim = dataFinal.AddDays(1).ToString("yyyy-MM-dd");
            File.WriteAllLines(arquivo, cupons.Where(c => string.CompareOrdinal(c, inicio) >= 0 && string.CompareOrdinal(c, fim) < 0));
        }

        /// <summary>
        /// The report index is ignored here, whereas ACBr opens the managerial report with that
        /// index on the printer.
        /// </summary>
        public void AbreRelatorioGerencial(int indice)
        {
            Exigir(EstadoECF.Livre);
            estado = EstadoECF.Relatorio;
            Imprimir("RELATORIO GERENCIAL");
        }

        public void LinhaRelatorioGerencial(params string[] linhas)
        {
            Exigir(EstadoECF.Relatorio);
            Imprimir(linhas);
        }

        public void FechaRelatorio()
        {
            Exigir(EstadoECF.Relatorio);
            estado = EstadoECF.Livre;
            Imprimir("FIM DO RELATORIO");
        }
    }
}

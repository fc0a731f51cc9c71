/*
 * Handles the 1.8 message format with the same dispatch as ECF_1_7, but expects camelCase element
 * names such as efetuarPagamento and darDesconto. Start elements go to BeginTag and end elements
 * to EndTag. This version has no SubtotalizaCupom branch, and its device-closing tag is lowercase
 * ecf. Any element not listed falls through without effect.
 */
using System;
using ACBrFramework.ECF;
using System.Xml;
using ACBrFramework;
using AlroTo.Framework.Core;

namespace MonitorDeImpressao.Drivers
{
    public class ECF_1_8 : ECFBase
    {
        public ECF_1_8(INotificator notificator, string Modelo)
            : base(notificator, Modelo)
        {

        }

        public override void BeginTag(XmlReader r)
        {
            // Each branch takes attributes by index, so the attribute order in the XML is part of
            // the format. An absent index throws ArgumentOutOfRangeException.
            if (r.LocalName == "cupom")
                IniciarCupom(r.GetAttribute(0), r.GetAttribute(1), r.GetAttribute(2), r.GetAttribute(3));
            else if (r.LocalName == "item")
                AdicionarItemNoCupom(r.GetAttribute(0), r.GetAttribute(1), r.GetAttribute(2),
                    Decimal.Parse(r.GetAttribute(3)), Decimal.Parse(r.GetAttribute(4)));
            else if (r.LocalName == "efetuarPagamento")
                EfetuarPagamento(r.GetAttribute(0), Decimal.Parse(r.GetAttribute(1)), decimal.Parse(r.GetAttribute(2)));
            else if (r.LocalName == "darDesconto")
                DarDesconto(double.Parse(r.GetAttribute(0)));
            else if (r.LocalName == "realizarLeituraX")
                RealizarLeituraX();
            else if (r.LocalName == "realizarReducaoZ")
                RealizarReducaoZ();
            else if (r.LocalName == "abrirGaveta")
                AbrirGaveta();
            else if (r.LocalName == "cancelarCupom")
                CancelarCupom();
            else if (r.LocalName == "mostrarHorarioVerao")
                MostrarHorarioVerao();
            else if (r.LocalName == "mudarHorarioVerao")
                MudarHorarioVerao();
            else if (r.LocalName == "mostrarAliquotas")
                MostrarAliquotas();
            else if (r.LocalName == "mostrarFormasPagamento")
                MostrarFormasPagamento();
            else if (r.LocalName == "mudarFormaPagamento")
                MudarFormaPagamento(r.GetAttribute(0));
            else if (r.LocalName == "realizarLeituraMFC")
                RealizarLeituraMFC(r.GetAttribute(0), r.GetAttribute(1), r.GetAttribute(2));
            else if (r.LocalName == "abrirRelatorioGerencial")
                AbrirRelatorioGerencial();
            else if (r.LocalName == "fecharRelatorioGerencial")
                FecharRelatorioGerencial();
        }

        public override void EndTag(XmlReader r)
        {
            // The name match is case-sensitive, so a closing ECF tag in the 1.7 spelling does not
            // deactivate the device here.
            if (r.LocalName == "cupom")
                FecharCupom(observacoes);
            else if (r.LocalName == "ecf")
                dispositivo.Desativar();
        }
    }
}

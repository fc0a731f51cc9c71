/*
 * Translates XML elements of the 1.7 message format into calls on the inherited ECFBase
 * operations: BeginTag acts on start elements and EndTag on end elements. A cupom start calls
 * IniciarCupom, its end tag calls FecharCupom, and an ECF end tag deactivates the inherited
 * dispositivo. Any element name not listed is ignored.
 */
using System;
using ACBrFramework.ECF;
using System.Xml;
using ACBrFramework;
using AlroTo.Framework.Core;

namespace MonitorDeImpressao.Drivers
{
public class ECF_1_7 : ECFBase
{
    public ECF_1_7(INotificator notificator, string Modelo)
        :base(notificator, Modelo)
    {

    }

    public override void BeginTag(XmlReader r)
    {
        // Attributes are read by position, not by name, so the XML must give them in exactly this
        // order. A missing index makes GetAttribute throw ArgumentOutOfRangeException. Names are
        // compared case-sensitively.
        if (r.LocalName == "cupom")
            IniciarCupom(r.GetAttribute(0), r.GetAttribute(1), r.GetAttribute(2), r.GetAttribute(3));
        else if (r.LocalName == "item")
            AdicionarItemNoCupom(r.GetAttribute(0), r.GetAttribute(1), r.GetAttribute(2),
                                 Decimal.Parse(r.GetAttribute(3)), Decimal.Parse(r.GetAttribute(4)));
        else if (r.LocalName == "efetuaPagamento")
            EfetuarPagamento(r.GetAttribute(0), Decimal.Parse(r.GetAttribute(1)), decimal.Parse(r.GetAttribute(2)));
        else if (r.LocalName == "desconto")
            DarDesconto(double.Parse(r.GetAttribute(0)));
        else if (r.LocalName == "LeituraX")
            RealizarLeituraX();
        else if (r.LocalName == "ReducaoZ")
            RealizarReducaoZ();
        else if (r.LocalName == "AbrirGaveta")
            AbrirGaveta();
        else if (r.LocalName == "CancelaCupom")
            CancelarCupom();
        else if (r.LocalName == "get_FormasPagamento")
            MostrarFormasPagamento();
        else if (r.LocalName == "get_HorarioVerao")
            MostrarHorarioVerao();
        else if (r.LocalName == "MudarHorarioVerao")
            MudarHorarioVerao();
        else if (r.LocalName == "get_Aliquotas")
            MostrarAliquotas();
        else if (r.LocalName == "set_FormaPagamento")
            MudarFormaPagamento(r.GetAttribute(0));
        else if (r.LocalName == "LeituraMFC")
            RealizarLeituraMFC(r.GetAttribute(0), r.GetAttribute(1), r.GetAttribute(2));
        else if (r.LocalName == "AbrirRelatorioGerencial")
            AbrirRelatorioGerencial();
        else if (r.LocalName == "FecharRelatorioGerencial")
            FecharRelatorioGerencial();
        else if (r.LocalName == "SubtotalizaCupom")
            SubtotalizaCupom(r.GetAttribute(0));
    }

    public override void EndTag(XmlReader r)
    {
        // FecharCupom receives whatever the inherited observacoes field holds when the closing
        // cupom tag is read.
        if (r.LocalName == "cupom")
            FecharCupom(observacoes);
        else if (r.LocalName == "ECF")
            dispositivo.Desativar();
    }

}

}

/*
 * Specializes the base service logic for ERP processing: under the engine lock, each cycle calls
 * the IS_Processar_Assincrono stored procedure. Helpers also list pending asynchronous operations
 * and process a single operation by code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlroTo.Framework.Data.DAO;
using System.Data.OleDb;
using AlroTo.Framework.Core;
using System.Data;
using EvreLin;
using System.Data.Common;
using AlroTo.Framework.Data;

namespace ProcessadorDoERP
{
    /// <summary>
    /// One row of the operacoes table, with its codigo and conteudo read as text.
    /// </summary>
    public class Operacao
    {
        public string codigo;
        public string conteudo;
    }

    public class LogicaDoServicoProcessadorDoERP : LogicaDoServicoBase
    {
        /// <summary>
        /// Pings Pronto first, then collects every operation in partition 0 that is asynchronous
        /// and neither started nor finished.
        /// </summary>
        private List<Operacao> ObterOperacoes(Manager manager, int aUltimoCodigo)
        {
            Ping(manager, Status.Pronto, "0");

            List<Operacao> lista = new List<Operacao>();
            IDbCommand command = manager.NewCommand("select * from operacoes where partition=0 and iniciado='N' and finalizado='N' and assincrono='S'", CommandType.Text);
            Utils.ReadAll(command.ExecuteReader(),
              delegate(AlroTo.Framework.Data.DataReaderHelper r)
              {
                  Operacao op = new Operacao();
                  op.codigo = r.GetString("codigo");
                  op.conteudo = r.GetString("conteudo");
                  lista.Add(op);
              });
            return lista;
        }

        /// <summary>
        /// Hands one operation code to the IS_Processar procedure.
        /// </summary>
        private void Processar(Manager manager, string codigo)
        {
            IDbCommand command = manager.NewCommand("CALL IS_Processar(@codigo);", CommandType.Text);
            manager.NewParam(command, "codigo", codigo);
            command.ExecuteNonQuery();
        }

        private void Processar_Assincrono(Manager manager)
        {
            IDbCommand command = manager.NewCommand("CALL IS_Processar_Assincrono();", CommandType.Text);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Calls the empty base hook, then the procedure, on the manager of ServiceInstance's
        /// transaction.
        /// </summary>
        public override void Executar(Manager manager)
        {
            base.Executar(manager);

            Processar_Assincrono(manager);
        }
    }
}

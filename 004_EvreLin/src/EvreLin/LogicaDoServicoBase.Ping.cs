using System.Data;
using AlroTo.Framework.Core;
using AlroTo.Framework.Data.DAO;

namespace EvreLin
{
    public partial class LogicaDoServicoBase
    {
        /// <summary>
        /// Writes the heartbeat of the service's Engines row, the one Obter_DadosDaEngine reads:
        /// ultimoPing now, with the status and UltimoErro. Status.Nulo refreshes ultimoPing only, so
        /// the status the cycle set stays.
        /// </summary>
        public void Ping(Manager manager, Status status, string codigoloja)
        {
            IDbCommand command = manager.NewCommand(status == Status.Nulo
                ? "update Engines set ultimoPing = now() where identificacao = @identificacao and codigoloja = @codigoloja"
                : "update Engines set ultimoPing = now(), status = @status, UltimoErro = @UltimoErro where identificacao = @identificacao and codigoloja = @codigoloja",
                CommandType.Text);
            if (status != Status.Nulo)
            {
                manager.NewParam(command, "status", (int)status);
                manager.NewParam(command, "UltimoErro", UltimoErro);
            }
            manager.NewParam(command, "identificacao", Settings.GetString("serviceID", ""));
            manager.NewParam(command, "codigoloja", codigoloja);
            command.ExecuteNonQuery();
        }
    }
}

using System.Data;
using AlroTo.Framework.Data.DAO;

namespace AlroTo.Framework.Tests
{
    /// <summary>
    /// Runs one SQL command through the framework's Manager, its values as parameters @p0, @p1, …
    /// </summary>
    public static class Banco
    {
        public static object Executar(string conexao, string sql, params object[] valores)
        {
            object resultado = null;
            Utils.DoAction(conexao, m =>
            {
                IDbCommand cmd = m.NewCommand(sql, CommandType.Text);
                for (int i = 0; i < valores.Length; i++)
                    m.NewParam(cmd, "p" + i, valores[i]);
                resultado = cmd.ExecuteScalar();
            });
            return resultado;
        }
    }
}

/*
 * Defines two enumerations with explicit numeric values, so stored or compared numbers stay fixed
 * even if members are reordered.
 */
namespace EvreLin
{
    public enum Status : int
    {
        Nulo = -1,
        EnviandoDados = 22,
        RecebendoDados = 23,
        ErroDeEnvio = 24,
        ErroDeRecebimento = 25,
        Erro = 100,
        Debug = 101,
        Pronto = 104,
        Desativado = 105,
        Executando = 106,
        Dormindo = 107,
        Processando = 108
    }

    public enum TipoEvento
    {
        /// <summary>
        /// Zero, the default for any unset TipoEvento value, means Insercao.
        /// </summary>
        Insercao = 0,
        Exclusao = 1,
        Atualizacao = 2
    }
}

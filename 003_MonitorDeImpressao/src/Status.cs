namespace MonitorDeImpressao
{
    /// <summary>
    /// Stored in log_console.tipo and Engines.status, the columns EvreLin.Status fills too: the
    /// names both have keep EvreLin's codes.
    /// </summary>
    public enum Status : int
    {
        Nulo = -1,
        Erro = 100,
        Processando = 108,
        Processado = 109,
        EnviandoImpressora = 110
    }
}

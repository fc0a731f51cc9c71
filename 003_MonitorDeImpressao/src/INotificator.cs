namespace MonitorDeImpressao
{
    /// <summary>
    /// Receives what a printer reports while it works, such as low paper.
    /// </summary>
    public interface INotificator
    {
        void Notificate(string message);
    }
}

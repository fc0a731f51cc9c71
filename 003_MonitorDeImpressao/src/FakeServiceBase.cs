namespace MonitorDeImpressao
{
    /// <summary>
    /// Has the same member names as ServiceBase but no behaviour; nothing uses it.
    /// </summary>
    class FakeServiceBase
    {
        public string ServiceName;
        protected virtual void OnStart(string[] args) { }
        protected virtual void OnStop() { }
        protected virtual void OnContinue() { }
    }
}

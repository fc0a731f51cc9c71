/*
 * Gives Program overridable lifecycle hooks shaped like a Windows service's, without deriving from
 * ServiceBase; every hook is empty and OnPowerEvent returns true.
 */
using System.ServiceProcess;

namespace ProcessadorDoERP
{
    class FakeServiceBase
    {
        public string ServiceName;

        protected virtual void OnStart(string[] args) { }

        protected virtual void OnStop() { }

        protected virtual void OnContinue() { }

        protected virtual void OnPause() { }

        protected virtual bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            return true;
        }

        protected virtual void OnSessionChange(SessionChangeDescription changeDescription) { }

        protected virtual void OnShutdown() { }
    }
}

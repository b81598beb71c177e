/*
 * Handles a no-connectivity event by writing an info log entry. Prepare does nothing, Validate
 * always returns true, and logging is skipped when no Logger is set.
 */
using AbApi.Models;

namespace MinoDor.Model.AbApi
{
    internal class DefaultNoConnectivityDiscoveredHandler : AbApiEventHandler
    {
        public override void Prepare()
        {
        }

        public override bool Validate()
        {
            return true;
        }

        public override void ExecuteInternal()
        {
            Logger?.Info("No internet connectivity available");
        }
    }
}

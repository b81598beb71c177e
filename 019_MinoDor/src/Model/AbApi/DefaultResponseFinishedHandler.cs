/*
 * Handles a response-finished event inside this assembly by writing a debug log entry. The
 * null-conditional skips logging when no Logger is set, and Validate always returns true.
 */
using AbApi.Models;

namespace MinoDor.Model.AbApi
{
    internal class DefaultResponseFinishedHandler : AbApiEventHandler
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
            Logger?.Debug("API response finished");
        }
    }
}

/*
 * Fallback for events that have no specific handler: it needs no preparation, accepts every
 * payload and only logs the event data at info level.
 */
using AbApi.Models;

namespace MinoDor.Model.AbApi
{
    class DefaultUnknownEventHandler : AbApiEventHandler
    {
        public override bool Validate()
        {
            return true;
        }

        public override void Prepare()
        {
        }

        public override void ExecuteInternal()
        {
            Logger?.Info("Unknown API Event Handler received: " + Data);
        }
    }
}

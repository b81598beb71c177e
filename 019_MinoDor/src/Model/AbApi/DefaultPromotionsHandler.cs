/*
 * Handles a promotions event by writing a debug log entry. Prepare does nothing and Validate
 * always returns true.
 */
using AbApi.Models;

namespace MinoDor.Model.AbApi
{
    public class DefaultPromotionsHandler : AbApiEventHandler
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
            // Without a Logger, ExecuteInternal finishes quietly and does not throw.
            if (Logger != null)
            {
                Logger.Debug("Promotion has been executed");
            }
        }
    }
}

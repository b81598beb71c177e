/*
 * Handles a maintenance-mode event inside this assembly without doing any work, and Validate
 * always returns true.
 */
using AbApi.Models;

namespace MinoDor.Model.AbApi
{
    internal class DefaultMaintenanceModeDetectedHandler : AbApiEventHandler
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
        }
    }
}

/*
 * Handles an analytics-saved event without doing any work: Prepare and ExecuteInternal are empty
 * and Validate always returns true.
 */
using AbApi.Models;

namespace MinoDor.Model.AbApi
{
    public class DefaultAnalyticsSavedHandler : AbApiEventHandler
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

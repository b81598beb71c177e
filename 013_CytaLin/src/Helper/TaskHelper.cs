using System;
using System.Threading.Tasks;
using CytaLin.Commons.Interfaces;

namespace AlbeLix.Helper
{
    /// <summary>
    /// Lives in CytaLin because it needs ICytaLin, which AlbeLix cannot reference.
    /// </summary>
    public static class TaskHelper
    {
        /// <summary>
        /// Runs the method; an exception it throws is logged instead of passed on.
        /// </summary>
        public static async Task RunAsyncMethodAndLogErrors(Func<Task> method, ICytaLin logger)
        {
            try
            {
                await method();
            }
            catch (Exception ex)
            {
                logger?.Error(ex);
            }
        }
    }
}

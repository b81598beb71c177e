/*
 * Turns every exception event of IExceptionHandler into a breakpoint: all five handlers forward to
 * BreakOnException, which takes the exception from whichever event-args type arrived and then
 * calls Debugger.Break. None of the handlers marks anything handled or observed, so after
 * execution resumes the runtime carries on with its usual handling.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using AbBugReporter.Interfaces;

namespace MinoDor.Model
{
    public class DebugExceptionHandler: IExceptionHandler
    {
        #region Implementation of IExceptionHandler

        public void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            BreakOnException(sender, e);
        }

        public void CurrentDomainOnFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            BreakOnException(sender, e);
        }

        public void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            BreakOnException(sender, e);
        }

        public void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            BreakOnException(sender, e);
        }

        public void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            BreakOnException(sender, e);
        }
    
        #endregion

        private void BreakOnException(object sender, EventArgs e)
        {
            // Stays null for ThreadExceptionEventArgs because none of the type checks below
            // matches it; the four checked types are unrelated, so at most one assignment runs.
            var ex = default(object);

            if (e is DispatcherUnhandledExceptionEventArgs) ex = ((DispatcherUnhandledExceptionEventArgs)e).Exception;
            if (e is UnobservedTaskExceptionEventArgs) ex = ((UnobservedTaskExceptionEventArgs)e).Exception;
            if (e is FirstChanceExceptionEventArgs) ex = ((FirstChanceExceptionEventArgs)e).Exception;
            if (e is UnhandledExceptionEventArgs) ex = ((UnhandledExceptionEventArgs)e).ExceptionObject;

            System.Diagnostics.Debugger.Break();
        }
    }
}

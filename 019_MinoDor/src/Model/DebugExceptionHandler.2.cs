/*
 * Implements the exception-handler interface for debugging sessions. All five handlers forward to
 * BreakOnException: thread exceptions, AppDomain first-chance and unhandled exceptions, WPF
 * dispatcher exceptions and unobserved task exceptions. BreakOnException reads the exception
 * object from the event arguments and breaks into the debugger. Nothing is marked as handled or
 * observed, so the normal exception flow goes on after the break.
 */
using AbBugReporter.Interfaces;
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace MinoDor.Model
{
    public class DebugExceptionHandler : IExceptionHandler
    {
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

        /// <summary>
        /// ThreadExceptionEventArgs matches none of the type checks below, so exception stays null
        /// on that path.
        /// </summary>
        private void BreakOnException(object sender, EventArgs e)
        {
            object exception = null;
            if (e is DispatcherUnhandledExceptionEventArgs dispatcherEventArgs) exception = dispatcherEventArgs.Exception;
            if (e is UnobservedTaskExceptionEventArgs unobservedEventArgs) exception = unobservedEventArgs.Exception;
            if (e is FirstChanceExceptionEventArgs firstChangeArgs) exception = firstChangeArgs.Exception;
            if (e is UnhandledExceptionEventArgs unhandledEventArgs) exception = unhandledEventArgs.ExceptionObject;

            Debugger.Break();
        }
    }
}

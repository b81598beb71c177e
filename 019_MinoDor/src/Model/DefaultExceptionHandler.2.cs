/*
 * Sends unhandled exceptions from each source to the ShowBugReporter delegate given at
 * construction, and only logs first-chance exceptions at debug level. Dispatcher exceptions are
 * marked as handled and unobserved task exceptions as observed, so neither ends the process.
 * AppDomain unhandled exceptions are passed to the WPF dispatcher before the delegate runs.
 */
using AbBugReporter.Interfaces;
using AbBugReporterDefault;
using CytaLin.Commons.Interfaces;
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace MinoDor.Model
{
    internal class DefaultExceptionHandler : IExceptionHandler
    {
        public ICytaLin Logger { get; set; }

        private readonly ShowBugReporter _action;

        /// <summary>
        /// Throws ArgumentNullException for a null action; the logger is optional and may stay
        /// null.
        /// </summary>
        public DefaultExceptionHandler(ShowBugReporter action, ICytaLin logger = null)
        {
            _action = action;
            Logger = logger;

            if (action == null) throw new ArgumentNullException(nameof(action), "No ShowBugReporter delegate provided");
        }
      
        public void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;

            _action(e.Exception);
        }

        public void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is cast to Exception; Dispatcher.Invoke blocks this thread until the
            // delegate has run on the UI thread.
            var exception = (Exception)e.ExceptionObject;
            
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                _action(exception);
            });

        }

        public void CurrentDomainOnFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            Logger?.Debug(e.Exception);
        }

        public void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            _action(e.Exception);
        }

        public void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            e.SetObserved();

            // Handle calls the delegate once for each inner exception of the AggregateException,
            // and returning true marks each one as handled.
            e.Exception.Handle(ex =>
            {
                _action(ex);
                return true;
            });
        }
    }
}

/*
 * Sends exception events to a ShowBugReporter delegate given at construction. First-chance
 * exceptions only reach an optional logger, which can be replaced through its property. Dispatcher
 * exceptions are marked handled and unobserved task exceptions are marked observed as they are
 * reported.
 */
using System;
using System.Windows;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using AbBugReporter.Interfaces;
using CytaLin.Commons.Interfaces;

namespace MinoDor.Model
{
    class DefaultExceptionHandler : IExceptionHandler
    {
        private readonly AbBugReporterDefault.ShowBugReporter _action;

        public ICytaLin Logger { get;set;}

        public DefaultExceptionHandler(AbBugReporterDefault.ShowBugReporter action, ICytaLin logger = null)
        {
            _action = action;
            Logger = logger;
            // The fields are assigned first, but a null action still throws here, so no instance
            // keeps a null delegate.
            if (action == null) throw new ArgumentNullException("action","No ShowBugReporter delegate provided");
        }
        #region Implementation of IExceptionHandler

        public void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            _action(e.Exception);
        }

        public void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = (Exception)e.ExceptionObject;
            // Dispatcher.Invoke runs the report on the UI thread synchronously, blocking the
            // raising thread until it returns.
            Application.Current.Dispatcher.Invoke(()=> { _action(ex); });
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
            // Handle calls the delegate once per inner exception, for example twice for an
            // aggregate of two, and returning true stops Handle from rethrowing.
            e.Exception.Handle(ex =>
            {
                _action(ex);
                return true;
            });
        }
        #endregion
    }
}

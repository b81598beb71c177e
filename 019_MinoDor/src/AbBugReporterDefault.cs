using AbBugReporter.Interfaces;
using MinoDor.Model;
using CytaLin.Commons.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace MinoDor
{
    /// <summary>
    /// This class is used to set up the default exception handling
    /// </summary>
    public class AbBugReporterDefault
    {
        /// <summary>
        /// Defines the method used to show a BugReporter
        /// <para>The exception causing the BugReporter to be shown</para>
        /// </summary>
        /// <param name="exception"></param>
        public delegate void ShowBugReporter(Exception exception);

        /// <summary>
        /// Setup the useage of <paramref name="handler"/> for all exception handling events
        /// </summary>
        /// <param name="application">Reference to the <see cref="Application"/></param>
        /// <param name="handler">Instance of the default <see cref="IExceptionHandler"/></param>
        public static void SetupExceptionHandling(
            Application application,
            IExceptionHandler handler)
        {
            // An unhandled exception has happened inside your application domain
            AppDomain.CurrentDomain.UnhandledException
                += handler.CurrentDomain_UnhandledException;

            // An unhandled exception has happened inside your WPF application
            application.Dispatcher.UnhandledException
                += handler.Dispatcher_UnhandledException;

            // An unobserved exception from a Task has occurred on your application
            TaskScheduler.UnobservedTaskException
                += handler.TaskScheduler_UnobservedTaskException;

            // An unhandled exception has happened inside a WinForms application
            System.Windows.Forms.Application.ThreadException
                += handler.Application_ThreadException;

            // An exception has been thrown inside your application domain
            AppDomain.CurrentDomain.FirstChanceException
                += handler.CurrentDomainOnFirstChanceException;
        }

        /// <summary>
        /// Gets a default <see cref="IExceptionHandler"/> instance
        /// </summary>
        /// <param name="action">The <see cref="ShowBugReporter"/> used to show a BugReporter</param>
        /// <param name="logger">A <see cref="ICytaLin"/> used to log any unhandled threads and timeouts</param>
        /// <returns>Instance of the default <see cref="IExceptionHandler"/></returns>
        public static IExceptionHandler GetDefaultExceptionHandler(
            ShowBugReporter action,
            ICytaLin logger = null)
        {
            // A new handler is created on each call; registering two of them through
            // SetupExceptionHandling would report every exception twice.
            return new DefaultExceptionHandler(action, logger);
        }
    }
}

// Stand-in for the maker's bug reporter library AbBugReporter (not available): builds the bug
// report of an exception and shows it in a local message box. Nothing is sent anywhere. Only the
// members MinoDor and SyncManager call.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using AbBugReporter.Model.BugReports;
using AlbeLix.Helper;
using AlbeLix.Models;
using CytaLin.Commons.Interfaces;

namespace AbBugReporter
{
    public static class BugReporter
    {
        public static BugReport CreateBugReport(AppInformation appInformation, Exception exception, List<string> logItems,
            string email, string userId, string languageName, object additionalData = null)
        {
            return new BugReport
            {
                AppInformation = appInformation,
                Exception = exception,
                LogItems = logItems ?? new List<string>(),
                Email = email,
                UserId = userId,
                LanguageName = languageName,
                AdditionalData = additionalData,
                Created = DateTime.Now
            };
        }

        /// <summary>
        /// Logs the report and shows it to the user. The flags and the last argument choose options
        /// of the maker's dialog (what it offers to send); this stand-in sends nothing and shows the
        /// same report whatever they are.
        /// </summary>
        public static Task ShowBugReporterPopup(BugReport report, ICytaLin logger, bool option1 = true, bool option2 = true,
            bool option3 = true, bool option4 = false, bool option5 = false, object owner = null)
        {
            if (report == null) throw new ArgumentNullException(nameof(report));
            logger?.Error("Bug report (not sent): " + report);
            ViewHelper.ExecuteOnGuiThread(() =>
            {
                if (Application.Current != null)
                    MessageBox.Show(report.ToString(), (report.AppInformation?.Title ?? "Error") + " - Error", MessageBoxButton.OK, MessageBoxImage.Error);
            });
            return Task.CompletedTask;
        }
    }
}

namespace AbBugReporter.Model.BugReports
{
    public class BugReport
    {
        public AppInformation AppInformation { get; set; }
        public Exception Exception { get; set; }
        public List<string> LogItems { get; set; }
        public string Email { get; set; }
        public string UserId { get; set; }
        public string LanguageName { get; set; }
        public object AdditionalData { get; set; }
        public DateTime Created { get; set; }

        public override string ToString()
        {
            var text = new StringBuilder();
            text.AppendLine($"{AppInformation?.AppName} {AppInformation?.VersionString} ({AppInformation?.BuildNumber}), {Created:yyyy-MM-dd HH:mm:ss}, {LanguageName}");
            text.AppendLine(Exception?.ToString());
            if (AdditionalData != null) text.AppendLine(AdditionalData.ToString());
            return text.ToString();
        }
    }
}

namespace AbBugReporter.Interfaces
{
    public interface IExceptionHandler
    {
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e);
        void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e);
        void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e);
        void Application_ThreadException(object sender, ThreadExceptionEventArgs e);
        void CurrentDomainOnFirstChanceException(object sender, FirstChanceExceptionEventArgs e);
    }
}

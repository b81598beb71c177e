using System;
using System.Threading;
using SyncManager.Application;
using System.Windows.Forms;

namespace SyncManager.Cli
{
    /// <summary>Notificação do Windows via balão de bandeja. <see cref="NotifyIcon"/> exige um thread STA que processe mensagens.</summary>
    public sealed class BalloonNotifier : INotificationService
    {
        public void Notify(string title, string message, SyncManager.Application.NotificationLevel level)
        {
            // A background thread cannot keep the process alive if the Join timeout expires.
            // A failure inside the thread is caught there and rethrown here, so the caller's
            // try/catch sees it instead of the process dying on an unhandled exception.
            Exception? failure = null;
            var thread = new Thread(() =>
            {
                try { Show(title, message, level); }
                catch (Exception ex) { failure = ex; }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join waits at most 15 seconds. Show loops for about 6, so a normal balloon finishes
            // before the CLI exits.
            thread.Join(TimeSpan.FromSeconds(15));
            if (failure != null)
                throw new InvalidOperationException(failure.GetBaseException().Message, failure);
        }

        private static void Show(string title, string message, SyncManager.Application.NotificationLevel level)
        {
            using var icon = new NotifyIcon
            {
                Icon = System.Drawing.SystemIcons.Application,
                Visible = true,
                BalloonTipTitle = Truncate(title, 60),
                BalloonTipText = Truncate(message, 250),
                BalloonTipIcon = level switch
                {
                    SyncManager.Application.NotificationLevel.Error => ToolTipIcon.Error,
                    SyncManager.Application.NotificationLevel.Warning => ToolTipIcon.Warning,
                    _ => ToolTipIcon.Info
                }
            };
            // The balloon stays up only while messages are pumped. After about 6 seconds the icon
            // is disposed, and the balloon goes with it.
            icon.ShowBalloonTip(10_000);

            var until = DateTime.UtcNow.AddSeconds(6);
            while (DateTime.UtcNow < until)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// The result never exceeds max characters, e.g. max 60 gives 59 characters plus "…".
        /// </summary>
        private static string Truncate(string s, int max) => s.Length > max ? s.Substring(0, max - 1) + "…" : s;
    }
}

/*
 * Shows desktop notifications for sync errors and for finished manual jobs through the
 * application's shared NotificationManager. It does so only when the ShowNotificationWhenMinimized
 * setting is on; otherwise it just logs that the notification was suppressed. Each notification
 * view is created on first use, kept in a field and passed again on later calls.
 */
using MinoDor;
using AbNotification;
using AbNotification.Interface;
using SyncManager.Interfaces.Services;
using SyncManager.View.Views.Notifications;
using System;

namespace SyncManager.ViewModel.Services
{
    public class NotificationService : INotificationService
    {
        private readonly CytaLin.Commons.Interfaces.ICytaLin _logger;
        private readonly IApplicationLifecycleService _applicationLifecycleService;
        private NotificationManager _manager;
        /// <summary>
        /// Created lazily and then reused, so the OkClicked handler below is attached only once.
        /// </summary>
        private ErrorNotificationView errorNotificationView = null;
        private SuccessNotificationView successNotificationView = null;

        public NotificationService(CytaLin.Commons.Interfaces.ICytaLin logger, IApplicationLifecycleService applicationLifecycleService)
        {
            _logger = logger;
            _applicationLifecycleService = applicationLifecycleService;
            _manager = AbstractApplication.NotificationManager;
        }

        public void ShowSyncJobError()
        {
            if (App.Settings.ShowNotificationWhenMinimized)
            {
                _logger.Info("Issued SyncJobError notification.");

                if (errorNotificationView == null)
                {
                    errorNotificationView = new ErrorNotificationView();
                    errorNotificationView.OkClicked += (object? sender, EventArgs e) =>
                    {
                        // Clicking OK on the error notification brings the main window back.
                        _applicationLifecycleService.ShowMainWindow();
                    };
                }

                // The error view is added with null as the second argument, while the success view
                // below passes 6000.
                _manager.AddNotification(errorNotificationView, null, 0);
            }
            else
            {
                _logger.Info("SyncJobError notification got hidden by settings.");
            }
        }

        public void ShowManualSyncJobEnded()
        {
            if (App.Settings.ShowNotificationWhenMinimized)
            {
                _logger.Info("Issued ManualSyncJobEnded notification");

                if (successNotificationView == null)
                {
                    successNotificationView = new SuccessNotificationView();
                }

                // The same success view instance is passed on every call after the first.
                _manager.AddNotification(successNotificationView, 6000, 0);
            }
            else
            {
                _logger.Info("ManualSyncJobEnded notification got hidden by settings.");
            }
        } 
    }
}

/*
 * Builds the message hub and the Autofac container that App.AppInitialization uses. In debug mode
 * the hub logs every published message. Existing objects, including the current WPF dispatcher,
 * are registered as externally owned instances. Services and view models are registered as types,
 * mostly singletons. Because the dispatcher is taken from Application.Current and building starts
 * every service registered as IStartable, the container must be built while the WPF application is
 * running and after the instances passed in are ready.
 */
using AlbeLix.Models;
using LordaNia.Interface;
using CytaLin.Commons.Interfaces;
using Autofac;
using Easy.MessageHub;
using SyncManager.Database;
using SyncManager.Interfaces.Services;
using SyncManager.Interfaces.ViewModels;
using SyncManager.ViewModel.Services;
using SyncManager.ViewModel.ViewModels;
using System.Windows;

namespace SyncManager
{
    public static class SyncManagerBootstrapper
    {
        public static IMessageHub SetupMessageHub(ICytaLin log, AppInformation appInformation)
        {
            log?.Debug("Setting up MessageHub");
            IMessageHub messageHub = new MessageHub();
            if (appInformation.DebugMode)
            {
                // The global handler receives each message's type and object, so every publish is
                // logged while DebugMode is on.
                messageHub.RegisterGlobalHandler(
                    (type, eventObject) => { log?.Debug($"Type: {type} - Event: {eventObject}"); });
            }
            log?.Debug("MessageHub set up.");

            return messageHub;
        }

        public static IContainer BuildViewModelContainer(ICytaLin log, AppInformation appInformation,
            IMessageHub messageHub, IDbService dbService, ILanguage language)
        {
            log?.Debug("Building ViewModelContainer");

            var containerBuilder = new ContainerBuilder();

            // register common dependencies
            containerBuilder.RegisterInstance(Application.Current.Dispatcher)
                .As<System.Windows.Threading.Dispatcher>()
                .ExternallyOwned();
            // ExternallyOwned stops the container from disposing these caller-created instances
            // when it is itself disposed.
            containerBuilder.RegisterInstance(language)
                .As<ILanguage>()
                .ExternallyOwned();
            containerBuilder.RegisterInstance(log)
                .As<ICytaLin>()
                .ExternallyOwned();
            // Registered without As, so each is exposed under its variable's declared type,
            // IMessageHub and IDbService.
            containerBuilder.RegisterInstance(messageHub)
                .ExternallyOwned();
            containerBuilder.RegisterInstance(dbService)
                .ExternallyOwned();
            containerBuilder.RegisterType(typeof(NotificationService)).As<INotificationService>()
                .SingleInstance();
            
            // Registering these three services also as IStartable makes Autofac create them and
            // call Start during Build. The App later resolves the same singleton instances through
            // their service interfaces.
            containerBuilder.RegisterType<CleanupService>().As<ICleanupService>().As<IStartable>()
                .SingleInstance();
            containerBuilder.RegisterType<TaskbarNotificationIconService>().As<ITaskbarNotificationIconService>().As<IStartable>()
                .SingleInstance();
            containerBuilder.RegisterType<ApplicationLifecycleService>().As<IApplicationLifecycleService>().As<IStartable>()
                .SingleInstance();

            // register main view model
            containerBuilder.RegisterType<SettingsViewModel>()
                .SingleInstance()
                .As<ISettingsViewModel>();
            containerBuilder.RegisterType<MainViewModel>()
                .SingleInstance()
                .As<IMainViewModel>();
            containerBuilder.RegisterType<NavigationViewModel>()
                .SingleInstance()
                .As<INavigationViewModel>();

            containerBuilder.RegisterType<FAQViewModel>()
                .SingleInstance()
                .As<IFAQViewModel>();

            containerBuilder.RegisterType<SyncJobDashboardViewModel>()
                .SingleInstance()
                .As<ISyncJobDashboardViewModel>();

            containerBuilder.RegisterType<SyncJobCreationViewModel>()
                .SingleInstance()
                .As<ISyncJobCreationViewModel>();

            // Not a singleton, so each resolve returns a new dialog view model.
            containerBuilder.RegisterType<SyncManagerDialogViewModel>()
                .As<ISyncManagerDialogViewModel>();

            var container = containerBuilder.Build();

            log?.Debug("Finished building ViewModelContainer");
            return container;
        }
    }
}

/*
 * Starts the WPF program by hand: Main builds the App, merges the theme and hooks Startup to
 * StartAsync. StartAsync shows a splash, builds the service provider, migrates the database,
 * applies the main view model's defaults, purges old logs and opens the main window. The shutdown
 * mode stays OnExplicitShutdown until a main window exists, so the splash can be closed without
 * ending the process. An exception thrown inside the try block is shown in a message box and ends
 * the process with exit code 1. AddUi registers the UI services and the factory delegates that FTP
 * view models use to build their child view models.
 */
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using SyncManager.Application;
using SyncManager.Application.Ftp;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Models;
using SyncManager.Infrastructure;
using SyncManager.Persistence;
using SyncManager.Wpf.Services;
using SyncManager.Wpf.ViewModels;
using SyncManager.Wpf.ViewModels.Ftp;
using SyncManager.Wpf.Views;

namespace SyncManager.Wpf;

/// <summary>
/// Início do programa: splash, motor (AddSyncManagerEngine) mais os registros da interface,
/// migração do banco, padrões da tela principal e a janela principal.
/// </summary>
public sealed class App : System.Windows.Application
{
    /// <summary>
    /// WPF windows and dialogs need a single-threaded apartment, so the entry point carries this
    /// attribute.
    /// </summary>
    [STAThread]
    public static void Main()
    {
        // With OnExplicitShutdown, closing windows never ends the process, so the splash can open
        // and close freely; StartAsync changes the mode once the main window is assigned.
        var app = new App { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        // The theme is merged before Run, so the splash, the first window created, can already
        // resolve theme resources.
        app.Resources.MergedDictionaries.Add((ResourceDictionary)LoadComponent(
            new Uri("/SyncManager.Wpf;component/src/Wpf/Themes/Theme.xaml", UriKind.Relative)));
        // Startup is raised from within Run, so StartAsync runs on the UI thread and its awaits
        // resume there.
        app.Startup += async (_, _) => await app.StartAsync();
        app.Run();
    }

    private async Task StartAsync()
    {
        var splash = new SplashWindow { Status = "Iniciando..." };
        splash.Show();
        try
        {
            // The CLI executable is expected in a "cli" folder next to the program, under the file
            // name the engine registration exposes.
            var services = new ServiceCollection().AddSyncManagerEngine(Database.DefaultPath,
                cliPath: System.IO.Path.Combine(AppContext.BaseDirectory, "cli", ServiceRegistration.CliFileName));
            // UI registrations go into the same collection before the provider is built, so view
            // models can receive engine services.
            AddUi(services);
            var provider = services.BuildServiceProvider();

            splash.Status = "Preparando o banco de dados...";
            // Migration finishes before any view model is resolved, so the defaults and settings
            // loaded below read an up-to-date schema.
            await provider.GetRequiredService<Database>().MigrateAsync();

            splash.Status = "Carregando perfis...";
            var vm = provider.GetRequiredService<MainViewModel>();
            await vm.ApplyDefaultsAsync();

            var settings = await provider.GetRequiredService<SettingsService>().LoadAsync();
            ((FileLogService)provider.GetRequiredService<ILogService>()).PurgeOlderThan(settings.LogRetentionDays);
            MainWindow = new MainWindow(vm);
            if (settings.StartMinimized)
                MainWindow.WindowState = WindowState.Minimized;
            // The mode switches only after MainWindow is assigned, so from now on closing the main
            // window ends the application.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "SyncManager não pôde iniciar", MessageBoxButton.OK, MessageBoxImage.Error);
            // The process ends with exit code 1 after the user dismisses the error.
            Shutdown(1);
        }
        finally
        {
            // The splash closes on both paths; on success the main window is already showing.
            splash.Close();
        }
    }

    /// <summary>Registros da interface: diálogos, view models e as fábricas que os view models recebem.</summary>
    private static void AddUi(IServiceCollection services)
    {
        // MainViewModel is a singleton, so every resolve gets the instance prepared in StartAsync.
        // Each transient page view model is created anew on every resolve.
        services.AddSingleton<IDialogService, DialogService>();
        services.AddSingleton<MainViewModel>();
        services.AddTransient<HomeViewModel>();
        services.AddTransient<ProfilesViewModel>();
        services.AddTransient<ScheduleViewModel>();
        services.AddTransient<HistoryViewModel>();
        services.AddTransient<SettingsViewModel>();
        services.AddTransient<ProfileEditorViewModel>();
        services.AddTransient<FtpConnectionsViewModel>();
        services.AddTransient<FtpTasksViewModel>();

        // Each factory captures the provider: runtime values such as the profile, password or task
        // come from the caller, and services come from the container. The view models are built
        // with new, so the container does not track or dispose them.
        services.AddSingleton<Func<FtpConnectionProfile, string, FtpDiagnosticsViewModel>>(sp =>
            (p, password) => new FtpDiagnosticsViewModel(p, password, sp.GetRequiredService<IFtpDiagnosticService>()));
        services.AddSingleton<Func<FtpSyncTask, FtpTaskEditViewModel>>(sp =>
            t => new FtpTaskEditViewModel(t, sp.GetRequiredService<IFtpTaskService>(), sp.GetRequiredService<IFtpConnectionService>(),
                sp.GetRequiredService<IFtpNotificationService>(), sp.GetRequiredService<IFtpDirectoryBrowser>()));
        // The picker receives the task-editor factory so that it can hand a FtpTaskEditViewModel
        // to its window's create-task request.
        services.AddSingleton<Func<FtpConnectionProfile, string, FtpRemotePickerViewModel>>(sp =>
            (p, password) => new FtpRemotePickerViewModel(sp.GetRequiredService<IFtpDirectoryBrowser>(), p, p.DefaultRemotePath, p.DefaultLocalPath,
                password, sp.GetRequiredService<Func<FtpSyncTask, FtpTaskEditViewModel>>()));
        // The one-argument form delegates to the two-argument factory with a null password.
        services.AddSingleton<Func<FtpConnectionProfile, FtpRemotePickerViewModel>>(sp =>
            p => sp.GetRequiredService<Func<FtpConnectionProfile, string, FtpRemotePickerViewModel>>()(p, null!));
        services.AddSingleton<Func<FtpConnectionProfile, FtpConnectionEditViewModel>>(sp =>
            p => new FtpConnectionEditViewModel(p, sp.GetRequiredService<IFtpConnectionService>(),
                sp.GetRequiredService<Func<FtpConnectionProfile, string, FtpDiagnosticsViewModel>>(),
                sp.GetRequiredService<IFtpNotificationService>(),
                sp.GetRequiredService<Func<FtpConnectionProfile, string, FtpRemotePickerViewModel>>()));
        services.AddSingleton<Func<FtpSyncTask, IReadOnlyList<FtpChecklistItem>, FtpExecutionViewModel>>(sp =>
            (t, items) => new FtpExecutionViewModel(t, items, sp.GetRequiredService<IFtpTransferEngine>(),
                sp.GetRequiredService<IFtpConnectionService>(), sp.GetRequiredService<IFtpHistoryRepository>()));
        // The checklist receives the execution factory, which is how a checklist leads to an
        // execution view model.
        services.AddSingleton<Func<FtpSyncTask, IReadOnlyList<FtpChecklistItem>, FtpChecklistViewModel>>(sp =>
            (t, items) => new FtpChecklistViewModel(t, items, sp.GetRequiredService<Func<FtpSyncTask, IReadOnlyList<FtpChecklistItem>, FtpExecutionViewModel>>()));
    }
}

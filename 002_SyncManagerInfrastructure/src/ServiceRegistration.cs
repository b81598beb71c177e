using FluentFTP;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SyncManager.Application;
using SyncManager.Application.Ftp;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Comparison;
using SyncManager.Core.Execution;
using SyncManager.Core.Planning;
using SyncManager.Core.Scanning;
using SyncManager.Infrastructure.Ftp;
using SyncManager.Infrastructure.Security;
using SyncManager.Persistence;

namespace SyncManager.Infrastructure;

/// <summary>Registro do motor (local + FTP) no contêiner de DI.</summary>
public static class ServiceRegistration
{
    /// <summary>Nome fixo do executável da CLI; o agendamento sempre aponta para este caminho.</summary>
    public const string CliFileName = "SyncManager.Cli.exe";

    /// <summary>
    /// Registra todo o motor de sincronização, com todos os serviços como singleton.
    /// </summary>
    /// <param name="cliPath">
    /// Caminho da CLI escrito na tarefa agendada. Quando omitido, usa <c>SyncManager.Cli.exe</c> no
    /// diretório da aplicação.
    /// </param>
    public static IServiceCollection AddSyncManagerEngine(
        this IServiceCollection services, string databasePath, string? logDirectory = null, string? cliPath = null)
    {
        services.AddLogging();
        services.AddSingleton(TimeProvider.System);

        // Implementações locais.
        services.AddSingleton<IFileSystem, PhysicalFileSystem>();
        services.AddSingleton<ILogService>(sp =>
            new FileLogService(sp.GetService<ILogger<FileLogService>>(), logDirectory));
        // One Database instance is shared by every repository through the container.
        services.AddSingleton(new Database(databasePath));
        services.AddSingleton<IProfileRepository, ProfileRepository>();
        services.AddSingleton<IExecutionHistoryRepository, ExecutionHistoryRepository>();
        services.AddSingleton<IScheduleRepository, ScheduleRepository>();
        services.AddSingleton<IFileSyncStateRepository, FileSyncStateRepository>();
        services.AddSingleton<ISettingsRepository, SettingsRepository>();
        services.AddSingleton<SettingsService>();
        // Lock por perfil.
        services.AddSingleton<IProfileLockProvider>(_ => new ProfileLockProvider(databasePath));

        // Motor Local.
        services.AddSingleton<IFileSystemScanner, FileSystemScanner>();
        services.AddSingleton<IFileComparer, FileComparer>();
        services.AddSingleton<DirectoryComparer>();
        services.AddSingleton<ISyncPlanner, SyncPlanner>();
        services.AddSingleton<ISyncExecutor, SyncExecutor>();
        services.AddSingleton<PreflightValidator>();
        services.AddSingleton<SyncWorkflow>();

        // Agendamento de tarefas do Windows. O caminho da CLI é explícito. O banco é embutido na tarefa
        // somente quando difere do padrão.
        services.AddSingleton<ISchedulerService>(_ => new TaskSchedulerService(new TaskSchedulerOptions(
            CliPath: cliPath ?? Path.Combine(AppContext.BaseDirectory, CliFileName),
            DatabasePath: string.Equals(
                Path.GetFullPath(databasePath), Path.GetFullPath(Database.DefaultPath),
                StringComparison.OrdinalIgnoreCase) ? null : Path.GetFullPath(databasePath)))!);

        // Motor FTP: FluentFTP como adaptador, com credenciais criptografadas via DPAPI por usuário.
        services.AddSingleton<IFtpCredentialStore, DpapiFtpCredentialStore>();
        services.AddSingleton<IFtpConnectionRepository, FtpConnectionRepository>();
        services.AddSingleton<IFtpTaskRepository, FtpTaskRepository>();
        services.AddSingleton<IFtpHistoryRepository, FtpHistoryRepository>();
        services.AddSingleton<IFluentFtpClientFactory, FluentFtpClientFactory>();
        services.AddSingleton<IFtpDirectoryBrowser, FtpDirectoryBrowser>();
        services.AddSingleton<IFtpComparisonEngine, FtpComparisonEngine>();
        services.AddSingleton<IFtpTransferEngine, FtpTransferEngine>();
        services.AddSingleton<IFtpNotificationService, FtpNotificationService>();
        services.AddSingleton<IFtpDiagnosticService, FtpDiagnosticService>();
        services.AddSingleton<IFtpConnectionService, FtpConnectionService>();
        // Each concrete type is resolved through its interface registration, so both the interface
        // and the class return the same singleton instead of two separate instances.
        services.AddSingleton(sp => (FtpConnectionService)sp.GetRequiredService<IFtpConnectionService>());
        services.AddSingleton<IFtpTaskService, FtpTaskService>();
        // The same forwarding keeps one FtpTaskService whether injected by interface or concrete
        // type.
        services.AddSingleton(sp => (FtpTaskService)sp.GetRequiredService<IFtpTaskService>());
        services.AddSingleton<IFtpHistoryService, FtpHistoryService>();
        // FtpHistoryService follows the same single-instance forwarding.
        services.AddSingleton(sp => (FtpHistoryService)sp.GetRequiredService<IFtpHistoryService>());
        return services;
    }
}

/*
 * Entry point: reads --db before building the container because the database path shapes service
 * registration, then builds the engine services, migrates the database and hands the untouched
 * arguments to CliApp with console writers and a balloon notifier. Ctrl+C cancels a shared token
 * instead of killing the process.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using SyncManager.Application;
using SyncManager.Infrastructure;
using SyncManager.Persistence;

namespace SyncManager.Cli
{
    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            // O caminho do banco precisa existir antes de montar o container (decide de onde ler a configuração),
            // então é tratado aqui e o valor recebido desce a partir da composição.
            string databasePath = Database.DefaultPath;
            // The first "--db" anywhere in the arguments is used, matched ignoring case; a
            // relative path is resolved against the current directory.
            int i = Array.FindIndex(args, a => a.Equals("--db", StringComparison.OrdinalIgnoreCase));
            if (i >= 0)
            {
                if (i + 1 >= args.Length)
                {
                    await Console.Error.WriteLineAsync("--db exige um caminho.").ConfigureAwait(false);
                    return (int)ExitCode.Error;
                }
                databasePath = Path.GetFullPath(args[i + 1]);
            }

            using var cts = new CancellationTokenSource();
            // Setting e.Cancel keeps the process alive so work can unwind through the token and
            // Main can still return Cancelled.
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; cts.Cancel(); };

            try
            {
                using var services = ServiceRegistration.AddSyncManagerEngine(new ServiceCollection(), databasePath, null, null).BuildServiceProvider();

                // Migration runs before any command, so even help and list open the database.
                await services.GetRequiredService<Database>().MigrateAsync(cts.Token).ConfigureAwait(false);

                var app = new CliApp(services, Console.Out, Console.Error, new BalloonNotifier());
                return await app.RunAsync(args, cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return (int)ExitCode.Cancelled;
            }
            catch (Exception ex)
            {
                // Any other failure becomes a one-line message and the Error code instead of an
                // unhandled exception.
                await Console.Error.WriteLineAsync("Erro inesperado: " + ex.Message).ConfigureAwait(false);
                return (int)ExitCode.Error;
            }
        }
    }
}

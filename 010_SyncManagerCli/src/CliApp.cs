/*
 * Turns the argument array into an Options record and dispatches to help, list or run, always
 * answering with an integer exit code built from ExitCode. The run path loads settings and
 * resolves the profile by numeric id or by case-insensitive name. It then compares through
 * SyncWorkflow and either prints a dry-run plan or passes the blocked-plan and mass-delete checks
 * before executing. Text goes to the injected writers, and while not silent, log entries are
 * echoed to stdout by a handler attached only for the run. Notifications go through the injected
 * INotificationService and only warn on failure, so they never change the exit code.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SyncManager.Application;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using SyncManager.Infrastructure;
using SyncManager.Persistence;
using Microsoft.Extensions.DependencyInjection;

namespace SyncManager.Cli
{
    /// <summary>
    /// Interpretador da linha de comando. Sem dependência de Windows/UI: escreve por "fluxos" e recebe o
    /// provedor de serviços, o que permite testá-lo isoladamente.
    /// </summary>
    public sealed class CliApp
    {
        /// <summary>
        /// Printed by the help command and after an unknown command; the option names listed here
        /// must stay in step with the cases in Parse.
        /// </summary>
        public const string Usage = @"SyncManager.Cli — execução de perfis do SyncManager sem interface gráfica

Uso:
  SyncManager.Cli run --profile <id|nome> [opções]   Compara, planeja e executa o perfil
  SyncManager.Cli list                               Lista os perfis e seus agendamentos
  SyncManager.Cli help                               Mostra esta ajuda

Opções do ""run"":
  --silent              Sem saída no console (uso em tarefas agendadas); notifica conforme as configurações
  --dry-run             Só compara e mostra o plano; não altera nenhum arquivo
  --allow-mass-delete   Permite executar, sem confirmação humana, um plano que exclui muito do Target
  --no-notify           Não mostra notificação do Windows
Opção global:
  --db <caminho>        Usa outro arquivo de banco de dados (padrão: %LocalAppData%\SyncManager\syncmanager.db)

Códigos de saída:
  0 sucesso            1 sucesso com avisos     2 erro (inclui plano bloqueado/abortado por segurança)
  3 conflitos não resolvidos                    4 perfil inexistente
  5 perfil já em execução                       6 cancelado";

        /// <summary>
        /// Services are resolved from this provider on each command rather than held in fields, so
        /// only what a command needs is created.
        /// </summary>
        private readonly IServiceProvider _services;
        private readonly TextWriter _out;
        private readonly TextWriter _err;
        /// <summary>
        /// Called only through SafeNotify, which turns any exception it throws into a logged
        /// warning.
        /// </summary>
        private readonly INotificationService _notifier;

        public CliApp(IServiceProvider services, TextWriter stdout, TextWriter stderr, INotificationService notifier)
        {
            _services = services;
            _out = stdout;
            _err = stderr;
            _notifier = notifier;
        }

        /// <summary>
        /// Parse errors arrive as ArgumentException and become the Error code with the message on
        /// stderr, so a bad argument never escapes as an exception.
        /// </summary>
        public async Task<int> RunAsync(string[] args, CancellationToken ct)
        {
            Options options;
            try
            {
                options = Parse(args);
            }
            catch (ArgumentException ex)
            {
                await _err.WriteLineAsync(ex.Message).ConfigureAwait(false);
                await _err.WriteLineAsync("Use \"help\" para ver as opções.").ConfigureAwait(false);
                return (int)ExitCode.Error;
            }

            // The command was lowercased in Parse, so "RUN" and "run" reach the same case.
            switch (options.Command)
            {
                case "help":
                    await _out.WriteLineAsync(Usage).ConfigureAwait(false);
                    return (int)ExitCode.Success;
                case "list":
                    return await ListAsync(ct).ConfigureAwait(false);
                case "run":
                    return await RunProfileAsync(options, ct).ConfigureAwait(false);
                default:
                    await _err.WriteLineAsync("Comando desconhecido: " + options.Command).ConfigureAwait(false);
                    await _err.WriteLineAsync(Usage).ConfigureAwait(false);
                    return (int)ExitCode.Error;
            }
        }

        private static Options Parse(string[] args)
        {
            // No arguments at all behaves like the help command and ends with Success.
            if (args.Length == 0)
            {
                return new Options("help", null, false, false, false, false);
            }

            // Only the first argument is the command; "--help", "-h" and "/?" are folded into
            // "help" so they reach the same case in RunAsync.
            string command = args[0].ToLowerInvariant();
            if (command is "--help" or "-h" or "/?")
            {
                command = "help";
            }

            string? profile = null;
            bool silent = false, dryRun = false, allowMassDelete = false, noNotify = false;

            // Options start after the command and are matched case-insensitively; an option that
            // takes a value advances i past that value.
            for (int i = 1; i < args.Length; i++)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "--profile":
                    case "-p":
                        // "--profile" as the last argument has no value to read, so it is rejected
                        // instead of reading past the array.
                        if (i + 1 >= args.Length)
                        {
                            throw new ArgumentException("--profile exige um valor.");
                        }
                        // The value keeps its original case; FindProfileAsync compares names
                        // ignoring case anyway.
                        profile = args[++i];
                        break;
                    case "-s":
                    case "--silent":
                        silent = true;
                        break;
                    case "--dry-run":
                        dryRun = true;
                        break;
                    case "--allow-mass-delete":
                        allowMassDelete = true;
                        break;
                    case "--no-notify":
                        noNotify = true;
                        break;
                    case "--db":
                        // Já tratada em Program.Main (antes de montar o container); aqui apenas consome o valor.
                        i++;
                        break;
                    default:
                        // Caught by RunAsync and reported on stderr with the Error code.
                        throw new ArgumentException("Opção desconhecida: " + args[i]);
                }
            }

            return new Options(command, profile, silent, dryRun, allowMassDelete, noNotify);
        }

        /// <summary>
        /// Prints one line per profile with the id right-aligned in four columns, followed by name,
        /// method, source → target and the schedule description.
        /// </summary>
        private async Task<int> ListAsync(CancellationToken ct)
        {
            var repository = _services.GetRequiredService<IProfileRepository>();
            var schedules = _services.GetRequiredService<IScheduleRepository>();

            var profiles = await repository.GetAllAsync(ct).ConfigureAwait(false);
            var scheduleMap = await schedules.GetAllAsync(ct).ConfigureAwait(false);

            if (profiles.Count == 0)
            {
                await _out.WriteLineAsync("Nenhum perfil salvo.").ConfigureAwait(false);
                return (int)ExitCode.Success;
            }

            foreach (var p in profiles)
            {
                // The schedule map is keyed by profile id; a profile with no entry prints "Sem
                // agendamento".
                string schedule = scheduleMap.TryGetValue(p.Id, out var def) ? def.Describe() : "Sem agendamento";
                await _out.WriteLineAsync($"{p.Id,4}  {p.Name}  [{p.Method}]  {p.SourcePath} → {p.TargetPath}  |  {schedule}")
                    .ConfigureAwait(false);
            }

            return (int)ExitCode.Success;
        }

        private async Task<int> RunProfileAsync(Options o, CancellationToken ct)
        {
            var log = _services.GetRequiredService<ILogService>();
            var settingsService = _services.GetRequiredService<SettingsService>();
            var settings = await settingsService.LoadAsync(ct).ConfigureAwait(false);

            // Notifications are only for unattended runs: silent without --no-notify uses the
            // saved NotifyMode, while any interactive run gets Never because the console already
            // shows the result.
            NotifyMode notifyMode = o.NoNotify || !o.Silent ? NotifyMode.Never : settings.NotifyMode;

            // Checked before any lookup, so "run" without --profile ends with Error and nothing is
            // logged.
            if (string.IsNullOrWhiteSpace(o.Profile))
            {
                await _err.WriteLineAsync("Informe o perfil: run --profile <id|nome>").ConfigureAwait(false);
                return (int)ExitCode.Error;
            }

            SyncManager.Core.Models.SyncProfile? profile = await FindProfileAsync(o.Profile, ct).ConfigureAwait(false);
            // A missing profile is always logged, but reported on stderr only when not silent.
            if (profile is null)
            {
                log.Error("CLI RUN", "Perfil não encontrado: " + o.Profile);
                if (!o.Silent)
                {
                    await _err.WriteLineAsync("Perfil não encontrado: " + o.Profile).ConfigureAwait(false);
                }
                return (int)ExitCode.ProfileNotFound;
            }

            if (!o.Silent)
            {
                // Attached only for this run and removed in the finally block, so the handler does
                // not stay subscribed after the run ends.
                log.EntryWritten += Echo;
            }

            try
            {
                log.Info("CLI RUN", $"{profile.Name} (#{profile.Id}) | silent={o.Silent} dryRun={o.DryRun}");
                return await ExecuteAsync(profile, o, notifyMode, log, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                log.Warning("CLI RUN", "Cancelado");
                return (int)ExitCode.Cancelled;
            }
            finally
            {
                if (!o.Silent)
                {
                    log.EntryWritten -= Echo;
                }
            }
        }

        /// <summary>
        /// Runs synchronously as an event handler, writing each entry as formatted by
        /// FileLogService.Format.
        /// </summary>
        private void Echo(SyncManager.Core.Models.LogEntry e)
        {
            _out.WriteLine(FileLogService.Format(e));
        }

        private async Task<int> ExecuteAsync(SyncManager.Core.Models.SyncProfile profile, Options o,
            NotifyMode notifyMode, ILogService log, CancellationToken ct)
        {
            var workflow = _services.GetRequiredService<SyncWorkflow>();

            CompareOutcome outcome;
            // Validation and I/O failures during comparison end through Fail with the Error code;
            // other exceptions propagate.
            try { outcome = await workflow.CompareAsync(profile, null, ct).ConfigureAwait(false); }
            catch (SyncValidationException ex) { return Fail(profile, "Não foi possível comparar: " + string.Join(" ", ex.Errors), notifyMode, log); }
            catch (IOException ex) { return Fail(profile, "Não foi possível ler as pastas: " + ex.Message, notifyMode, log); }

            var plan = outcome.Plan;

            // The summary is printed before the dry-run check, so a dry run also shows the counts.
            if (!o.Silent)
            {
                await _out.WriteLineAsync(PlanSummary(plan)).ConfigureAwait(false);
            }

            // A dry run returns Success before the blocked and mass-delete checks, so it reports a
            // plan even when that plan could not be executed, and it never notifies.
            if (o.DryRun)
            {
                if (!o.Silent)
                {
                    // Lists at most 500 operations and hides only skips of identical items; skips
                    // for any other status stay visible.
                    foreach (var op in plan.Operations.Where(x => x.Type != SyncOperationType.Skip || x.Item.Status != ComparisonStatus.Identical).Take(500))
                    {
                        await _out.WriteLineAsync($"  {op.Type.ToString().ToUpperInvariant(),-16} {op.RelativePath}").ConfigureAwait(false);
                    }
                    await _out.WriteLineAsync("(dry-run: nenhum arquivo foi alterado)").ConfigureAwait(false);
                }
                return (int)ExitCode.Success;
            }

            // A blocked plan fails before the mass-delete check, so --allow-mass-delete cannot
            // override a block.
            if (plan.IsBlocked)
            {
                return Fail(profile, "Plano bloqueado: " + plan.BlockedReason, notifyMode, log);
            }

            // Without the flag, a plan that needs strong confirmation is refused; for example,
            // deleting 300 of 400 Target items reports a ratio of about 75%.
            if (plan.RequiresStrongConfirmation && !o.AllowMassDelete)
            {
                return Fail(profile, $"Execução abortada por segurança: o plano exclui {plan.DeleteCount:N0} de {plan.TargetEntryCount:N0} itens do Target " +
                                     $"({plan.DeleteRatio:P0}). Revise na interface ou use --allow-mass-delete.", notifyMode, log);
            }

            ExecutionResult result;
            try
            {
                // ProfileBusyException means another run holds the profile; it is logged as a
                // warning, not an error, returns AlreadyRunning and sends no notification.
                result = await workflow.ExecuteAsync(outcome, null, ct).ConfigureAwait(false);
            }
            catch (ProfileBusyException ex)
            {
                log.Warning("CLI RUN", ex.Message);
                if (!o.Silent)
                {
                    await _err.WriteLineAsync(ex.Message).ConfigureAwait(false);
                }
                return (int)ExitCode.AlreadyRunning;
            }

            if (!o.Silent)
            {
                await _out.WriteLineAsync(ResultSummary(result)).ConfigureAwait(false);
            }

            // The policy decides from the notify mode and the final status whether a notification
            // is shown.
            if (NotificationPolicy.ShouldNotify(notifyMode, result.Status))
            {
                var (title, message) = NotificationPolicy.Describe(profile.Name, result);
                SafeNotify(title, message, NotificationPolicy.LevelFor(result.Status), log);
            }

            // The execution status, not the text output, decides the exit code, through
            // ExitCodes.From.
            return (int)ExitCodes.From(result.Status);
        }

        /// <summary>
        /// Writes to stderr even in silent mode, unlike the other messages, and notifies as a
        /// Failed run when the mode allows it.
        /// </summary>
        private int Fail(SyncManager.Core.Models.SyncProfile profile, string message, NotifyMode notifyMode, ILogService log)
        {
            log.Error("CLI RUN", message);
            _err.WriteLine(message);

            if (NotificationPolicy.ShouldNotify(notifyMode, ExecutionStatus.Failed))
            {
                SafeNotify(profile.Name + ": FALHOU", message, NotificationLevel.Error, log);
            }

            return (int)ExitCode.Error;
        }

        /// <summary>
        /// A notification failure is logged under NOTIFY and swallowed; BalloonNotifier surfaces
        /// errors from its thread as InvalidOperationException, which ends up here.
        /// </summary>
        private void SafeNotify(string title, string message, NotificationLevel level, ILogService log)
        {
            try
            {
                _notifier.Notify(title, message, level);
            }
            catch (Exception ex)
            {
                log.Warning("NOTIFY", "Não foi possível mostrar a notificação: " + ex.Message);
            }
        }

        /// <summary>
        /// A numeric argument is tried as an id first; if no profile has that id, the text falls
        /// back to a name search, so a profile named "42" is still found when id 42 does not exist.
        /// </summary>
        private async Task<SyncManager.Core.Models.SyncProfile?> FindProfileAsync(string idOrName, CancellationToken ct)
        {
            var repo = _services.GetRequiredService<IProfileRepository>();
            if (int.TryParse(idOrName, out int id) && await repo.GetAsync(id, ct).ConfigureAwait(false) is { } profile)
            {
                return profile;
            }

            var all = await repo.GetAllAsync(ct).ConfigureAwait(false);
            // Only the argument is trimmed, not the stored names, and when names differ only in
            // case the first one returned wins.
            return all.FirstOrDefault(p => p.Name.Equals(idOrName.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Counts use N0, so thousands separators follow the current culture.
        /// </summary>
        private static string PlanSummary(SyncManager.Core.Models.SyncPlan p) =>
            $"Plano: copiar {p.CopyCount:N0}, atualizar {p.UpdateCount:N0}, excluir {p.DeleteCount:N0}, " +
            $"ignorar {p.SkipCount:N0}, conflitos {p.ConflictCount:N0}, erros {p.ErrorCount:N0}";

        private static string ResultSummary(ExecutionResult r)
        {
            var sb = new StringBuilder();
            sb.Append($"Resultado: {r.Status} | copiados {r.FilesCopied:N0}, atualizados {r.FilesUpdated:N0}, excluídos {r.FilesDeleted:N0}, ");
            sb.Append($"conflitos {r.Conflicts:N0}, erros {r.Errors:N0}, avisos {r.Warnings:N0} | {r.Duration:hh\\:mm\\:ss}");
            // The message segment is added only when the result carries one.
            if (r.Message != null)
            {
                sb.Append(" | ").Append(r.Message);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Command is already lowercased; Profile holds the raw value given after --profile, or
        /// null.
        /// </summary>
        private sealed record Options(string Command, string? Profile, bool Silent, bool DryRun,
            bool AllowMassDelete, bool NoNotify);
    }
}

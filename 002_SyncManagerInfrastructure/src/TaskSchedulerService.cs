/*
 * Turns a sync profile and its schedule into task XML for the Windows Task Scheduler, then
 * registers, queries, runs or deletes that task through the late-bound COM service. BuildTaskXml
 * is static and pure apart from the timestamp it is given: it validates the schedule, adds
 * calendar, repetition or logon triggers, and points the action at the CLI with the profile id.
 * Each public operation opens its own COM connection through Connect, then uses GetFolder to reach
 * the configured task folder, so the only state they share is the options object. Missing tasks or
 * folders are recognised by IsNotFound and are treated as absent rather than as errors.
 */
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Xml.Linq;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Models;

namespace SyncManager.Infrastructure;

/// <summary>
/// Adapter sobre o Agendador de Tarefas do Windows por COM (Schedule.Service). Cada perfil
/// agendado vira uma tarefa na pasta configurada cujo gatilho dispara a CLI com o perfil pelo id.
/// Usa o COM late-bound de propósito: a API .NET (Microsoft.Win32.TaskScheduler) traz 50+ classes
/// e bibliotecas nativas para um uso que cabe numa interface de 4 métodos + XML de tarefa.
/// </summary>
public sealed class TaskSchedulerService : ISchedulerService
{
    /// <summary>
    /// Flag and logon-type codes passed to RegisterTask: CreateOrUpdate lets ApplyAsync overwrite
    /// an existing task of the same name, and LogonInteractiveToken matches the InteractiveToken
    /// principal in the XML.
    /// </summary>
    private const int CreateOrUpdate = 6, LogonInteractiveToken = 3;
    /// <summary>
    /// Every element in the generated document must live in this task-schema namespace, so each
    /// XElement name is built as Ns + local name.
    /// </summary>
    private static readonly XNamespace Ns = "http://schemas.microsoft.com/windows/2004/02/mit/task";
    /// <summary>
    /// Kept in Sunday-first order so the DaysOfWeek children come out in a stable order; each Name
    /// is used directly as the schema's element name for that day.
    /// </summary>
    private static readonly (WeekDays Day, string Name)[] WeekDayNames =
    [
        (WeekDays.Sunday, "Sunday"), (WeekDays.Monday, "Monday"), (WeekDays.Tuesday, "Tuesday"),
        (WeekDays.Wednesday, "Wednesday"), (WeekDays.Thursday, "Thursday"), (WeekDays.Friday, "Friday"),
        (WeekDays.Saturday, "Saturday"),
    ];
    private readonly TaskSchedulerOptions _options;

    public TaskSchedulerService(TaskSchedulerOptions options) => _options = options;

    /// <summary>
    /// The registered task name depends only on the id, so profile 7 always maps to "Profile_7" and
    /// ApplyAsync, RemoveAsync, GetInfoAsync and RunNowAsync all find the same task.
    /// </summary>
    public static string TaskNameFor(int profileId) => $"Profile_{profileId}";
    /// <summary>
    /// With TaskFolder "SyncManager" and id 7 this yields "\SyncManager\Profile_7", the path that
    /// ApplyAsync returns.
    /// </summary>
    public string FullTaskName(int profileId) => "\\" + _options.TaskFolder + "\\" + TaskNameFor(profileId);

    /// <summary>Gera o XML do task (versão 1.4, formato aceito pelo schtasks e pelo Task Scheduler).</summary>
    public static string BuildTaskXml(
        SyncProfile profile, ScheduleDefinition schedule, TaskSchedulerOptions options,
        string userId, DateTime now)
    {
        // Validation errors are joined into one ArgumentException, so nothing is emitted for an
        // invalid schedule.
        var problems = schedule.Validate();
        if (problems.Count > 0)
            throw new ArgumentException(string.Join(" ", problems));

        var triggers = new XElement(Ns + "Triggers");
        // Calendar triggers start today at the chosen time of day, even if that moment has already
        // passed; the scheduler repeats from that boundary.
        var start = now.Date + schedule.TimeOfDay;

        switch (schedule.Kind)
        {
            case ScheduleKind.Daily:
                triggers.Add(Calendar(start, new XElement(Ns + "ScheduleByDay",
                    new XElement(Ns + "DaysInterval", 1))));
                break;
            case ScheduleKind.Weekly:
                var days = new XElement(Ns + "DaysOfWeek");
                foreach (var (day, name) in WeekDayNames)
                    if (schedule.Days.HasFlag(day)) days.Add(new XElement(Ns + name));
                triggers.Add(Calendar(start, new XElement(Ns + "ScheduleByWeek", days,
                    new XElement(Ns + "WeeksInterval", 1))));
                break;
            case ScheduleKind.Monthly:
                // MonthNames holds 13 entries whose last one is empty, so the filter leaves the 12
                // English month names and the trigger fires in every month.
                var months = new XElement(Ns + "Months");
                foreach (var monthName in CultureInfo.InvariantCulture.DateTimeFormat.MonthNames
                    .Where(n => n.Length > 0))
                    months.Add(new XElement(Ns + monthName));
                // DayOfMonth 0 means the last day of the month and becomes the "Last" element; any
                // other value is written as an invariant-culture number, e.g. 15 → "15".
                var dayElement = schedule.DayOfMonth == 0
                    ? "Last"
                    : schedule.DayOfMonth.ToString(CultureInfo.InvariantCulture);
                triggers.Add(Calendar(start, new XElement(Ns + "ScheduleByMonth",
                    new XElement(Ns + "DaysOfMonth", new XElement(Ns + "Day", dayElement)), months)));
                break;
            case ScheduleKind.EveryHours:
                // The repetition starts at the current minute with seconds dropped;
                // schedule.TimeOfDay is not used for this kind.
                var intervalStart = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
                triggers.Add(new XElement(Ns + "TimeTrigger",
                    new XElement(Ns + "Repetition",
                        new XElement(Ns + "Interval", IsoDuration(schedule.IntervalMinutes)),
                        new XElement(Ns + "StopAtDurationEnd", "false")),
                    new XElement(Ns + "StartBoundary", Iso(intervalStart)),
                    new XElement(Ns + "Enabled", "true")));
                break;
        }
        // The logon trigger is added alongside the kind-specific trigger, so a task can have both;
        // the Delay is only written for a positive DelayMinutes.
        if (schedule.RunOnStartup)
        {
            var logon = new XElement(Ns + "LogonTrigger",
                new XElement(Ns + "Enabled", "true"),
                new XElement(Ns + "UserId", userId));
            if (schedule.DelayMinutes > 0)
                logon.Add(new XElement(Ns + "Delay", IsoDuration(schedule.DelayMinutes)));
            triggers.Add(logon);
        }

        // Paths are trimmed before the UNC check; if either side is a network share, the task
        // waits for network availability.
        var unc = Core.Paths.PathUtil.IsUnc(profile.SourcePath.Trim()) || Core.Paths.PathUtil.IsUnc(profile.TargetPath.Trim());
        // GetDirectoryName can return null, e.g. for a root path, and then the working directory
        // becomes an empty string.
        var cliDir = Path.GetDirectoryName(options.CliPath) ?? "";
        var task = new XElement(Ns + "Task",
            new XAttribute("version", "1.4"),
            new XElement(Ns + "RegistrationInfo",
                new XElement(Ns + "Author", "SyncManager"),
                new XElement(Ns + "Description",
                    $"SyncManager — perfil \"{profile.Name}\" (#{profile.Id}): {schedule.Describe()}")),
            triggers,
            new XElement(Ns + "Principals",
                new XElement(Ns + "Principal",
                    new XAttribute("id", "Author"),
                    new XElement(Ns + "UserId", userId),
                    new XElement(Ns + "LogonType", "InteractiveToken"),
                    new XElement(Ns + "RunLevel", "LeastPrivilege"))),
            new XElement(Ns + "Settings",
                new XElement(Ns + "MultipleInstancesPolicy", "IgnoreNew"),
                new XElement(Ns + "DisallowStartIfOnBatteries", "false"),
                new XElement(Ns + "StopIfGoingOnBatteries", "false"),
                new XElement(Ns + "AllowHardTerminate", "true"),
                new XElement(Ns + "StartWhenAvailable", "true"),
                new XElement(Ns + "RunOnlyIfNetworkAvailable", unc ? "true" : "false"),
                new XElement(Ns + "AllowStartOnDemand", "true"),
                new XElement(Ns + "Enabled", schedule.Enabled ? "true" : "false"),
                new XElement(Ns + "Hidden", "false"),
                new XElement(Ns + "ExecutionTimeLimit", "PT72H"),
                new XElement(Ns + "Priority", "7")),
            new XElement(Ns + "Actions",
                new XAttribute("Context", "Author"),
                new XElement(Ns + "Exec",
                    new XElement(Ns + "Command", options.CliPath),
                    new XElement(Ns + "Arguments",
                        $"run --profile {profile.Id} --silent" +
                        (options.DatabasePath is null ? "" : $" --db \"{options.DatabasePath}\"")),
                    new XElement(Ns + "WorkingDirectory", cliDir))));

        // Declaração explícita UTF-16: TaskService.XmlText.set() rejeita (E_INVALIDARG) qualquer XML
        // cuja declaração diga codificação diferente da string .NET (UTF-16); a declaração padrão do
        // Save() seria UTF-8.
        var document = new XDocument(new XDeclaration("1.0", "UTF-16", null), task);
        using var writer = new Utf16StringWriter();
        document.Save(writer);
        return writer.ToString();
    }

    /// <summary>
    /// StringWriter reports UTF-16 by default, but overriding Encoding to Unicode makes the UTF-16
    /// declaration explicit and keeps it in step with the string that is returned.
    /// </summary>
    private sealed class Utf16StringWriter : StringWriter
    {
        public override System.Text.Encoding Encoding => System.Text.Encoding.Unicode;
    }

    private static XElement Calendar(DateTime start, XElement schedule) =>
        new(Ns + "CalendarTrigger", new XElement(Ns + "StartBoundary", Iso(start)),
            new XElement(Ns + "Enabled", "true"), schedule);

    /// <summary>
    /// Writes local wall-clock time with no offset or fractional seconds, e.g. 2:30 PM →
    /// "…T14:30:00".
    /// </summary>
    private static string Iso(DateTime d) => d.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);

    /// <summary>
    /// Builds an ISO 8601 duration from a minute count. Examples: 90 → days 0, hours 1, mins 30 →
    /// "PT1H30M"; 120 → "PT2H"; 1440 → "P1D"; 0 → "PT0M", because a zero total still needs a time
    /// part.
    /// </summary>
    private static string IsoDuration(int minutes)
    {
        var days = minutes / 1440;
        var hours = minutes % 1440 / 60;
        var mins = minutes % 60;
        var sb = new StringBuilder("P");
        if (days > 0) sb.Append(days).Append('D');
        if (hours > 0 || mins > 0 || days == 0)
        {
            sb.Append('T');
            if (hours > 0) sb.Append(hours).Append('H');
            if (mins > 0 || hours == 0) sb.Append(mins).Append('M');
        }
        return sb.ToString();
    }

    // ------------------------------------------------------------------------
    // ISchedulerService
    // ------------------------------------------------------------------------

    public async Task<string> ApplyAsync(SyncProfile profile, ScheduleDefinition schedule, CancellationToken ct = default)
    {
        // Unsaved profiles have no positive id, so no task name could be derived for them.
        if (profile.Id <= 0) throw new ArgumentException("Só perfis salvos podem ser agendados.");
        // A schedule without any trigger means "not scheduled": the existing task is removed and
        // an empty string is returned instead of a task path.
        if (!schedule.HasTrigger)
        {
            await RemoveAsync(profile.Id, ct);
            return "";
        }
        if (!File.Exists(_options.CliPath))
            throw new FileNotFoundException("A CLI do SyncManager não foi encontrada; ela é necessária para execuções agendadas.", _options.CliPath);

        // The principal is the current Windows identity, and the timestamp is local time, which
        // matches the unzoned boundaries that Iso writes.
        var xml = BuildTaskXml(profile, schedule, _options, WindowsIdentity.GetCurrent().Name, DateTime.Now);
        // The COM calls run on a pool thread; the token is only observed before that work starts.
        await Task.Run(() =>
        {
            dynamic service = Connect();
            // create: true makes the folder on first use, so the null-forgiving operator holds
            // here.
            dynamic folder = GetFolder(service, create: true)!;
            folder.RegisterTask(TaskNameFor(profile.Id), xml, CreateOrUpdate, null, null, LogonInteractiveToken, null);
        }, ct);
        return FullTaskName(profile.Id);
    }

    public Task RemoveAsync(int profileId, CancellationToken ct = default) => Task.Run(() =>
    {
        dynamic service = Connect();
        dynamic folder = GetFolder(service, create: false);
        if (folder is null) return;
        // A task that is already gone counts as removed, so RemoveAsync can be repeated safely.
        try { folder.DeleteTask(TaskNameFor(profileId), 0); }
        catch (Exception ex) when (IsNotFound(ex)) { }
    }, ct);

    public Task<ScheduledTaskInfo> GetInfoAsync(int profileId, CancellationToken ct = default) => Task.Run(() =>
    {
        dynamic service = Connect();
        dynamic folder = GetFolder(service, create: false);
        if (folder is null) return ScheduledTaskInfo.Missing;
        try
        {
            // GetTask throws for an unknown name, and that is caught below as Missing. The casts
            // then unbox the late-bound properties into typed values.
            dynamic task = folder.GetTask(TaskNameFor(profileId));
            bool enabled = (bool)task.Enabled;
            DateTimeOffset? next = ToOffset((DateTime)task.NextRunTime);
            DateTimeOffset? last = ToOffset((DateTime)task.LastRunTime);
            int lastResult = (int)task.LastTaskResult;
            return new ScheduledTaskInfo(true, enabled, next, last, lastResult, StateText((int)task.State));
        }
        catch (Exception ex) when (IsNotFound(ex)) { return ScheduledTaskInfo.Missing; }
    }, ct);

    public Task RunNowAsync(int profileId, CancellationToken ct = default) => Task.Run(() =>
    {
        dynamic service = Connect();
        // A missing folder becomes FileNotFoundException, while a missing task inside an existing
        // folder lets the COM error from GetTask propagate.
        dynamic folder = GetFolder(service, create: false) ?? throw new FileNotFoundException("A tarefa agendada não existe.");
        dynamic task = folder.GetTask(TaskNameFor(profileId));
        task.Run(null);
    }, ct);

    public Task RemoveAllAsync(CancellationToken ct = default) => Task.Run(() =>
    {
        dynamic service = Connect();
        dynamic folder = GetFolder(service, create: false);
        if (folder is null) return;
        // Every task in the folder is deleted before the folder itself, and the folder is then
        // removed from the root.
        foreach (dynamic task in (System.Collections.IEnumerable)folder.GetTasks(0))
            folder.DeleteTask((string)task.Name, 0);
        dynamic root = service.GetFolder("\\");
        root.DeleteFolder(_options.TaskFolder, 0);
    }, ct);

    private static object Connect()
    {
        // CreateObject cria o COM pelo ProgID no Windows; no Mono, a classe com esse [ProgId] ao lado do programa.
        object service;
        // Any failure to create the COM object is rethrown as PlatformNotSupportedException,
        // keeping the original as the inner exception.
        try { service = Microsoft.VisualBasic.Interaction.CreateObject("Schedule.Service"); }
        catch (Exception ex) { throw new PlatformNotSupportedException("O Agendador de Tarefas do Windows não está disponível.", ex); }
        ((dynamic)service).Connect();
        return service;
    }

    /// <summary>
    /// Looks up the configured folder under the root. When it does not exist, it is created if
    /// requested; otherwise null is returned, which callers treat as "nothing scheduled".
    /// </summary>
    private dynamic? GetFolder(dynamic service, bool create)
    {
        dynamic root = service.GetFolder("\\");
        try { return root.GetFolder(_options.TaskFolder); }
        catch (Exception ex) when (IsNotFound(ex))
        {
            return create ? root.CreateFolder(_options.TaskFolder) : null;
        }
    }

    /// <summary>
    /// Treats both managed not-found exceptions and the two listed COM HRESULTs as "not found"; any
    /// other exception propagates.
    /// </summary>
    private static bool IsNotFound(Exception ex) =>
        ex is FileNotFoundException or DirectoryNotFoundException
        || (ex is COMException c && (c.HResult == unchecked((int)0x80070002) || c.HResult == unchecked((int)0x80070003)));

    /// <summary>O Agendador devolve DateTime.MinValue quando não há último/próximo disparo.</summary>
    private static DateTimeOffset? ToOffset(DateTime d) =>
        d.Year < 2000 ? null : new DateTimeOffset(DateTime.SpecifyKind(d, DateTimeKind.Local));

    /// <summary>
    /// Maps the numeric task state to the Portuguese UI labels; every unlisted value shows as
    /// "Desconhecida".
    /// </summary>
    private static string StateText(int state) => state switch
    {
        1 => "Desativada",
        2 => "Na fila",
        3 => "Pronta",
        4 => "Em execução",
        _ => "Desconhecida",
    };
}

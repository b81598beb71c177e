/*
 * Builds a ready-to-display row for one profile from its last run and, if present, its schedule
 * and Windows task. The schedule, run and status texts and the brush are computed once in the
 * constructor. Name, paths, method and OptionsText are read from the profile each time they are
 * accessed.
 */
using System.Windows.Media;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Wpf.ViewModels;

/// <summary>Linha da lista de perfis já com os textos e a cor de status prontos para a tela.</summary>
public sealed class ProfileRow
{
    public ProfileRow(
        SyncProfile profile, ProfileLastRun? last,
        ScheduleDefinition? schedule = null, ScheduledTaskInfo? task = null)
    {
        Profile = profile;

        // Próxima execução: vem da tarefa agendada do Windows.
        ScheduleText = schedule is null ? "Não agendado" : schedule.Describe();
        // Checked in order: no schedule gives "—", a schedule without task info gives
        // "indisponível", then a missing task, then a disabled task. An enabled task with no
        // NextRun gets the logon text.
        NextRunText = schedule is null ? "—"
            : task is null ? "indisponível"
            : !task.Exists ? "⚠ tarefa ausente"
            : !task.Enabled ? "desativada"
            : task.NextRun?.LocalDateTime.ToString("yyyy-MM-dd HH:mm") ?? "ao entrar no Windows";

        // Start time is shown in local time as yyyy-MM-dd HH:mm.
        LastRunText = last is null ? "Nunca executado" : last.StartedAt.LocalDateTime.ToString("yyyy-MM-dd HH:mm");
        StatusText = last is null ? "—" : Presentation.StatusName(last.Status);
        // Only Success is green and Failed is red. Any other recorded status,
        // including one still running or cancelled, is orange.
        StatusBrush = last?.Status switch
        {
            null => Presentation.Gray,
            ExecutionStatus.Success => Presentation.Green,
            ExecutionStatus.Failed => Presentation.Red,
            _ => Presentation.Orange,
        };
    }

    public SyncProfile Profile { get; }
    public string Name => Profile.Name;
    public string Source => Profile.SourcePath;
    public string Target => Profile.TargetPath;
    public string MethodText => Presentation.MethodName(Profile.Method);
    public string LastRunText { get; }
    public string StatusText { get; }
    public Brush StatusBrush { get; }
    public string NextRunText { get; }
    public string ScheduleText { get; }

    public string OptionsText
    {
        get
        {
            var sub = Profile.IncludeSubfolders ? "Com subpastas" : "Sem subpastas";
            var comp = Profile.VerifyContentByHash ? "Conteúdo por SHA-256" : "Tamanho e data";
            // Any delete strategy other than the recycle bin or the safety folder is shown as
            // permanent.
            var del = Profile.DeleteStrategy switch
            {
                DeleteStrategy.RecycleBin => "Exclusão: Lixeira",
                DeleteStrategy.SafetyFolder => "Exclusão: pasta de segurança",
                _ => "Exclusão: permanente",
            };
            // These are the raw list counts.
            var filt = $"Filtros: {Profile.ExcludePatterns.Count} excluir / {Profile.IncludePatterns.Count} incluir";
            return $"{sub}  •  {comp}  •  {del}  •  {filt}";
        }
    }
}

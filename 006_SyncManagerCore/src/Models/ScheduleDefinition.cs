namespace SyncManager.Core.Models;

/// <summary>Em que dias e horários o perfil roda sozinho, traduzido para o gatilho do Task Scheduler.</summary>
public sealed class ScheduleDefinition
{
    public int Id { get; set; }
    public int ProfileId { get; set; }

    public ScheduleKind Kind { get; set; } = ScheduleKind.Daily;

    /// <summary>Horário de início — para EveryHours é quando a primeira execução do dia acontece.</summary>
    public TimeSpan TimeOfDay { get; set; } = new(2, 0, 0);

    public WeekDays Days { get; set; } = WeekDays.Weekdays;

    /// <summary>Intervalo em minutos do gatilho recorrente, entre 5 e 10.080 (7 dias). Ignorado nos outros tipos.</summary>
    public int IntervalMinutes { get; set; } = 360;

    /// <summary>1 a 31 fixo, ou 0 para o último dia de cada mês. Ignorado nos outros tipos.</summary>
    public int DayOfMonth { get; set; } = 1;

    /// <summary>Também roda ao entrar no Windows — o gatilho clássico de backup esquecido há dias.</summary>
    public bool RunOnStartup { get; set; }

    /// <summary>Espera após o logon para não competir com o início do sistema.</summary>
    public int DelayMinutes { get; set; }

    public bool Enabled { get; set; } = true;

    /// <summary>Nome da tarefa no Schedule do Windows, guardado no banco para mover, desativar ou remover depois.</summary>
    public string? TaskName { get; set; }

    /// <summary>
    /// A None schedule has no recurring trigger, so it only counts when it also runs at logon.
    /// </summary>
    public bool HasTrigger => Kind != ScheduleKind.None || RunOnStartup;

    public IReadOnlyList<string> Validate()
    {
        var errors = new List<string>();

        if (!HasTrigger) errors.Add("Escolha uma recorrência ou marque a execução ao iniciar.");
        // TimeOfDay must stay inside one day, from 00:00 up to but not including 24:00.
        if (TimeOfDay < TimeSpan.Zero || TimeOfDay >= TimeSpan.FromHours(24)) errors.Add("Horário inválido.");
        if (Kind == ScheduleKind.Weekly && Days == WeekDays.None) errors.Add("Selecione pelo menos um dia da semana.");
        // IntervalMinutes is checked only for EveryHours, matching its summary; 10080 minutes is 7
        // days.
        if (Kind == ScheduleKind.EveryHours && (IntervalMinutes < 5 || IntervalMinutes > 10080))
            errors.Add("O intervalo deve ficar entre 5 minutos e 7 dias.");
        // Zero is allowed because it means the last day of the month.
        if (Kind == ScheduleKind.Monthly && (DayOfMonth < 0 || DayOfMonth > 31)) errors.Add("Dia do mês inválido.");
        if (DelayMinutes < 0 || DelayMinutes > 1440) errors.Add("O atraso deve ficar entre 0 e 1440 minutos.");
        return errors;
    }

    /// <summary>Resumo curto para exibir na lista de agendamentos.</summary>
    public string Describe()
    {
        var parts = new List<string>();
        var time = TimeOfDay.ToString(@"hh\:mm", System.Globalization.CultureInfo.InvariantCulture);

        switch (Kind)
        {
            case ScheduleKind.Daily:
                parts.Add($"Todos os dias às {time}");
                break;
            case ScheduleKind.Weekly:
                parts.Add($"{DescribeDays()} às {time}");
                break;
            case ScheduleKind.EveryHours:
                // Whole hours read as hours: 360 gives "A cada 6 horas", 60 gives "A cada hora",
                // 90 stays "A cada 90 minutos".
                parts.Add(IntervalMinutes % 60 == 0
                    ? IntervalMinutes == 60 ? "A cada hora" : $"A cada {IntervalMinutes / 60} horas"
                    : $"A cada {IntervalMinutes} minutos");
                break;
            case ScheduleKind.Monthly:
                parts.Add(DayOfMonth == 0 ? $"No último dia do mês às {time}" : $"Todo dia {DayOfMonth} do mês às {time}");
                break;
        }

        if (RunOnStartup)
            parts.Add(DelayMinutes > 0 ? $"Ao entrar no Windows (após {DelayMinutes} min)" : "Ao entrar no Windows");

        var text = parts.Count == 0 ? "Sem agendamento" : string.Join(" + ", parts);
        // "(desativado)" is added only when there is something to describe, so an empty schedule
        // stays "Sem agendamento".
        return parts.Count > 0 && !Enabled ? text + " (desativado)" : text;
    }

    /// <summary>
    /// Index 0 is Sunday, so the bit 1 &lt;&lt; i in WeekDays must follow the same order.
    /// </summary>
    private static readonly string[] DayNames = ["domingo", "segunda-feira", "terça-feira", "quarta-feira", "quinta-feira", "sexta-feira", "sábado"];
    private static readonly string[] DayShort = ["dom", "seg", "ter", "qua", "qui", "sex", "sáb"];

    private string DescribeDays()
    {
        if (Days == WeekDays.All) return "Todos os dias";
        if (Days == WeekDays.Weekdays) return "Segunda a sexta";

        // Bit i of Days picks the day at index i of DayNames and DayShort.
        var selected = Enumerable.Range(0, 7).Where(i => Days.HasFlag((WeekDays)(1 << i))).ToList();
        if (selected.Count == 1)
        {
            var i = selected[0];
            return (i == 0 || i == 6 ? "Todo " : "Toda ") + DayNames[i];
        }
        return string.Join(", ", selected.Select(i => DayShort[i]));
    }
}

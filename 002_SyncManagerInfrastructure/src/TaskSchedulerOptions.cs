namespace SyncManager.Infrastructure;

/// <summary>Opções do agendador de tarefas do Windows.</summary>
/// <param name="CliPath">Caminho absoluto do executável da CLI usado na ação da tarefa.</param>
/// <param name="TaskFolder">Pasta da biblioteca do Agendador onde as tarefas são registradas.</param>
/// <param name="DatabasePath">Banco SQLite gravado na ação da tarefa (<c>--db</c>); nulo quando é o banco padrão.</param>
public sealed record TaskSchedulerOptions(
    string CliPath,
    string TaskFolder = "SyncManager",
    string? DatabasePath = null);

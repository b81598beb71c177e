namespace SyncManager.Core.Models;

/// <summary>Andamento da leitura de uma pasta: quantos itens já foram encontrados e onde a leitura está.</summary>
public sealed record ScanProgress(int ItemsFound, string CurrentDirectory);

namespace SyncManager.Wpf.Services;

// Resultado da escolha do diálogo de exclusão (seção "B. Modal de exclusão").
public enum DeleteChoice
{
    /// <summary>
    /// Cancel is the first member, so the default value of DeleteChoice is Cancel and never a
    /// delete.
    /// </summary>
    Cancel,
    RemoveFromList,
    DeleteSource,
    DeleteTarget,
    DeleteBoth,
}

// Dados mostrados pelo diálogo de exclusão.
public sealed record DeleteChoiceRequest(int SelectedCount, bool HasSourceItems, bool HasTargetItems, string StrategyText, string FirstPath);

// Diálogos do aplicativo.
public interface IDialogService
{
    // Retorna o caminho escolhido, ou null se cancelou.
    string? BrowseFolder(string? initialPath, string title);
    /// <summary>
    /// isWarning only changes how the dialog is presented; the result is true only when the user
    /// confirms.
    /// </summary>
    bool Confirm(string title, string message, bool isWarning);
    void ShowError(string title, string message);
    void ShowInfo(string title, string message);

    // Diálogo de salvar arquivo; retorna o caminho escolhido ou null se cancelou.
    string? AskSaveFile(string title, string? suggestedName, string filter);
    // Diálogo de texto (entrada simples); retorna o texto ou null se cancelou.
    string? AskText(string title, string prompt, string? initial);

    /// <summary>
    /// Diálogo de exclusão: 5 escolhas; retorna <see cref="DeleteChoice.Cancel"/>
    /// se cancelou — NUNCA assume que cancelar significa deletar.
    /// </summary>
    DeleteChoice AskDeleteChoice(DeleteChoiceRequest request);

    /// <summary>Abre uma pasta pelo caminho.</summary>
    void OpenFolder(string path);
    void OpenLogFolder();
}

using SyncManager.Wpf.Mvvm;

namespace SyncManager.Wpf.ViewModels.Ftp;

/// <summary>Um passo da barra lateral do wizard (número, título e estado visual).</summary>
public sealed class WizardStepItem : ObservableObject
{
    private WizardStepState _state;

    public WizardStepItem(int number, string title)
    {
        Number = number;
        Title = title;
    }

    public int Number { get; }
    public string Title { get; }

    public WizardStepState State
    {
        get => _state;
        set => SetProperty(ref _state, value);
    }
}

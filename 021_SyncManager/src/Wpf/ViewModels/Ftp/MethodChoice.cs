/*
 * Represents one selectable sync method with its label and description lines, and reports
 * selection to a callback.
 */
using System;
using SyncManager.Core.Enums;
using SyncManager.Wpf.Mvvm;

namespace SyncManager.Wpf.ViewModels.Ftp;

public sealed class MethodChoice : ObservableObject
{
    private bool _isSelected;
    private readonly Action<FtpSyncMethod> _onSelected;

    public MethodChoice(FtpSyncMethod method, string label, string[] description, Action<FtpSyncMethod> onSelected)
    {
        Method = method;
        Label = label;
        Description = description;
        _onSelected = onSelected;
    }

    /// <summary>Método descrito.</summary>
    public FtpSyncMethod Method { get; }

    /// <summary>Nome exibido ao usuário.</summary>
    public string Label { get; }

    /// <summary>Linhas de descrição.</summary>
    public string[] Description { get; }

    /// <summary>Descrição concatenada.</summary>
    public string DescriptionText => string.Join(Environment.NewLine, Description);

    /// <summary>Selecionado?</summary>
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // The callback runs only when the value actually changes to true; deselecting is
            // silent.
            if (SetProperty(ref _isSelected, value) && value)
            {
                _onSelected(Method);
            }
        }
    }

    /// <summary>
    /// Changes the selection without calling the callback, and raises the notification even when
    /// the value is unchanged.
    /// </summary>
    internal void Mark(bool value)
    {
        _isSelected = value;
        OnPropertyChanged(nameof(IsSelected));
    }
}

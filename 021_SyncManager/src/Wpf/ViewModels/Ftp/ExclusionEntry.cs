using System;
using SyncManager.Wpf.Mvvm;

namespace SyncManager.Wpf.ViewModels.Ftp;

/// <summary>
/// One exclusion row whose edits are reported to an optional owner callback.
/// </summary>
public sealed class ExclusionEntry : ObservableObject
{
    private string _text;
    private readonly Action<ExclusionEntry>? _changed;

    public ExclusionEntry(string text, bool isPath, Action<ExclusionEntry>? changed = null)
    {
        _text = text;
        IsPath = isPath;
        _changed = changed;
    }

    /// <summary>Origem desta exclusão (derivada de um caminho da tarefa)?</summary>
    public bool IsPath { get; }

    /// <summary>Apenas exclusões padrão (extensões) podem ser editadas.</summary>
    public bool IsEditable => !IsPath;

    /// <summary>Rótulo amigável da origem.</summary>
    public string Kind => IsPath ? "Caminho" : "Padrão";

    /// <summary>Texto do padrão.</summary>
    public string Text
    {
        get => _text;
        set
        {
            if (SetProperty(ref _text, value))
            {
                // The callback runs only on a real change, so setting the same text again does not
                // re-notify the owner.
                _changed?.Invoke(this);
            }
        }
    }
}

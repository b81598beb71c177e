/*
 * Base class for view models. SetProperty writes a backing field and raises PropertyChanged only
 * when the value really changed, and the caller's member name supplies the property name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyncManager.Wpf.Mvvm;

/// <summary>Base dos view models: notifica mudanças de propriedade.</summary>
public abstract class ObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Returns true only on a real change, so callers can chain dependent notifications or reloads.
    /// Equal values, including two nulls, leave the field as it is and raise nothing.
    /// </summary>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CytaLin.Commons.Interfaces;
using Easy.MessageHub;

namespace SyncManager.ViewModel.Base
{
    /// <summary>
    /// Base of the view models: change notification plus the logger and the shared message hub.
    /// </summary>
    public abstract class SyncManagerBaseViewModel : INotifyPropertyChanged
    {
        protected readonly ICytaLin _log;
        protected readonly IMessageHub _messageHub;

        public event PropertyChangedEventHandler PropertyChanged;

        protected SyncManagerBaseViewModel(ICytaLin log, IMessageHub messageHub)
        {
            _log = log;
            _messageHub = messageHub;
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged; returns false when the value is unchanged.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void Publish<T>(T message)
        {
            _messageHub.Publish(message);
        }

        protected Guid Subscribe<T>(Action<T> action)
        {
            return _messageHub.Subscribe(action);
        }
    }
}

using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace AlbeLix.ViewModels
{
    /// <summary>
    /// Base class with the ability to let the PropertyChanged event bubble up.
    /// </summary>
    public class NotifyingValueObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets a reference to its self, to be able to react on changes in the ViewModel Object itself.
        /// </summary>
        [XmlIgnore]
        public NotifyingValueObject Self { get { return this; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyingValueObject"/> class.
        /// </summary>
        public NotifyingValueObject()
        {
            // Subscribing to its own event sends every change this object raises through the same
            // handler that child values are attached to.
            PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Calls OnPropertyChanged with "Self" as parameter
        /// this simulates the PropertyChanged of the Self-Property.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Without this return, raising the Self change would re-enter this handler and raise
            // Self again without end.
            if (Equals(this, sender) && propertyChangedEventArgs.PropertyName == nameof(Self))
            {
                return;
            }

            // A property change on a NotifyingValueObject attaches this handler to that property's
            // current value, so the value's own changes bubble up here as well.
            if (sender is NotifyingValueObject)
            {
                HandleNotifyingValueObject(sender as NotifyingValueObject, propertyChangedEventArgs.PropertyName);
            }
            // Every NotifyingValueObject is also INotifyPropertyChanged, so it takes this branch
            // too and returns; the collection branch runs only for senders that are not
            // INotifyPropertyChanged.
            if (sender is INotifyPropertyChanged)
            {
                HandleINotifyPropertyChanged(sender as INotifyPropertyChanged);
                return;
            }
            if (sender is INotifyCollectionChanged)
            {
                HandleINotifyCollectionChanged(sender as INotifyCollectionChanged);
            }
        }

        private void HandleNotifyingValueObject(NotifyingValueObject tmp, string property)
        {
            // A null or empty name, which means all properties in the event args, is ignored, as
            // is a name reflection cannot find.
            var propertyInfo = string.IsNullOrEmpty(property) ? null : tmp.GetType().GetProperty(property);
            if (propertyInfo == null)
            {
                return;
            }
            var value = propertyInfo.GetValue(tmp, null);


            if (value is INotifyPropertyChanged)
            {
                (value as INotifyPropertyChanged).PropertyChanged -= OnPropertyChanged;
                (value as INotifyPropertyChanged).PropertyChanged += OnPropertyChanged;
            }

            if (value is INotifyCollectionChanged)
            {
                (value as INotifyCollectionChanged).CollectionChanged += OnCollectionChanged;
            }
        }

        /// <summary>
        /// Called on the OnCollection changed event.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Changes to child collections are reported as a change of Self.
            OnPropertyChanged(nameof(Self));
        }

        /// <summary>
        /// Raises the change of the Self property.
        /// </summary>
        private void HandleINotifyPropertyChanged(INotifyPropertyChanged tmp)
        {
            OnPropertyChanged(nameof(Self));
        }

        private void HandleINotifyCollectionChanged(INotifyCollectionChanged tmp)
        {
            OnPropertyChanged(nameof(Self));
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event for the given property.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

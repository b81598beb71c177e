using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AlbeLix.Helper;

namespace AlbeLix.Commands
{
    // ReSharper disable once InconsistentNaming
    [Obsolete("This class is obsolete; use CommandManager.InvalidateRequerySuggested instead")]
    public abstract class NotifyingCommand : ICommand, INotifyPropertyChanged
    {
        /// <summary>
        /// Defines the model like binding for the button to the unwrapped content type.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(NotifyingCommand), new UIPropertyMetadata(null, PropertyChangedCallback));

        /// <inheritdoc />
        public abstract void Execute(object parameter);

        /// <inheritdoc />
        public abstract bool CanExecute(object parameter);

        /// <inheritdoc />
        public abstract event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Properties the changed callback.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Buttons and other command sources are handled. A Command that is not a
            // NotifyingCommand makes the cast throw, and a null Command ends the callback.
            NotifyingCommand command = null;
            var tmp = dependencyObject as ButtonBase;
            var commandSource = dependencyObject as ICommandSource;

            if (tmp != null)
            {
                command = (NotifyingCommand)tmp.Command;
            }
            else if (commandSource != null)
            {
                command = (NotifyingCommand)commandSource.Command;
            }

            if (command == null)
            {
                return;
            }

            var assosicatedViewModel = (INotifyPropertyChanged)dependencyPropertyChangedEventArgs.NewValue;
            if (assosicatedViewModel != null)
            {
                //Remove when existed
                assosicatedViewModel.PropertyChanged -= command.OnPropertyChanged;
            }

            // The new value must implement INotifyPropertyChanged or the cast throws. Once
            // attached, every property change reruns CheckForUpdate.
            var associatedViewModel = (INotifyPropertyChanged)dependencyPropertyChangedEventArgs.NewValue;
            if (associatedViewModel == null)
            {
                return;
            }
            associatedViewModel.PropertyChanged += command.OnPropertyChanged;

            // Without a WPF Application the handler stays attached, but the control's
            // CommandParameter is not set.
            if (Application.Current == null)
            {
                return;
            }

            if (tmp != null)
            {
                // Deferred through the dispatcher, so the control's CommandParameter is set after
                // this property callback has returned.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                  
                    tmp.CommandParameter = associatedViewModel;
                }));
            }
            else
            {
                // For non-button sources the public static CommandParameterProperty field is
                // looked up by reflection. Controls without such a field get no parameter.
                var dpCommandParameter = dependencyObject.GetType().GetFields(BindingFlags.Static | BindingFlags.Public)
                    .FirstOrDefault(p => p.FieldType == typeof(DependencyProperty) && p.Name == "CommandParameterProperty")?.GetValue(dependencyObject) as DependencyProperty;
                if (dpCommandParameter == null)
                {
                    return;
                }
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    dependencyObject.SetValue(dpCommandParameter, associatedViewModel);
                }));
            }
        }

        /// <summary>
        /// Gets the command parameter.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <returns>
/// The command parameter.
/// </returns>
        public static object GetCommandParameter(DependencyObject d)
        {
            return d.GetValue(CommandParameterProperty);
        }

        /// <summary>
        /// Sets the command parameter.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="value">The value.</param>
        public static void SetCommandParameter(DependencyObject d, object value)
        {
            d.SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        /// <summary>
        /// Property changed for model like binding to the unwrapped content type.
        /// </summary>
        public void OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Reached on every property change of a view model bound through the attached
            // CommandParameter.
            CheckForUpdate();
        }

        /// <summary>
        /// Checks for update and executes the Update on gui thread.
        /// </summary>
        public void CheckForUpdate()
        {
            ViewHelper.ExecuteOnGuiThread(Update);
        }

        private void Update()
        {
        }
    }
}

using System;
using System.Collections.Generic;

namespace PrinoTia.ViewModel.Factories
{
    /// <summary>
    /// Holds one view model per page interface for the views, which take their DataContext from
    /// here. Views registered for changes are told when a view model is added.
    /// </summary>
    public static class PrinoTiaVMContainer
    {
        private static readonly Dictionary<Type, object> ViewModels = new Dictionary<Type, object>();
        private static readonly Dictionary<Type, List<Action<ViewModelEventEnum, object>>> Listeners = new Dictionary<Type, List<Action<ViewModelEventEnum, object>>>();

        /// <summary>
        /// Returns the view model stored for T, or default when there is none.
        /// </summary>
        public static T Get<T>()
        {
            return ViewModels.TryGetValue(typeof(T), out object viewModel) ? (T)viewModel : default(T);
        }

        /// <summary>
        /// Stores the view model for T, replacing an earlier one, and raises Added.
        /// </summary>
        public static void Add<T>(T viewModel)
        {
            ViewModels[typeof(T)] = viewModel;
            Notify(typeof(T), ViewModelEventEnum.Added, viewModel);
        }

        public static void RegisterForChanges<T>(Action<ViewModelEventEnum, object> callback)
        {
            if (!Listeners.ContainsKey(typeof(T)))
                Listeners.Add(typeof(T), new List<Action<ViewModelEventEnum, object>>());

            Listeners[typeof(T)].Add(callback);
        }

        private static void Notify(Type type, ViewModelEventEnum viewModelEvent, object viewModel)
        {
            if (!Listeners.ContainsKey(type))
                return;

            foreach (Action<ViewModelEventEnum, object> callback in Listeners[type].ToArray())
            {
                callback(viewModelEvent, viewModel);
            }
        }
    }
}

/*
 * Supplies view models to XAML bindings. Each view-model property calls GetCorrectViewModel, which
 * builds a parameterless mock when a designer hosts the view. Otherwise it resolves the interface
 * from the Autofac container held in ViewModelContainer. The container is a dependency property so
 * that markup can bind or assign it, and the ISupportInitialize hooks let the XAML loader check it
 * after its properties are set.
 */
#region

using System;
using System.ComponentModel;
using System.Windows;

using Autofac;

using SyncManager.Interfaces.ViewModels;
using SyncManager.ViewModel.Mocks;

#endregion

namespace SyncManager.ViewModel.Locator; 

public class SyncManagerViewModelLocator : DependencyObject, ISupportInitialize {
    #region Static Fields

    /// <summary>
    /// The metadata default is one container instance, shared by every locator that never sets the
    /// property, so ViewModelContainer starts out non-null.
    /// </summary>
    public static readonly DependencyProperty ViewModelContainerProperty =
        DependencyProperty.Register ("ViewModelContainer", typeof(Autofac.IContainer),
            typeof(SyncManagerViewModelLocator),
            new PropertyMetadata (new FirewallPro.Mocks.MockAutofacContainer()));

    #endregion

    #region Fields

    private readonly DependencyObject _dummy = new DependencyObject();

    #endregion

    #region Public Properties

    public Autofac.IContainer ViewModelContainer {
        get => (Autofac.IContainer) GetValue(ViewModelContainerProperty);
        set => SetValue(ViewModelContainerProperty, value);
    }

    public IMainViewModel MainViewModel =>
        GetCorrectViewModel<IMainViewModel, MockMainViewModel>();

    public INavigationViewModel NavigationViewModel =>
        GetCorrectViewModel<INavigationViewModel, MockNavigationViewModel>();

    public ISyncJobDashboardViewModel SyncJobDashboardViewModel =>
        GetCorrectViewModel<ISyncJobDashboardViewModel, MockSyncJobDashboardViewModel>();

    public ISyncJobCreationViewModel SyncJobCreationViewModel =>
        GetCorrectViewModel<ISyncJobCreationViewModel, MockSyncJobCreationViewModel>();

    public ISyncManagerDialogViewModel SyncManagerDialogViewModel =>
        GetCorrectViewModel<ISyncManagerDialogViewModel, MockSyncManagerDialogViewModel>();

    public ISettingsViewModel SettingsViewModel =>
        GetCorrectViewModel<ISettingsViewModel, MockSettingsViewModel>();

    public IFAQViewModel FAQViewModel =>
        GetCorrectViewModel<IFAQViewModel, MockFAQViewModel>();

    /// <summary>
    /// Each call decides afresh. In design mode it returns new U, which is why U must have a
    /// parameterless constructor. Outside design mode a null container throws; otherwise the
    /// container resolves T on every read of a view-model property.
    /// </summary>
    public T GetCorrectViewModel<T, U>()
        where T : class where U : T, new() {
        return IsInDesignMode() ? new U() : ViewModelContainer == null
            ? throw new InvalidOperationException (
                "Please initialize DasboardViewModel in App.xaml.cs")
            : ViewModelContainer.Resolve<T>();
    }

    #endregion

    #region Public (Override) Methods

    public void BeginInit() { }

    /// <summary>
    /// Runs after XAML has assigned the locator's properties; because the default is non-null, it
    /// throws only when ViewModelContainer was explicitly set to null.
    /// </summary>
    public void EndInit() {
        if (ViewModelContainer is null)
            throw new ArgumentException (
                "Please set the ViewModelContainer dependency in ViewModelContainer");
    }

    #endregion

    #region Methods

    private bool IsInDesignMode() {
        return DesignerProperties.GetIsInDesignMode (_dummy);
    }

    #endregion
}

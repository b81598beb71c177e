using System.Windows;
using SyncManager.Core.Models;
using SyncManager.Wpf.ViewModels;

namespace SyncManager.Wpf.Views;

/// <summary>Janela de cadastro/edição de perfis (Novo perfil / Editar perfil).</summary>
public partial class ProfileWindow : Window
{
    public ProfileWindow(ProfileEditorViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
        // The view model can end the dialog itself; a null profile means it closed without saving.
        vm.Closed += OnVmClosed;
    }

    /// <summary>Perfil persistido ao salvar ou aplicar.</summary>
    public SyncProfile? ResultProfile { get; private set; }

    public bool Applied { get; private set; }

    // True while Aplicar/Salvar run the save: the view model's Closed must not close the window then.
    private bool _saving;

    private void OnVmClosed(SyncProfile? saved)
    {
        if (_saving) return;
        ResultProfile = saved;
        // Setting DialogResult also closes a modal window; Close is kept for when it is shown
        // non-modally.
        DialogResult = saved != null;
        Close();
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
        // Only asks when there are unsaved edits; answering No keeps the window open.
        if (DataContext is ProfileEditorViewModel vm && vm.IsDirty &&
            MessageBox.Show(this, "O perfil em edição possui alterações não salvas. Deseja descartá-las?",
                "Alterações não salvas", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;

        DialogResult = false;
        Close();
    }

    // Escape asks as Cancelar does; an IsCancel button would close the window even on No.
    private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Escape) { e.Handled = true; OnCancelClick(sender, e); }
    }

    /// <summary>
    /// Apply saves but leaves the window open, so the caller must check Applied even after a
    /// Cancel.
    /// </summary>
    private async void OnApplyClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is not ProfileEditorViewModel vm) return;
        _saving = true;
        try { await vm.SaveAsync(); } finally { _saving = false; }
        // SaveAsync reports failure through HasError, leaving the window open for correction.
        if (!vm.HasError)
        {
            Applied = true;
            ResultProfile = vm.GetProfile();
        }
    }

    private async void OnSaveClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is not ProfileEditorViewModel vm) return;
        _saving = true;
        try { await vm.SaveAsync(); } finally { _saving = false; }
        if (!vm.HasError)
        {
            ResultProfile = vm.GetProfile();
            DialogResult = true;
            Close();
        }
    }
}
